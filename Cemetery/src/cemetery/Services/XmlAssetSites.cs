/*
 * Holds one asset site entry: WorkInspectID, ACatID, asset type, number, id, description, location
 * and type strings, plus a creation time.
 */
using System;

namespace Cemetery.Services
{
    public class XmlAssetSites
    {
        public XmlAssetSites()
        {
        }

        /// <summary>
        /// Copies each argument to the same-named property and sets CreatedDate to local
        /// DateTime.Now; the parameterless constructor leaves every string null and CreatedDate at
        /// DateTime.MinValue.
        /// </summary>
        public XmlAssetSites(string workInspectID, string acatID, string assetType, string assetNo,
            string assetID, string description, string location, string type)
        {
            CreatedDate = DateTime.Now;
            WorkInspectID = workInspectID;
            ACatID = acatID;
            AssetType = assetType;
            AssetNo = assetNo;
            AssetID = assetID;
            Description = description;
            Location = location;
            Type = type;
        }

        public DateTime CreatedDate { get; set; }
        public string WorkInspectID { get; set; }
        public string ACatID { get; set; }
        public string AssetType { get; set; }
        public string AssetNo { get; set; }
        public string AssetID { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Type { get; set; }

    }
}
