/*
 * Binds XmlDataStore to the epitaph product, filtering lists by Cemetery and naming items by plot
 * number and surname. GetInterments reads each plot's interments from nested elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cemetery.Models;

namespace Cemetery.Services
{
    /// <summary>
    /// Memorial plots of product 6's Storage.xml, each with the interments merged into it.
    /// </summary>
    public class EpitaphDataStore : XmlDataStore<EpitaphItem>, IEpitaphDataStore<EpitaphItem>
    {
        public EpitaphDataStore() : base((int)StorageManager.Products.Epitaph, "Cemetery") { }

        protected override string DisplayName(EpitaphItem item) => item.PT_NO + " " + item.Surname;

        public async Task<EpitaphItem> GetItemAsync(string id) => Find(id);

        public IEnumerable<EpitaphIntermentItem> GetInterments(string id)
        {
            // Reads the file afresh rather than using the cached items; with no file, or no Item
            // with this Id, the result is an empty list.
            XElement node = Load()?.Root.Elements("Item").FirstOrDefault(i => (string)i.Attribute("Id") == id);
            if (node == null)
                return new List<EpitaphIntermentItem>();
            // A missing Intermentno, Forenames or Surname child leaves that field null.
            return node.Elements("Interments").Elements("Interment").Select(i => new EpitaphIntermentItem
            {
                Intermentno = (string)i.Element("Intermentno"),
                Forenames = (string)i.Element("Forenames"),
                Surname = (string)i.Element("Surname")
            }).ToList();
        }
    }
}
