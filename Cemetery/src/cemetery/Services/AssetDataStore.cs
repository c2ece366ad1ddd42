/*
 * Binds XmlDataStore to the asset product, filtering lists by AssetType and naming each item by
 * asset number and description, e.g. "A12 Bench".
 */
using System.Threading.Tasks;
using Cemetery.Models;

namespace Cemetery.Services
{
    /// <summary>
    /// Assets of product 4's Storage.xml.
    /// </summary>
    public class AssetDataStore : XmlDataStore<AssetItem>, IAssetDataStore<AssetItem>
    {
        public AssetDataStore() : base((int)StorageManager.Products.AssetManagement, "AssetType") { }

        protected override string DisplayName(AssetItem item) => item.AssetNo + " " + item.Description;

        public async Task<AssetItem> GetItemAsync(string id) => Find(id);
    }
}
