/*
 * Tests the About page by reading and driving its named controls. Each test starts from
 * Harness.Start, so it gets a new storage root and empty alert and address records. Open sets the
 * page straight as MainPage, while the first test reaches it through the menu's About tap.
 * TapTitle runs the title's only tap command to show the debug panel, which the storage and reset
 * tests need before they use its editors and buttons. Results that may come after a tap or click
 * are polled with Harness.WaitFor or WaitForAlert.
 */
using System.IO;
using System.Linq;
using Cemetery.Models;
using Cemetery.Views;
using StorageManager;
using Xamarin.Forms;
using Xunit;

namespace Cemetery.Tests
{
    public class AboutTests
    {
        /// <summary>
        /// Starts the app, then shows About as the menu's page would.
        /// </summary>
        static AboutPage Open()
        {
            var app = Harness.Start();
            var page = new AboutPage();
            app.MainPage = page;
            return page;
        }

        /// <summary>
        /// Single throws unless AppLabel holds exactly one recognizer, so adding another gesture to
        /// the title breaks every test that opens the debug panel.
        /// </summary>
        static void TapTitle(AboutPage page)
        {
            ((TapGestureRecognizer)page.FindByName<Label>("AppLabel").GestureRecognizers.Single()).Command.Execute(null);
        }

        [Fact]
        public void MenuOpensAboutWithVersionAndSerial()
        {
            var app = Harness.Start();
            var menu = new NewMenuPage();
            app.MainPage = menu;
            var about = menu.FindByName<Label>("spnAbout");
            // The recognizer is waited for rather than read at once, and the index 0 below relies
            // on the count being exactly one.
            Harness.WaitFor(() => about.GestureRecognizers.Count == 1);
            ((TapGestureRecognizer)about.GestureRecognizers[0]).Command.Execute(null);

            Harness.WaitFor(() => menu.Navigation.ModalStack.Count == 1);
            // The menu's tap is expected to push About modally inside a NavigationPage, so the
            // page is taken from that wrapper's CurrentPage.
            var page = Assert.IsType<AboutPage>(((NavigationPage)menu.Navigation.ModalStack[0]).CurrentPage);
            Assert.Equal("1.0", page.FindByName<Span>("spnVersion").Text);
            Assert.Equal(Harness.Preferences.getKey("SERIAL_NUMBER"), page.FindByName<Span>("SerialNumber").Text);
        }

        [Fact]
        public void GpsMethodIsStoredAndShownAgain()
        {
            var page = Open();

            page.FindByName<Picker>("GPSMethod").SelectedIndex = 4;

            // The stored value is one less than the picker index: index 4 is kept as "3", and a
            // fresh AboutPage maps "3" back to index 4.
            Assert.Equal("3", Harness.Preferences.getKey("GPSMethod"));
            Assert.Equal(4, new AboutPage().FindByName<Picker>("GPSMethod").SelectedIndex);
        }

        [Fact]
        public void TappingTheTitleShowsTheDebugPanel()
        {
            var page = Open();
            var storage = DependencyService.Get<IStorage>();
            // The file is written before the tap so that txtXml can be checked against this exact
            // text.
            File.WriteAllText(storage.StorageFile(), "<Items />");

            TapTitle(page);

            var info = page.FindByName<Editor>("InfoLabel");
            Assert.True(info.IsVisible);
            Assert.StartsWith("Storage File: " + storage.StorageFile(), info.Text);
            Assert.Contains(storage.sdcardDiag(), info.Text);
            Assert.Equal("<Items />", page.FindByName<Editor>("txtXml").Text);
        }

        [Fact]
        public void ResetDataRemovesEveryProductsFilesAndTellsTheLists()
        {
            var page = Open();
            var storage = DependencyService.Get<IStorage>();
            var products = new[] { Products.Allotments, Products.Cemetery, Products.Playgrounds, Products.AssetManagement, Products.Epitaph };
            foreach (var product in products)
            {
                File.WriteAllText(storage.GetExternalPictureDirectory((int)product) + "photo.jpg", "jpg");
                File.WriteAllText(storage.StorageFile((int)product), "<Items />");
            }
            bool sent = false;
            // The flag turns true once the page sends ResetData, and the test waits for it before
            // the other checks.
            MessagingCenter.Subscribe<AboutPage, Item>(this, "ResetData", (sender, item) => sent = true);
            TapTitle(page);

            Harness.Click(page.FindByName<Button>("ResetData"));

            Harness.WaitFor(() => sent);
            MessagingCenter.Unsubscribe<AboutPage, Item>(this, "ResetData");
            Assert.Equal("Reset and Remove all Data?", Harness.WaitForAlert("Confirm").Message);
            // The directory holding each product's storage file must be gone, not just emptied.
            foreach (var product in products)
                Assert.False(Directory.Exists(Path.GetDirectoryName(storage.StorageFile((int)product))));
        }

        [Fact]
        public void ResetSerialClearsTheRegistration()
        {
            var page = Open();
            // These values are set first so the checks below see them cleared to empty strings.
            Harness.Preferences.setKey("PRODUCT_KEY", "ABCD-EFGH-JKLM");
            Harness.Preferences.setKey("PRODUCT_INTERNET_ACTIVATED", "true");
            TapTitle(page);

            Harness.Click(page.FindByName<Button>("ResetSerial"));

            Harness.WaitForAlert("Serial Reset");
            Assert.Equal("", Harness.Preferences.getKey("SERIAL_NUMBER"));
            Assert.Equal("", Harness.Preferences.getKey("PRODUCT_KEY"));
            Assert.Equal("", Harness.Preferences.getKey("PRODUCT_INTERNET_ACTIVATED"));
        }

        [Fact]
        public void WebsiteLinkOpensItsAddress()
        {
            var page = Open();
            // The website link is the one span with a tap recognizer among the spans of labels
            // sharing AppLabel's layout; Single throws if none or several have one.
            var link = ((StackLayout)page.FindByName<Label>("AppLabel").Parent).Children.OfType<Label>()
                .SelectMany(l => l.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                .Single(s => s.GestureRecognizers.Count > 0);
            var tap = (TapGestureRecognizer)link.GestureRecognizers.Single();

            tap.Command.Execute(tap.CommandParameter);

            // Read under the lock on Addresses, as Opened asks of its readers.
            lock (Xamarin.Essentials.Opened.Addresses)
                Assert.Contains("https://www.northwind-software.example", Xamarin.Essentials.Opened.Addresses);
        }
    }
}
