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
    public class AllotmentItemsViewModel : BaseViewModel
    {
        public new IAllotmentDataStore<AllotmentItem> DataStore => DependencyService.Get<IAllotmentDataStore<AllotmentItem>>() ?? new AllotmentDataStore();
        public ObservableRangeCollection<AllotmentItem> Items { get; }
        public ObservableRangeCollection<AllotmentItem> AllItems { get; set; }
        public ObservableRangeCollection<string> FilterOptions { get; }
        public Command LoadItemsCommand { get; set; }

        public AllotmentItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableRangeCollection<AllotmentItem>();
            AllItems = new ObservableRangeCollection<AllotmentItem>();
            FilterOptions = new ObservableRangeCollection<string> { "*All" };
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            MessagingCenter.Subscribe<AllotmentNewItemPage, AllotmentItem>(this, "RefreshData", async (obj, item) =>
            {
                await ExecuteLoadItemsCommand();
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
                FilterOptions.ReplaceRange(new[] { "*All" }.Concat(items.Select(i => i.Site).Distinct()));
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
            Items.ReplaceRange(AllItems.Where(a => a.Site == SelectedFilter || SelectedFilter == "*All"));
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
