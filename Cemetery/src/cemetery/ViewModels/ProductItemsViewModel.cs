/*
 * Shared list logic for product pages: the subclass supplies LoadItems and a function that picks
 * each item's group. A load rebuilds FilterOptions and AllItems, then FilterItems copies the
 * matching subset into Items, which is what the page shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    /// <summary>
    /// A product's list: every item of its store, filtered by the field the list groups on.
    /// </summary>
    public abstract class ProductItemsViewModel<T> : BaseViewModel
    {
        private readonly Func<T, string> group;

        public ObservableRangeCollection<T> Items { get; } = new ObservableRangeCollection<T>();
        public ObservableRangeCollection<T> AllItems { get; set; } = new ObservableRangeCollection<T>();
        public ObservableRangeCollection<string> FilterOptions { get; } = new ObservableRangeCollection<string> { "*All" };
        public Command LoadItemsCommand { get; set; }

        protected ProductItemsViewModel(Func<T, string> group)
        {
            this.group = group;
            Title = "Browse";
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        protected abstract Task<IEnumerable<T>> LoadItems();

        protected async Task ExecuteLoadItemsCommand()
        {
            // Ignores a load requested while another is still running.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                var items = await LoadItems();
                // "*All" always comes first, then each group once in first-seen order; items in
                // groups A, B, A give "*All", "A", "B".
                FilterOptions.ReplaceRange(new[] { "*All" }.Concat(items.Select(group).Distinct()));
                AllItems.ReplaceRange(items);
                // The selected filter is kept across loads, so a group that no longer exists
                // leaves Items empty.
                FilterItems();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void FilterItems()
        {
            Items.ReplaceRange(AllItems.Where(a => group(a) == SelectedFilter || SelectedFilter == "*All"));
        }

        private string selectedFilter = "*All";
        public string SelectedFilter
        {
            get => selectedFilter;
            set
            {
                // A null selection becomes "*All", and Items is rebuilt only when the value
                // actually changes.
                if (SetProperty(ref selectedFilter, value ?? "*All"))
                    FilterItems();
            }
        }
    }
}
