using Xamarin.Forms;
using Cemetery.Models;
using Cemetery.Data;
using Xamarin.Essentials;
using System.Runtime.InteropServices.ComTypes;
using Cemetery.CommonClasses;
using Cemetery.FormattingClasses;
using Cemetery.Popup_Pages;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using static Android.Provider.ContactsContract.CommonDataKinds;

namespace Cemetery.Views
{
    public partial class AllotmentNewItemPage : ContentPage
    {

        AppResources Res = new AppResources();
        /// <summary>
        /// XAML bindings read fields through paths such as Item.Site and Item.Image1, so renaming
        /// this property silently breaks them.
        /// </summary>
        public Allotment Item { get; set; }
        public AllotmentNewItemPage()
        {
            // Creates the named XAML controls; they are null until this has run.
            InitializeComponent();
        }
    }
}
