/*
 * Defines epitaph memorial inspection data as plain mutable property bags. EpitaphItem is the full
 * record: memorial type and condition fields, risk and pass/fail results, images, a captured
 * position, lean readings, several site and grave identifiers, one interment's names, display
 * strings and an upload flag. EpitaphInterment and EpitaphIntermentItem both carry an interment
 * number and names, the former adding a DisplayName.
 */
using System;

namespace Cemetery.Models
{
    /// <summary>
    /// DisplayName is a separate string that this class does not compute from Forenames and
    /// Surname.
    /// </summary>
    public class EpitaphInterment
    {
        public EpitaphInterment()
        {
        }

        public string Intermentno { get; set; }
        public string Forenames { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }

    }

    public class EpitaphItem
    {
        public string Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public string Cemetery { get; set; }

        public string Inspector { get; set; }

        public DateTime InspectionDate { get; set; }

        public string GroundCondition { get; set; }

        public string NameOnGrave { get; set; }

        /// <summary>
        /// Illegible is kept apart from NameOnGrave; both can be set at once, as nothing here
        /// relates them.
        /// </summary>
        public Boolean Illegible { get; set; }

        /// <summary>
        /// Height, Kerb, MultipartCross, Monolith and Vase are strings while neighbours such as
        /// Headstone and Tablet are booleans, so these hold text rather than a yes/no value.
        /// </summary>
        public string Height { get; set; }

        public Boolean Headstone { get; set; }

        public string Kerb { get; set; }

        public string MultipartCross { get; set; }

        public Boolean Tablet { get; set; }

        public Boolean Slab { get; set; }

        public Boolean Statue { get; set; }

        public string Monolith { get; set; }

        public Boolean Book { get; set; }

        public string Vase { get; set; }

        public Boolean DVT { get; set; }

        public Boolean LawnMemorial { get; set; }

        public string PrimaryMaterial { get; set; }

        public string PrimaryColour { get; set; }

        public string MemorialCondition { get; set; }

        public string Foundation { get; set; }

        public string JointCondition { get; set; }

        public string KerbCondition { get; set; }
        public Boolean Vandalism { get; set; }
        public Boolean Weathering { get; set; }
        public Boolean Movement { get; set; }
        public Boolean Complete { get; set; }
        public Boolean Signage { get; set; }


        public Boolean HighRiskArea { get; set; }

        public string RiskCategory { get; set; }

        /// <summary>
        /// ReinspectDate is a string, unlike the DateTime dates above, so no date parsing happens
        /// here.
        /// </summary>
        public string ReinspectDate { get; set; }

        public string PassFail { get; set; }

        public string FailureForce { get; set; }

        public string Action { get; set; }

        public string Comment { get; set; }

        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Image3 { get; set; }
        public string Image4 { get; set; }

        public string Lat { get; set; }
        public string Long { get; set; }
        public string Alt { get; set; }
        public string Accuracy { get; set; }
        public string LocationTimeStamp { get; set; }
        public Boolean HasLatLong { get; set; }

        /// <summary>
        /// LeaningFB and LeaningLR are strings, so any numeric reading is stored as text.
        /// </summary>
        public string LeaningFB { get; set; }
        public string LeaningLR { get; set; }

        public string PrimaryMaterialId { get; set; }

        public string CS_ID { get; set; }
        public string PT_NO { get; set; }
        public string Intermentno { get; set; }
        public string PTID { get; set; }
        public string GTID { get; set; }
        public string HeritEDGEUrl { get; set; }

        /// <summary>
        /// Only one interment's names sit on the item itself; the interment classes below hold
        /// names per interment.
        /// </summary>
        public string Forenames { get; set; }

        public string Surname { get; set; }



        public System.Drawing.Color StatusColor { get; set; }

        public string DisplayName { get; set; }
        public string DisplayInspectionDate { get; set; }

        public Boolean Uploaded { get; set; }

    }

    /// <summary>
    /// Carries the same three fields as EpitaphInterment but without DisplayName.
    /// </summary>
    public class EpitaphIntermentItem
    {
        public EpitaphIntermentItem()
        {
        }

        public string Intermentno { get; set; }
        public string Forenames { get; set; }
        public string Surname { get; set; }
    }
}
