using System;

namespace Cemetery.Models
{
    /// <summary>
    /// One playground inspection record; each coded choice is a text and id pair that should be set
    /// together.
    /// </summary>
    public class PlaygroundItem
    {
        public string Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime InspectionDate { get; set; }

        public string PEID { get; set; }
        public string Name { get; set; }
        public string Site { get; set; }
        public string Description { get; set; }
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
        /// NoChange is a string, not a bool.
        /// </summary>
        public string NoChange { get; set; }

        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Image3 { get; set; }
        public string Image4 { get; set; }

        /// <summary>
        /// Position is held as strings; check HasLatLong before parsing these.
        /// </summary>
        public string Lat { get; set; }
        public string Long { get; set; }
        public string Alt { get; set; }
        public string Accuracy { get; set; }
        public string LocationTimeStamp { get; set; }
        public bool HasLatLong { get; set; }



        public string DisplayName { get; set; }
        public string DisplayInspectionDate { get; set; }


        /// <summary>
        /// A DateTime defaults to DateTime.MinValue when unset.
        /// </summary>
        public DateTime NextInspectionDate { get; set; }
        public string Notes { get; set; }
        public string ActionTaken { get; set; }
        /// <summary>
        /// System.Drawing.Color, not the Xamarin.Forms colour type.
        /// </summary>
        public System.Drawing.Color StatusColor { get; set; }

        /// <summary>
        /// Defaults to false, so new records count as not yet uploaded.
        /// </summary>
        public Boolean Uploaded { get; set; }

    }
}
