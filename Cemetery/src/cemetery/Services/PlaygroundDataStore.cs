/*
 * Binds XmlDataStore to the playgrounds product, filtering lists by Site and naming each item by
 * Name; GetItemAsync rereads the file through Find.
 */
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    /// <summary>
    /// Playground equipment of product 3's Storage.xml.
    /// </summary>
    public class PlaygroundDataStore : XmlDataStore<PlaygroundItem>, IPlaygroundDataStore<PlaygroundItem>
    {
        public PlaygroundDataStore() : base((int)StorageManager.Products.Playgrounds, "Site") { }

        protected override string DisplayName(PlaygroundItem item) => item.Name;

        public async Task<PlaygroundItem> GetItemAsync(string id) => Find(id);
    }
}
