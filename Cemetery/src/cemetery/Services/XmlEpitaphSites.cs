/*
 * Holds one epitaph site entry with cemetery, grave identifiers and one interment's names, plus a
 * list of interment entries.
 */
using System;
using System.Collections.Generic;

namespace Cemetery.Services
{
    public class XmlEpitaphSites
    {
        /// <summary>
        /// A public field, not a property, initialised to an empty list so it is not null after
        /// construction unless reassigned.
        /// </summary>
        public List<XmlEpitaphSitesInterment> Interments = new List<XmlEpitaphSitesInterment>();

        public XmlEpitaphSites()
        {
        }

        /// <summary>
        /// No constructor sets CreatedDate, so it stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string CS_ID { get; set; }
        public string Cemetery { get; set; }
        public string PT_NO { get; set; }
        public string PTID { get; set; }
        public string GTID { get; set; }
        public string Intermentno { get; set; }
        public string Forenames { get; set; }
        public string Surname { get; set; }
    }

    public class XmlEpitaphSitesInterment
    {
        public XmlEpitaphSitesInterment()
        {
        }

        public string Intermentno { get; set; }
        public string Forenames { get; set; }
        public string Surname { get; set; }
    }
}
