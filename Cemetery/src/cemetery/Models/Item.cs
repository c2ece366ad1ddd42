/*
 * Holds one grave inspection record as mutable auto-properties with no behaviour. It shares most
 * memorial fields with EpitaphItem, but locates the grave by Section and GraveNumber and names up
 * to two people through the Per1 and Per2 forename, surname and DOD strings. It has no display
 * strings, status colour, upload flag or site identifiers.
 */
using System;

namespace Cemetery.Models
{
    public class Item
    {
        public string Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public string Cemetery { get; set; }

        public string Inspector { get; set; }

        public DateTime InspectionDate { get; set; }

        public string GroundCondition { get; set; }

        /// <summary>
        /// Section and GraveNumber are both strings, so grave numbers are stored and compared as
        /// text, not numbers.
        /// </summary>
        public string Section { get; set; }

        public string GraveNumber { get; set; }

        public string NameOnGrave { get; set; }

        /// <summary>
        /// Illegible is independent of NameOnGrave; nothing here clears one when the other is set.
        /// </summary>
        public Boolean Illegible { get; set; }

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
        /// ReinspectDate is text while InspectionDate is a DateTime, so only the latter gets type
        /// checking.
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
        /// Two fixed slots of person fields; a third person has nowhere to go in this type.
        /// </summary>
        public string Per1Forname { get; set; }

        public string Per1Surname { get; set; }

        public string Per1DOD { get; set; }

        public string Per2Forname { get; set; }

        public string Per2Surname { get; set; }

        public string Per2DOD { get; set; }

        /// <summary>
        /// Lean values are stored as strings.
        /// </summary>
        public string LeaningFB { get; set; }
        public string LeaningLR { get; set; }


    }
}
