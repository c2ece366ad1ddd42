// Stand-in for Rg.Plugins.Popup's PopupPage: the page type the app's popups derive from.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // Whether a tap outside the popup closes it; no background exists here to tap.
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}
