/*
 * Shows the device serial and checks an entered product key. On each appearance the serial is
 * regenerated and stored if its eleventh character is not "H", and the last saved key is refilled.
 * A valid key opens the menu page.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cemetery.Services;

namespace Cemetery.Views
{
	[DesignTimeVisible(false)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
    
	public partial class Serial : ContentPage
    {
        Licencing licence = new Licencing();

        public Serial()
        {
            InitializeComponent();
            txtProductKey.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppPreferences preferences = new AppPreferences(Android.App.Application.Context);

            string serial = licence.GetSerialNumber();

            // Index 10 is the eleventh character, so a serial shorter than 11 characters makes
            // Substring throw.
            if (serial.Substring(10, 1) != "H")
            {
                serial = licence.GenerateSerialKey("H");
                preferences.setKey("SERIAL_NUMBER", serial);
            }

            txtProductKey.Text = preferences.getKey("PRODUCT_KEY");
            lblSerial.Text = serial;
            txtProductKey.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        private async void btnValidate_Clicked(object sender, EventArgs e)
        {
            lblInValid.IsVisible = false;

            string productKey = txtProductKey.Text;

            AppPreferences preferences = new AppPreferences(Android.App.Application.Context);

            // The key is saved before it is checked, so even a rejected key reappears in the box
            // on the next appearance.
            preferences.setKey("PRODUCT_KEY", txtProductKey.Text);
           
            if ((licence.ValidateProductKey(productKey)))
            {
                btnValidate.IsEnabled = false;

               // Awaited so the main page changes only after the alert is dismissed; the disabled
               // button blocks repeat taps meanwhile.
               await this.DisplayAlert("Registration Success", "This device has now been registered", "OK");

                Application.Current.MainPage = new NewMenuPage();
                return;
            }

            lblInValid.IsVisible = true;
        }

        private void txtProductKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the key hides the earlier failure message until the next check.
            lblInValid.IsVisible = false;
        }
    }
}
