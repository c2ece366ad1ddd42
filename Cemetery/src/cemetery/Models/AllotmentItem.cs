/*
 * Holds one allotment inspection record as mutable auto-properties with no logic of its own. It
 * bundles identifiers and dates, up to four image references, a captured position, display
 * strings, one boolean flag per inspected topic, follow-up notes and actions, a status colour and
 * an upload flag.
 */
using System;

namespace Cemetery.Models
{
    public class AllotmentItem
    {
        public string Id { get; set; }

        /// <summary>
        /// Nothing here assigns the dates, so they stay at DateTime.MinValue until a caller sets
        /// them.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        public DateTime InspectionDate { get; set; }

        public string ALOTID { get; set; }
        public string Name { get; set; }
        public string Site { get; set; }
        public string Cultivation { get; set; }

        public string Condition { get; set; }


        public string Inspector { get; set; }
        public string InspectorID { get; set; }

        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Image3 { get; set; }
        public string Image4 { get; set; }

        /// <summary>
        /// Position values are kept as strings, and HasLatLong records separately whether a
        /// position was captured; nothing here ties the two together.
        /// </summary>
        public string Lat { get; set; }
        public string Long { get; set; }
        public string Alt { get; set; }
        public string Accuracy { get; set; }
        public string LocationTimeStamp { get; set; }
        public bool HasLatLong { get; set; }


        /// <summary>
        /// Display text is not derived from Name or InspectionDate by this class, so it must be set
        /// separately.
        /// </summary>
        public string DisplayName { get; set; }
        public string DisplayInspectionDate { get; set; }


        /// <summary>
        /// Each topic flag is an independent bool defaulting to false, so a new item starts with no
        /// topic marked.
        /// </summary>
        public bool Plant { get; set; }
        public bool Asbestos { get; set; }
        public bool Bonfires { get; set; }
        public bool Boundary { get; set; }
        public bool Carpets { get; set; }
        public bool CompostBins { get; set; }
        public bool Fencing { get; set; }
        public bool Fertiliser { get; set; }
        public bool FirePrevention { get; set; }
        public bool Fixtures { get; set; }
        public bool Fuel { get; set; }
        public bool Gates { get; set; }
        public bool Glass { get; set; }
        public bool Hedging { get; set; }
        public bool Paths { get; set; }
        public bool Ponds { get; set; }
        public bool Refuse { get; set; }
        public bool Signs { get; set; }
        public bool Structures { get; set; }
        public bool Trees { get; set; }
        public bool TripHazards { get; set; }
        public bool Vermin { get; set; }
        public bool WaterSupply { get; set; }
        public bool WaterStorage { get; set; }
        public bool Other { get; set; }


        public DateTime NextInspectionDate { get; set; }
        public string Notes { get; set; }
        public string ActionTaken { get; set; }
        public string ActionRequired { get; set; }
        /// <summary>
        /// A System.Drawing.Color struct, which stays Color.Empty until a status colour is
        /// assigned.
        /// </summary>
        public System.Drawing.Color StatusColor { get; set; }

        public Boolean Uploaded { get; set; }

    }
}
