/*
 * Keeps Item records in a list that lives only as long as the store; nothing is written to disk.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    /// <summary>
    /// The cemetery list, held in memory for as long as the app runs.
    /// </summary>
    public class MockDataStore : IDataStore<Item>
    {
        readonly List<Item> items = new List<Item>();

        public async Task<bool> AddItemAsync(Item item)
        {
            // Removing any entry with the same Id first makes adding an upsert, and the item moves
            // to the end of the list.
            items.RemoveAll(i => i.Id == item.Id);
            items.Add(item);
            return true;
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            return items.RemoveAll(i => i.Id == id) > 0;
        }

        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            // forceRefresh is ignored, and a copy is returned so callers cannot change the store's
            // list.
            return items.ToList();
        }

        public async Task<bool> ResetData()
        {
            items.Clear();
            return true;
        }
    }
}
