/*
 * Exercises the IStorage service resolved through DependencyService against real files under the
 * external storage root: where product files land, what goes into the upload zip, how
 * CheckNewVersion compares Settings.xml with the app version, and the SD card diagnostic text.
 * Each test calls Harness.Start() first, and some use Webservice to fetch data before checking
 * storage.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cemetery.Services;
using StorageManager;
using Xamarin.Forms;
using Xunit;

namespace Cemetery.Tests
{
    public class StorageTests
    {
        static IStorage Storage => DependencyService.Get<IStorage>();

        /// <summary>
        /// Root is the app's files folder under the EXTERNAL_STORAGE variable and ends with a
        /// slash, so the expected paths below are built by plain concatenation.
        /// </summary>
        static string Root => Path.Combine(Environment.GetEnvironmentVariable("EXTERNAL_STORAGE"), "Android/data/com.cemetery.inspect/files/");

        [Fact]
        public void FilesLandUnderExternalStoragePerProduct()
        {
            Harness.Start();

            Assert.True(Storage.SaveFile(4, 1, "<Items />"));
            Assert.True(Storage.SaveFile(4, 2, "<root><control><id>1</id></control></root>"));

            // Product 4 maps to the AS folder, and picture directories are created when asked for,
            // as product 1's Allotment/Pictures path shows.
            Assert.Equal(Root + "AS/Storage.xml", Storage.StorageFile(4));
            Assert.Equal("<Items />", File.ReadAllText(Root + "AS/Storage.xml"));
            Assert.Equal("1", (string)Storage.GetControlsFile(4).Root.Element("control").Element("id"));
            Assert.Equal(Root + "Allotment/Pictures/", Storage.GetExternalPictureDirectory(1));
            Assert.True(Directory.Exists(Root + "Allotment/Pictures/"));
        }

        [Fact]
        public async Task UploadZipHoldsNewInspectionsWithPicturesWithoutInterments()
        {
            Harness.Start();
            await new Webservice().AsyncDownloadSites(6);
            string picture = Path.Combine(Storage.GetExternalPictureDirectory(6), "IMG_1.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            var file = XDocument.Load(Storage.StorageFile(6));
            var items = file.Root.Elements("Item").ToList();
            // Item 0 becomes a new inspection with one picture; item 1 is inspected but already
            // marked uploaded, so only item 0 and its image should reach the zip, with no
            // Interments element.
            items[0].Element("InspectionDate").Value = "2024-05-01 10:00:00";
            items[0].Add(new XElement("Image1", picture));
            items[1].Element("InspectionDate").Value = "2024-05-01 10:05:00";
            items[1].SetAttributeValue("uploaded", "1");
            file.Save(Storage.StorageFile(6));

            await Storage.AsyncUploadData(6);

            using var zip = new ZipArchive(new MemoryStream(Storage.ZippedFile()));
            Assert.Equal(new[] { "IMG_1.jpg", "Storage.xml" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            var sent = XDocument.Load(zip.GetEntry("Storage.xml").Open()).Root;
            Assert.Equal((string)items[0].Attribute("Id"), (string)Assert.Single(sent.Elements("Item")).Attribute("Id"));
            Assert.Empty(sent.Descendants("Interments"));
        }

        [Fact]
        public void CheckNewVersionComparesSettingsWithTheApp()
        {
            Harness.Start();
            string version = new Licencing().GetAppVersion();
            string settings = Storage.StorageFile("", "Settings.xml");

            // Before any Settings.xml exists the check reports no new version and leaves an error;
            // after GetSettings the stored version differs, and once it matches again the error is
            // cleared.
            Assert.False(Storage.CheckNewVersion(1, version, ""));
            Assert.NotEqual("", Storage.LastError());

            new Webservice().GetSettings();
            Assert.NotEqual(version, (string)XDocument.Load(settings).Root.Element("application").Attribute("version"));
            Assert.True(Storage.CheckNewVersion(1, version, ""));

            new XDocument(new XElement("root", new XElement("application", new XAttribute("version", version)))).Save(settings);
            Assert.False(Storage.CheckNewVersion(1, version, ""));
            Assert.Equal("", Storage.LastError());
        }

        [Fact]
        public void SdCardReportWithoutACard()
        {
            Harness.Start();

            Storage.GetExternalStorageDirectory();

            // With no card mounted, the diagnostic explains what was searched for.
            Assert.StartsWith("(No external SD card found", Storage.sdcardDiag());
            Assert.Contains("Looked for a vfat/exfat mount", Storage.sdcardDiag());
        }
    }
}
