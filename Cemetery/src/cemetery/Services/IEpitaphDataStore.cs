/*
 * Declares an async epitaph record store: add, delete by id, refreshable filtered listing, lookup
 * returning EpitaphItem whatever T is, reset and reload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    public interface IEpitaphDataStore<T>
    {
        Task<bool> AddItemAsync(T item);

        Task<bool> DeleteItemAsync(string id);

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, string filter = null);

        Task<EpitaphItem> GetItemAsync(string id);

        Task<bool> ResetData();
        Task<bool> ReloadData();
    }
}
