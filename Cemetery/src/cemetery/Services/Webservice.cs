/*
 * Talks to a SOAP 1.2 web service over HTTP POST to activate the device, download its settings,
 * download site and control lists for each product, and upload zipped inspection results. Each
 * call wraps named string arguments in an envelope, parses the reply, and copies the children of
 * the "<Procedure>Response" element into a string dictionary keyed by local name. Callers then
 * check a "...Result" entry and decode a base64 "File" entry. The synchronous path fills a
 * dictionary passed by ref, while the async path writes into the shared ServiceResponse property,
 * so each async caller replaces that dictionary before its call and reads it before the next call.
 * Downloads are rewritten into local XML and saved through IStorage as data file 1 for sites or
 * data file 2 for controls, and a successful upload flags the sent items in the product data file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Cemetery.Services;
using LoggingManager;
using StorageManager;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.IO;
using Plugin.Connectivity;

using Cemetery.Models;
using Android.App;
using Android.Content;
using Xamarin.Forms;

namespace Cemetery.Services
{
    /// <summary>
    /// Every method opens its own web request, so no connection is kept between calls. The state
    /// that outlives a call is LastError, the ServiceResponse dictionary written by the async
    /// sends, and the context, logger and base URL set when the instance is created.
    /// </summary>
    class Webservice
    {
        #region Webservices

        /// <summary>
        /// The application context is read once, when the instance is built. GetSerialNumber uses
        /// it to open preferences on every call, while GetSettings fetches the application context
        /// again by itself.
        /// </summary>
        Context mContext = global::Android.App.Application.Context;

        /// <summary>
        /// The logger is resolved through the Xamarin.Forms DependencyService when the instance is
        /// created. Both send methods, the upload and the settings download write their progress
        /// and errors to its file log.
        /// </summary>
        private ILogging logging = DependencyService.Get<ILogging>();

        /// <summary>
        /// This is the backing field of ServiceResponse. It stays null until an async method
        /// assigns a new dictionary, so reading ServiceResponse before any async call returns null.
        /// </summary>
        private Dictionary<String, string> _serviceResponse;

        //Transfer errors back
        public string LastError = "";

        //Webservice URL
        private string WebserviceUrl = System.Environment.GetEnvironmentVariable("CEMETERY_WEBSERVICE_URL") ?? "https://webservice.example/";

        /// <summary>
        /// Activates the device with the given serial number and product key; true only if the
        /// service answers and ActivateResult begins with "True". Casing matters here, unlike the
        /// other calls, which compare in lower case.
        /// </summary>
        public bool IsActivated(string SerialNumber, string ProductKey)
        {
            Dictionary<String, string> ServiceResponse = new Dictionary<string, string>();

            // Each key is written as an element name inside the Activate element, and each value
            // becomes its escaped text, so the key spelling is what the service receives.
            Dictionary<String, string> Arguments = new Dictionary<string, string>();
            Arguments["SerialNumber"] = SerialNumber;
            Arguments["ProductKey"] = ProductKey;

            // The endpoint is the base URL with "EdgeController.asmx" appended and no separator
            // added. A base ending in "/svc/" gives "/svc/EdgeController.asmx", but a base without
            // the trailing slash would run the two parts together.
            if (SendToWebService(WebserviceUrl + "EdgeController.asmx", "Activate", Arguments, ref ServiceResponse))
            {
                // A response element with no children gives an empty dictionary, and that case
                // falls through to false without touching LastError.
                if (ServiceResponse.Count > 0)
                {
                    // Indexing throws KeyNotFoundException if the response lacks ActivateResult;
                    // this sits outside any try, so the exception reaches the caller.
                    return (ServiceResponse["ActivateResult"].StartsWith("True"));
                }
            }
            // This is reached when the send failed or came back empty. LastError was set by
            // SendToWebService only if the failure had no server response body, so it may still
            // hold text from an earlier call.
            return false;
        }


        /// <summary>
        /// Downloads the device settings, stores the per-product flags from root/device in
        /// preferences, and saves the rest of the document as Settings.xml.
        /// </summary>
        public bool GetSettings()
        {
            Dictionary<String, string> ServiceResponse = new Dictionary<string, string>();

            Dictionary<String, string> Arguments = new Dictionary<string, string>();
            // The serial number is read from preferences when the request is built, so it must
            // already have been stored, for example during activation, before settings can be
            // fetched for the right device.
            Arguments["SerialNumber"] = GetSerialNumber();

            // The synchronous send is used here, so this method never touches the shared
            // ServiceResponse property that the async methods depend on.
            if (SendToWebService(WebserviceUrl + "EdgeController.asmx", "GetSettings", Arguments, ref ServiceResponse))
            {
                if (ServiceResponse.Count > 0)
                {
                    // ToLower makes "True" and "TRUE" pass here, unlike the StartsWith check in
                    // IsActivated. This lookup sits outside the try, so a reply without
                    // GetSettingsResult throws to the caller instead of setting LastError.
                    if (ServiceResponse["GetSettingsResult"].ToLower() == "true")
                    {
                        try
                        {
                            //Get the directory in Isolated Storage that stores the XML document
                            IStorage StorageInterface = DependencyService.Get<IStorage>();
                            XmlDocument XmlAppSettings = new XmlDocument();
                            // A null resolver keeps the parser from fetching any external DTD or
                            // entity named in the downloaded settings document.
                            XmlAppSettings.XmlResolver = null;
                            // The storage service supplies the full path of Settings.xml, and the
                            // Save call below overwrites the file at that path.
                            string SettingsFile = StorageInterface.StorageFile("", "Settings.xml");

                            // The settings document travels base64-encoded in the File entry. A
                            // missing File key, bad base64 or malformed XML all throw into the
                            // catch below, which records the message in LastError.
                            byte[] DataByte = Convert.FromBase64String(ServiceResponse["File"]);
                            XmlAppSettings.LoadXml(System.Text.Encoding.UTF8.GetString(DataByte));

                            // The device node is copied into preferences and then removed, so
                            // Settings.xml as saved never holds it; a missing node leaves the
                            // preferences unchanged.
                            XmlNode DeviceNode = XmlAppSettings.SelectSingleNode("//root/device");
                            if (DeviceNode != null)
                            {
                                // A fresh preferences wrapper is built over the application
                                // context for these writes. Each flag is written as soon as its
                                // element is read, before the document is saved.
                                AppPreferences _preference = new AppPreferences(global::Android.App.Application.Context);
                                // A missing child element is stored as an empty string, since this
                                // overload of GetXmlNode defaults to "".
                                _preference.setKey("AL", GetXmlNode(DeviceNode, "allotments", null));
                                _preference.setKey("CM", GetXmlNode(DeviceNode, "cemetery", null));
                                _preference.setKey("PL", GetXmlNode(DeviceNode, "playground", null));
                                _preference.setKey("AS", GetXmlNode(DeviceNode, "assets", null));
                                _preference.setKey("MK", GetXmlNode(DeviceNode, "market", null));
                                _preference.setKey("EP", GetXmlNode(DeviceNode, "epitaph", null));
                                // Removal must follow the reads above, as they take their values
                                // from this node.
                                DeviceNode.ParentNode.RemoveChild(DeviceNode);
                            }

                            // The document is saved only after the device node was removed, so
                            // Settings.xml as written keeps everything the server sent except that
                            // node.
                            XmlAppSettings.Save(SettingsFile);
                            logging.LogToFile("Downloaded Settings.xml");

                            // True means the settings file was written. The flags were updated
                            // only if the device node was present.
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // If saving fails after the device flags were written, the preferences
                            // already hold the new values even though the method returns false.
                            LastError = ex.Message;
                        }
                    }
                }
            }
            return false;           
        }

        /// <summary>
        /// Synchronous twin of AsyncSendToWebService that fills the dictionary passed by ref.
        /// Returns true only after the whole response has been read into it; on failure LastError
        /// holds the message, except for a WebException carrying a response body, which is only
        /// logged.
        /// </summary>
        private bool SendToWebService(string WebServiceUrl, string Procedure, Dictionary<String, string> Arguments, ref Dictionary<String, string> ServiceResponse)
        {
            //Build SOAP Request
            string SoapXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine;       
            SoapXML += "<soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">" + Environment.NewLine;
            SoapXML += "  <soap12:Body>" + Environment.NewLine;
            // The procedure element declares the service namespace as its default, so the argument
            // elements written inside it inherit that namespace without a prefix of their own. The
            // procedure name is inserted unescaped.
            SoapXML += "<" + Procedure + " xmlns=\"https://www.vendor.example/\">" + Environment.NewLine;
            foreach (KeyValuePair<string,string> Argument in Arguments)
            {
                // Values pass through SecurityElement.Escape, so an argument such as "a<b" is sent
                // as "a&lt;b", while keys are written as given.
                SoapXML += "<" + Argument.Key + ">" + System.Security.SecurityElement.Escape(Argument.Value) + "</" + Argument.Key + ">" + Environment.NewLine;
            }
            SoapXML += "</" + Procedure + ">" + Environment.NewLine;
            SoapXML += "</soap12:Body>" + Environment.NewLine;
            SoapXML += "</soap12:Envelope>" + Environment.NewLine;
            
            logging.LogToFile("SOAP Prepared");

            //Encode the request payload
            byte[] SoapByte = System.Text.Encoding.UTF8.GetBytes(SoapXML);
            // The request is created before the try so the finally block can abort it. An
            // exception from Create itself, such as a malformed URL, therefore reaches the caller
            // instead of being logged.
            WebRequest request = WebRequest.Create(WebServiceUrl);

            try
            {
                request.ContentType = "text/xml; charset=utf-8";
                // ContentLength is the byte count of the UTF-8 payload, not the string length. A
                // value holding "é" adds two bytes but only one character, so using the string
                // length would cut the body short.
                request.ContentLength = SoapByte.Length;
                request.Method = "POST";

                System.IO.Stream stream = request.GetRequestStream();
                stream.Write(SoapByte, 0, SoapByte.Length);
                // Closing the request stream completes the body before GetResponse waits for the
                // reply.
                stream.Close();

                // For an HTTP error status, GetResponse throws a WebException whose Response
                // carries the server's body, which is the case handled by the first catch.
                WebResponse response = request.GetResponse();

                XmlDocument XmlResponse = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities named
                // in the response.
                XmlResponse.XmlResolver = null;
                XmlResponse.Load(response.GetResponseStream());
                // The whole reply is parsed before the response is closed, so nothing below reads
                // from the network.
                response.Close();                

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(XmlResponse.NameTable);
                // The prefix "ns" is only a local alias used in the XPath below. It must map to
                // the same namespace URI as the procedure element in the request.
                nsMgr.AddNamespace("ns", "https://www.vendor.example/");

                // The result element sits in the service namespace, so it is found through the
                // "ns" prefix bound above; with no matching node the loop throws and the call
                // returns false.
                XmlNode ResultNode = XmlResponse.SelectSingleNode("//ns:" + Procedure + "Response", nsMgr);
                // A reply of <DownloadResult>true</DownloadResult><File>…</File> inside
                // DownloadResponse becomes the entries "DownloadResult" = "true" and "File" = the
                // base64 text. Keys are the local names, so any prefix the server used is dropped.
                foreach (XmlNode node in ResultNode.ChildNodes)
                {
                    // Add throws on a repeated key, so the ServiceResponse passed in must be
                    // empty.
                    ServiceResponse.Add(node.LocalName, node.InnerText);
                }

                logging.LogToFile("Webservice Finished");

                // True is returned only after every child has been copied, so callers may index
                // the result keys they expect.
                return true;
            } 
            catch (WebException ex)
            {
                // A non-null Response means the server replied with an error status. Only the log
                // records it here, so LastError keeps whatever value it held before.
                if (ex.Response != null)
                {
                    string Response = "";
                    // When the server returns an error body it is logged; an empty body is
                    // replaced by the URL and message so the log line is never blank.
                    using (var reader = new System.IO.StreamReader(ex.Response.GetResponseStream(), System.Text.Encoding.Default))
                    {
                        // The error body is read in full with Encoding.Default, so the log shows
                        // it as decoded in that encoding rather than as raw bytes.
                        Response = reader.ReadToEnd();
                        if (Response == "")
                            Response = WebServiceUrl + Environment.NewLine + ex.Message;
                    }
                    logging.LogToFile("WebException1: " + Response);
                }
                else
                {
                    // With no response at all, as on a DNS failure or timeout, the trimmed message
                    // becomes LastError and is logged.
                    LastError = ex.Message.Trim();
                    logging.LogToFile("WebException2: " + LastError);
                }
            }
            catch (Exception ex)
            {
                // This catch takes everything other than WebException, including XML parse errors,
                // a missing result node and a duplicate key in ServiceResponse.
                LastError = ex.Message.Trim();
                logging.LogToFile("Exception: " + LastError);
            }
            finally
            {
                // Abort in finally releases the connection on every path, including after a
                // successful read.
                request.Abort();
            }     
            
            // False is returned after any caught exception, and the request has already been
            // aborted by the finally block.
            return false;
        }


        /// <summary>
        /// Returns the inner text of the first node matching the XPath, or "" when nothing matches;
        /// ns may be null for unprefixed paths.
        /// </summary>
        string GetXmlNode(XmlNode objNode, string strXPath, XmlNamespaceManager ns)
        {
            return GetXmlNode(objNode, strXPath, "", ns);
        }

        string GetXmlNode(XmlNode objNode, string strXPath, string strDefault, XmlNamespaceManager ns)
        {
            // A relative path such as "Password" matches only a child element of objNode. Only the
            // first match is used, so a second Password child is ignored.
            XmlNode Node = objNode.SelectSingleNode(strXPath, ns);
            if (Node != null)
            {
                // InnerText joins the text of all descendants, so an element holding nested markup
                // returns its combined text rather than its first text node.
                return Node.InnerText;
            }
            else
            {
                return strDefault;
            }
        }
        #endregion

        #region WebserviceMethods

        /// <summary>
        /// A new preferences wrapper is built on each call and the value is read from the
        /// "SERIAL_NUMBER" key, so a serial stored later is picked up by the next request without
        /// recreating this object.
        /// </summary>
        public string GetSerialNumber()
        {
            AppPreferences _preference = new AppPreferences(mContext);
            string mKey = _preference.getKey("SERIAL_NUMBER");
            return mKey;
        }

        /// <summary>
        /// Synchronous download of Controls.xml for one product, converted and saved by
        /// ConvertControls. False with LastError set if decoding fails.
        /// </summary>
        public bool DownloadControls(int ProductId)
        {
            // The synchronous send fills this local dictionary, so the shared ServiceResponse is
            // left as it was, unlike AsyncDownloadControls.
            Dictionary<String, string> ServiceResponse = new Dictionary<string, string>();
            Dictionary<String, string> Arguments = new Dictionary<string, string>();

            Arguments["SerialNumber"] = GetSerialNumber();
            Arguments["ProductId"] = ProductId.ToString();
            // FileName chooses which product file the Download procedure returns, here the
            // controls list for the given ProductId.
            Arguments["FileName"] = "Controls.xml"; 

            // The nested ifs have no braces, so the try/catch is the body of the innermost if. Any
            // failed check skips straight to false, and a missing DownloadResult key throws to the
            // caller.
            if (SendToWebService(WebserviceUrl + "EdgeController.asmx", "Download", Arguments, ref ServiceResponse))
                if (ServiceResponse.Count > 0)
                    if (ServiceResponse["DownloadResult"].ToLower() == "true")
                        try
                        {
                            byte[] DataByte = Convert.FromBase64String(ServiceResponse["File"]);
                            string XmlData = System.Text.Encoding.UTF8.GetString(DataByte);

                            // ConvertControls skips documents that fail to convert and saves
                            // whatever converted, so true can come back with an empty controls
                            // file. Only a decoding or saving exception reaches the catch.
                            ConvertControls(ProductId, XmlData);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            LastError = ex.Message;
                        }

            return false;
        }



        /// <summary>
        /// Downloads Sites.xml for the product, rewrites it into the local Items format and saves
        /// it as data file 1, then fetches the controls. Returns 1 on success, 4 when offline, 0
        /// otherwise; the result of the controls download does not change the return value.
        /// </summary>
        public async Task<int> AsyncDownloadSites(int ProductId)
        {          
            // The connectivity check runs before any request is built. When offline, no dictionary
            // is reset and code 4 is returned.
            if (CrossConnectivity.Current.IsConnected)
            {
                // A new dictionary is needed before each async send, because the send adds into
                // ServiceResponse and a key left from an earlier reply would make Add throw.
                ServiceResponse = new Dictionary<string, string>();
                Dictionary<String, string> Arguments = new Dictionary<string, string>();
                // Every saved site file gets the version attribute "0", since nothing in this
                // method changes the value.
                string xmlSitesVersion = "0";

                Arguments["SerialNumber"] = GetSerialNumber();
                Arguments["ProductId"] = ProductId.ToString();
                Arguments["FileName"] = "Sites.xml";

                // A failed send returns 0 without setting LastError, because AsyncSendToWebService
                // only logs, so LastError may hold text from an earlier call. A reply lacking
                // DownloadResult throws from the check below, outside the try.
                if (await AsyncSendToWebService(WebserviceUrl + "EdgeController.asmx", "Download", Arguments))
                    if (ServiceResponse.Count > 0)
                        if (ServiceResponse["DownloadResult"].ToLower() == "true")
                            try
                            {
                                byte[] DataByte = Convert.FromBase64String(ServiceResponse["File"]);
                                XDocument XmlSitesData;
                                // XDocument.Parse handles the whole decoded file at once, and a
                                // malformed file throws into the catch, which returns 0 before
                                // anything is saved.
                                XmlSitesData = XDocument.Parse(System.Text.Encoding.UTF8.GetString(DataByte));

                                //Get the directory in Isolated Storage that stores the XML document
                                IStorage StorageInterface = DependencyService.Get<IStorage>();

                                // The enum cases decide both which fields are copied and how the
                                // saved Items file is shaped. Each case saves its own result as
                                // data file 1.
                                switch (ProductId)
                                {
                                    case (int)Products.Allotments:
                                        List<XmlAllotmentSites> _allotmentSitesItems = new List<XmlAllotmentSites>();
                                        // This first instance is only a placeholder. The loop
                                        // builds a new object for every record, so list entries
                                        // never share state.
                                        XmlAllotmentSites _item = new XmlAllotmentSites();
                                        // Single() throws if an export record has no Site or Name
                                        // element, or more than one, which aborts the whole
                                        // download into the catch and returns 0.
                                        foreach (var sitesItem in (from element in XmlSitesData.Descendants("InspectEDGE_x0020_Export_x0020_Query")
                                                                   orderby element.Descendants("Site").Single().Value, element.Descendants("Name").Single().Value
                                                                   select element))
                                        {
                                            _item = new XmlAllotmentSites();
                                            // CreatedDate is the local download time, so every
                                            // item in one download carries about the same stamp.
                                            _item.CreatedDate = DateTime.Now;

                                            // Nodes() is cast to XElement in the foreach, so a
                                            // record holding loose text or a comment throws
                                            // InvalidCastException and the whole download returns
                                            // 0. Names compare against plain strings, so only
                                            // elements with no namespace match.
                                            foreach (XElement node in sitesItem.Nodes())
                                            {
                                                if (node.Name == "ALOTID")
                                                {
                                                    _item.ALOTID = node.Value;
                                                }
                                                else if (node.Name == "Name")
                                                {
                                                    _item.Name = node.Value;
                                                }
                                                else if (node.Name == "Site")
                                                {
                                                    _item.Site = node.Value;
                                                }
                                            }
                                            _allotmentSitesItems.Add(_item);
                                        }
                                        // The items are rebuilt with a new GUID Id each time, so
                                        // ids change on every download. InspectionDate gets the
                                        // "0001-01-01 00:00:00" placeholder, which marks an item
                                        // as not yet inspected.
                                        XmlSitesData = new XDocument(
                                            new XDeclaration("1.0", "UTF-8", "yes"),
                                                new XElement("Items",
                                                    new XAttribute("SerialNumber", "1.0"),
                                                    new XAttribute("AppVersion", "xx"),
                                                    new XAttribute("version", xmlSitesVersion),
                                                    from site in _allotmentSitesItems
                                                    select new XElement("Item",
                                                        new XAttribute("Id", Guid.NewGuid().ToString()),
                                                        new XElement("CreatedDate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", site.CreatedDate)),
                                                        new XElement("InspectionDate", "0001-01-01 00:00:00"),
                                                        new XElement("ALOTID", site.ALOTID),
                                                        new XElement("Name", site.Name),
                                                        new XElement("Site", site.Site)
                        )));
                                        // XDocument.ToString() writes the tree indented, and that
                                        // text replaces data file 1 for the product.
                                        StorageInterface.SaveFile(ProductId, 1, XmlSitesData.ToString());
                                        break;

                                    case (int)Products.Playgrounds:
                                        List<XmlPlaygroundSites> _playgroundSitesItems = new List<XmlPlaygroundSites>();
                                        XmlPlaygroundSites _pitem = new XmlPlaygroundSites();
                                        // Playground records are kept in the server's order;
                                        // unlike products 1, 4 and 6 there is no sort.
                                        foreach (var sitesItem in (from element in XmlSitesData.Descendants("InspectEDGE_x0020_Export_x0020_Query")
                                                                   select element))
                                        {
                                            // Because there is no Single() here, a record missing
                                            // PEID, PE_x0020_NAME, Site or Description leaves that
                                            // property null. The matching element is then written
                                            // empty, and a repeated element lets the last value
                                            // win.
                                            _pitem = new XmlPlaygroundSites();

                                            _pitem.CreatedDate = DateTime.Now;

                                            foreach (XElement node in sitesItem.Nodes())
                                            {
                                                if (node.Name == "PEID")
                                                {
                                                    _pitem.PEID = node.Value;
                                                }
                                                else if (node.Name == "PE_x0020_NAME")
                                                {
                                                    _pitem.Name = node.Value;
                                                }
                                                else if (node.Name == "Site")
                                                {
                                                    _pitem.Site = node.Value;
                                                }
                                                else if (node.Name == "Description")
                                                {
                                                    _pitem.Description = node.Value;
                                                }
                                            }
                                            _playgroundSitesItems.Add(_pitem);
                                        }
                                        // Playground items add PEID and Description but otherwise
                                        // follow the same Items layout as the allotment case,
                                        // including the placeholder InspectionDate.
                                        XmlSitesData = new XDocument(
                                            new XDeclaration("1.0", "UTF-8", "yes"),
                                                new XElement("Items",
                                                    new XAttribute("SerialNumber", "1.0"),
                                                    new XAttribute("AppVersion", "xx"),
                                                    new XAttribute("version", xmlSitesVersion),
                                                    from site in _playgroundSitesItems
                                                    select new XElement("Item",
                                                        new XAttribute("Id", Guid.NewGuid().ToString()),
                                                        new XElement("CreatedDate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", site.CreatedDate)),
                                                        new XElement("InspectionDate", "0001-01-01 00:00:00"),
                                                        new XElement("PEID", site.PEID),
                                                        new XElement("Name", site.Name),
                                                        new XElement("Site", site.Site),
                                                        new XElement("Description", site.Description)
                        )));
                                        StorageInterface.SaveFile(ProductId, 1, XmlSitesData.ToString());
                                        break;

                                    case (int)Products.AssetManagement:
                                        List<XmlAssetSites> _assetSitesItems = new List<XmlAssetSites>();
                                        XmlAssetSites _aitem = new XmlAssetSites();
                                        // The sort compares ACatID and Assetno as strings, not
                                        // numbers, so "10" comes before "9". A record missing
                                        // either element, or holding two, makes Single() throw and
                                        // the download return 0.
                                        foreach (var sitesItem in (from element in XmlSitesData.Descendants("InspectEDGE_x0020_Export_x0020_Query")
                                                                   orderby element.Descendants("ACatID").Single().Value ascending, element.Descendants("Assetno").Single().Value ascending
                                                                   select element))
                                        {
                                            _aitem = new XmlAssetSites();

                                            _aitem.CreatedDate = DateTime.Now;

                                            // Several input names differ from the saved ones:
                                            // Asset_x0020_type is written as AssetType, AssID as
                                            // AssetID, Descrip as Description and Ptype as Type in
                                            // the output below.
                                            foreach (XElement node in sitesItem.Nodes())
                                            {
                                                if (node.Name == "WorkInspectID")
                                                {
                                                    _aitem.WorkInspectID = node.Value;
                                                }
                                                else if (node.Name == "ACatID")
                                                {
                                                    _aitem.ACatID = node.Value;
                                                }
                                                else if (node.Name == "Asset_x0020_type")
                                                {
                                                    _aitem.AssetType = node.Value;
                                                }
                                                else if (node.Name == "Assetno")
                                                {
                                                    _aitem.AssetNo = node.Value;
                                                }
                                                else if (node.Name == "AssID")
                                                {
                                                    _aitem.AssetID = node.Value;
                                                }
                                                else if (node.Name == "Descrip")
                                                {
                                                    _aitem.Description = node.Value;
                                                }
                                                else if (node.Name == "Location")
                                                {
                                                    _aitem.Location = node.Value;
                                                }
                                                else if (node.Name == "Ptype")
                                                {
                                                    _aitem.Type = node.Value;
                                                }
                                            }
                                            _assetSitesItems.Add(_aitem);
                                        }
                                        XmlSitesData = new XDocument(
                                            new XDeclaration("1.0", "UTF-8", "yes"),
                                                new XElement("Items",
                                                    new XAttribute("SerialNumber", "1.0"),
                                                    new XAttribute("AppVersion", "xx"),
                                                    new XAttribute("version", xmlSitesVersion),
                                                    from site in _assetSitesItems
                                                    select new XElement("Item",
                                                        new XAttribute("Id", Guid.NewGuid().ToString()),
                                                        new XElement("CreatedDate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", site.CreatedDate)),
                                                        new XElement("InspectionDate", "0001-01-01 00:00:00"),
                                                        new XElement("WorkInspectID", site.WorkInspectID),
                                                        new XElement("ACatID", site.ACatID),
                                                        new XElement("AssetType", site.AssetType),
                                                        new XElement("AssetNo", site.AssetNo),
                                                        new XElement("AssetID", site.AssetID),
                                                        new XElement("Description", site.Description),
                                                        new XElement("Location", site.Location),
                                                        new XElement("Type", site.Type)
                        )));
                                        StorageInterface.SaveFile(ProductId, 1, XmlSitesData.ToString());
                                        break;

                                    // Epitaph rows come one per interment; rows sharing a
                                    // Cemetery and PT_NO are merged into one item whose Interments
                                    // list holds every row, and the item's own fields are taken
                                    // from the first row for that plot after sorting.
                                    case (int)Products.Epitaph:
                                        XmlEpitaphSites _eitem = new XmlEpitaphSites();
                                        // Plots are keyed by the (Cemetery, PT_NO) value tuple, so
                                        // two rows match only when both strings are equal,
                                        // including case.
                                        Dictionary<(string, string), XmlEpitaphSites> _eplaqueDictionary = new Dictionary<(string, string), XmlEpitaphSites>();

                                        foreach (var sitesItem in (from element in XmlSitesData.Descendants("InspectEDGE_x0020_Export_x0020_Query")
                                                                   orderby element.Descendants("Cemetery").Single().Value ascending, element.Descendants("PT_NO").Single().Value ascending
                                                                   select element))
                                        {
                                            _eitem = new XmlEpitaphSites();

                                            _eitem.CreatedDate = DateTime.Now;

                                            // A new interment is built for each row and filled
                                            // from the same elements as the plot's Intermentno,
                                            // Forenames and Surname.
                                            XmlEpitaphSitesInterment _iitem = new XmlEpitaphSitesInterment();

                                            foreach (XElement node in sitesItem.Nodes())
                                            {
                                                if (node.Name == "CS_ID")
                                                {
                                                    _eitem.CS_ID = node.Value;
                                                }
                                                else if (node.Name == "Cemetery")
                                                {
                                                    _eitem.Cemetery = node.Value;
                                                }
                                                else if (node.Name == "PT_NO")
                                                {
                                                    _eitem.PT_NO = node.Value;
                                                }
                                                else if (node.Name == "Intermentno")
                                                {
                                                    _eitem.Intermentno = node.Value;
                                                    _iitem.Intermentno = node.Value;
                                                }
                                                else if (node.Name == "PTID")
                                                {
                                                    _eitem.PTID = node.Value;
                                                }
                                                else if (node.Name == "GTID")
                                                {
                                                    _eitem.GTID = node.Value;
                                                }
                                                else if (node.Name == "Forenames")
                                                {
                                                    _eitem.Forenames = node.Value;
                                                    _iitem.Forenames = node.Value;
                                                }
                                                else if (node.Name == "Surname")
                                                {
                                                    _eitem.Surname = node.Value;
                                                    _iitem.Surname = node.Value;
                                                }
                                            }
                                            // The first row for a plot becomes the item; later
                                            // rows only add their interment, and their other
                                            // fields are dropped.
                                            if (!_eplaqueDictionary.ContainsKey((_eitem.Cemetery, _eitem.PT_NO)))
                                            {
                                                // For rows (A, 12, interment 1, Smith) and then (A,
                                                // 12, interment 2, Jones), the first creates the
                                                // item with Surname Smith and one interment. The
                                                // second only appends Jones to that item's
                                                // Interments list, giving two.
                                                _eitem.Interments.Add(_iitem);

                                                _eplaqueDictionary.Add((_eitem.Cemetery, _eitem.PT_NO), _eitem);
                                            }
                                            else
                                            {
                                                _eplaqueDictionary[(_eitem.Cemetery, _eitem.PT_NO)].Interments.Add(_iitem);
                                            }
                                        }
                                        XmlDocument xmlDocument = new XmlDocument();
                                        xmlDocument.LoadXml("<Items />");
                                        // The DOM is built by hand here instead of with XElement
                                        // so that each item can nest an Interments list of any
                                        // length.
                                        XmlNode itemsNode = xmlDocument.SelectSingleNode("//Items");

                                        // Dictionary order matches insertion order here, since
                                        // entries are only added, so items follow the Cemetery
                                        // then PT_NO sort.
                                        foreach (KeyValuePair<(string, string), XmlEpitaphSites> _kvp in _eplaqueDictionary)
                                        {
                                            XmlElement itemNode = xmlDocument.CreateElement("Item");
                                            itemNode.SetAttribute("Id", Guid.NewGuid().ToString());

                                            XmlElement xmlElem = xmlDocument.CreateElement("CreatedDate");
                                            // The plot's CreatedDate is the time its first row was
                                            // read, formatted in 24-hour yyyy-MM-dd HH:mm:ss.
                                            xmlElem.InnerText = String.Format("{0:yyyy-MM-dd HH:mm:ss}", _kvp.Value.CreatedDate);
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("InspectionDate");
                                            // The same "0001" placeholder as in the other products
                                            // is used, so the upload selection treats this plot as
                                            // not yet inspected.
                                            xmlElem.InnerText = "0001-01-01 00:00:00";
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("CS_ID");
                                            xmlElem.InnerText = _kvp.Value.CS_ID;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("Cemetery");
                                            xmlElem.InnerText = _kvp.Value.Cemetery;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("PT_NO");
                                            xmlElem.InnerText = _kvp.Value.PT_NO;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("PTID");
                                            xmlElem.InnerText = _kvp.Value.PTID;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("GTID");
                                            xmlElem.InnerText = _kvp.Value.GTID;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("Intermentno");
                                            xmlElem.InnerText = _kvp.Value.Intermentno;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("Forenames");
                                            xmlElem.InnerText = _kvp.Value.Forenames;
                                            itemNode.AppendChild(xmlElem);

                                            xmlElem = xmlDocument.CreateElement("Surname");
                                            xmlElem.InnerText = _kvp.Value.Surname;
                                            itemNode.AppendChild(xmlElem);

                                            XmlElement intermentsNode = xmlDocument.CreateElement("Interments");

                                            // Interments are written in row order, which follows
                                            // the Cemetery then PT_NO sort, with equal keys
                                            // keeping the server's order.
                                            foreach (var interment in _kvp.Value.Interments)
                                            {
                                                XmlElement intermentNode = xmlDocument.CreateElement("Interment");

                                                xmlElem = xmlDocument.CreateElement("Intermentno");
                                                xmlElem.InnerText = interment.Intermentno;
                                                intermentNode.AppendChild(xmlElem);

                                                xmlElem = xmlDocument.CreateElement("Forenames");
                                                xmlElem.InnerText = interment.Forenames;
                                                intermentNode.AppendChild(xmlElem);

                                                xmlElem = xmlDocument.CreateElement("Surname");
                                                xmlElem.InnerText = interment.Surname;
                                                intermentNode.AppendChild(xmlElem);

                                                intermentsNode.AppendChild(intermentNode);
                                            }
                                            itemNode.AppendChild(intermentsNode);

                                            itemsNode.AppendChild(itemNode);
                                        }
                                        // This file is written without an XML declaration or root
                                        // attributes, unlike the other products.
                                        StorageInterface.SaveFile(ProductId, 1, xmlDocument.OuterXml);
                                        break;

                                    // Any other product id saves no site file, but still goes on
                                    // to download controls and returns 1.
                                    default:
                                        break;
                                }
                                
                                // AsyncDownloadControls resets ServiceResponse, so nothing below
                                // may read the site reply. Its boolean result is ignored, but an
                                // exception it throws lands in the catch, returning 0 although the
                                // site file is already saved.
                                await AsyncDownloadControls(ProductId);
                                return 1;
                            }
                            catch (Exception ex)
                            {
                                // LastError holds the message from decoding, parsing, Single() or
                                // saving, and the method then returns 0.
                                LastError = ex.Message;
                            }
            } else
            {
                LastError = "No internet connection available.";
                return 4;
            }

            return 0;
        }

        /// <summary>
        /// Async download of Controls.xml; it resets ServiceResponse, so the site response held
        /// there before is gone once this returns.
        /// </summary>
        public async Task<bool> AsyncDownloadControls(int ProductId)
        {
            // A fresh dictionary is required because the async send adds into ServiceResponse. Any
            // earlier content, such as the site reply, is replaced.
            ServiceResponse = new Dictionary<string, string>();
            Dictionary<String, string> Arguments = new Dictionary<string, string>();

            Arguments["SerialNumber"] = GetSerialNumber();
            Arguments["ProductId"] = ProductId.ToString();
            Arguments["FileName"] = "Controls.xml";

            // As in AsyncDownloadSites, a failed send gives false without setting LastError, and a
            // reply lacking DownloadResult throws out of the method.
            if (await AsyncSendToWebService(WebserviceUrl + "EdgeController.asmx", "Download", Arguments))
                if (ServiceResponse.Count > 0)
                    if (ServiceResponse["DownloadResult"].ToLower() == "true")
                        try
                        {
                            byte[] DataByte = Convert.FromBase64String(ServiceResponse["File"]);
                            string XmlData = System.Text.Encoding.UTF8.GetString(DataByte);
                            
                            // The converted controls are saved inside ConvertControls as data file
                            // 2, so true here means that save completed.
                            ConvertControls(ProductId, XmlData);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            LastError = ex.Message;
                        }

            return false;
        }

        /// <summary>
        /// Turns the downloaded controls into a flat &lt;root&gt; of &lt;control&gt; elements, each
        /// with a numeric id that tells its kind, and saves it as data file 2 for the product.
        /// </summary>
        private void ConvertControls(int ProductId, string xml)
        {
            // The download can hold several XML documents run together; splitting on "<?xml" and
            // putting the prefix back lets each one be parsed on its own.
            var productXMLs = xml.Split(new string[] { "<?xml" }, StringSplitOptions.RemoveEmptyEntries);

            // One parser document is reused for every piece. LoadXml replaces its whole content
            // each time, so nothing carries over between pieces.
            XmlDocument XmlControlsData = new XmlDocument();
            XmlControlsData.XmlResolver = null;
            XmlDocument XmlControlsSave = new XmlDocument();
            // All converted controls from every piece go under this single root, in the order the
            // pieces and rows appear.
            XmlControlsSave.LoadXml("<root />");

            foreach (var ProductXML in productXMLs)
            {
                // A document that fails to parse or convert is skipped silently, and the rest
                // still go into the saved file.
                try
                {
                    XmlControlsData.LoadXml("<?xml" + ProductXML);

                    string description = "";

                    XmlNode control;
                    XmlNode controlId;
                    XmlNode value;

                    // Every dataroot element in the piece is processed, and each of its child
                    // nodes is one row whose first child names the kind of control.
                    foreach (XmlNode ControlsNode in XmlControlsData.SelectNodes("//dataroot"))
                    {
                        switch (ProductId)
                        {
                            case (int)Products.Allotments:
                                foreach (XmlNode node in ControlsNode.ChildNodes)
                                {
                                    // The kind of each row is read from its first child element's
                                    // name, so the column order sent by the server matters.
                                    if (node.FirstChild != null)
                                        switch (node.FirstChild.LocalName)
	                                    {
                                        case "Condition":
                                            // Allotment rows map Condition to id 1, Cultivation to
                                            // id 2 and Inspector to id 3. Any other leading column
                                            // is ignored.
                                            control = XmlControlsSave.CreateElement("control");

                                            controlId = XmlControlsSave.CreateElement("id");
                                            controlId.InnerText = "1";
                                            control.AppendChild(controlId);

                                            value = XmlControlsSave.CreateElement("value");
                                            value.InnerText = node.FirstChild.InnerText;
                                            control.AppendChild(value);

                                            XmlControlsSave.DocumentElement.AppendChild(control);                                            
                                            break;

                                        case "Cultivation":
                                            control = XmlControlsSave.CreateElement("control");

                                            controlId = XmlControlsSave.CreateElement("id");
                                            controlId.InnerText = "2";
                                            control.AppendChild(controlId);

                                            value = XmlControlsSave.CreateElement("value");
                                            value.InnerText = node.FirstChild.InnerText;
                                            control.AppendChild(value);

                                            XmlControlsSave.DocumentElement.AppendChild(control);
                                            break;

                                        case "Inspector":
                                            control = XmlControlsSave.CreateElement("control");

                                            controlId = XmlControlsSave.CreateElement("id");
                                            controlId.InnerText = "3";
                                            control.AppendChild(controlId);

                                            value = XmlControlsSave.CreateElement("value");
                                            value.InnerText = node.FirstChild.InnerText;
                                            control.AppendChild(value);

                                            // The password element is added only when a non-empty
                                            // Password child exists. GetXmlNode runs twice, once
                                            // to test and once to copy the value.
                                            if (!string.IsNullOrEmpty(GetXmlNode(node, "Password", null)))
                                            {
                                                XmlNode component = XmlControlsSave.CreateElement("password");
                                                component.InnerText = GetXmlNode(node, "Password", null);
                                                control.AppendChild(component);
                                            }

                                            XmlControlsSave.DocumentElement.AppendChild(control);
                                            break;
                                    }
                                }
                                break;
                            case (int)Products.Playgrounds:                          
                                foreach (XmlNode node in ControlsNode.ChildNodes)
                                {
                                    if (node.FirstChild != null)
                                        switch (node.FirstChild.LocalName)
                                        {
                                            case "Likelihood":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "1";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                // The value variable is reused for the description
                                                // node, after the value node has been appended.
                                                value = XmlControlsSave.CreateElement("description");
                                                // ChildNodes[1] assumes a second child holding the
                                                // description; a row without one throws, and the
                                                // whole current document is skipped.
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "Severity":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "2";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("description");
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            // Playground ids are assigned per leading column:
                                            // Likelihood 1, Severity 2, Assessor_x0020_Name 3,
                                            // ActTID 4, HazID 5, ActRID 6, ActCatID 7 and
                                            // Overall_x0020_Condition 8.
                                            case "ActTID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "4";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("description");
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "HazID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "5";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("description");
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "ActRID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "6";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("description");
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "ActCatID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "7";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("description");
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "Assessor_x0020_Name":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "3";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                if (!string.IsNullOrEmpty(GetXmlNode(node, "Password", null)))
                                                {
                                                    XmlNode component = XmlControlsSave.CreateElement("password");
                                                    component.InnerText = GetXmlNode(node, "Password", null);
                                                    control.AppendChild(component);
                                                }

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "Overall_x0020_Condition":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "8";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("description");
                                                value.InnerText = node.ChildNodes[1].InnerText;
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;
                                        }
                                }
                                break;
                            case (int)Products.AssetManagement:
                                foreach (XmlNode node in ControlsNode.ChildNodes)
                                {
                                    if (node.FirstChild != null)
                                        switch (node.FirstChild.LocalName)
                                        {
                                            case "ACatID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "1";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                // The description is looked up by name rather than
                                                // by position, so it need not be the second column,
                                                // unlike the playground rows.
                                                description = GetXmlNode(node, "Asset_x0020_Category", null);

                                                // GetXmlNode returns "" when the element is missing,
                                                // so the description is left out instead of written
                                                // empty.
                                                if (description != "")
                                                {
                                                    XmlNode component = XmlControlsSave.CreateElement("description");
                                                    component.InnerText = description;
                                                    control.AppendChild(component);
                                                }

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "IOutID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "2";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                description = GetXmlNode(node, "Outcome", null);

                                                if (description != "")
                                                {
                                                    XmlNode component = XmlControlsSave.CreateElement("description");
                                                    component.InnerText = description;
                                                    control.AppendChild(component);
                                                }

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;
                                            case "IActID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "4";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = node.FirstChild.InnerText;
                                                control.AppendChild(value);

                                                description = GetXmlNode(node, "Action", null);

                                                if (description != "")
                                                {
                                                    XmlNode component = XmlControlsSave.CreateElement("description");
                                                    component.InnerText = description;
                                                    control.AppendChild(component);
                                                }

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;
                                            // Both labels share one body, and the check below
                                            // tells them apart by the leading column.
                                            case "Inspector":
                                            case "InspectorID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "3";
                                                control.AppendChild(controlId);

                                                // A row can lead with either the name or the id;
                                                // both forms become control id 3, carrying the name
                                                // as value and the id as inspectorId where present.
                                                if (node.FirstChild.LocalName == "Inspector")
                                                {
                                                    string inspectorId = GetXmlNode(node, "InspectorID", null);

                                                    if (!string.IsNullOrEmpty(inspectorId))
                                                    {
                                                        XmlNode component = XmlControlsSave.CreateElement("inspectorId");
                                                        component.InnerText = inspectorId;
                                                        control.AppendChild(component);
                                                    }

                                                    value = XmlControlsSave.CreateElement("value");
                                                    value.InnerText = node.FirstChild.InnerText;
                                                    control.AppendChild(value);
                                                }
                                                else
                                                {
                                                    XmlNode component = XmlControlsSave.CreateElement("inspectorId");
                                                    component.InnerText = node.FirstChild.InnerText;
                                                    control.AppendChild(component);

                                                    // In the id-first form, a row without an Inspector
                                                    // element yields a control with id and inspectorId
                                                    // but no value element.
                                                    string inspectorName = GetXmlNode(node, "Inspector", null);

                                                    if (!string.IsNullOrEmpty(inspectorName))
                                                    {
                                                        value = XmlControlsSave.CreateElement("value");
                                                        value.InnerText = inspectorName;
                                                        control.AppendChild(value);
                                                    }
                                                }

                                                if (!string.IsNullOrEmpty(GetXmlNode(node, "Password", null)))
                                                {
                                                    XmlNode password = XmlControlsSave.CreateElement("password");
                                                    password.InnerText = GetXmlNode(node, "Password", null);
                                                    control.AppendChild(password);
                                                }

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;
                                        }
                                }
                                break;
                            case (int)Products.Epitaph:
                                foreach (XmlNode node in ControlsNode.ChildNodes)
                                {
                                    if (node.FirstChild != null)
                                        switch (node.FirstChild.LocalName)
                                        {
                                            // For product 6 the values are looked up by element
                                            // name, not by position, so these cases do not rely on
                                            // column order apart from the first child naming the
                                            // kind.
                                            case "Cemetery":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "1";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                // Every element in this case is written even when
                                                // its source is missing, because GetXmlNode returns
                                                // "" and an empty element is still appended.
                                                value.InnerText = GetXmlNode(node, "Cemetery", null);
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("CS_ID");
                                                value.InnerText = GetXmlNode(node, "CS_ID", null);
                                                control.AppendChild(value);

                                                value = XmlControlsSave.CreateElement("HeritEDGEURL");
                                                value.InnerText = GetXmlNode(node, "HeritEDGEURL", null);
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "Inspector":
                                            case "IUID":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "3";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = GetXmlNode(node, "Inspector", null);
                                                control.AppendChild(value);

                                                // A row led by either Inspector or IUID produces the
                                                // same control, holding both the value and the IUID
                                                // looked up by name.
                                                value = XmlControlsSave.CreateElement("IUID");
                                                value.InnerText = GetXmlNode(node, "IUID", null);
                                                control.AppendChild(value);

                                                if (!string.IsNullOrEmpty(GetXmlNode(node, "Password", null)))
                                                {
                                                    XmlNode password = XmlControlsSave.CreateElement("password");
                                                    password.InnerText = GetXmlNode(node, "Password", null);
                                                    control.AppendChild(password);
                                                }

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "MaterialID":
                                            case "Material":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "2";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = GetXmlNode(node, "Material", null);
                                                control.AppendChild(value);

                                                // The material id is saved under the element name
                                                // ControlId, not MaterialID.
                                                value = XmlControlsSave.CreateElement("ControlId");
                                                value.InnerText = GetXmlNode(node, "MaterialID", null);
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                            case "Act":
                                                control = XmlControlsSave.CreateElement("control");

                                                controlId = XmlControlsSave.CreateElement("id");
                                                controlId.InnerText = "4";
                                                control.AppendChild(controlId);

                                                value = XmlControlsSave.CreateElement("value");
                                                value.InnerText = GetXmlNode(node, "Act", null);
                                                control.AppendChild(value);

                                                XmlControlsSave.DocumentElement.AppendChild(control);
                                                break;

                                        }
                                }
                                break;

                            // For any other product every piece is still parsed, but no control is
                            // added, so an empty root is saved.
                            default:
                                break;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            // The save sits outside the per-piece try, so a storage failure propagates to the
            // caller. The download methods turn it into false with LastError set.
            IStorage storage = DependencyService.Get<IStorage>();
            
            // Saved even when no document converted, leaving an empty <root/> that replaces the
            // earlier controls file.
            storage.SaveFile(ProductId, 2, XmlControlsSave.OuterXml);
        }
        #endregion


        #region Async
        /// <summary>
        /// Uploads the zipped inspection results for one product and, on a "true" UploadResult,
        /// flags the sent items as uploaded in the local data file.
        /// </summary>
        public async Task<int> AsyncUploadSites(int ProductId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Dictionary<String, string> Arguments = new Dictionary<string, string>();

                // The connectivity check has already passed here. Building the zip happens before
                // any web request is made.
                logging.LogToFile("Getting Zip File");

                //Get the directory in Isolated Storage that stores the XML document
                IStorage StorageInterface = DependencyService.Get<IStorage>();
                
                // The zip is read only after AsyncUploadData completes; a null zip means there are
                // no items and yields code 2.
                await StorageInterface.AsyncUploadData(ProductId);
                
                byte[] ByteUpload;                
                // The zip bytes come from the storage service after AsyncUploadData has prepared
                // them for this product.
                ByteUpload = StorageInterface.ZippedFile();
                
                if (ByteUpload != null)
                {
                    logging.LogToFile("Got Zip File: " + ByteUpload.Length.ToString() + " bytes");

                    // A fresh response dictionary is set before each async call because
                    // AsyncSendToWebService adds into the shared ServiceResponse property and Add
                    // throws on a repeated key.
                    ServiceResponse = new Dictionary<string, string>();

                    Arguments["SerialNumber"] = GetSerialNumber();
                    Arguments["ProductId"] = ProductId.ToString();
                    // The name is built from the local clock and product, for example
                    // 20240101_093000_4_temp.zip for product 4; GetFileName drops any path part.
                    Arguments["FileName"] = Path.GetFileName(DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + ProductId.ToString() + "_temp.zip");
                    // Base64 grows the payload by about a third, so a 3000-byte zip is sent as
                    // 4000 characters inside the envelope.
                    Arguments["File"] = Convert.ToBase64String(ByteUpload);

                    logging.LogToFile("Sending to WebService: " + WebserviceUrl + "EdgeController.asmx");
                    // The result of the send is used only for logging. The checks below read
                    // ServiceResponse whether or not the send succeeded.
                    if (await AsyncSendToWebService(WebserviceUrl + "EdgeController.asmx", "Upload", Arguments))
                    {
                        logging.LogToFile("Back from WebService: " + ServiceResponse.Count.ToString());
                    }
                    // This check runs even when the send failed; an empty response means no result
                    // came back and is reported as code 3, while a response with UploadResult not
                    // "true" falls through to 0.
                    if (ServiceResponse.Count > 0)
                    {
                        // This lookup is outside the try, so a reply without UploadResult throws
                        // out of the method instead of returning a code.
                        if (ServiceResponse["UploadResult"].ToLower() == "true")
                        {
                            //alter xml here
                            string filepath = StorageInterface.StorageFile(StorageInterface.ProductData(ProductId));
                            try
                            {
                                XmlDocument thefile = new XmlDocument();
                                // Reloads the local product data file and marks it after the
                                // server accepts the zip, so a failed or refused upload leaves the
                                // items unmarked and they are sent again next time.
                                thefile.Load(filepath);

                                // Picks items that have been inspected (InspectionDate no longer
                                // starts with the "0001" placeholder written at download) and are
                                // not yet flagged; items that already carry uploaded="1" are
                                // skipped, so running this twice adds no duplicate flags.
                                XmlNodeList itemsToMark = thefile.SelectNodes("//Item[not(starts-with(InspectionDate, '0001')) and (@uploaded != '1' or not(@uploaded))]");

                                // LastError carries the count of items marked here even on
                                // success, so callers reading it after a return of 1 get a number,
                                // not an error text.
                                LastError = itemsToMark.Count.ToString();
                                foreach (XmlNode node in itemsToMark)
                                {
                                    XmlAttribute attr = thefile.CreateAttribute("uploaded");
                                    attr.Value = "1";
                                    // SetNamedItem replaces an existing attribute with the same
                                    // name, so an item carrying uploaded="0" ends up with
                                    // uploaded="1" rather than two attributes.
                                    node.Attributes.SetNamedItem(attr);
                                }
                                // The flags are written back to the same path they were read from.
                                // An exception here is swallowed and leads to code 0, with
                                // LastError still holding the count set above.
                                thefile.Save(filepath);
                                // Return codes: 1 uploaded and marked, 2 nothing to upload, 3 no
                                // response, 4 offline, 0 any other failure.
                                return 1;
                            }
                            catch (Exception)
                            {
                                //do nothing
                            }
                        }
                    }
                    else
                    {
                        LastError = "Upload unavailable, please try again later.";
                        return 3;
                    }
                }
                else
                {
                    logging.LogToFile("Zipfile null");
                    LastError = "There are no items to Upload.";
                    return 2;
                }
            }
            else
            {
                LastError = "No internet connection available.";
                return 4;
            }
            // This is reached when UploadResult is not "true" or when marking the file threw. The
            // zip may then have been accepted by the server while the items stay unmarked.
            logging.LogToFile("UploadSites Finished");
            return 0;
        }

        /// <summary>
        /// The property is public, so callers can inspect the raw reply of the last async call once
        /// it has completed.
        /// </summary>
        public Dictionary<String, string> ServiceResponse
        {
            get
            {
                return _serviceResponse;
            }
            set
            {
                _serviceResponse = value;
            }
        }

        /// <summary>
        /// Posts a SOAP 1.2 call and adds each child of the "&lt;Procedure&gt;Response" element
        /// into the shared ServiceResponse; the caller must have set ServiceResponse to a new empty
        /// dictionary first. Any error, including a missing result node, is logged and gives false,
        /// and LastError is not set here.
        /// </summary>
        private async Task<bool> AsyncSendToWebService(string WebServiceUrl, string Procedure, Dictionary<String, string> Arguments)
        {
            //Build SOAP Request
            string SoapXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine;
            SoapXML += "<soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">" + Environment.NewLine;
            SoapXML += "  <soap12:Body>" + Environment.NewLine;
            SoapXML += "<" + Procedure + " xmlns=\"https://www.vendor.example/\">" + Environment.NewLine;
            foreach (KeyValuePair<string, string> Argument in Arguments)
            {
                // Values are escaped with SecurityElement.Escape so &, <, > and quotes in
                // arguments such as the base64 file cannot break the envelope; keys are written
                // raw and must be valid element names.
                SoapXML += "<" + Argument.Key + ">" + System.Security.SecurityElement.Escape(Argument.Value) + "</" + Argument.Key + ">" + Environment.NewLine;
            }
            SoapXML += "</" + Procedure + ">" + Environment.NewLine;
            SoapXML += "</soap12:Body>" + Environment.NewLine;
            SoapXML += "</soap12:Envelope>" + Environment.NewLine;

            try
            {
                //Encode the request payload
                byte[] SoapByte = System.Text.Encoding.UTF8.GetBytes(SoapXML);

                // Unlike the synchronous send, creating the request sits inside the try, so a bad
                // URL is logged and gives false instead of throwing.
                WebRequest request = WebRequest.Create(WebServiceUrl);

                request.ContentType = "text/xml; charset=utf-8";
                request.ContentLength = SoapByte.Length;
                request.Method = "POST";


                // Disposing the request stream completes the body before GetResponseAsync waits
                // for the reply.
                using (Stream newStream = await request.GetRequestStreamAsync())
                {
                    newStream.Write(SoapByte, 0, SoapByte.Length);
                }

                // An HTTP error status surfaces as a WebException from this await. It is caught
                // below and only its message is logged, without reading the server's body.
                WebResponse response = await request.GetResponseAsync();
                string ResponseXml = "";

                using (Stream ResponseStream = response.GetResponseStream())
                {
                    // The whole reply is read into a string before parsing. StreamReader uses
                    // UTF-8 unless a byte order mark says otherwise.
                    ResponseXml = new StreamReader(ResponseStream).ReadToEnd();

                }

                XmlDocument XmlRespDoc = new XmlDocument();
                XmlRespDoc.XmlResolver = null;
                // XmlResolver is null so the response cannot pull in external entities or DTDs.
                XmlRespDoc.LoadXml(ResponseXml);

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(XmlRespDoc.NameTable);
                nsMgr.AddNamespace("ns", "https://www.vendor.example/");

                XmlNode ResultNode = XmlRespDoc.SelectSingleNode("//ns:" + Procedure + "Response", nsMgr);
                // If the response has no matching "<Procedure>Response" node, ResultNode is null
                // and the loop throws, which the catch turns into false.
                foreach (XmlNode node in ResultNode.ChildNodes)
                {
                    // Entries copied before a duplicate key throws stay in ServiceResponse, so a
                    // false result can still leave Count above zero for the caller to see.
                    ServiceResponse.Add(node.LocalName, node.InnerText);
                }
                return true;
            }
            catch (Exception ex)
            {
                logging.LogToFile("AsyncSendToWebService Error: " + ex.Message);
                // Every failure ends here with only a log line, and LastError is left untouched.
                return false;
            }        
        }            
        #endregion
    }
}
