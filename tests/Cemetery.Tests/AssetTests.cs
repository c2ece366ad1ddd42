/*
 * Exercises the asset screens end to end: a list page inside a NavigationPage, a download of four
 * assets, and the inspection page pushed modally when a row is selected. Toolbar items are tapped
 * by position, and the inspection page's controls are read from its private fields by reflection.
 * Reordering the toolbar or renaming a field therefore breaks these helpers. Results are checked
 * in the list view model and in the XML storage file for the AssetManagement product, which is
 * reloaded on every check.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cemetery.ViewModels;
using Cemetery.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cemetery.Tests
{
    public class AssetTests
    {
        static string StorageFile => DependencyService.Get<StorageManager.IStorage>().StorageFile((int)StorageManager.Products.AssetManagement);

        /// <summary>
        /// SingleOrDefault returns null when no item has this asset number, which the delete test
        /// depends on, and throws if two items share it. The string cast on an element gives null
        /// for a missing element instead of throwing.
        /// </summary>
        static XElement Stored(string assetNo) => XDocument.Load(StorageFile).Root.Elements("Item").SingleOrDefault(i => (string)i.Element("AssetNo") == assetNo);

        static void WaitForMessage(string message)
        {
            // Shown.Alerts is read under its lock because alerts are added to the shared list
            // while the test polls.
            Harness.WaitFor(() => { lock (Shown.Alerts) return Shown.Alerts.Any(a => a.Message == message); });
        }

        /// <summary>
        /// Taps by position. On the list, 0 downloads, 1 uploads and 2 resets. On the inspection
        /// page, 1 saves, 2 is NEW, 3 is PREV, 4 is NEXT and 5 clears. A new record's shorter
        /// toolbar still has SAVE at 1.
        /// </summary>
        static void Tap(Page page, int toolbarItem) => ((IMenuItemController)page.ToolbarItems[toolbarItem]).Activate();

        static AssetItemsViewModel ViewModel(AssetItemsPage page) => (AssetItemsViewModel)page.BindingContext;

        /// <summary>Shows the assets list as the menu does, once registered.</summary>
        static AssetItemsPage ShowList()
        {
            Harness.Start();
            var list = new AssetItemsPage();
            // The list is wrapped in a NavigationPage, and the modal pushes are read through
            // Application.Current.MainPage.Navigation.
            Application.Current.MainPage = new NavigationPage(list);
            return list;
        }

        /// <summary>Shows the list and downloads the sites.</summary>
        static AssetItemsPage Downloaded()
        {
            var list = ShowList();
            Tap(list, 0);
            // Waits for both the success alert and the four rows, since they can arrive at
            // different times.
            WaitForMessage("Sites data downloaded successfully");
            Harness.WaitFor(() => ViewModel(list).Items.Count == 4);
            return list;
        }

        /// <summary>Opens an asset from the list as a tap on its row does.</summary>
        static AssetNewItemPage Open(AssetItemsPage list, int row)
        {
            list.FindByName<ListView>("ItemsListView").SelectedItem = ViewModel(list).Items[row];
            AssetNewItemPage page = null;
            // First waits for the modal inspection page, then for InspectionOutcome to hold more
            // than *Clear, because its choices load after the page appears.
            Harness.WaitFor(() => (page = (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() as NavigationPage)?.CurrentPage as AssetNewItemPage) != null);
            Harness.WaitFor(() => Picker(page, "InspectionOutcome").Items.Count > 1);
            return page;
        }

        /// <summary>
        /// Reads a private instance field by name. An unknown name makes GetField return null so
        /// the call throws, and the cast throws if the field has another type.
        /// </summary>
        static T Field<T>(AssetNewItemPage page, string name) => (T)typeof(AssetNewItemPage).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page);

        static Picker Picker(AssetNewItemPage page, string name) => Field<Picker>(page, name);

        [Fact]
        public void DownloadShowsAssetsByCategoryAndNumberAndFilters()
        {
            var list = ShowList();
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);

            Tap(list, 0);

            WaitForMessage("Sites data downloaded successfully");
            var vm = ViewModel(list);
            Harness.WaitFor(() => vm.Items.Count == 4);
            // Assert.Equal compares the sequences position by position, so this fixes the order
            // the list presents.
            Assert.Equal(new[] { "BE-007", "BE-031", "BN-014", "SG-102" }, vm.Items.Select(i => i.AssetNo));
            Assert.False(list.FindByName<ContentView>("EmptyMessage").IsVisible);
            // Filtering by Bench keeps only the two BE assets, in the same order.
            list.FindByName<Picker>("FilterPicker").SelectedItem = "Bench";
            Assert.Equal(new[] { "BE-007", "BE-031" }, vm.Items.Select(i => i.AssetNo));
        }

        [Fact]
        public void DeleteRemovesAssetFromListAndStorage()
        {
            var list = Downloaded();
            var asset = ViewModel(list).Items[1];

            // OnDelete is the private handler behind a row's Delete action. It is invoked with a
            // MenuItem carrying the asset as CommandParameter, as the context menu would pass it.
            typeof(AssetItemsPage).GetMethod("OnDelete", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(list, new object[] { new MenuItem { CommandParameter = asset }, EventArgs.Empty });

            Harness.WaitFor(() => !ViewModel(list).Items.Contains(asset));
            Assert.Null(Stored(asset.AssetNo));
            // One of the four stored items is removed, leaving 3.
            Assert.Equal(3, XDocument.Load(StorageFile).Root.Elements("Item").Count());
        }

        [Fact]
        public void ResetEmptiesTheListAndShowsTheEmptyMessage()
        {
            var list = Downloaded();

            Tap(list, 2);

            Harness.WaitFor(() => ViewModel(list).Items.Count == 0);
            // Reset removes the storage file itself rather than just emptying it.
            Assert.False(File.Exists(StorageFile));
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public void UploadAfterAnInspectionMarksItUploaded()
        {
            var list = Downloaded();
            var page = Open(list, 0);
            // Saving an unchanged first asset still records it as inspected, so the upload count
            // is 1.
            Tap(page, 1);
            Harness.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);

            Tap(list, 1);

            WaitForMessage("1 items uploaded to the server successfully");
            // The upload marks the stored item with an uploaded attribute of "1". The second
            // asset, which was never inspected, stays not uploaded.
            Assert.Equal("1", (string)Stored("BE-007").Attribute("uploaded"));
            Harness.WaitFor(() => ViewModel(list).Items[0].Uploaded);
            Assert.False(ViewModel(list).Items[1].Uploaded);
        }

        [Fact]
        public void InspectionShowsTheAssetAndSaveWritesTheRecord()
        {
            var list = Downloaded();
            // Set before the page opens so the Inspector label can show this name.
            Harness.Preferences.setKey("LastInspector4", "Alex Morgan");
            var page = Open(list, 0);
            Assert.Equal("Bench", Field<Label>(page, "AssetType").Text);
            Assert.Equal("BE-007", Field<Label>(page, "AssetNo").Text);
            Assert.Equal("Alex Morgan", Field<Label>(page, "Inspector").Text);
            Assert.Equal(new[] { "*Clear", "No defects", "Minor defect", "Unsafe" }, Picker(page, "InspectionOutcome").Items);
            Assert.Equal(new[] { "*Clear", "No action", "Repair", "Replace" }, Picker(page, "AssetAction").Items);

            Picker(page, "InspectionOutcome").SelectedItem = "Minor defect";
            Picker(page, "AssetAction").SelectedItem = "Repair";
            Picker(page, "pckNextInspectionDate").SelectedItem = "1 month";
            // The Notes button is a direct child of controlGrid. Its popup must be the only one on
            // the shared stack, and its save must leave the stack empty.
            Harness.Click(Field<Grid>(page, "controlGrid").Children.OfType<Button>().Single(b => b.Text == "Notes"));
            var notes = (PopupApp.AssetPopupNotes)PopupNavigation.Instance.PopupStack.Single();
            notes.txtNotes.Text = "Loose bolt";
            Harness.Click(notes.btnNotesSave);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Tap(page, 1);

            Harness.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
            var stored = Stored("BE-007");
            // Each choice is stored next to its ID, and the inspector's ID is stored as well.
            Assert.Equal(new[] { "Minor defect", "2", "Repair", "2", "Alex Morgan", "101", "Loose bolt" },
                new[] { "InspectionOutcome", "InspectionOutcomeID", "AssetAction", "AssetActionID", "Inspector", "InspectorID", "Notes" }.Select(n => (string)stored.Element(n)));
            // Only the first ten characters, the date part, are compared with today plus one
            // month.
            Assert.Equal(DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd"), ((string)stored.Element("NextInspectionDate")).Substring(0, 10));
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), ViewModel(list).Items[0].DisplayInspectionDate);
        }

        [Fact]
        public void PhotosAddAndDeleteAndCopyGps()
        {
            var page = Open(Downloaded(), 0);

            Harness.Click(Field<Button>(page, "Image1PhotoAdd"));
            Harness.WaitFor(() => Field<Button>(page, "Image1PhotoDelete").IsVisible);
            Assert.True(File.Exists(page.Item.Image1));
            Assert.StartsWith(DependencyService.Get<StorageManager.IStorage>().GetExternalPictureDirectory(4), page.Item.Image1);
            // Filling image 1 reveals the add button for image 2.
            Assert.True(Field<Button>(page, "Image2PhotoAdd").IsVisible);
            Harness.Click(Field<Button>(page, "Image1PhotoDelete"));
            Assert.Equal("", page.Item.Image1);
            Assert.True(Field<Button>(page, "Image1PhotoAdd").IsVisible);
            Harness.WaitFor(() => !string.IsNullOrEmpty(Field<Label>(page, "CurrentLat").Text));
            Harness.Click(Field<Button>(page, "CopyGPS"));
            Assert.Equal("52.6309, -1.1398", Field<Label>(page, "SavedLatLong2").Text);
            Tap(page, 1);

            // Polls until the save has written Lat, which shows the record is on disk.
            Harness.WaitFor(() => Stored("BE-007").Element("Lat") != null);
            // After the delete, Image1 is stored as empty, while the copied position is split into
            // separate Lat and Long elements.
            Assert.Equal(new[] { "", "52.6309", "-1.1398" }, new[] { "Image1", "Lat", "Long" }.Select(n => (string)Stored("BE-007").Element(n)));
        }

        [Fact]
        public void NextPrevAndClear()
        {
            var page = Open(Downloaded(), 0);
            var assetNo = Field<Label>(page, "AssetNo");
            Picker(page, "InspectionOutcome").SelectedItem = "Unsafe";

            // NEXT saves the changed BE-007, then loads BE-031 into the same page with a new
            // detail view model and empty pickers.
            Tap(page, 4);
            Harness.WaitFor(() => assetNo.Text == "BE-031");
            Assert.Equal("Unsafe", (string)Stored("BE-007").Element("InspectionOutcome"));
            Assert.IsType<AssetItemDetailViewModel>(page.BindingContext);
            Assert.Equal(-1, Picker(page, "InspectionOutcome").SelectedIndex);
            Tap(page, 3);
            Harness.WaitFor(() => assetNo.Text == "BE-007");
            Assert.Equal("Unsafe", Picker(page, "InspectionOutcome").SelectedItem);
            // PREV did not save the unchanged BE-031, so its date is still the year-0001 value.
            Assert.Equal("0001-01-01 00:00:00", (string)Stored("BE-031").Element("InspectionDate"));

            // Clear and then save overwrites the earlier Unsafe, storing BE-007 with the year-0001
            // date and an empty outcome.
            Tap(page, 5);
            Assert.Equal(-1, Picker(page, "InspectionOutcome").SelectedIndex);
            Tap(page, 1);
            Harness.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
            Assert.Equal(new[] { "0001-01-01 00:00:00", "" }, new[] { "InspectionDate", "InspectionOutcome" }.Select(n => (string)Stored("BE-007").Element(n)));
        }

        [Fact]
        public void NewSavesTheAssetAndStartsAnotherOfTheSameKind()
        {
            var page = Open(Downloaded(), 2);
            Picker(page, "InspectionOutcome").SelectedItem = "No defects";
            Harness.SaveFails(page, StorageFile, () => Tap(page, 2));

            // NEW saves BN-014 first, then starts a blank record with an empty Id that keeps the
            // same type and number.
            Tap(page, 2);

            Harness.WaitFor(() => page.Item.Id == "");
            Assert.Equal("No defects", (string)Stored("BN-014").Element("InspectionOutcome"));
            Assert.Equal(("Litter bin", "BN-014"), (Field<Label>(page, "AssetType").Text, Field<Label>(page, "AssetNo").Text));
            Assert.Equal(new[] { "CANCEL", "SAVE", "NEW", "CLEAR" }, page.ToolbarItems.Select(t => t.Text.Trim()));
            // Saving the new record adds a fifth stored item.
            Tap(page, 1);
            Harness.WaitFor(() => XDocument.Load(StorageFile).Root.Elements("Item").Count() == 5);
        }

        [Fact]
        public void AStoredValueMissingFromControlsLeavesThePickerEmpty()
        {
            var list = Downloaded();
            var file = XDocument.Load(StorageFile);
            // Stores an outcome that is not among the picker's choices, then refreshes the list
            // until the row reads it back.
            file.Root.Elements("Item").First().SetElementValue("InspectionOutcome", "Collapsed");
            file.Save(StorageFile);
            list.FindByName<ListView>("ItemsListView").BeginRefresh();
            Harness.WaitFor(() => ViewModel(list).Items[0].InspectionOutcome == "Collapsed");

            var page = Open(list, 0);

            // An unmatched stored value leaves the picker with no selection instead of adding the
            // value. Saving then writes an empty outcome and an empty ID.
            Assert.Equal(-1, Picker(page, "InspectionOutcome").SelectedIndex);
            Tap(page, 1);
            Harness.WaitFor(() => (string)Stored("BE-007").Element("InspectionOutcome") == "");
            Assert.Equal("", (string)Stored("BE-007").Element("InspectionOutcomeID"));
        }
    }
}
