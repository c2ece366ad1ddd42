/*
 * Shows the product menu, starts GPS tracking and checks for an app update each time the page
 * appears, and lets a user into a product only when its licence flag is set and, where the product
 * requires it, after an inspector login. A tapped tab selects a product and calls Login. Login
 * downloads that product's control data, rebuilds the shared inspectors dictionary and the popup's
 * picker from it, and shows the reused login popup. btnLogin_Click then compares the entered
 * password against that dictionary and opens the product's items page, so Login must run before
 * the login button can do anything useful. Position updates from the geolocator refresh the
 * accuracy label.
 */
using Cemetery.Services;
using LoggingManager;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cemetery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class NewMenuPage : ContentPage
    {
        /// <summary>
        /// Set after the first OnAppearing so the tap recognizers are added only once; OnAppearing
        /// runs every time the page comes back into view, and without this flag each return would
        /// stack another recognizer and a single tap would fire the action several times.
        /// </summary>
        private bool hasAppeared;
        private ILogging logging = DependencyService.Get<ILogging>();
        /// <summary>
        /// One popup instance serves every product; its button handlers are wired once in the
        /// constructor, and Login resets its fields before each showing.
        /// </summary>
        private PopupApp.InspectorLogin popupLogin = new PopupApp.InspectorLogin();
        /// <summary>
        /// Maps inspector name to stored password hash for the product last passed to Login;
        /// replaced by Login on each call and read by btnLogin_Click.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> inspectors = new System.Collections.Generic.Dictionary<string, string>();
        private Android.Content.Context mContext = Android.App.Application.Context;

        public NewMenuPage()
        {
            InitializeComponent();

            popupLogin.btnCancel.Clicked += btnCancel_Click;
            popupLogin.btnLogin.Clicked += btnLogin_Click;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // StartGPS returns early when already listening, so repeat appearances do not
            // subscribe PositionChanged a second time.
            await StartGPS();

            // Automatic check: waits 3 seconds before any alert, stays silent when offline or when
            // no update exists, and uses the stored last-check time.
            await CheckNewVersion(true, false, false);

            Licencing lic = new Licencing();
            string currentVersion = lic.GetAppVersion();
            // Trims a single trailing ".0", so "2.3.0" shows as "2.3" and "2.0.0" as "2.0".
            if (currentVersion.EndsWith(".0")) currentVersion = currentVersion.Substring(0, currentVersion.Length - 2);
            spnVersion.Text = "Update " + currentVersion;

            if (!hasAppeared)
            {
                spnVersion.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () =>
                {
                    await ConfirmCheckForUpdate();
                })});
                spnAbout.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () =>
                {
                    await ShowAboutPage();
                })});
            }
            hasAppeared = true;
            logging.LogToFile("Current Version: " + lic.GetAppVersion());
        }

        async Task ConfirmCheckForUpdate()
        {
            if (await DisplayAlert("Check for Update", $"Check for any new updates?", "Ok", "Cancel"))
            {
                await CheckNewVersion(false, true, true);
            }
        }

        async Task ShowAboutPage()
        {
            await Navigation.PushModalAsync(new NavigationPage(new AboutPage()));
        }

        /// <summary>
        /// delay postpones the update alert and suppresses the offline alert; notifyNoUpdate
        /// reports when nothing newer is found; forceCheck ignores the stored last-check time.
        /// </summary>
        async Task CheckNewVersion(bool delay, bool notifyNoUpdate, bool forceCheck)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                Licencing lic = new Licencing();
                StorageManager.IStorage storage = Xamarin.Forms.DependencyService.Get<StorageManager.IStorage>();
                AppPreferences pref = new AppPreferences(mContext);

                // The previous timestamp is read before being overwritten with now, so this check
                // is compared against the last one and every online call records its own time.
                string last = pref.getKey("ApplicationUpdate");
                pref.setKey("ApplicationUpdate", DateTime.Now.ToString());

                string currentVersion = lic.GetAppVersion();
                // A manual check discards the stored timestamp so it is not passed to the version
                // comparison.
                if (forceCheck) last = "";

                Webservice server = new Webservice();
                server.GetSettings();

                // The product number 1 is passed as a literal here, not taken from
                // StorageManager.Products.
                if (storage.CheckNewVersion(1, currentVersion, last))
                {
                    if (delay) await Task.Delay(3000); //allow alert to show after 3 sec

                    logging.LogToFile("NewMenuPage OnAppearing");
                    bool result = await DisplayAlert("Check for Updates", $"A new version is available. Please update!", "Ok", "Cancel");
                    if (result)
                    {
                        await Launcher.OpenAsync(new Uri("https://software-vendor.example/products/inspection-setup/"));
                    }
                    }
                else if (notifyNoUpdate)
                {
                    // An empty LastError separates "nothing newer" from a failed check; the error
                    // case shows the error text instead of offering a download.
                    if (storage.LastError() == "")
                    {
                        bool result = await DisplayAlert("Check for Updates", $"No new versions are available, download anyway", "Yes", "No");
                        if (result) await Launcher.OpenAsync(new Uri("https://software-vendor.example/products/inspection-setup/"));
                    }
                    else
                    {
                        await DisplayAlert("Check for Updates", $"An error occurred checking for updates. ({storage.LastError()})", "Ok");
                    }
                }
            }
            else
            {
                // Only the manual check (delay false) tells the user they are offline; the
                // automatic check on appearing stays quiet.
                if (!delay) await DisplayAlert("Check for Updates", $"No internet connection available", "Ok");
            }
        }

        /// <summary>
        /// The tap parameter, compared in lower case, picks the product; each product's preference
        /// key must read "true" in any letter case before Login is called, otherwise a licence
        /// alert is shown.
        /// </summary>
        public void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            AppPreferences pref = new AppPreferences(mContext);
            // The cast throws InvalidCastException if args is not a TappedEventArgs.
            TappedEventArgs Parameter = (TappedEventArgs)args;

            if (Parameter.Parameter.ToString().ToLower() == "tab1")
            {
                if (pref.getKey("CM").ToLower() == "true") Login(StorageManager.Products.Cemetery);
                else DisplayAlert("Cemeteries Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
            }
            else if (Parameter.Parameter.ToString().ToLower() == "tab2")
            {
                if (pref.getKey("AL").ToLower() == "true") Login(StorageManager.Products.Allotments);
                else DisplayAlert("Allotments Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
            }
            else if (Parameter.Parameter.ToString().ToLower() == "tab3")
            {
                if (pref.getKey("AS").ToLower() == "true") Login(StorageManager.Products.AssetManagement);
                else DisplayAlert("Assets Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
            }
            else if (Parameter.Parameter.ToString().ToLower() == "tab4")
            {
                if (pref.getKey("PL").ToLower() == "true") Login(StorageManager.Products.Playgrounds);
                else DisplayAlert("Playgrounds Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
            }
            else if (Parameter.Parameter.ToString().ToLower() == "tab5")
            {
                if (pref.getKey("MK").ToLower() == "true") DisplayAlert("Markets & Events Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
                else DisplayAlert("Markets & Events Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
            }
            else if (Parameter.Parameter.ToString().ToLower() == "tab6")
            {
                if (pref.getKey("EP").ToLower() == "true") Login(StorageManager.Products.Epitaph);
                else DisplayAlert("EPITAPH Program unavailable", "You do not have the licence to run this program.\n\nPlease contact Northwind Software.", "OK");
            }
        }

        private void Login(StorageManager.Products ProductId)
        {
            AppPreferences pref = new AppPreferences(mContext);

            // Clears the previous entry so a password typed for another product or inspector does
            // not carry over.
            popupLogin.txtPassword.Text = "";

            Webservice web = new Webservice();
            // The control download is requested before the controls file is read on the next line.
            web.DownloadControls((int)ProductId);

            XmlDocument xml = cemetery.clsHelper.ConvertToXmlDocument(DependencyService.Get<StorageManager.IStorage>().GetControlsFile((int)ProductId));

            // The popup is shown when any control with id 3 has a password node, and always for
            // Cemetery; otherwise the product page opens directly with no login.
            if (xml.SelectNodes("//root/control[id='3']/password").Count > 0 || ProductId == StorageManager.Products.Cemetery)
            {
                // A fresh dictionary and a cleared picker keep names from a previously chosen
                // product out of this login.
                inspectors = new System.Collections.Generic.Dictionary<string, string>();
                popupLogin.pckInspector.Items.Clear();

                // The product id is stored in the popup so btnLogin_Click knows which page to
                // open.
                popupLogin.txtProductId.Text = ((int)ProductId).ToString();

                if (ProductId == StorageManager.Products.Cemetery)
                {
                    inspectors.Add("Inspector1", "INSPECTOR1_PASSWORD_HASH_PLACEHOLDER");
                    popupLogin.pckInspector.Items.Add("Inspector1");

                    inspectors.Add("Inspector2", "INSPECTOR2_PASSWORD_HASH_PLACEHOLDER");
                    popupLogin.pckInspector.Items.Add("Inspector2");
                }
                else
                {
                    foreach (XmlNode n in xml.SelectNodes("//root/control[id='3']/value"))
                    {
                        // With duplicate names the first entry's password is kept and later ones
                        // are skipped, so the dictionary and picker stay in step; the password
                        // comes from the parent control's password node.
                        if (!inspectors.ContainsKey(n.InnerText))
                        {
                            inspectors.Add(n.InnerText, cemetery.clsHelper.GetXmlNode(n.ParentNode, "password"));
                            popupLogin.pckInspector.Items.Add(n.InnerText);
                        }
                    }
                }

                // Preselects the inspector saved for this product; for a product id of 3 the key
                // is "LastInspector3".
                cemetery.clsHelper.SetDropDownList(popupLogin.pckInspector, pref.getKey("LastInspector" + ((int)ProductId).ToString()));

                PopupNavigation.Instance.PushAsync(popupLogin);
            }
            else
            {
                // Clears the remembered inspector, since this product is entered without a login.
                pref.setKey("LastInspector" + ((int)ProductId).ToString(), "");

                // Products without a case here open no page.
                switch (ProductId)
                {
                    case StorageManager.Products.Cemetery:
                        Navigation.PushModalAsync(new NavigationPage(new ItemsPage()));
                        break;
                    case StorageManager.Products.Allotments:
                        Navigation.PushModalAsync(new NavigationPage(new AllotmentItemsPage()));
                        break;
                    case StorageManager.Products.AssetManagement:
                        Navigation.PushModalAsync(new NavigationPage(new AssetItemsPage()));
                        break;
                    case StorageManager.Products.Epitaph:
                        Navigation.PushModalAsync(new NavigationPage(new EpitaphItemsPage()));
                        break;
                    case StorageManager.Products.Playgrounds:
                        Navigation.PushModalAsync(new NavigationPage(new PlaygroundItemsPage()));
                        break;
                }
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            popupLogin.lblMessage.IsVisible = false;

            // A missing selection becomes an empty name instead of null, because
            // Dictionary.ContainsKey throws on a null key.
            string inspector = popupLogin.pckInspector.SelectedItem?.ToString() ?? "";
            string password = popupLogin.txtPassword.Text;

            // Reads back the id that Login stored in the popup.
            int productId = Convert.ToInt32(popupLogin.txtProductId.Text);

            // A name not in the dictionary leaves the popup open with no message.
            if (inspectors.ContainsKey(inspector))
            {
                // The entered password is hashed and compared with the stored value; on a mismatch
                // the error label is shown, and it is hidden again at the start of the next click.
                if (cemetery.clsHelper.PasswordEncrypt(password) == inspectors[inspector])
                {
                    AppPreferences pref = new AppPreferences(mContext);
                    // Remembered so Login preselects this inspector next time for the same
                    // product.
                    pref.setKey("LastInspector" + productId.ToString(), inspector);

                    // The popup is removed before the product page is pushed.
                    PopupNavigation.Instance.PopAsync();

                    switch (productId)
                    {
                        case (int)StorageManager.Products.Cemetery:
                            Navigation.PushModalAsync(new NavigationPage(new ItemsPage()));
                            break;
                        case (int)StorageManager.Products.Allotments:
                            Navigation.PushModalAsync(new NavigationPage(new AllotmentItemsPage()));
                            break;
                        case (int)StorageManager.Products.AssetManagement:
                            Navigation.PushModalAsync(new NavigationPage(new AssetItemsPage()));
                            break;
                        case (int)StorageManager.Products.Epitaph:
                            Navigation.PushModalAsync(new NavigationPage(new EpitaphItemsPage()));
                            break;
                        case (int)StorageManager.Products.Playgrounds:
                            Navigation.PushModalAsync(new NavigationPage(new PlaygroundItemsPage()));
                            break;
                    }
                }
                else
                {
                    popupLogin.lblMessage.IsVisible = true;
                }
            }

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        async Task StartGPS()
        {
            if (CrossGeolocator.Current.IsListening) return;

            // Requests updates at most every 5 seconds and after at least 1 metre of movement,
            // with heading included; the handler is attached only after listening starts.
            await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 1, true);
            CrossGeolocator.Current.PositionChanged += PositionChanged;
        }

        private void PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            var position = e.Position;
            // N2 formatting then removing ".00" shows 4.00 as "4 metres" and 4.50 as "4.50
            // metres"; a value that fails the IsNumeric check shows "Unknown".
            spnGPSAccuracy.Text = "GPS Accuracy: " + (cemetery.clsHelper.IsNumeric(position.Accuracy.ToString()) ? position.Accuracy.ToString("N2").Replace(".00", "") + " metres" : "Unknown");
        }
    }
}
