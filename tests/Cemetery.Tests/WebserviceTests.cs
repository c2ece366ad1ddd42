/*
 * Checks Webservice results against what ends up in storage and preferences: download failures
 * return numeric codes with a LastError message, an unanswered upload leaves items unmarked, and
 * GetSettings saves Settings.xml, resets the feature flags and writes to Log.txt.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cemetery.Services;
using StorageManager;
using Xamarin.Forms;
using Xunit;

namespace Cemetery.Tests
{
    public class WebserviceTests
    {
        static IStorage Storage => DependencyService.Get<IStorage>();

        [Fact]
        public async Task DownloadErrors()
        {
            Harness.Start();
            var web = new Webservice();

            // Product 5 yields 0 and writes no storage file; with DEVICE_OFFLINE set, the download
            // for product 1 returns 4 instead.
            Assert.Equal(0, await web.AsyncDownloadSites(5));
            Assert.False(File.Exists(Storage.StorageFile(5)));

            Environment.SetEnvironmentVariable("DEVICE_OFFLINE", "1");
            Assert.Equal(4, await web.AsyncDownloadSites(1));
            Assert.Equal("No internet connection available.", web.LastError);
        }

        [Fact]
        public async Task UploadWithoutAnswerReturns3()
        {
            Harness.Start();
            await new Webservice().AsyncDownloadSites(1);
            await Inspect();
            string url = Environment.GetEnvironmentVariable("CEMETERY_WEBSERVICE_URL");
            // Pointing the service at a free local port means no server answers, giving code 3;
            // the previous URL is restored in finally so later tests still reach the service.
            Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", "http://127.0.0.1:" + EdgeService.Server.FreePort() + "/");
            try
            {
                var web = new Webservice();
                Assert.Equal(3, await web.AsyncUploadSites(1));
                Assert.Equal("Upload unavailable, please try again later.", web.LastError);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", url);
            }
            // A failed upload must not set the uploaded attribute on any item.
            Assert.DoesNotContain(XDocument.Load(Storage.StorageFile(1)).Root.Elements("Item"), i => i.Attribute("uploaded") != null);
        }

        [Fact]
        public void GetSettingsSavesSettingsAndStoresFlags()
        {
            Harness.Start();
            Harness.Preferences.setKey("AL", "true");

            Assert.True(new Webservice().GetSettings());

            var settings = XDocument.Load(Storage.StorageFile("", "Settings.xml")).Root;
            Assert.Null(settings.Element("device"));
            Assert.NotNull(settings.Element("application").Attribute("version"));
            // AL was set to true above, so this shows GetSettings overwrites every listed flag
            // with false.
            Assert.All(new[] { "AL", "CM", "PL", "AS", "MK", "EP" }, key => Assert.Equal("false", Harness.Preferences.getKey(key)));
            string log = File.ReadAllText(Path.Combine(Storage.GetExternalStorageDirectory(), "Log.txt"));
            Assert.Contains("SOAP Prepared", log);
            Assert.Contains("Downloaded Settings.xml", log);
        }

        // The inspection page's save: the first allotment gets an inspection date.
        static async Task Inspect()
        {
            var store = new AllotmentDataStore();
            var item = (await store.GetItemsAsync(true)).First();
            // Giving the item an inspection date gives the upload something to send.
            item.InspectionDate = DateTime.Now;
            await store.AddItemAsync(item);
        }
    }
}
