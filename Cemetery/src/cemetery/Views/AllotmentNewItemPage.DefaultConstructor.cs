/*
 * Gives the page a parameterless constructor, which passes a null item to the one-argument
 * constructor.
 */
using Xamarin.Forms;
using Cemetery.Models;
using Xamarin.Essentials;
using System.Runtime.InteropServices.ComTypes;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Cemetery.Views
{
    public partial class AllotmentNewItemPage : ContentPage
    {

        public AllotmentNewItemPage() : this(null)
        {
        }
    }
}
