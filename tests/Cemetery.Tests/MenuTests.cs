/*
 * Exercises the start menu page. When it appears, it shows the version and GPS accuracy and checks
 * for a newer version; tapping the version label repeats that check. Tapping a product tile
 * refuses it, opens the inspector login popup, or goes straight to the product's list. ShowMenu
 * makes the page the main page and waits for the appearing work to end, since later checks count
 * alerts in the shared Shown.Alerts list. Tests that need other server data start their own server
 * on a free port, point CEMETERY_WEBSERVICE_URL at it, and restore the harness server's URL in
 * finally. Product access is granted by preference keys set before a tile is tapped.
 */
using System;
using System.IO;
using System.Linq;
using Cemetery.Views;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cemetery.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Counting this alert tells how many update checks have completed.
        /// </summary>
        const string NewVersion = "A new version is available. Please update!";
        const string DownloadPage = "https://software-vendor.example/products/inspection-setup/";

        /// <summary>
        /// Shows the menu as the app does once registered; online, waits for the automatic update
        /// check to finish.
        /// </summary>
        static NewMenuPage ShowMenu(bool offline = false)
        {
            // Geolocator listening is stopped and awaited before the app starts, so the menu's
            // appearing begins with a stopped geolocator.
            CrossGeolocator.Current.StopListeningAsync().Wait();
            var app = Harness.Start();
            // The offline variable is set before the page is created, so its very first check
            // already sees no connection.
            if (offline)
                Environment.SetEnvironmentVariable("DEVICE_OFFLINE", "1");
            var page = new NewMenuPage();
            app.MainPage = page;
            // Offline, no alert comes, so the end of appearing is judged by the version label
            // gaining text; online, it is judged by the new-version alert.
            if (offline)
                Harness.WaitFor(() => page.FindByName<Label>("spnVersion").Text != "");
            else
                Harness.WaitFor(() => { lock (Shown.Alerts) return Shown.Alerts.Any(a => a.Message == NewVersion); });
            return page;
        }

        static int Count(string message)
        {
            // Counting rather than Any lets a test see that a second check ran.
            lock (Shown.Alerts) return Shown.Alerts.Count(a => a.Message == message);
        }

        static void TapVersion(NewMenuPage page)
        {
            var label = page.FindByName<Label>("spnVersion");
            // The tap recognizer is added to the label later, so it is awaited before its command
            // is run directly.
            Harness.WaitFor(() => label.GestureRecognizers.Count == 1);
            var tap = (TapGestureRecognizer)label.GestureRecognizers.Single();
            tap.Command.Execute(null);
        }

        static void TapTile(NewMenuPage page, string tab)
        {
            // Calls the page's handler directly, with the tile's tab name as the tapped parameter.
            page.OnTapGestureRecognizerTapped(null, new TappedEventArgs(tab));
        }

        [Fact]
        public void AppearingShowsVersionAndGpsAndOffersTheNewVersion()
        {
            var page = ShowMenu();

            Assert.Equal("Update 1.0", page.FindByName<Label>("spnVersion").Text);
            // Appearing leaves Settings.xml in storage, and the download page is opened after the
            // new-version alert.
            Assert.True(File.Exists(DependencyService.Get<StorageManager.IStorage>().StorageFile("", "Settings.xml")));
            Harness.WaitFor(() => Xamarin.Essentials.Opened.Addresses.Contains(DownloadPage));
            Harness.WaitFor(() => page.FindByName<Label>("spnGPSAccuracy").Text == "GPS Accuracy: 5 metres");
        }

        [Fact]
        public void AppearingOfflineStaysSilent()
        {
            ShowMenu(offline: true);

            // A fixed half-second pause lets any late alert arrive before asserting that there
            // were none.
            System.Threading.Thread.Sleep(500);
            lock (Shown.Alerts) Assert.Empty(Shown.Alerts);
        }

        [Fact]
        public void TappingTheVersionConfirmsAndChecksAgain()
        {
            var page = ShowMenu();

            TapVersion(page);

            Harness.WaitForAlert("Check for Update");
            // The confirmation alert comes first, then a second new-version alert, making two in
            // all.
            Harness.WaitFor(() => Count(NewVersion) == 2);
        }

        [Fact]
        public void TappingTheVersionOfflineSaysSo()
        {
            var page = ShowMenu(offline: true);

            TapVersion(page);

            Assert.Equal("No internet connection available", Harness.WaitForAlert("Check for Updates").Message);
        }

        [Fact]
        public void TappingTheVersionWithoutNewerVersionOffersDownloadAnyway()
        {
            var page = ShowMenu();
            string data = Path.Combine(Path.GetTempPath(), "cemetery-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // The served version 1.0.0 matches the installed 1.0, so no newer version exists.
            File.WriteAllText(Path.Combine(data, "Settings.xml"), "<root><application version=\"1.0.0\" /></root>");
            using var server = EdgeService.Server.Start(EdgeService.Server.FreePort(), data, data);
            Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", server.Url);
            try
            {
                TapVersion(page);

                Harness.WaitFor(() => Count("No new versions are available, download anyway") == 1);
            }
            finally
            {
                // Restores the harness server's URL even if the wait fails.
                Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", Harness.Server.Url);
            }
        }

        [Fact]
        public void TileWithoutLicenceIsUnavailable()
        {
            var page = ShowMenu();
            Harness.Preferences.setKey("MK", "true");

            TapTile(page, "Tab3");
            TapTile(page, "Tab5");

            Harness.WaitForAlert("Assets Program unavailable");
            Harness.WaitForAlert("Markets & Events Program unavailable");
            // Both tiles only raise an alert; no modal page is pushed for either.
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
        }

        [Fact]
        public void LoginWithRightPasswordOpensTheProductList()
        {
            var page = ShowMenu();
            Harness.Preferences.setKey("AS", "true");
            // This remembered inspector is preselected, and logging in overwrites it with the one
            // chosen.
            Harness.Preferences.setKey("LastInspector4", "Chris Dale");

            TapTile(page, "Tab3");

            var popup = Assert.IsType<PopupApp.InspectorLogin>(PopupNavigation.Instance.PopupStack.Single());
            // Tapping the tile has already fetched product AS's Controls.xml into storage.
            Assert.True(File.Exists(DependencyService.Get<StorageManager.IStorage>().StorageFile("AS", "Controls.xml")));
            Assert.Equal(new[] { "Alex Morgan", "Chris Dale" }, popup.pckInspector.Items);
            Assert.Equal("Chris Dale", popup.pckInspector.SelectedItem);
            popup.pckInspector.SelectedItem = "Alex Morgan";
            popup.txtPassword.Text = "secret";
            Harness.Click(popup.btnLogin);

            Assert.Equal("Alex Morgan", Harness.Preferences.getKey("LastInspector4"));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            var modal = Assert.IsType<NavigationPage>(Application.Current.MainPage.Navigation.ModalStack.Single());
            Assert.IsType<AssetItemsPage>(modal.CurrentPage);
        }

        [Fact]
        public void LoginWithWrongPasswordSaysInvalidAndCancelCloses()
        {
            var page = ShowMenu();
            Harness.Preferences.setKey("AS", "true");
            TapTile(page, "Tab3");
            var popup = (PopupApp.InspectorLogin)PopupNavigation.Instance.PopupStack.Single();
            popup.pckInspector.SelectedItem = "Alex Morgan";
            popup.txtPassword.Text = "wrong";

            Harness.Click(popup.btnLogin);
            // A wrong password keeps the popup open and shows the message instead of navigating.
            Assert.True(popup.lblMessage.IsVisible);
            Assert.Equal("Invalid Password", popup.lblMessage.Text);

            Harness.Click(popup.btnCancel);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
        }

        [Fact]
        public void EyeButtonTogglesPasswordHiding()
        {
            var page = ShowMenu();
            Harness.Preferences.setKey("AS", "true");
            TapTile(page, "Tab3");
            var popup = (PopupApp.InspectorLogin)PopupNavigation.Instance.PopupStack.Single();
            // The eye is the only ImageButton in the grid that holds the password entry;
            // SendClicked clicks it without a renderer.
            var eye = ((Grid)popup.txtPassword.Parent).Children.OfType<ImageButton>().Single();

            Assert.True(popup.txtPassword.IsPassword);
            ((IButtonController)eye).SendClicked();
            Assert.False(popup.txtPassword.IsPassword);
            ((IButtonController)eye).SendClicked();
            Assert.True(popup.txtPassword.IsPassword);
        }

        [Fact]
        public void ProductWithoutPasswordsOpensItsListDirectly()
        {
            var page = ShowMenu();
            string data = Path.Combine(Path.GetTempPath(), "cemetery-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "4"));
            string controls = File.ReadAllText(Path.Combine(EdgeService.Server.DefaultDataFolder, "4", "Controls.xml"));
            // The lazy .*? removes each Password element separately; with none left, the tile
            // skips the login popup and opens the list.
            File.WriteAllText(Path.Combine(data, "4", "Controls.xml"), System.Text.RegularExpressions.Regex.Replace(controls, "<Password>.*?</Password>", ""));
            using var server = EdgeService.Server.Start(EdgeService.Server.FreePort(), data, data);
            Harness.Preferences.setKey("AS", "true");
            Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", server.Url);
            try
            {
                TapTile(page, "Tab3");
            }
            finally
            {
                Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", Harness.Server.Url);
            }

            Assert.Empty(PopupNavigation.Instance.PopupStack);
            var modal = Assert.IsType<NavigationPage>(Application.Current.MainPage.Navigation.ModalStack.Single());
            Assert.IsType<AssetItemsPage>(modal.CurrentPage);
        }
    }
}
