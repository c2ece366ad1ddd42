/*
 * Holds one asset inspection record as mutable auto-properties with no behaviour: asset identity
 * and description, an inspection outcome and action each paired with an id string, inspector, up
 * to four image references, a captured position, display strings, next inspection date, notes, a
 * status colour and an upload flag.
 */
using System;

namespace Cemetery.Models
{
    public class AssetItem
    {
        public string Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime InspectionDate { get; set; }


        public string ACatID { get; set; }
        public string AssetType { get; set; }
        public string AssetNo { get; set; }
        public string AssetID { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Outcome and action each keep both a text and an id string; nothing here keeps the pair
        /// in step.
        /// </summary>
        public string InspectionOutcome { get; set; }
        public string InspectionOutcomeID { get; set; }
        public string AssetAction { get; set; }
        public string AssetActionID { get; set; }

        public string Inspector { get; set; }
        public string InspectorID { get; set; }

        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Image3 { get; set; }
        public string Image4 { get; set; }

        public string Lat { get; set; }
        public string Long { get; set; }
        public string Alt { get; set; }
        public string Accuracy { get; set; }
        public string LocationTimeStamp { get; set; }
        public bool HasLatLong { get; set; }


        public string DisplayName { get; set; }
        public string DisplayInspectionDate { get; set; }


        public DateTime NextInspectionDate { get; set; }
        public string Notes { get; set; }
        public System.Drawing.Color StatusColor { get; set; }

        public Boolean Uploaded { get; set; }

    }
}
