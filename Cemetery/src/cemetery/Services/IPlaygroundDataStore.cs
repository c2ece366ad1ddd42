/*
 * Declares an async playground record store: add, refreshable filtered listing, id lookup typed as
 * PlaygroundItem, reset and reload; it has no delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    public interface IPlaygroundDataStore<T>
    {
        Task<bool> AddItemAsync(T item);

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, string filter = null);

        Task<PlaygroundItem> GetItemAsync(string id);

        Task<bool> ResetData();
        Task<bool> ReloadData();
    }
}
