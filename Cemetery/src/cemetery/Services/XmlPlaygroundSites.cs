/*
 * Holds one playground site entry: PEID, name, site and description, with a creation time.
 */
using System;

namespace Cemetery.Services
{
    public class XmlPlaygroundSites
    {
        public XmlPlaygroundSites()
        {
        }

        /// <summary>
        /// Sets CreatedDate to local DateTime.Now; with the empty constructor it stays
        /// DateTime.MinValue and the strings stay null.
        /// </summary>
        public XmlPlaygroundSites(string peid, string name, string site, string description)
        {
            CreatedDate = DateTime.Now;
            PEID = peid;
            Name = name;
            Site = site;
            Description = description;
        }

        public DateTime CreatedDate { get; set; }
        public string PEID { get; set; }
        public string Name { get; set; }
        public string Site { get; set; }
        public string Description { get; set; }

    }
}
