/*
 * Drives the playground equipment list and its inspection page. That page builds its controls in
 * code, so Get reads them from private fields by reflection; an unknown field name yields null and
 * then a NullReferenceException. Pick reproduces a picker dialog by setting focus, choosing, then
 * clearing focus. Downloaded fills the list from the server, Open selects a row by its index in
 * server order and waits for the pickers to fill, and Save taps SAVE and waits for the modal page
 * to close. Stored re-reads the storage file for storage 3 and finds an item by Name, so the
 * checks see what was written to disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Cemetery.Models;
using Cemetery.ViewModels;
using Cemetery.Views;
using PopupApp;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Cemetery.Tests
{
    public class PlaygroundTests
    {
        // The inspection page builds its layout in code, so its controls are private fields.
        static T Get<T>(object page, string name) =>
            (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

        static void Tool(Page page, string text) =>
            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text.Trim() == text)).Activate();

        static PlaygroundItemsViewModel Model(PlaygroundItemsPage page) => (PlaygroundItemsViewModel)page.BindingContext;

        /// <summary>
        /// Reloaded on each call so it sees the latest save; Single throws if the name is missing
        /// or repeated.
        /// </summary>
        static XElement Stored(string name) =>
            XDocument.Load(DependencyService.Get<StorageManager.IStorage>().StorageFile(3)).Root.Elements("Item").Single(i => (string)i.Element("Name") == name);

        // Started first: the page needs Forms.Init before it is built.
        static PlaygroundItemsPage Shown()
        {
            var app = Harness.Start();
            var page = new PlaygroundItemsPage();
            app.MainPage = page;
            return page;
        }

        static PlaygroundItemsPage Downloaded()
        {
            var page = Shown();
            Tool(page, "DOWNLOAD");
            Harness.WaitFor(() => Harness.WaitForAlert("Download").Message == "Sites data downloaded successfully");
            return page;
        }

        static PlaygroundNewItemPage Open(PlaygroundItemsPage list, int row)
        {
            // Rows are addressed by position, so these tests depend on the server's order.
            list.FindByName<ListView>("ItemsListView").SelectedItem = Model(list).Items[row];
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 1);
            var page = (PlaygroundNewItemPage)((NavigationPage)list.Navigation.ModalStack[0]).CurrentPage;
            // The pickers are filled from the controls after the page opens, so Likelihood having
            // choices marks the page as ready.
            Harness.WaitFor(() => Get<Picker>(page, "Likelihood").Items.Count > 0);
            return page;
        }

        /// <summary>
        /// IsFocused is read-only, so its key is fetched by reflection, with non-public fields
        /// included, for use with SetValueFromRenderer.
        /// </summary>
        static readonly BindablePropertyKey IsFocused = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        // As the phone does: the picker's dialog takes the focus, the choice is made, the dialog closes.
        static void Pick(PlaygroundNewItemPage page, string picker, string text)
        {
            var control = Get<Picker>(page, picker);
            ((IElementController)control).SetValueFromRenderer(IsFocused, true);
            control.SelectedItem = text;
            ((IElementController)control).SetValueFromRenderer(IsFocused, false);
        }

        static void Save(PlaygroundItemsPage list, PlaygroundNewItemPage page)
        {
            Tool(page, "SAVE");
            // SAVE closes the page, so an empty modal stack shows that the save has finished.
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);
        }

        [Fact]
        public void DownloadListsEquipmentInServerOrderAndFiltersBySite()
        {
            var page = Shown();

            Tool(page, "DOWNLOAD");

            Harness.WaitFor(() => Model(page).Items.Count == 4);
            // Rows keep the server's order rather than an alphabetical one.
            Assert.Equal(new[] { "Junior swings", "Roundabout", "Climbing frame", "Springer" }, Model(page).Items.Select(i => i.DisplayName));
            Assert.False(page.FindByName<ContentView>("EmptyMessage").IsVisible);
            page.FindByName<Picker>("FilterPicker").SelectedItem = "Orchard Green";
            // Choosing a site in the filter narrows the rows at once, with no wait.
            Assert.Equal(new[] { "Climbing frame", "Springer" }, Model(page).Items.Select(i => i.Name));
        }

        [Fact]
        public void UploadAfterAnInspectionMarksItUploaded()
        {
            var list = Downloaded();
            Save(list, Open(list, 1));

            Tool(list, "UPLOAD");

            Assert.StartsWith("1 items uploaded", Harness.WaitForAlert("Upload Data").Message);
            // Waits for the refreshed list: the row at index 1 is marked uploaded, while index 0,
            // never saved, stays unmarked.
            Harness.WaitFor(() => Model(list).Items.Count == 4 && Model(list).Items[1].Uploaded);
            Assert.Equal("1", (string)Stored("Roundabout").Attribute("uploaded"));
            Assert.False(Model(list).Items[0].Uploaded);
        }

        [Fact]
        public void ResetEmptiesTheListAndShowsTheEmptyMessage()
        {
            var list = Downloaded();

            Tool(list, "RESET");

            Harness.WaitFor(() => Model(list).Items.Count == 0);
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);
            // RESET deletes the storage file as well as emptying the list.
            Assert.False(File.Exists(DependencyService.Get<StorageManager.IStorage>().StorageFile(3)));
        }

        [Fact]
        public void OpeningARowShowsItsRecordAndThePickersFromControls()
        {
            var page = Open(Downloaded(), 2);

            Assert.Equal("Orchard Green", Get<Label>(page, "Site").Text);
            Assert.Equal("Climbing frame", Get<Label>(page, "Name").Text);
            Assert.Equal("Timber multi-play unit with slide", Get<Label>(page, "Description").Text);
            // Likelihood and Severity begin with a "*Clear" entry, and OverallCondition with
            // "*None", ahead of the real choices.
            Assert.Equal(new[] { "*Clear", "1 Remote", "2 Unlikely", "3 Possible", "4 Likely", "5 Almost certain" }, Get<Picker>(page, "Likelihood").Items);
            // Index 4 is "4 Major" because index 0 is "*Clear", so each severity's number equals
            // its index.
            Assert.Equal("4 Major", Get<Picker>(page, "Severity").Items[4]);
            Assert.Equal(new[] { "*None", "Good", "Fair", "Poor" }, Get<Picker>(page, "OverallCondition").Items);
            Assert.Equal(new[] { "Alex Morgan", "Jo Fenwick" }, Get<Picker>(page, "Assessor").Items);
        }

        [Fact]
        public void RiskScoreIsLikelihoodTimesSeverity()
        {
            var page = Open(Downloaded(), 0);

            Pick(page, "Likelihood", "3 Possible");
            Pick(page, "Severity", "4 Major");

            // The risk is the product of the leading numbers: 3 from "3 Possible" times 4 from "4
            // Major" gives 12.
            Assert.Equal("12", Get<Label>(page, "lblRisk").Text);
        }

        [Fact]
        public void RiskScoreIsBlankWhenSeverityIsCleared()
        {
            var page = Open(Downloaded(), 0);
            Pick(page, "Likelihood", "3 Possible");
            Pick(page, "Severity", "4 Major");

            Pick(page, "Severity", "*Clear");

            // Picking "*Clear" leaves no selection (index -1) instead of selecting that entry, and
            // the risk label becomes empty.
            Assert.Equal(-1, Get<Picker>(page, "Severity").SelectedIndex);
            Assert.Equal("", Get<Label>(page, "lblRisk").Text);
        }

        [Fact]
        public void SaveWritesTheRecordWithThePickedIds()
        {
            var list = Downloaded();
            var page = Open(list, 0);
            Pick(page, "Likelihood", "3 Possible");
            Pick(page, "Severity", "4 Major");
            Pick(page, "OverallCondition", "Fair");
            Pick(page, "Assessor", "Jo Fenwick");

            Save(list, page);

            var item = Stored("Junior swings");
            // Each picker value is stored as an id and a text: "3 Possible" gives 3 and Possible,
            // "4 Major" gives 4 and Major, and Fair, at index 2 after "*None", gives id 2.
            Assert.Equal(new[] { "3", "Possible", "4", "Major", "2", "Fair", "Jo Fenwick" },
                new[] { "LikelihoodId", "Likelihood", "SeverityId", "Severity", "OverallConditionId", "OverallCondition", "Assessor" }.Select(f => (string)item.Element(f)));
            // A saved record's InspectionDate no longer starts with year 0001, as in
            // DateTime.MinValue.
            Assert.False(((string)item.Element("InspectionDate")).StartsWith("0001"));
            // The list row then shows today's date as dd/MM/yyyy.
            Harness.WaitFor(() => Model(list).Items.Count == 4 && Model(list).Items[0].DisplayInspectionDate == DateTime.Now.ToString("dd/MM/yyyy"));
        }

        [Fact]
        public void HazardsTickedInThePopupAreSavedAndShownOnReopening()
        {
            var list = Downloaded();
            var page = Open(list, 0);
            var hazards = Get<Grid>(page, "controlGrid").Children.OfType<Button>().Single(b => b.Text == "Hazards");

            Harness.Click(hazards);

            var popup = Assert.IsType<PlaygroundPopupView>(PopupNavigation.Instance.PopupStack.Single());
            popup.chkTrees.IsChecked = true;
            Harness.Click(popup.btnSave);
            // Saving the popup copies the tick to the page's own chkTrees and closes the popup.
            Assert.True(Get<CheckBox>(page, "chkTrees").IsChecked);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Save(list, page);
            // Hazard flags are stored as lowercase "true" and "false", and unticked ones are
            // stored too.
            Assert.Equal(new[] { "true", "false" }, new[] { "Trees", "Fuel" }.Select(f => (string)Stored("Junior swings").Element(f)));
            // Reopening the row shows the stored tick.
            Assert.True(Get<CheckBox>(Open(list, 0), "chkTrees").IsChecked);
        }

        [Fact]
        public void NotesPopupsTakeDictationIntoTheirLabels()
        {
            // The words dictated in the popups are the ones set here; the variable is cleared
            // again at the end.
            Environment.SetEnvironmentVariable("ANDROID_DICTATION_WORDS", "chain worn");
            var page = Open(Downloaded(), 0);
            var buttons = Get<Grid>(page, "controlGrid").Children.OfType<Button>().ToList();

            foreach (var (button, label) in new[] { ("Notes", "lblInspectionNotes"), ("Action Taken", "lblActionTaken"), ("Action Required", "lblActionRequired") })
            {
                Harness.Click(buttons.Single(b => b.Text == button));
                var popup = (PlaygroundPopupNotes)PopupNavigation.Instance.PopupStack.Single();
                // The Notes popup is titled Inspection Notes, while the other two use their button
                // text.
                Assert.Equal(button == "Notes" ? "Inspection Notes" : button, popup.lblTitle.Text);
                Harness.Click(popup.FindByName<Button>("btnSpeech"));
                Harness.WaitFor(() => popup.txtNotes.Text == "chain worn");
                Harness.Click(popup.btnNotesSave);
                // Each popup's save copies the dictated text into its own label on the page.
                Assert.Equal("chain worn", Get<Label>(page, label).Text);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            }
            Environment.SetEnvironmentVariable("ANDROID_DICTATION_WORDS", null);
        }

        [Fact]
        public void PhotoIsAddedIntoThePictureFolderAndDeleted()
        {
            var page = Open(Downloaded(), 0);

            Harness.Click(Get<Button>(page, "Image1PhotoAdd"));

            Harness.WaitFor(() => !string.IsNullOrEmpty(page.Item.Image1));
            // Photos go under the picture directory for storage 3, the same number used for the
            // list's storage file.
            Assert.StartsWith(DependencyService.Get<StorageManager.IStorage>().GetExternalPictureDirectory(3), page.Item.Image1);
            Assert.True(File.Exists(page.Item.Image1));
            Assert.True(Get<Button>(page, "Image2PhotoAdd").IsVisible);
            Harness.Click(Get<Button>(page, "Image1PhotoDelete"));
            Assert.Equal("", page.Item.Image1);
            Assert.True(Get<Button>(page, "Image1PhotoAdd").IsVisible);
        }

        [Fact]
        public void CopyGpsSavesTheCurrentPosition()
        {
            var list = Downloaded();
            var page = Open(list, 0);
            Harness.WaitFor(() => !string.IsNullOrEmpty(Get<Label>(page, "CurrentLat").Text));

            Harness.Click(Get<Button>(page, "CopyGPS"));

            // The saved position shows latitude and longitude in one label, joined by a comma and
            // a space, while Lat is stored on its own.
            Assert.Equal("52.6309, -1.1398", Get<Label>(page, "SavedLatLong2").Text);
            Save(list, page);
            Assert.Equal("52.6309", (string)Stored("Junior swings").Element("Lat"));
        }

        [Fact]
        public void NextInspectionDateIsSavedFromThePickedPeriod()
        {
            var list = Downloaded();
            var page = Open(list, 0);

            Pick(page, "pckNextInspectionDate", "1 week");

            // Choosing a period reveals the date picker; "1 week" stores a date seven days from
            // now, checked by its yyyy-MM-dd start.
            Assert.True(Get<DatePicker>(page, "dtNextInspectionDate").IsVisible);
            Save(list, page);
            Assert.StartsWith(DateTime.Now.AddDays(7).ToString("yyyy-MM-dd"), (string)Stored("Junior swings").Element("NextInspectionDate"));
        }

        [Fact]
        public void NextAndPrevStepThroughTheEquipmentSavingOnlyAChangedRecord()
        {
            var page = Open(Downloaded(), 0);

            Tool(page, "NEXT");
            Harness.WaitFor(() => page.Item.Name == "Roundabout");
            Assert.Equal("Roundabout", Get<Label>(page, "Name").Text);
            Assert.IsType<PlaygroundItemDetailViewModel>(page.BindingContext);

            Tool(page, "PREV");
            Harness.WaitFor(() => page.Item.Name == "Junior swings");
            Assert.Equal("Junior swings", Get<Label>(page, "Name").Text);
            // Stepping through without changes saves neither record, so both InspectionDates still
            // start with year 0001.
            Assert.All(new[] { "Junior swings", "Roundabout" }, name => Assert.StartsWith("0001", (string)Stored(name).Element("InspectionDate")));

            // Ticking No Change counts as a change, so the next NEXT saves the record, with
            // NoChange written as "True".
            Get<CheckBox>(page, "chkNoChange").IsChecked = true;
            Tool(page, "NEXT");
            Harness.WaitFor(() => page.Item.Name == "Roundabout");
            Assert.Equal("True", (string)Stored("Junior swings").Element("NoChange"));
        }

        [Fact]
        public void NewSavesTheRecordAndStartsOneAtTheSameSite()
        {
            var list = Downloaded();
            var page = Open(list, 0);
            Pick(page, "Likelihood", "2 Unlikely");
            // The first NEW runs under Harness.SaveFails with the storage file; the NEW after it
            // is the one whose result is checked.
            Harness.SaveFails(page, DependencyService.Get<StorageManager.IStorage>().StorageFile(3), () => Tool(page, "NEW"));

            Tool(page, "NEW");

            Harness.WaitFor(() => page.Item.Id == "");
            // The blank record keeps the PEID and Site of the record it follows.
            Assert.Equal(new[] { "301", "Victoria Park" }, new[] { page.Item.PEID, page.Item.Site });
            Assert.Equal("2", (string)Stored("Junior swings").Element("LikelihoodId"));
            Assert.Equal(new[] { "CANCEL", "SAVE", "NEW", "CLEAR" }, page.ToolbarItems.Select(t => t.Text.Trim()));
            // Saving the new record adds a fifth row.
            Save(list, page);
            Harness.WaitFor(() => Model(list).Items.Count == 5);
        }

        [Fact]
        public void ClearEmptiesTheFormAndSavesItUninspected()
        {
            var list = Downloaded();
            var page = Open(list, 0);
            Pick(page, "Likelihood", "3 Possible");
            Get<Label>(page, "lblInspectionNotes").Text = "chain worn";

            Tool(page, "CLEAR");

            Assert.Equal(-1, Get<Picker>(page, "Likelihood").SelectedIndex);
            Assert.Equal("", Get<Label>(page, "lblInspectionNotes").Text);
            Save(list, page);
            var item = Stored("Junior swings");
            // Cleared and then saved, the record counts as uninspected: InspectionDate keeps year
            // 0001 and Likelihood is stored empty.
            Assert.StartsWith("0001", (string)item.Element("InspectionDate"));
            Assert.Equal("", (string)item.Element("Likelihood"));
        }
    }
}
