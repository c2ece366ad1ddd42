/*
 * Drives the allotment inspection screens end to end through Harness. Each test starts the app,
 * shows the list page and usually downloads four sites. It then opens one site's inspection page,
 * which the list pushes modally inside a NavigationPage when a row is selected. Toolbar items are
 * triggered by their trimmed text and buttons by Harness.Click. Results are checked in three
 * places: the list view model, controls found by name on the page, and the XML storage file keyed
 * by 1, which is reloaded from disk for every check.
 */
using System.IO;
using System.Linq;
using Cemetery.ViewModels;
using Cemetery.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cemetery.Tests
{
    public class AllotmentTests
    {
        /// <summary>
        /// Finds the one toolbar item whose trimmed text equals text and activates it as a tap
        /// would. Single throws if no item or more than one item matches, so a renamed or
        /// duplicated item fails the test here. Trimming lets labels padded with spaces still
        /// match.
        /// </summary>
        static void Tool(Page page, string text)
        {
            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text.Trim() == text)).Activate();
        }

        /// <summary>Starts the app, then shows the page as the app does once registered.</summary>
        static T Show<T>(System.Func<T> create) where T : Page
        {
            // create is called only after Harness.Start returns, so the page's constructor runs
            // inside the started app. The page becomes MainPage directly, with no NavigationPage
            // around it.
            var app = Harness.Start();
            T page = create();
            app.MainPage = page;
            return page;
        }

        /// <summary>Shows the list and downloads the sites from the web service stand-in.</summary>
        static AllotmentItemsPage Downloaded()
        {
            var page = Show(() => new AllotmentItemsPage());
            // The download runs asynchronously, so the helper polls until the view model holds the
            // four downloaded sites. Every test that opens a site relies on this count.
            Tool(page, "DOWNLOAD");
            Harness.WaitFor(() => Model(page).Items.Count == 4);
            return page;
        }

        /// <summary>Selects a site in the list, as a tap does, and returns the inspection page it opens.</summary>
        static AllotmentNewItemPage Open(AllotmentItemsPage list, string name)
        {
            // Setting SelectedItem is what a row tap does, and the list reacts by pushing the
            // inspection page.
            list.FindByName<ListView>("ItemsListView").SelectedItem = Model(list).Items.First(i => i.Name == name);
            AllotmentNewItemPage page = null;
            // Waits for two conditions. The top of the modal stack must be a NavigationPage
            // showing the inspection page. The Condition picker must also hold more than one
            // entry: its first entry is *Clear and the real choices load after the page appears,
            // so a single entry means they are not loaded yet.
            Harness.WaitFor(() => (page = (list.Navigation.ModalStack.LastOrDefault() as NavigationPage)?.CurrentPage as AllotmentNewItemPage) != null
                && page.FindByName<Picker>("Condition").Items.Count > 1);
            return page;
        }

        static System.Xml.Linq.XElement StoredItem(string name)
        {
            // Reads the storage file the inspection page writes, so the tests check what was
            // persisted rather than what the page shows.
            string file = DependencyService.Get<StorageManager.IStorage>().StorageFile(1);
            // The XML is reloaded on every call. Single needs exactly one Item with this Name, so
            // a save that duplicates a record fails here.
            return System.Xml.Linq.XDocument.Load(file).Root.Elements("Item").Single(i => i.Element("Name").Value == name);
        }

        /// <summary>
        /// Walks the fixed layout of page content to ScrollView to Grid, then takes the one direct
        /// Button child with this text. The casts throw if that layout changes, and buttons nested
        /// deeper in the Grid are not found.
        /// </summary>
        static Button Button(Page page, string text) => ((Grid)((ScrollView)((ContentPage)page).Content).Content).Children.OfType<Button>().Single(b => b.Text == text);

        static AllotmentItemsViewModel Model(AllotmentItemsPage page) => (AllotmentItemsViewModel)page.BindingContext;

        [Fact]
        public void DownloadShowsTheSitesWithTheirNames()
        {
            var page = Downloaded();

            Assert.Contains("Plot 12", Model(page).Items.Select(i => i.DisplayName));
            Assert.False(page.FindByName<ContentView>("EmptyMessage").IsVisible);
            // Alerts are recorded in the shared Shown.Alerts list, so it is read under its lock on
            // each poll.
            Harness.WaitFor(() => { lock (Shown.Alerts) return Shown.Alerts.Any(a => a.Message == "Sites data downloaded successfully"); });
        }

        [Fact]
        public void SaveWritesTheRecordAndTheListShowsItInspected()
        {
            var list = Downloaded();
            var page = Open(list, "Plot 4");
            page.FindByName<Picker>("Condition").SelectedItem = "Poor";
            page.FindByName<Picker>("Cultivation").SelectedItem = "Not cultivated";
            page.FindByName<Picker>("Inspector").SelectedItem = "Sam Patel";

            Tool(page, "SAVE");

            // An empty modal stack shows that SAVE has closed the inspection page.
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);
            var saved = StoredItem("Plot 4");
            Assert.Equal("Poor", saved.Element("Condition").Value);
            Assert.Equal("Not cultivated", saved.Element("Cultivation").Value);
            Assert.Equal("Sam Patel", saved.Element("Inspector").Value);
            // The stored date is written year-month-day, while the list row shows day/month/year.
            // Both are compared with today's date.
            Assert.StartsWith(System.DateTime.Now.ToString("yyyy-MM-dd"), saved.Element("InspectionDate").Value);
            var row = Model(list).Items.Single(i => i.Name == "Plot 4");
            Assert.Equal(System.DateTime.Now.ToString("dd/MM/yyyy"), row.DisplayInspectionDate);
            // Light yellow marks a site that is inspected but not uploaded; after an upload the
            // row turns LightGreen.
            Assert.Equal(System.Drawing.Color.LightYellow, row.StatusColor);
        }

        [Fact]
        public void ClearChoiceResetsAPicker()
        {
            var page = Open(Downloaded(), "Plot 4");
            var condition = page.FindByName<Picker>("Condition");
            condition.SelectedItem = "Good";

            // Index 0 is the *Clear entry. Choosing it makes the page drop the selection entirely,
            // giving -1, rather than keeping *Clear selected.
            condition.SelectedIndex = 0;

            Assert.Equal(-1, condition.SelectedIndex);
        }

        [Fact]
        public void OpeningASiteShowsItsRecordAndPickersFromControls()
        {
            var page = Open(Downloaded(), "Plot 4");

            Assert.Equal("Brook Road", page.FindByName<Label>("Site").Text);
            Assert.Equal("Plot 4", page.FindByName<Label>("Name").Text);
            // Condition and Cultivation start with *Clear, followed by their choices in
            // alphabetical order. Inspector has no clear entry.
            Assert.Equal(new[] { "*Clear", "Fair", "Good", "Poor", "Very poor" }, page.FindByName<Picker>("Condition").Items);
            Assert.Equal(new[] { "*Clear", "Fully cultivated", "Not cultivated", "Partly cultivated" }, page.FindByName<Picker>("Cultivation").Items);
            Assert.Equal(new[] { "Alex Morgan", "Sam Patel" }, page.FindByName<Picker>("Inspector").Items);
        }

        [Fact]
        public void FilterBySiteShowsOnlyThatSite()
        {
            var list = Downloaded();

            // Choosing a site in the filter leaves only that site's rows. The names are sorted
            // before comparing, so the filtered order does not matter.
            list.FindByName<Picker>("FilterPicker").SelectedItem = "Mill Lane";

            Assert.Equal(new[] { "Plot 12", "Plot 3A" }, Model(list).Items.Select(i => i.Name).OrderBy(n => n));
        }

        [Fact]
        public void EmptyMessageWhenThereIsNothing()
        {
            // No download is made, so the list starts with no items.
            var list = Show(() => new AllotmentItemsPage());

            Assert.Empty(Model(list).Items);
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public void UploadAfterAnInspectionMarksItUploaded()
        {
            var list = Downloaded();
            var page = Open(list, "Plot 4");
            // Saving without choosing anything still produces one record to upload.
            Tool(page, "SAVE");
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);

            Tool(list, "UPLOAD");

            // WaitForAlert returns the alert with this title. Only the start of its message is
            // checked.
            Assert.StartsWith("1 items uploaded", Harness.WaitForAlert("Upload Data").Message);
            // Polled because the row's Uploaded flag may change after the alert appears.
            Harness.WaitFor(() => Model(list).Items.Single(i => i.Name == "Plot 4").Uploaded);
            Assert.Equal(System.Drawing.Color.LightGreen, Model(list).Items.Single(i => i.Name == "Plot 4").StatusColor);
        }

        [Fact]
        public void ResetAfterOkEmptiesTheListAndDeletesFileAndPictures()
        {
            var list = Downloaded();
            var storage = DependencyService.Get<StorageManager.IStorage>();
            // Puts a file in the pictures directory keyed by 1, so the test can show that reset
            // removes pictures as well as the data file. The directory path already ends with its
            // separator.
            string picture = storage.GetExternalPictureDirectory(1) + "old.jpg";
            File.WriteAllText(picture, "x");

            Tool(list, "RESET");

            Harness.WaitFor(() => Model(list).Items.Count == 0);
            Assert.False(File.Exists(storage.StorageFile(1)));
            Assert.False(File.Exists(picture));
            Assert.True(list.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public void HazardsPopupTicksAreCopiedToTheFormAndListed()
        {
            var page = Open(Downloaded(), "Plot 4");
            // A popup beneath shows whether closing one pops more than itself.
            var beneath = new Rg.Plugins.Popup.Pages.PopupPage();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(beneath);
            Harness.Click(Button(page, "Hazards"));
            // The popup captured after the first click is still used after the second click, so
            // the test relies on the page reopening that same instance.
            var popup = (PopupApp.AllotmentPopupView)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last();
            Harness.Click(popup.btnCancel);
            Harness.Click(Button(page, "Hazards"));
            popup.chkAsbestos.IsChecked = true;
            popup.chkPonds.IsChecked = true;

            // Save copies each tick onto the page's matching checkbox and joins the ticked names
            // with a comma and a space; here two ticks give "Asbestos, Ponds".
            Harness.Click(popup.btnSave);

            Assert.True(page.FindByName<CheckBox>("chkPonds").IsChecked);
            Assert.Equal("Asbestos, Ponds", page.FindByName<Label>("lblHazards").Text);
            Assert.Same(beneath, Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Single());
        }

        [Fact]
        public void NotesPopupsWithDictationFillTheirFields()
        {
            // The environment variable sets the words that dictation returns, so speech fills each
            // notes box with a known phrase. It is cleared at the end so later tests do not
            // inherit it.
            System.Environment.SetEnvironmentVariable("ANDROID_DICTATION_WORDS", "gate left open");
            var page = Open(Downloaded(), "Plot 4");
            // A popup beneath shows whether closing one pops more than itself.
            var beneath = new Rg.Plugins.Popup.Pages.PopupPage();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(beneath);
            // Each button opens a notes popup. The tuple pairs the button with the page label that
            // the popup's save writes to.
            foreach (var (button, label) in new[] { ("Notes", "lblInspectionNotes"), ("Action Taken", "lblActionTaken"), ("Action Required", "lblActionRequired") })
            {
                Harness.Click(Button(page, button));
                var popup = (PopupApp.AllotmentPopupNotes)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last();
                Harness.Click(popup.FindByName<Button>("btnSpeech"));
                // Dictation completes asynchronously, so the text box is polled.
                Harness.WaitFor(() => popup.txtNotes.Text == "gate left open");

                Harness.Click(popup.btnNotesSave);

                Assert.Equal("gate left open", page.FindByName<Label>(label).Text);
            }
            Assert.Same(beneath, Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Single());
            System.Environment.SetEnvironmentVariable("ANDROID_DICTATION_WORDS", null);
        }

        [Fact]
        public void PhotoAddMovesThePictureAndDeleteRemovesIt()
        {
            var page = Open(Downloaded(), "Plot 4");

            // Adding a photo completes asynchronously. Image1 gets the picture's path only once
            // the file is in place.
            Harness.Click(page.FindByName<Button>("Image1PhotoAdd"));

            Harness.WaitFor(() => !string.IsNullOrEmpty(page.Item.Image1));
            string pictures = DependencyService.Get<StorageManager.IStorage>().GetExternalPictureDirectory(1);
            // GetDirectoryName drops the trailing separator, so one is appended before comparing
            // with the pictures directory.
            Assert.Equal(pictures, Path.GetDirectoryName(page.Item.Image1) + "/");
            Assert.True(File.Exists(page.Item.Image1));
            Assert.True(page.FindByName<Button>("Image1PhotoDelete").IsVisible);

            Harness.Click(page.FindByName<Button>("Image1PhotoDelete"));

            // Deleting sets Image1 to an empty string, not null, and shows the add button again.
            Assert.Equal("", page.Item.Image1);
            Assert.True(page.FindByName<Button>("Image1PhotoAdd").IsVisible);
        }

        [Fact]
        public void CopyGpsTakesTheCurrentPosition()
        {
            var page = Open(Downloaded(), "Plot 4");
            // The current position label fills in asynchronously, so the test waits for it before
            // copying.
            Harness.WaitFor(() => !string.IsNullOrEmpty(page.FindByName<Label>("CurrentLat2").Text));

            Harness.Click(page.FindByName<Button>("CopyGPS"));

            // The copied latitude and longitude are shown joined by a comma and a space.
            Assert.Equal("52.6309, -1.1398", page.FindByName<Label>("SavedLatLong2").Text);
        }

        [Fact]
        public void NextInspectionDateChoices()
        {
            var page = Open(Downloaded(), "Plot 4");
            var choice = page.FindByName<Picker>("pckNextInspectionDate");
            var date = page.FindByName<DatePicker>("dtNextInspectionDate");

            // Choosing 1 month shows the date picker and sets it to today plus one month.
            choice.SelectedItem = "1 month";
            Assert.True(date.IsVisible);
            Assert.Equal(System.DateTime.Today.AddMonths(1), date.Date);

            // Choosing Not Necessary hides the date picker and stores 1 January 1900 in the item.
            choice.SelectedItem = "Not Necessary";
            Assert.False(date.IsVisible);
            Assert.Equal(new System.DateTime(1900, 1, 1), page.Item.NextInspectionDate);
        }

        [Fact]
        public void NextAndPrevMoveThroughTheSitesSavingAChangedOne()
        {
            var list = Downloaded();
            // Names are taken in list order, so NEXT from the first row should reach names[1] and
            // PREV should return to names[0].
            string[] names = Model(list).Items.Select(i => i.Name).ToArray();
            var page = Open(list, names[0]);
            page.FindByName<Picker>("Condition").SelectedItem = "Good";

            // Because Condition was changed, NEXT saves the first site before loading the second
            // into the same page instance, which gets a new detail view model.
            Tool(page, "NEXT");

            Harness.WaitFor(() => page.FindByName<Label>("Name").Text == names[1]);
            Assert.Equal("Good", StoredItem(names[0]).Element("Condition").Value);
            Assert.IsType<AllotmentItemDetailViewModel>(page.BindingContext);

            Tool(page, "PREV");

            Harness.WaitFor(() => page.FindByName<Label>("Name").Text == names[0]);
            // After PREV the first site's saved Condition is shown again.
            Assert.Equal("Good", page.FindByName<Picker>("Condition").SelectedItem);
        }

        [Fact]
        public void NextDoesNotSaveAnUnchangedSite()
        {
            var list = Downloaded();
            string[] names = Model(list).Items.Select(i => i.Name).ToArray();
            var page = Open(list, names[0]);

            Tool(page, "NEXT");

            Harness.WaitFor(() => page.FindByName<Label>("Name").Text == names[1]);
            // With nothing changed, NEXT does not rewrite the record, so its InspectionDate still
            // begins with year 0001. The tests treat that value as never inspected.
            Assert.StartsWith("0001", StoredItem(names[0]).Element("InspectionDate").Value);
        }

        [Fact]
        public void ClearEmptiesTheFormAndSaveMarksItNotInspected()
        {
            var list = Downloaded();
            var page = Open(list, "Plot 4");
            page.FindByName<Picker>("Condition").SelectedItem = "Good";
            page.FindByName<CheckBox>("chkPonds").IsChecked = true;

            // CLEAR resets every picker to -1 and unticks the hazards.
            Tool(page, "CLEAR");

            Assert.Equal(-1, page.FindByName<Picker>("Condition").SelectedIndex);
            Assert.False(page.FindByName<CheckBox>("chkPonds").IsChecked);
            Tool(page, "SAVE");
            Harness.WaitFor(() => list.Navigation.ModalStack.Count == 0);
            // Saving a cleared form keeps the year-0001 date and stores an empty Condition, so the
            // site stays not inspected.
            Assert.StartsWith("0001", StoredItem("Plot 4").Element("InspectionDate").Value);
            Assert.Equal("", StoredItem("Plot 4").Element("Condition").Value);
        }

        [Fact]
        public void NewOpensABlankRecordFromTheLastSavedAndSavesIt()
        {
            var list = Downloaded();
            var page = Open(list, "Plot 4");
            Harness.SaveFails(page, DependencyService.Get<StorageManager.IStorage>().StorageFile(1), () => Tool(page, "NEW"));

            // NEW first saves the open site, which is why Plot 4's date is no longer year 0001
            // afterwards. It then starts a blank record with an empty Id that keeps the site's
            // name.
            Tool(page, "NEW");

            Harness.WaitFor(() => page.Item.Id == "");
            Assert.Equal("Plot 4", page.FindByName<Label>("Name").Text);
            // The new record's toolbar has no NEXT or PREV.
            Assert.Equal(new[] { "CANCEL", "SAVE", "NEW", "CLEAR" }, page.ToolbarItems.Select(t => t.Text.Trim()));
            Assert.False(StoredItem("Plot 4").Element("InspectionDate").Value.StartsWith("0001"));
            Tool(page, "SAVE");
            // Saving the new record adds a fifth row to the list.
            Harness.WaitFor(() => Model(list).Items.Count == 5);
        }
    }
}
