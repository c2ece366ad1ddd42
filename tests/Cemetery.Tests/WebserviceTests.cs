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

        [Theory]
        [InlineData(1, 4, "Plot 1")]
        [InlineData(3, 4, null)]
        [InlineData(4, 4, null)]
        [InlineData(6, 4, null)]
        public async Task DownloadSitesSavesItemsAndControls(int product, int items, string first)
        {
            Harness.Start();
            var web = new Webservice();

            Assert.Equal(1, await web.AsyncDownloadSites(product));

            var sites = XDocument.Load(Storage.StorageFile(product)).Root;
            Assert.Equal("Items", sites.Name.LocalName);
            Assert.Equal(items, sites.Elements("Item").Count());
            Assert.All(sites.Elements("Item"), i => Assert.Equal("0001-01-01 00:00:00", (string)i.Element("InspectionDate")));
            if (first != null)
                Assert.Equal(first, (string)sites.Element("Item").Element("Name"));
            Assert.NotEmpty(Storage.GetControlsFile(product).Root.Elements("control"));
        }

        [Fact]
        public async Task DownloadEpitaphMergesInterments()
        {
            Harness.Start();

            await new Webservice().AsyncDownloadSites(6);

            var plot = XDocument.Load(Storage.StorageFile(6)).Root.Elements("Item").Single(i => (string)i.Element("PT_NO") == "A-012");
            Assert.Equal(2, plot.Element("Interments").Elements("Interment").Count());
        }

        [Fact]
        public async Task DownloadErrors()
        {
            Harness.Start();
            var web = new Webservice();

            Assert.Equal(0, await web.AsyncDownloadSites(5));
            Assert.False(File.Exists(Storage.StorageFile(5)));

            Environment.SetEnvironmentVariable("DEVICE_OFFLINE", "1");
            Assert.Equal(4, await web.AsyncDownloadSites(1));
            Assert.Equal("No internet connection available.", web.LastError);
        }

        [Fact]
        public async Task UploadSendsInspectedItemsAndMarksThem()
        {
            Harness.Start();
            await new Webservice().AsyncDownloadSites(1);
            await Inspect();
            var start = DateTime.UtcNow.AddSeconds(-1);
            var web = new Webservice();

            Assert.Equal(1, await web.AsyncUploadSites(1));

            Assert.Equal("1", web.LastError);
            Assert.Contains(Directory.GetFiles(Harness.Server.UploadsFolder, "*_1_temp.zip"), f => File.GetLastWriteTimeUtc(f) >= start);
            var sent = XDocument.Load(Storage.StorageFile(1)).Root.Elements("Item").Where(i => (string)i.Attribute("uploaded") == "1");
            Assert.Equal("Plot 1", (string)Assert.Single(sent).Element("Name"));

            // Every inspected item is now uploaded: the next upload has nothing to send.
            Assert.Equal(2, await web.AsyncUploadSites(1));
            Assert.Equal("There are no items to Upload.", web.LastError);
        }

        [Fact]
        public async Task UploadWithoutAnswerReturns3()
        {
            Harness.Start();
            await new Webservice().AsyncDownloadSites(1);
            await Inspect();
            string url = Environment.GetEnvironmentVariable("CEMETERY_WEBSERVICE_URL");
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
            item.InspectionDate = DateTime.Now;
            await store.AddItemAsync(item);
        }
    }
}
