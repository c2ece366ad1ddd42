/*
 * Maps a product's XML file to a cached list of models using reflection. The constructor reads the
 * file into items, and ToItem turns each Item element into a T and fills the derived display
 * fields. AddItemAsync writes a T back, with Text as the inverse of ToItem's parsing. Every write
 * saves the file and rereads it, so the cache matches what is on disk. T must have a string Id, a
 * bool Uploaded and a DateTime InspectionDate, and the group field must be a string property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using StorageManager;
using Xamarin.Forms;

namespace Cemetery.Services
{
    /// <summary>
    /// One product's Storage.xml, as Webservice.AsyncDownloadSites writes it: each Item's child
    /// elements are read into the model's properties of the same names and written back on save.
    /// </summary>
    public abstract class XmlDataStore<T> where T : new()
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Properties never copied to or from child elements: Id and the uploaded flag live in
        /// attributes, and the other three are computed in ToItem.
        /// </summary>
        static readonly string[] ListFields = { "Id", "Uploaded", "DisplayName", "DisplayInspectionDate", "StatusColor" };

        readonly int productId;
        readonly string groupField;
        protected List<T> items;

        protected XmlDataStore(int productId, string groupField)
        {
            this.productId = productId;
            this.groupField = groupField;
            items = Read();
        }

        protected string FilePath => DependencyService.Get<IStorage>().StorageFile(productId);

        /// <summary>The name the lists show for an item.</summary>
        protected abstract string DisplayName(T item);

        protected XDocument Load()
        {
            return File.Exists(FilePath) ? XDocument.Load(FilePath) : null;
        }

        protected List<T> Read()
        {
            XDocument document = Load();
            return document == null ? new List<T>() : document.Root.Elements("Item").Select(ToItem).ToList();
        }

        protected T ToItem(XElement node)
        {
            T item = new T();
            // Blanking every writable string first means a field absent from the XML reads as
            // empty rather than null.
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                property.SetValue(item, "");
            Set(item, "Id", (string)node.Attribute("Id"));
            // Only an uploaded attribute of exactly "1" counts as uploaded.
            Set(item, "Uploaded", (string)node.Attribute("uploaded") == "1");
            foreach (XElement field in node.Elements())
            {
                PropertyInfo property = typeof(T).GetProperty(field.Name.LocalName);
                // Skips elements with no matching writable property, and skips the list fields;
                // types other than string, bool and DateTime are ignored below.
                if (property == null || !property.CanWrite || ListFields.Contains(property.Name))
                    continue;
                if (property.PropertyType == typeof(string))
                    property.SetValue(item, field.Value);
                else if (property.PropertyType == typeof(bool))
                    property.SetValue(item, field.Value == "1" || field.Value.Equals("true", StringComparison.OrdinalIgnoreCase));
                else if (property.PropertyType == typeof(DateTime) && DateTime.TryParseExact(field.Value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    property.SetValue(item, date);
            }
            DateTime inspected = (DateTime)typeof(T).GetProperty("InspectionDate").GetValue(item);
            bool uploaded = (bool)typeof(T).GetProperty("Uploaded").GetValue(item);
            Set(item, "DisplayName", DisplayName(item));
            // A date missing or not in DateFormat stays at DateTime's default of year 1, which
            // marks an item that was never inspected and shows as blank.
            Set(item, "DisplayInspectionDate", inspected.Year <= 1 ? "" : inspected.ToString("dd/MM/yyyy"));
            // Uploaded takes priority: green if uploaded, otherwise white when never inspected and
            // yellow when inspected but not yet uploaded.
            Set(item, "StatusColor", uploaded ? System.Drawing.Color.LightGreen : inspected.Year <= 1 ? System.Drawing.Color.White : System.Drawing.Color.LightYellow);
            return item;
        }

        static void Set(T item, string name, object value)
        {
            // Properties that T lacks are skipped, which makes the display fields optional.
            typeof(T).GetProperty(name)?.SetValue(item, value);
        }

        static string Text(object value)
        {
            switch (value)
            {
                case null: return "";
                case DateTime date: return date.ToString(DateFormat, CultureInfo.InvariantCulture);
                // Writes "true" or "false", and ToItem reads either of these back, as well as "1".
                case bool flag: return flag ? "true" : "false";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public async Task<bool> AddItemAsync(T item)
        {
            XDocument document = Load() ?? new XDocument(new XElement("Items"));
            string id = (string)typeof(T).GetProperty("Id").GetValue(item);
            XElement node = document.Root.Elements("Item").FirstOrDefault(i => (string)i.Attribute("Id") == id);
            if (node == null)
            {
                // A new item with no Id gets a GUID, which is also set on the item so the caller
                // sees it.
                if (string.IsNullOrEmpty(id))
                    Set(item, "Id", id = Guid.NewGuid().ToString());
                node = new XElement("Item", new XAttribute("Id", id));
                document.Root.Add(node);
            }
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // Writes only writable string, bool and DateTime properties outside ListFields,
                // matching what ToItem can read back.
                if (!property.CanWrite || ListFields.Contains(property.Name) || !(property.PropertyType == typeof(string) || property.PropertyType == typeof(bool) || property.PropertyType == typeof(DateTime)))
                    continue;
                // SetElementValue replaces an existing child or adds a new one, so child elements
                // the model has no property for are left as they were.
                node.SetElementValue(property.Name, Text(property.GetValue(item)));
            }
            document.Save(FilePath);
            // Rereading refreshes the cache, including the computed display fields.
            items = Read();
            return true;
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            XDocument document = Load();
            // Removes every Item with this Id; with no file there is nothing to save, and the
            // method still returns true.
            document?.Root.Elements("Item").Where(i => (string)i.Attribute("Id") == id).Remove();
            document?.Save(FilePath);
            items = Read();
            return true;
        }

        public async Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, string filter = null)
        {
            if (forceRefresh)
                items = Read();
            // Null, empty or "*All" returns everything; otherwise only items whose group field
            // equals filter exactly are returned.
            if (string.IsNullOrEmpty(filter) || filter == "*All")
                return items.ToList();
            return items.Where(i => (string)typeof(T).GetProperty(groupField).GetValue(i) == filter).ToList();
        }

        protected T Find(string id)
        {
            // Reads the file afresh rather than the cache, and returns null for a class T when no
            // Id matches.
            return Read().FirstOrDefault(i => (string)typeof(T).GetProperty("Id").GetValue(i) == id);
        }

        public async Task<bool> ResetData()
        {
            // Clears only the cache; the file is untouched, and ReloadData or a forced refresh
            // brings the items back.
            items.Clear();
            return true;
        }

        public async Task<bool> ReloadData()
        {
            items = Read();
            return true;
        }
    }
}
