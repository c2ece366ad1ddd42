/*
 * Page model for the about screen: ClickCommand opens the URL string passed as its parameter using
 * the system's handler.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";
            ClickCommand = new Command<string>(async url => await Launcher.OpenAsync(new Uri(url)));
        }

        public ICommand ClickCommand { get; }
    }
}
