/*
 * Lists allotments grouped by Site, always rereading the file on load, and reloads when
 * AllotmentNewItemPage sends RefreshData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.Views;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    public class AllotmentItemsViewModel : ProductItemsViewModel<AllotmentItem>
    {
        /// <summary>
        /// Hides the base DataStore; when nothing is registered, each access builds a new store
        /// that reads the file.
        /// </summary>
        public new IAllotmentDataStore<AllotmentItem> DataStore => DependencyService.Get<IAllotmentDataStore<AllotmentItem>>() ?? new AllotmentDataStore();

        public AllotmentItemsViewModel() : base(item => item.Site)
        {
            MessagingCenter.Subscribe<AllotmentNewItemPage, AllotmentItem>(this, "RefreshData", async (obj, item) =>
            {
                await ExecuteLoadItemsCommand();
            });
        }

        protected override Task<IEnumerable<AllotmentItem>> LoadItems() => DataStore.GetItemsAsync(true);
    }
}
