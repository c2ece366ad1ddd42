/*
 * Holds one allotment site entry with its ALOTID, name and site.
 */
using System;

namespace Cemetery.Services
{
    public class XmlAllotmentSites
    {
        public XmlAllotmentSites()
        {
        }

        /// <summary>
        /// Stamps CreatedDate with local DateTime.Now; the empty constructor leaves it at
        /// DateTime.MinValue.
        /// </summary>
        public XmlAllotmentSites(string alotid, string name, string site)
        {
            CreatedDate = DateTime.Now;
            ALOTID = alotid;
            Name = name;
            Site = site;
        }

        public DateTime CreatedDate { get; set; }
        public string ALOTID { get; set; }
        public string Name { get; set; }
        public string Site { get; set; }

    }
}
