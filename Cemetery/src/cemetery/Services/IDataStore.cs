/*
 * Declares a minimal generic async store: add, delete by id, list with optional refresh, and
 * reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cemetery.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);

        Task<bool> ResetData();

    }
}
