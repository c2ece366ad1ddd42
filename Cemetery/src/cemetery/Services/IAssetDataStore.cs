/*
 * Declares an async asset record store with add, delete by id, optionally refreshed and filtered
 * listing, id lookup returning AssetItem, reset and reload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    public interface IAssetDataStore<T>
    {
        Task<bool> AddItemAsync(T item);

        Task<bool> DeleteItemAsync(string id);

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, string filter = null);

        Task<AssetItem> GetItemAsync(string id);

        Task<bool> ResetData();
        Task<bool> ReloadData();
    }
}
