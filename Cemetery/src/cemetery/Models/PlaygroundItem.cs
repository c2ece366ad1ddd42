/*
 * Holds one playground equipment inspection record as mutable auto-properties with no behaviour.
 * Choices such as likelihood, severity, activity, hazard, action required, action category and
 * overall condition each come as a text value plus a separate id string. It also has image
 * references, a captured position, display strings, one boolean per inspected topic, follow-up
 * notes, a status colour and an upload flag.
 */
using System;

namespace Cemetery.Models
{
    public class PlaygroundItem
    {
        public string Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime InspectionDate { get; set; }

        public string PEID { get; set; }
        public string Name { get; set; }
        public string Site { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Each id and text pair is set independently; this class does not look one up from the
        /// other, so callers must keep them consistent.
        /// </summary>
        public string LikelihoodId { get; set; }
        public string Likelihood { get; set; }
        public string SeverityId { get; set; }
        public string Severity { get; set; }
        public string ActivityId { get; set; }
        public string Activity { get; set; }
        public string HazardId { get; set; }
        public string Hazard { get; set; }
        public string ActionRequiredId { get; set; }
        public string ActionRequired { get; set; }
        public string ActionCategoryId { get; set; }
        public string ActionCategory { get; set; }
        public string Assessor { get; set; }

        public string Inspector { get; set; }
        public string InspectorID { get; set; }
        public string OverallCondition { get; set; }
        public string OverallConditionId { get; set; }
        /// <summary>
        /// NoChange is a string rather than a bool, so it holds text, not a true/false value.
        /// </summary>
        public string NoChange { get; set; }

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


        /// <summary>
        /// The topic flags match those on AllotmentItem except that there is no Plant flag; each
        /// defaults to false.
        /// </summary>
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


        /// <summary>
        /// Unlike AllotmentItem there is no further ActionRequired text here beyond the one paired
        /// with ActionRequiredId above.
        /// </summary>
        public DateTime NextInspectionDate { get; set; }
        public string Notes { get; set; }
        public string ActionTaken { get; set; }
        public System.Drawing.Color StatusColor { get; set; }

        public Boolean Uploaded { get; set; }

    }
}
