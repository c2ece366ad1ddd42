/*
 * Tests the cemetery record list and its editor against the IDataStore<Item> registered in
 * DependencyService. Open empties the store and adds the given items before the list page is
 * built, so each test starts from known data. The editor is the single modal NavigationPage, and
 * its Entry fields are found by AutomationId. Checks look both at the view model's Items and at
 * what the store returns.
 */
using System.Linq;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using Cemetery.Views;
using Xamarin.Forms;
using Xunit;

namespace Cemetery.Tests
{
    public class CemeteryTests
    {
        /// <summary>
        /// Starts the app with an empty cemetery store holding the given items, and shows the list
        /// as the menu's Cemeteries tile does.
        /// </summary>
        static ItemsPage Open(params Item[] items)
        {
            var app = Harness.Start();
            var store = DependencyService.Get<IDataStore<Item>>();
            // These calls are waited on synchronously so the store is filled before the page is
            // created and loads it.
            store.ResetData().Wait();
            foreach (var item in items)
                store.AddItemAsync(item).Wait();
            var page = new ItemsPage();
            app.MainPage = new NavigationPage(page);
            return page;
        }

        /// <summary>
        /// Single requires exactly one modal page to be open.
        /// </summary>
        static NewItemPage Editor() => (NewItemPage)((NavigationPage)Application.Current.MainPage.Navigation.ModalStack.Single()).CurrentPage;

        /// <summary>
        /// Entries must be direct children of the StackLayout inside the page's ScrollView to be
        /// found.
        /// </summary>
        static Entry Field(NewItemPage page, string name) =>
            ((StackLayout)((ScrollView)page.Content).Content).Children.OfType<Entry>().Single(e => e.AutomationId == name);

        static void Save(NewItemPage page) =>
            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "Save")).Activate();

        /// <summary>
        /// TemplatedItems gives the cell built for a row, so its context actions and view can be
        /// reached as a user's tap would reach them.
        /// </summary>
        static ViewCell Cell(ItemsPage page, int index) =>
            (ViewCell)((ITemplatedItemsView<Cell>)page.FindByName<ListView>("ItemsListView")).TemplatedItems[index];

        static ItemsViewModel Model(ItemsPage page) => (ItemsViewModel)page.BindingContext;

        [Fact]
        public void EmptyListShowsTheEmptyMessage()
        {
            var page = Open();

            var empty = page.FindByName<ContentView>("EmptyMessage");
            Assert.True(empty.IsVisible);
            // The empty message shows the view model's CheckRecords text.
            Assert.Equal(Model(page).CheckRecords, ((Label)empty.Content).Text);
        }

        [Fact]
        public void NewItemIsSavedAndListed()
        {
            var page = Open();

            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "NEW")).Activate();
            var editor = Editor();
            Field(editor, "Cemetery").Text = "St Mary";
            Field(editor, "NameOnGrave").Text = "John Smith";
            Save(editor);

            Harness.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
            var item = Model(page).Items.Single();
            Assert.Equal(("St Mary", "John Smith"), (item.Cemetery, item.NameOnGrave));
            Assert.False(page.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public void SelectedItemIsEditedInPlaceOnlyBySave()
        {
            var page = Open(new Item { Id = "1", Cemetery = "St Mary", NameOnGrave = "John Smith" });
            var store = DependencyService.Get<IDataStore<Item>>();

            page.FindByName<ListView>("ItemsListView").SelectedItem = Model(page).Items[0];
            var editor = Editor();
            Field(editor, "NameOnGrave").Text = "Jane Smith";
            ((IMenuItemController)editor.ToolbarItems.Single(t => t.Text == "Cancel")).Activate();

            // Cancel leaves both the listed item and the stored one unchanged, so the editor's
            // edits do not reach the listed item before Save.
            Harness.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
            Assert.Equal("John Smith", Model(page).Items.Single().NameOnGrave);
            Assert.Equal("John Smith", store.GetItemsAsync().Result.Single().NameOnGrave);

            page.FindByName<ListView>("ItemsListView").SelectedItem = Model(page).Items[0];
            editor = Editor();
            Assert.Equal("John Smith", Field(editor, "NameOnGrave").Text);
            Field(editor, "NameOnGrave").Text = "Jane Smith";
            Save(editor);

            Harness.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
            Assert.Equal("Jane Smith", Model(page).Items.Single().NameOnGrave);
            // Save updates the existing record, keeping Id "1", instead of adding a second one.
            Assert.Equal(("1", "Jane Smith"), (store.GetItemsAsync().Result.Single().Id, store.GetItemsAsync().Result.Single().NameOnGrave));
        }

        [Fact]
        public void DeleteRemovesTheItem()
        {
            var page = Open(new Item { Id = "1", Cemetery = "St Mary", NameOnGrave = "John Smith" });

            ((IMenuItemController)Cell(page, 0).ContextActions.Single(m => m.Text == "Delete")).Activate();

            // The delete takes effect without waiting, so the list, the store and the empty
            // message are checked at once.
            Assert.Empty(Model(page).Items);
            Assert.Empty(DependencyService.Get<IDataStore<Item>>().GetItemsAsync().Result);
            Assert.True(page.FindByName<ContentView>("EmptyMessage").IsVisible);
        }

        [Fact]
        public void ViewLocationOpensTheMapOnlyForAReadablePosition()
        {
            var page = Open(new Item { Id = "1", NameOnGrave = "John Smith", Lat = "52.6309", Long = "-1.1398", HasLatLong = true },
                            new Item { Id = "2", NameOnGrave = "Jane Smith", Lat = "north", Long = "-1.1398", HasLatLong = true });

            // Each row has one button that opens the map. The second row's latitude cannot be read
            // as a number, so only the first row opens an address.
            foreach (var index in new[] { 0, 1 })
                Harness.Click(((Grid)Cell(page, index).View).Children.OfType<Button>().Single());

            // The opened addresses are read under their lock.
            lock (Xamarin.Essentials.Opened.Addresses)
                Assert.Equal(new[] { "geo:52.6309,-1.1398?q=John%20Smith" }, Xamarin.Essentials.Opened.Addresses);

            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Repeats the click under a culture whose decimal separator is a comma. The address
            // must still use points, so the coordinates must be parsed and written without the
            // current culture. The finally block restores the culture even if the click throws.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Harness.Click(((Grid)Cell(page, 0).View).Children.OfType<Button>().Single()); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            lock (Xamarin.Essentials.Opened.Addresses)
                Assert.Equal("geo:52.6309,-1.1398?q=John%20Smith", Xamarin.Essentials.Opened.Addresses.Last());
        }
    }
}
