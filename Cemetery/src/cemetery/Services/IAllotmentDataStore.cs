/*
 * Declares an async store of allotment records: add, filtered listing, lookup by id returning
 * AllotmentItem, reset and reload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    public interface IAllotmentDataStore<T>
    {
        Task<bool> AddItemAsync(T item);

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, string filter = null);

        Task<AllotmentItem> GetItemAsync(string id);

        Task<bool> ResetData();
        Task<bool> ReloadData();
    }
}
