/*
 * Drives the registration page from a fresh start: each test calls Harness.Start(), takes the
 * Serial page shown as MainPage, finds its controls by name and checks the serial, stored key,
 * validation result and key mask.
 */
using System.Threading;
using Cemetery.Views;
using Xamarin.Forms;
using Xunit;

namespace Cemetery.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsRegistrationWithStoredSerial()
        {
            var app = Harness.Start();

            var page = Assert.IsType<Serial>(app.MainPage);
            string serial = page.FindByName<Label>("lblSerial").Text;
            // The eleventh character (index 10) of the shown serial must be H, and the same string
            // must be stored under SERIAL_NUMBER.
            Assert.Equal("H", serial.Substring(10, 1));
            Assert.Equal(serial, Harness.Preferences.getKey("SERIAL_NUMBER"));
        }

        [Fact]
        public void ValidateStoresKeyAndIsRefusedByTheLicenceServer()
        {
            var page = (Serial)Harness.Start().MainPage;
            page.FindByName<Entry>("txtProductKey").Text = "ABCD-EFGH-JKLM";

            Harness.Click(page.FindByName<Button>("btnValidate"));

            // Validation finishes asynchronously, so the test waits for lblInValid; the key is
            // stored anyway, yet the app stays unregistered on the Serial page.
            Harness.WaitFor(() => page.FindByName<Label>("lblInValid").IsVisible);
            Assert.Equal("ABCD-EFGH-JKLM", Harness.Preferences.getKey("PRODUCT_KEY"));
            Assert.False(new Cemetery.Services.Licencing().IsRegistered);
            Assert.IsType<Serial>(Application.Current.MainPage);
        }

        [Fact]
        public void ValidateWithEmptyKeyShowsInvalid()
        {
            var page = (Serial)Harness.Start().MainPage;

            Harness.Click(page.FindByName<Button>("btnValidate"));

            Assert.True(page.FindByName<Label>("lblInValid").IsVisible);
        }

        [Fact]
        public void KeyEntryKeepsItsMask()
        {
            var page = (Serial)Harness.Start().MainPage;
            var entry = page.FindByName<Entry>("txtProductKey");

            entry.Text = "ABCDE";

            // A dash is inserted after the fourth character as text is set, so ABCDE becomes
            // ABCD-E.
            Assert.Equal("ABCD-E", entry.Text);
        }
    }
}
