/*
 * Binds XmlDataStore to the allotments product, filtering lists by Site and naming each item by
 * Name; GetItemAsync rereads the file through Find.
 */
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    /// <summary>
    /// Allotment sites of product 1's Storage.xml.
    /// </summary>
    public class AllotmentDataStore : XmlDataStore<AllotmentItem>, IAllotmentDataStore<AllotmentItem>
    {
        public AllotmentDataStore() : base((int)StorageManager.Products.Allotments, "Site") { }

        protected override string DisplayName(AllotmentItem item) => item.Name;

        public async Task<AllotmentItem> GetItemAsync(string id) => Find(id);
    }
}
