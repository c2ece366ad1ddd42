/*
 * Lists assets grouped by AssetType, rereading the file on every load. RefreshData from
 * AssetNewItemPage triggers a reload, and DeleteItem from AssetItemsPage removes an asset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.Views;
using Xamarin.Forms;

namespace Cemetery.ViewModels
{
    public class AssetItemsViewModel : ProductItemsViewModel<AssetItem>
    {
        public new IAssetDataStore<AssetItem> DataStore => DependencyService.Get<IAssetDataStore<AssetItem>>() ?? new AssetDataStore();

        public AssetItemsViewModel() : base(item => item.AssetType)
        {
            MessagingCenter.Subscribe<AssetNewItemPage, AssetItem>(this, "RefreshData", async (obj, item) =>
            {
                await ExecuteLoadItemsCommand();
            });

            MessagingCenter.Subscribe<AssetItemsPage, AssetItem>(this, "DeleteItem", async (obj, item) =>
            {
                // Deletes from the file first, then from both the shown list and the full list, so
                // a later filter change does not bring the item back.
                await DataStore.DeleteItemAsync(item.Id);
                Items.Remove(item);
                AllItems.Remove(item);
            });
        }

        protected override Task<IEnumerable<AssetItem>> LoadItems() => DataStore.GetItemsAsync(true);
    }
}
