/*
 * Drives the Epitaph plot list and its inspection page inside the running app, then checks what
 * they display, what they write to the XML storage file and which alerts they raise. Downloaded
 * makes a list page the main page, fires its DOWNLOAD toolbar item and waits for both the success
 * alert and four rows. Open then selects one row and waits until the modal inspection page has
 * loaded that plot. Most assertions read the file back through Stored, so the file on disk is the
 * state shared between the UI actions and the checks. Toolbar items are fired by their trimmed
 * text, so renaming one breaks every test that taps it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cemetery.Models;
using Cemetery.ViewModels;
using Cemetery.Views;
using PopupApp;
using Rg.Plugins.Popup.Services;
using StorageManager;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cemetery.Tests
{
    /// <summary>
    /// Epitaph: the plot list (EpitaphItemsPage) with plots downloaded from the web service stand-in,
    /// and the inspection page (EpitaphNewItemPage) opened from it.
    /// </summary>
    public class EpitaphTests
    {
        /// <summary>
        /// Resolved through DependencyService on every use rather than cached, so it follows the
        /// IStorage registered by the latest Harness.Start.
        /// </summary>
        static string StorageFile => DependencyService.Get<IStorage>().StorageFile(6);

        /// <summary>
        /// Single throws when the plot number is missing or appears twice, so a download that drops
        /// or duplicates a plot fails here; the two-cemetery test filters with Where instead
        /// because it expects two matches.
        /// </summary>
        static XElement Stored(string ptNo) => XDocument.Load(StorageFile).Root.Elements("Item").Single(i => (string)i.Element("PT_NO") == ptNo);

        /// <summary>
        /// Text is trimmed before comparing, and Single throws if no toolbar item, or more than
        /// one, has that text; Activate fires the item as a tap would.
        /// </summary>
        static void Tool(Page page, string text) => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text.Trim() == text)).Activate();

        /// <summary>
        /// Searches only the direct children of the grid named controlGrid, so a button nested
        /// inside another layout is not found.
        /// </summary>
        static Button Button(EpitaphNewItemPage page, string text) => page.FindByName<Grid>("controlGrid").Children.OfType<Button>().Single(b => b.Text == text);

        static Picker Picker(EpitaphNewItemPage page, string name) => page.FindByName<Picker>(name);

        /// <summary>The list as the program shows it once registered, after its download action.</summary>
        static EpitaphItemsPage Downloaded()
        {
            var app = Harness.Start();
            var list = new EpitaphItemsPage();
            app.MainPage = list;
            Tool(list, "DOWNLOAD");
            // The alert alone does not show that the rows have reached Items, so the count of four
            // is awaited as a separate step.
            Harness.WaitFor(() => { lock (Shown.Alerts) return Shown.Alerts.Any(a => a.Message == "Sites data downloaded successfully"); });
            Harness.WaitFor(() => Items(list).Count == 4);
            return list;
        }

        /// <summary>
        /// The filter picker narrows this collection, so it holds the visible rows rather than
        /// every stored plot.
        /// </summary>
        static MvvmHelpers.ObservableRangeCollection<EpitaphItem> Items(EpitaphItemsPage list) => ((EpitaphItemsViewModel)list.BindingContext).Items;

        /// <summary>Selects a plot in the list and waits for its inspection page to load it.</summary>
        static EpitaphNewItemPage Open(EpitaphItemsPage list, string ptNo)
        {
            // Setting SelectedItem is what opens the inspection page; the page is pushed modally
            // inside a NavigationPage, which is why it is taken from that wrapper's CurrentPage.
            list.FindByName<ListView>("ItemsListView").SelectedItem = Items(list).Single(i => i.PT_NO == ptNo);
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 1);
            var page = (EpitaphNewItemPage)((NavigationPage)list.Navigation.ModalStack[0]).CurrentPage;
            // The grid's background leaving Color.Default is taken as the sign that the plot has
            // been loaded; reading the page earlier can see an unfilled record.
            Harness.WaitFor(() => page.FindByName<Grid>("controlGrid").BackgroundColor != Color.Default);
            return page;
        }

        // List

        [Fact]
        public void DownloadShowsOneRowPerPlotWithItsIntermentsMerged()
        {
            var list = Downloaded();

            // One row per plot in plot-number order, each DisplayName being the plot number
            // followed by a name.
            Assert.Equal(new[] { "A-007 Brenton", "A-012 Hollis", "C-003 Ashby", "C-010 Quill" }, Items(list).Select(i => i.DisplayName));
            // A-012's two interments must end up, in this order, inside one stored Item rather
            // than forming two rows.
            Assert.Equal(new[] { "1962/118", "1975/067" }, Stored("A-012").Element("Interments").Elements("Interment").Select(i => (string)i.Element("Intermentno")));
            Assert.False(list.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadKeepsTheSamePlotNumberInTwoCemeteriesApart()
        {
            Harness.Start();
            string data = Path.Combine(Path.GetTempPath(), "cemetery-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "6"));
            // In a private copy of folder 6's Sites.xml, plot C-003 is renamed A-012, so the same
            // plot number now occurs in both cemeteries.
            File.WriteAllText(Path.Combine(data, "6", "Sites.xml"), File.ReadAllText(Path.Combine(EdgeService.Server.DefaultDataFolder, "6", "Sites.xml")).Replace("C-003", "A-012"));
            // The harness URL is kept here and restored in finally, so later tests still reach the
            // harness server.
            string url = Environment.GetEnvironmentVariable("CEMETERY_WEBSERVICE_URL");
            using (var server = EdgeService.Server.Start(EdgeService.Server.FreePort(), data))
            {
                Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", server.Url);
                try { Assert.Equal(1, await new Cemetery.Services.Webservice().AsyncDownloadSites(6)); }
                finally { Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", url); }
            }

            // The two A-012 items must stay separate, told apart only by their Cemetery element;
            // the first keeps its two interments and the renamed plot keeps its single one.
            var plots = XDocument.Load(StorageFile).Root.Elements("Item").Where(i => (string)i.Element("PT_NO") == "A-012").ToList();
            Assert.Equal(new[] { "Northfield Cemetery", "St Mary's Churchyard" }, plots.Select(i => (string)i.Element("Cemetery")));
            Assert.Equal(new[] { 2, 1 }, plots.Select(i => i.Element("Interments").Elements().Count()));
        }

        [Fact]
        public void FilterShowsTheChosenCemeteryOnly()
        {
            var list = Downloaded();
            var filter = list.FindByName<Picker>("FilterPicker");
            // The filter appears only when there are plots; EmptyMessageShownWithoutPlots checks
            // that it is hidden without any.
            Assert.True(filter.IsVisible);

            filter.SelectedItem = "St Mary's Churchyard";

            // Filtering takes effect as soon as SelectedItem is set, so no wait comes before this
            // check.
            Assert.Equal(new[] { "C-003", "C-010" }, Items(list).Select(i => i.PT_NO));
        }

        [Fact]
        public void UploadAfterAnInspectionMarksItUploaded()
        {
            var list = Downloaded();
            var page = Open(list, "A-007");
            Tool(page, "SAVE");
            // Waiting for the modal stack to empty makes sure the save has finished before UPLOAD
            // is tapped.
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);

            Tool(list, "UPLOAD");

            Assert.Equal("1 items uploaded to the server successfully", Harness.WaitForAlert("Upload Data").Message);
            // Only the saved plot is uploaded and marked uploaded="1"; the untouched A-012 has no
            // attribute at all rather than "0".
            Assert.Equal("1", (string)Stored("A-007").Attribute("uploaded"));
            Assert.Null(Stored("A-012").Attribute("uploaded"));
            // The row's Uploaded flag is awaited rather than asserted, because the row may refresh
            // after the alert appears.
            Harness.WaitFor(() => Items(list).Single(i => i.PT_NO == "A-007").Uploaded);
        }

        [Fact]
        public void ResetDeletesThePlots()
        {
            var list = Downloaded();

            Tool(list, "RESET");

            Harness.WaitFor(() => Items(list).Count == 0);
            // RESET deletes the storage file itself, not just the items inside it.
            Assert.False(File.Exists(StorageFile));
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public void EmptyMessageShownWithoutPlots()
        {
            var app = Harness.Start();
            var list = new EpitaphItemsPage();
            app.MainPage = list;

            Assert.Empty(Items(list));
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);
            Assert.False(list.FindByName<Picker>("FilterPicker").IsVisible);
        }

        // Inspection page

        [Fact]
        public void OpeningAPlotShowsItsRecord()
        {
            var page = Open(Downloaded(), "C-003");

            Assert.Equal("C-003", page.Item.PT_NO);
            // The cemetery picker is preselected from the plot's record; the other pickers are
            // checked only for their choices, and Action only for how many it offers.
            Assert.Equal("St Mary's Churchyard", Picker(page, "Cemetery").SelectedItem);
            Assert.Equal(new[] { "Granite", "Marble", "Sandstone" }, Picker(page, "PrimaryMaterial").Items);
            Assert.Equal(new[] { "Alex Morgan", "Pat Ellis" }, Picker(page, "Inspector").Items);
            Assert.Equal(3, Picker(page, "Action").Items.Count);
        }

        [Fact]
        public void DeceasedPopupListsThePlotsInterments()
        {
            var page = Open(Downloaded(), "A-012");
            // A popup beneath shows whether closing one pops more than itself.
            var beneath = new Rg.Plugins.Popup.Pages.PopupPage();
            PopupNavigation.Instance.PushAsync(beneath);

            Harness.Click(Button(page, "Deceased"));

            // The newly shown popup is the topmost entry on the Rg popup stack, above the test's
            // own popup.
            var popup = Assert.IsType<EpitaphPopupView>(PopupNavigation.Instance.PopupStack.Last());
            Assert.Equal(new[] { "Edith Mary Hollis", "Frederick George Hollis" }, popup.ItemsListView.ItemsSource.Cast<EpitaphInterment>().Select(i => i.DisplayName));
            // popup is the instance from the first opening, so cancelling it again after reopening
            // relies on the page reusing one popup; the final check proves that each cancel popped
            // only that popup.
            Harness.Click(popup.btnCancel);
            Harness.Click(Button(page, "Deceased"));
            Harness.Click(popup.btnCancel);
            Assert.Same(beneath, PopupNavigation.Instance.PopupStack.Single());
        }

        [Fact]
        public void FailureForceAndCommentPopupsCopyBackOnlyOnSave()
        {
            var page = Open(Downloaded(), "A-007");
            // A popup beneath shows whether closing one pops more than itself.
            var beneath = new Rg.Plugins.Popup.Pages.PopupPage();
            PopupNavigation.Instance.PushAsync(beneath);

            Harness.Click(Button(page, "Failure Force"));
            // ff and com are captured at the first opening and reused after reopening, which
            // relies on the page showing the same popup instance each time.
            var ff = (EpitaphPopupFF)PopupNavigation.Instance.PopupStack.Last();
            ff.FailureForce.Text = "30";
            Harness.Click(ff.btnCancel);
            // The ?? treats an unset Text and an empty one alike; either way, Cancel copied
            // nothing back.
            Assert.Equal("", page.FindByName<Entry>("FailureForce").Text ?? "");
            Harness.Click(Button(page, "Failure Force"));
            ff.FailureForce.Text = "45";
            Harness.Click(ff.btnSave);

            Harness.Click(Button(page, "Comment"));
            var com = (EpitaphPopupCom)PopupNavigation.Instance.PopupStack.Last();
            Harness.Click(com.btnCancel);
            Harness.Click(Button(page, "Comment"));
            com.Comment.Text = "Leaning headstone";
            Harness.Click(com.btnSave);

            // Both values reach the item only through the Save buttons; the cancelled 30 never
            // appears.
            Assert.Equal("45", page.Item.FailureForce);
            Assert.Equal("Leaning headstone", page.Item.Comment);
            Assert.Same(beneath, PopupNavigation.Instance.PopupStack.Single());
        }

        [Fact]
        public void MapOpensTheCemeterysAddressWithThePlotOnlyWhenItIsHttp()
        {
            var list = Downloaded();
            var page = Open(list, "A-007");

            Harness.Click(Button(page, "Map"));

            // The cemetery's map address from its controls has the plot number appended as plotid.
            lock (Xamarin.Essentials.Opened.Addresses)
                Assert.Equal("https://maps.council.example/burials?site=1&plotid=A-007", Xamarin.Essentials.Opened.Addresses.Single());

            string controls = DependencyService.Get<IStorage>().StorageFile("EP", "Controls.xml");
            File.WriteAllText(controls, File.ReadAllText(controls).Replace("https://maps.council.example/burials?site=2", "maps.council.example/burials?site=2"));
            // CANCEL closes the page first, because Open waits for a modal stack of exactly one.
            Tool(page, "CANCEL");
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);
            Harness.Click(Button(Open(list, "C-003"), "Map"));

            lock (Xamarin.Essentials.Opened.Addresses)
                Assert.Single(Xamarin.Essentials.Opened.Addresses);
        }

        [Fact]
        public void PhotosAddAndDelete()
        {
            var page = Open(Downloaded(), "A-007");

            Harness.Click(page.FindByName<Button>("Image1PhotoAdd"));

            Harness.WaitFor(() => !string.IsNullOrEmpty(page.Item.Image1));
            Assert.True(File.Exists(page.Item.Image1));
            Assert.StartsWith(DependencyService.Get<IStorage>().GetExternalPictureDirectory(6), page.Item.Image1);
            Assert.True(page.FindByName<Button>("Image1PhotoDelete").IsVisible);
            // Filling slot 1 reveals its delete button and the add button of slot 2.
            Assert.True(page.FindByName<Button>("Image2PhotoAdd").IsVisible);

            Harness.Click(page.FindByName<Button>("Image1PhotoDelete"));

            // Deleting sets Image1 to an empty string rather than null, and brings back slot 1's
            // add button.
            Assert.Equal("", page.Item.Image1);
            Assert.True(page.FindByName<Button>("Image1PhotoAdd").IsVisible);
        }

        [Fact]
        public void CopyGpsPutsTheCurrentPositionIntoTheSavedOne()
        {
            var page = Open(Downloaded(), "A-007");
            // The current position arrives asynchronously; copying before CurrentLat is filled
            // would copy empty values.
            Harness.WaitFor(() => !string.IsNullOrEmpty(page.FindByName<Label>("CurrentLat").Text));

            Harness.Click(Button(page, "\uf0a9"));

            Assert.Equal("52.6309", page.FindByName<Label>("SavedLat").Text);
            Assert.Equal("-1.1398", page.FindByName<Label>("SavedLong").Text);
        }

        [Fact]
        public void SaveWritesTheRecordIntoStorage()
        {
            var list = Downloaded();
            var page = Open(list, "A-012");
            Picker(page, "Inspector").SelectedItem = "Pat Ellis";
            Picker(page, "PrimaryMaterial").SelectedItem = "Marble";
            Picker(page, "RiskCategory").SelectedItem = "2 Medium";
            Picker(page, "Action").SelectedItem = "Lay flat";

            Tool(page, "SAVE");

            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);
            var stored = Stored("A-012");
            Assert.Equal("Pat Ellis", (string)stored.Element("Inspector"));
            Assert.Equal("Marble", (string)stored.Element("PrimaryMaterial"));
            // Marble is second in the material list Granite, Marble, Sandstone, and its stored id
            // is 2; "2 Medium" is stored as just its leading 2.
            Assert.Equal("2", (string)stored.Element("PrimaryMaterialId"));
            Assert.Equal("2", (string)stored.Element("RiskCategory"));
            Assert.Equal("Lay flat", (string)stored.Element("Action"));
            Assert.Equal(DateTime.Today, DateTime.Parse((string)stored.Element("InspectionDate")).Date);
            Assert.Equal(2, stored.Element("Interments").Elements().Count());
            // Saving remembers the inspector under a preference key ending in the same 6 passed to
            // StorageFile.
            Assert.Equal("Pat Ellis", Harness.Preferences.getKey("LastInspector6"));
        }

        [Fact]
        public void NextAndPrevMoveOverThePlots()
        {
            var list = Downloaded();
            var doc = XDocument.Load(StorageFile);
            // The risk is changed in storage after the download and before opening, so the value
            // shown after NEXT proves that the page reloads the plot from the file.
            doc.Root.Elements("Item").Single(i => (string)i.Element("PT_NO") == "A-012").SetElementValue("RiskCategory", "1");
            doc.Save(StorageFile);
            var page = Open(list, "A-007");
            Picker(page, "RiskCategory").SelectedItem = "3 Low";

            Tool(page, "NEXT");

            Harness.WaitFor(() => page.Item.PT_NO == "A-012");
            // The stored "1" is shown as the picker's full text, "1 High".
            Assert.Equal("1 High", Picker(page, "RiskCategory").SelectedItem);
            Assert.IsType<EpitaphItemDetailViewModel>(page.BindingContext);
            // NEXT first saved A-007 with the leading 3 of "3 Low", and the same page kept the
            // same view model type.
            Assert.Equal("3", (string)Stored("A-007").Element("RiskCategory"));

            Tool(page, "PREV");

            Harness.WaitFor(() => page.Item.PT_NO == "A-007");
            Assert.Equal("3 Low", Picker(page, "RiskCategory").SelectedItem);
            // A-012 was only visited, so its InspectionDate still starts with year 0001, as in
            // DateTime.MinValue; PREV does not save an untouched plot, yet A-007 shows its saved
            // risk again.
            Assert.StartsWith("0001", (string)Stored("A-012").Element("InspectionDate"));
        }

        [Fact]
        public void NewSavesThePlotAndStartsABlankRecord()
        {
            var page = Open(Downloaded(), "A-007");
            Picker(page, "PrimaryMaterial").SelectedItem = "Granite";
            foreach (var slot in new[] { "Image1", "Image2", "Image3" })
            {
                Harness.Click(page.FindByName<Button>(slot + "PhotoAdd"));
                Harness.WaitFor(() => page.FindByName<Button>(slot + "PhotoDelete").IsVisible);
                System.Threading.Thread.Sleep(5); // the camera names its photos by the millisecond
            }
            // The first NEW runs under Harness.SaveFails with the storage file; the NEW after it
            // is the one whose result is checked.
            Harness.SaveFails(page, StorageFile, () => Tool(page, "NEW"));

            Tool(page, "NEW");

            Harness.WaitFor(() => page.Item.Id == "");
            Assert.False(page.FindByName<Button>("Image3PhotoDelete").IsVisible);
            Assert.Equal("Granite", (string)Stored("A-007").Element("PrimaryMaterial"));
            // A new record's toolbar has no NEXT or PREV.
            Assert.Equal(new[] { "CANCEL", "SAVE", "NEW", "CLEAR" }, page.ToolbarItems.Select(t => t.Text.Trim()));
            // The cemetery carries over from the plot just saved, while the material picker starts
            // empty.
            Assert.Equal("Northfield Cemetery", Picker(page, "Cemetery").SelectedItem);
            Assert.Null(Picker(page, "PrimaryMaterial").SelectedItem);
        }

        [Fact]
        public void ClearEmptiesTheForm()
        {
            var page = Open(Downloaded(), "A-007");
            Picker(page, "PrimaryMaterial").SelectedItem = "Granite";
            Picker(page, "RiskCategory").SelectedItem = "1 High";
            page.FindByName<Entry>("Comment").Text = "Cracked";

            Tool(page, "CLEAR");

            // CLEAR resets the pickers to index -1, empties Comment to "" and leaves
            // PrimaryMaterial null, so the two kinds of empty value differ.
            Assert.Equal(-1, Picker(page, "PrimaryMaterial").SelectedIndex);
            Assert.Equal(-1, Picker(page, "RiskCategory").SelectedIndex);
            Assert.Equal("", page.Item.Comment);
            Assert.Null(page.Item.PrimaryMaterial);
        }

        [Fact]
        public void AnUploadedRecordRefusesToSave()
        {
            var list = Downloaded();
            var doc = XDocument.Load(StorageFile);
            doc.Root.Elements("Item").Single(i => (string)i.Element("PT_NO") == "A-007").SetAttributeValue("uploaded", "1");
            doc.Save(StorageFile);
            // BeginRefresh is used so the list picks up the edited file; the wait needs both the
            // four rows and an uploaded one.
            list.FindByName<ListView>("ItemsListView").BeginRefresh();
            Harness.WaitFor(() => Items(list).Count == 4 && Items(list).Any(i => i.Uploaded));
            var page = Open(list, "A-007");
            Picker(page, "PrimaryMaterial").SelectedItem = "Granite";

            Tool(page, "SAVE");

            // Saving is refused: the alert appears, storage never gains a PrimaryMaterial element,
            // and the page stays open.
            Assert.Equal("This item has already been uploaded, these changes will not be saved.", Harness.WaitForAlert("Save Error").Message);
            Assert.Null(Stored("A-007").Element("PrimaryMaterial"));
            Assert.Single(list.Navigation.ModalStack);
        }
    }
}
