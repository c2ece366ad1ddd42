using System;
using System.Linq;
using System.Threading.Tasks;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.Views;
using MvvmHelpers;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    public class AssetItemsViewModel : BaseViewModel
    {
        public new IAssetDataStore<AssetItem> DataStore => DependencyService.Get<IAssetDataStore<AssetItem>>() ?? new AssetDataStore();
        public ObservableRangeCollection<AssetItem> Items { get; }
        public ObservableRangeCollection<AssetItem> AllItems { get; set; }
        public ObservableRangeCollection<string> FilterOptions { get; }
        public Command LoadItemsCommand { get; set; }

        public AssetItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableRangeCollection<AssetItem>();
            AllItems = new ObservableRangeCollection<AssetItem>();
            FilterOptions = new ObservableRangeCollection<string> { "*All" };
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<AssetNewItemPage, AssetItem>(this, "RefreshData", async (obj, item) =>
            {
                await ExecuteLoadItemsCommand();
            });

            MessagingCenter.Subscribe<AssetItemsPage, AssetItem>(this, "DeleteItem", async (obj, item) =>
            {
                await DataStore.DeleteItemAsync(item.Id);
                Items.Remove(item);
                AllItems.Remove(item);
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                var items = await DataStore.GetItemsAsync(true);
                FilterOptions.ReplaceRange(new[] { "*All" }.Concat(items.Select(i => i.AssetType).Distinct()));
                AllItems.ReplaceRange(items);
                FilterItems();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void FilterItems()
        {
            Items.ReplaceRange(AllItems.Where(a => a.AssetType == SelectedFilter || SelectedFilter == "*All"));
        }

        private string selectedFilter = "*All";
        public string SelectedFilter
        {
            get => selectedFilter;
            set
            {
                if (SetProperty(ref selectedFilter, value ?? "*All"))
                    FilterItems();
            }
        }
    }
}
