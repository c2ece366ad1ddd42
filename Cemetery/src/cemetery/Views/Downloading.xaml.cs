/*
 * A Xamarin.Forms page built from compiled XAML, adding no behavior beyond loading that markup and
 * running the base appearing logic.
 */
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;

namespace Cemetery.Views
{
    [System.ComponentModel.DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Downloading : ContentPage
    {
        public Downloading()
        {
            // Builds the controls declared in the XAML; fields for named elements stay unset until
            // this call runs.
            InitializeComponent();
  
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
          
        }
    }
}
