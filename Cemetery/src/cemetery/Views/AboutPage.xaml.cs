/*
 * Shows the app's About screen: the version number, a GPS method picker and the serial number, all
 * read from Android preferences through AppPreferences. Tapping the app label shows or hides a
 * hidden set of controls: reset buttons, a storage diagnostics label and the raw contents of the
 * storage file. Data reset deletes each product's pictures and storage file, then broadcasts a
 * "ResetData" message so other listeners can reset their own state. The GetSetting and SetSetting
 * helpers use the Xamarin.Forms application Properties dictionary rather than AppPreferences.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Cemetery.ViewModels;
using Cemetery.Services;
using System.IO;
using Cemetery.Models;
using System.Windows.Input;
using Xamarin.Essentials;
using Cemetery;
using Xamarin.Forms;
using StorageManager;

namespace Cemetery.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Holds the storage file path that ToggleStatus last displayed.
        /// </summary>
        private string StorageFile = "";
        private Cemetery.Services.Licencing licence = new Services.Licencing();

        Context mContext = Android.App.Application.Context;

        public AboutPage()
        {
            InitializeComponent();

            var appversion = licence.GetAppVersion();
            // Only one trailing ".0" is removed, so "1.2.0" becomes "1.2" and "1.0.0" becomes
            // "1.0".
            if (appversion.EndsWith(".0"))
                appversion = appversion.Substring(0, appversion.Length - 2);
            spnVersion.Text = appversion;

            //select AppLabel for debugging 
            AppLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ResetData.IsVisible = !ResetData.IsVisible;
                    ResetSerial.IsVisible = !ResetSerial.IsVisible;
                    InfoLabel.IsVisible = !InfoLabel.IsVisible;
                    txtXml.IsVisible = !txtXml.IsVisible;
                    // Called after the toggle, so the file is read only when the text box has just
                    // become visible.
                    ToggleStatus();
                })
            });

            AppPreferences pref = new AppPreferences(mContext);

            // The stored value is offset by one from the picker index, so the default "-1" selects
            // index 0 and a stored "2" selects index 3. A non-numeric stored value makes
            // Convert.ToInt32 throw.
            GPSMethod.SelectedIndex = Convert.ToInt32(pref.getKey("GPSMethod", "-1")) + 1;

            // The handler is attached after the initial selection, so loading the saved value does
            // not write it back.
            GPSMethod.SelectedIndexChanged += GPSMethod_OnSelectedIndexChange;

            SerialNumber.Text = pref.getKey("SERIAL_NUMBER");
        }

        void GPSMethod_OnSelectedIndexChange(System.Object sender, System.EventArgs e)
        {
            AppPreferences pref = new AppPreferences(mContext);
            // Reverses the constructor's offset: picker index 0 is saved as "-1".
            pref.setKey("GPSMethod", (GPSMethod.SelectedIndex - 1).ToString());
        }

        private void ToggleStatus()
        {
            if (txtXml.IsVisible == true)
            {

                IStorage storage = DependencyService.Get<IStorage>();
                StorageFile = storage.StorageFile();
                InfoLabel.Text = "Storage File: " + StorageFile;

                InfoLabel.Text = InfoLabel.Text + Environment.NewLine + Environment.NewLine + storage.sdcardDiag();

                // If the file does not exist, the text box keeps whatever it showed before.
                if (File.Exists(StorageFile))
                    txtXml.Text = File.ReadAllText(StorageFile);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing(); //called first so it can be overriden.
        }

        async void ResetData_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Confirm", "Reset and Remove all Data?", "Ok", "Cancel");
            if (answer)
            {
                DoResetData();
            }
        }

        async void ResetSerial_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Confirm", "Reset Serial?", "Ok", "Cancel");
            if (answer)
            {
                AppPreferences pref = new AppPreferences(Android.App.Application.Context);
                // Clears the serial number, product key and activation flag by writing empty
                // strings rather than removing the keys.
                pref.setKey("SERIAL_NUMBER", "");
                pref.setKey("PRODUCT_KEY", "");
                pref.setKey("PRODUCT_INTERNET_ACTIVATED", "");
                await DisplayAlert("Serial Reset", "Please restart the application to test.", "OK");

            }
        }

        public void DoResetData()
        {

            //delete app-data
            IStorage storage = DependencyService.Get<IStorage>();

            // Enum values of zero or less are skipped, so only real products have their data
            // deleted.
            foreach (Products product in Enum.GetValues(typeof(Products)))
            {
                //skip none
                if ((int)product > 0)
                {
                    //get jpgs
                    var files = Directory.GetFiles(storage.GetExternalPictureDirectory((int)product), "*.jpg", SearchOption.TopDirectoryOnly);
                    foreach (var file in files)
                    {
                        // Each delete failure is ignored, so one locked or missing file does not
                        // stop the rest of the reset.
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    string xmlfile = storage.StorageFile((int)product);

                    try
                    {
                        File.Delete(xmlfile);
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // Recursively removes the storage file's folder, along with anything else
                        // stored in it.
                        Directory.Delete(Path.GetDirectoryName(xmlfile), true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            
            //Reset our manager
            txtXml.Text = "";
            Item newItem = new Item();
            // Sends a fresh, empty Item so subscribers can replace their current data.
            MessagingCenter.Send(this, "ResetData", newItem);

            //Change buttons
            ResetData.IsVisible = !ResetData.IsVisible;
            // Each flag is inverted rather than set, so the debug controls that were visible when
            // reset was pressed become hidden again.
            ResetSerial.IsVisible = !ResetSerial.IsVisible;
            InfoLabel.IsVisible = !InfoLabel.IsVisible;
            txtXml.IsVisible = !txtXml.IsVisible;

        }

        private String GetSetting(string Key)
        {
            return GetSetting(Key, "");
        }

        private String GetSetting(string Key, string defaultvalue)
        {
            try
            {
                string strtmp = "";
                // A key that is not in the dictionary makes the indexer throw, so the catch below
                // returns the default.
                if (Application.Current.Properties[Key] != null)
                    strtmp = Application.Current.Properties[Key].ToString().Trim();
                // Blank or whitespace-only values also fall back to the default; for example, "  "
                // with default "x" returns "x".
                if (strtmp == "")
                    strtmp = defaultvalue;
                return strtmp;
            }
            catch (Exception)
            {
                return defaultvalue;
            }

        }

        private void SetSetting(string Key, string Value)
        {
            Application.Current.Properties[Key] = Value;
        }
    }
}
