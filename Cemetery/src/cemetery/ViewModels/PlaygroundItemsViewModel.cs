/*
 * Keeps playground items in a full list and a filtered list for display, with filter choices built
 * from each item's Site. A load pulls every item from the data store, rebuilds the choices behind
 * "*All" and refilters into Items. New items and refresh requests arrive through MessagingCenter
 * from the new-item page, and each one ends in a reload.
 */
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MvvmHelpers;

namespace Cemetery.ViewModels
{
    public class PlaygroundItemsViewModel : PlaygroundBaseViewModel
    {

        public ObservableRangeCollection<PlaygroundItem> Items { get; }
        public ObservableRangeCollection<PlaygroundItem> AllItems { get; set; }
        public ObservableRangeCollection<string> FilterOptions { get; }
        public Command LoadItemsCommand { get; set; }


        public PlaygroundItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableRangeCollection<PlaygroundItem>();
            AllItems = new ObservableRangeCollection<PlaygroundItem>();

            FilterOptions = new ObservableRangeCollection<string>
            {
                "*All"
            };

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<PlaygroundNewItemPage, PlaygroundItem>(this, "AddItem", async (obj, item) =>
            {
                // An empty Id is replaced with a new GUID before saving, so the item shows at
                // once, and the reload then rebuilds Items from the store.
                if (item.Id == "")
                {
                    item.Id = Guid.NewGuid().ToString();
                    Items.Add(item);
                }
                await DataStore.AddItemAsync(item);

                await ExecuteLoadItemsCommand();
            });


            MessagingCenter.Subscribe<PlaygroundNewItemPage, PlaygroundItem>(this, "RefreshData", async (obj, item) =>
            {
                await ExecuteLoadItemsCommand();
            });
            
            
        }


        async Task ExecuteLoadItemsCommand()
        {
            // A load already in progress makes this return at once, so a second request is
            // dropped, not queued.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);

                // Add all filter options
                var groups = items.GroupBy(t => t.Site).Select(g => new { Site = g.Key, Items = g.Count() });

                // Clears all but the first entry, "*All", before adding one entry per distinct
                // Site in order of first appearance.
                if (FilterOptions.Count > 1)
                {
                    do
                    {
                        FilterOptions.RemoveAt(1);
                    } while (FilterOptions.Count > 1);

                }

                foreach (var group in groups)
                {

                    FilterOptions.Add(group.Site);

                }
                // If SelectedFilter was set to null, it falls back to the first option, "*All".
                // The value is written to the field, so there is no change notification or extra
                // filter pass before FilterItems below.
                if (selectedFilter is null)
                {
                    selectedFilter = FilterOptions.First();
                }

                // Add all items to source
                AllItems.ReplaceRange(items);

                // Filter list based on filter option
                FilterItems();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Load Error", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void FilterItems()
        {
            // With "*All" every item passes; otherwise only items whose Site matches do, so
            // selecting Site "North" shows only North items.
            Items.ReplaceRange(AllItems.Where(a => a.Site == SelectedFilter || SelectedFilter == "*All"));
        }

        private string selectedFilter = "*All";
        public string SelectedFilter
        {
            get => selectedFilter;
            set
            {
                // Refilters only when SetProperty finds a different value.
                if(SetProperty(ref selectedFilter, value))
                {
                    FilterItems();
                }
            }

        }
    }

    public class PlaygroundModel
    {
        public PlaygroundModel() { }
    }

    public class PlaygroundControls
    {
        public string Id { get; set; }
        public string Value { get; set; }

        public string Description { get; set; }
    }
}
