/*
 * Keeps a full list of epitaph items and a filtered copy for display, with filter choices built
 * from the cemeteries found in the data. Pages reach it through MessagingCenter to add, delete or
 * refresh items, and each of these goes to the data store and then changes the lists. A load
 * fetches every item, rebuilds FilterOptions behind the fixed "*All" entry, replaces AllItems and
 * filters it into Items. Changing SelectedFilter refilters AllItems without calling the store.
 */
using Cemetery.Models;
using Cemetery.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MvvmHelpers;
using Cemetery.Services;
using System.Windows.Input;

namespace Cemetery.ViewModels
{
    public class EpitaphItemsViewModel : EpitaphBaseViewModel
    {

        /// <summary>
        /// What the page shows, rebuilt from AllItems by FilterItems after each load or filter
        /// change.
        /// </summary>
        public ObservableRangeCollection<EpitaphItem> Items { get; }
        public ObservableRangeCollection<EpitaphItem> AllItems { get; set; }
        public ObservableRangeCollection<string> FilterOptions { get; }
        public Command LoadItemsCommand { get; set; }


        public EpitaphItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableRangeCollection<EpitaphItem>();
            AllItems = new ObservableRangeCollection<EpitaphItem>();

            FilterOptions = new ObservableRangeCollection<string>
            {
                "*All"
            };

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<EpitaphNewItemPage, EpitaphItem>(this, "AddItem", async (obj, item) =>
            {
                // An item with an empty Id gets a new GUID and appears at once, but the reload
                // that follows rebuilds Items from the store anyway.
                if (item.Id == "")
                {
                    item.Id = Guid.NewGuid().ToString();
                    Items.Add(item);
                }
                await DataStore.AddItemAsync(item);

                await ExecuteLoadItemsCommand();
            });

            MessagingCenter.Subscribe<EpitaphItemsPage, EpitaphItem>(this, "DeleteItem", async (obj, item) =>
            {
                await DataStore.DeleteItemAsync(item.Id);
                // The item leaves the visible list and AllItems, so a later filter does not bring it
                // back. FilterOptions keep its cemetery until the next load.
                Items.Remove(item);
                AllItems.Remove(item);
            });

            MessagingCenter.Subscribe<EpitaphNewItemPage, EpitaphItem>(this, "RefreshData", async (obj, item) =>
            {
                await ExecuteLoadItemsCommand();
            });

        }
        Android.Content.Context mContext = Android.App.Application.Context;

        async Task ExecuteLoadItemsCommand()
        {
            // While another load is running this returns at once, so an overlapping request is
            // dropped, not queued.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);

                // There is one group per distinct Cemetery, in order of first appearance:
                // cemeteries A, B, A give the options "*All", A, B.
                var groups = items.GroupBy(t => t.Cemetery).Select(g => new { Site = g.Key, Items = g.Count() });

                // Removes every entry after index 0, so "*All" stays first and cemeteries from
                // earlier loads do not pile up.
                if(FilterOptions.Count > 1)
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

                // Add all items to source
                AllItems.ReplaceRange(items);

                // Filter list based on filter option
                FilterItems();
            }
            catch (Exception ex)
            {
                // Any load failure is shown as an alert, and the finally block clears IsBusy so
                // later loads can run.
                await Application.Current.MainPage.DisplayAlert("Load Error", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void FilterItems()
        {
            // Keeps items whose Cemetery equals the selected option, or every item when "*All" is
            // selected.
            Items.ReplaceRange(AllItems.Where(a => a.Cemetery == SelectedFilter || SelectedFilter == "*All"));
        }

        private string selectedFilter = "*All";
        public string SelectedFilter
        {
            get => selectedFilter;
            set
            {
                // SetProperty reports a change only when the value differs, so picking the same
                // option again does not refilter.
                if (SetProperty(ref selectedFilter, value))
                {
                    FilterItems();
                }
            }
        }
    }
    public class EpitaphModel
    {
        public EpitaphModel() { }
    }
    public class EpitaphControls
    {
        public string Id { get; set; }
        public string Value { get; set; }

        public string ControlId { get; set; }
    }
}
