/*
 * Works out where the app keeps its per-product data on Android, and reads and writes the XML
 * files and pictures stored there. A writable external SD card is used if one is found; otherwise
 * the root is the app's folder under external storage. Every path helper turns a product id into a
 * short folder name through ProductData, giving paths such as root + "CM/Storage.xml" or root +
 * "CM/Pictures/". AsyncUploadData packs pending items and their images into a zip that callers
 * then read through ZippedFile, and it stores errors for LastError instead of throwing.
 * CheckNewVersion compares Settings.xml with the running version, and OpenFile saves a downloaded
 * package and starts the installer.
 */
using Android.App;
using Android.Content;
using Android.OS;
using StorageManager.Droid.ExternalSd.StorageClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using System.Xml.Linq;
using Xamarin.Forms;
using Environment = Android.OS.Environment;

using AndroidX.Core.Content;

namespace StorageManager.Droid
{
    /// <summary>
    /// Android implementation of IStorage. All paths are built by string concatenation on the root
    /// from GetExternalStorageDirectory, which always ends in "/".
    /// </summary>
    public class AndroidStorage : IStorage
    {
        /// <summary>
        /// Resolved once, when the instance is created, through the Xamarin.Forms
        /// DependencyService.
        /// </summary>
        LoggingManager.ILogging logging = DependencyService.Get<LoggingManager.ILogging>();

        /// <summary>
        /// Holds the zip that AsyncUploadData builds. It is null before the first run, after a
        /// failed run, and when no items are left to upload.
        /// </summary>
        public byte[] _zippedFile;
        public string _edgeUrl = "https://portal.example/";

        /// <summary>
        /// Rebuilt on every call to GetExternalStorageDirectory, so it describes the most recent
        /// path lookup.
        /// </summary>
        public string _sdcardDiag = "";
        /// <summary>
        /// Set by AsyncUploadData and CheckNewVersion and read through LastError. CheckNewVersion
        /// clears it before loading the settings; AsyncUploadData never clears it.
        /// </summary>
        private string lastError = "";

        public string EdgeUrl()
        {
            return _edgeUrl;
        }
        public string sdcardDiag()
        {
            return _sdcardDiag;
        }

        public string StorageFile()
        {
            // Points at the root Storage.xml and creates the root folder if it is missing.
            return GetExternalStorageDirectory(true) + @"Storage.xml";
        }
        public string StorageFile(int ProductId)
        {

            // Throws KeyNotFoundException for ids that ProductData does not map.
            return StorageFile(ProductData(ProductId));
        }
        public  string StorageFile(string folder)
        {

            // The folder is taken without a trailing slash. For example, "CM" gives root +
            // "CM/Storage.xml".
            return GetExternalStorageDirectory(true) +folder+ @"/Storage.xml";
        }
        public string StorageFile(string folder, string filename)
        {

            // An empty folder leaves out the separator, so ("", "Settings.xml") gives root +
            // "Settings.xml".
            return GetExternalStorageDirectory(true) + (folder != "" ? folder + "/" : "") + filename;
        }

        public string GetExternalPictureDirectory(int ProductId)
        {
            // The root is looked up without creating it, but CreateDirectory on the next line
            // creates every missing parent anyway.
            string PicturesDir = GetExternalStorageDirectory(false) + ProductData(ProductId) + "/Pictures/";
            System.IO.Directory.CreateDirectory(PicturesDir);
            return PicturesDir;
        }
        public string GetExternalPictureDirectory(string folder)
        {
            string PicturesDir = GetExternalStorageDirectory(false) + folder + "/Pictures/";
            System.IO.Directory.CreateDirectory(PicturesDir);
            return PicturesDir;
        }
        public string GetExternalPictureDirectory()
        {
            string PicturesDir = GetExternalStorageDirectory(false) + "Pictures/";
            System.IO.Directory.CreateDirectory(PicturesDir);
            return PicturesDir;
        }

        public string GetExternalStorageDirectory()
        {
            return GetExternalStorageDirectory(false);
        }
        public string GetExternalStorageDirectory(bool CreateIfNotExists)
        {
            string Path;
            //External
            Path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android/data/" + Android.App.Application.Context.PackageName + "/files/");
           

            // The SD card replaces the default path only when it is writable. The diagnostics are
            // filled in whenever a card is detected.
            if (ExternalSdCardInfo.ExternalSdCardExists == true)
            {
                if (ExternalSdCardInfo.IsWritable == true)
                {
                    Path =  ExternalSdCardInfo.Path;
                }
                var block = ExternalSdCardInfo.FileSystemBlockInfo;
                // Sizes are divided by 1073741824 (bytes per GiB). For example, 32212254720 total
                // bytes prints as "Total Size: 30.00GB".
                _sdcardDiag = $"Is writeable: {ExternalSdCardInfo.IsWritable.ToString()}\r\nUsage:{new StringBuilder().AppendFormat("Total Size: {0:##.00}GB", block.TotalSizeBytes / 1073741824.0).AppendLine().AppendFormat("Available Size: {0:###.00}GB", block.AvailableSizeBytes / 1073741824.0).AppendLine().AppendFormat("Free Size: {0:###.00}GB", block.FreeSizeBytes / 1073741824.0).AppendLine().ToString()}";
            }
            else
            {
                // This text replaces any earlier diagnostics when no card is detected.
                _sdcardDiag = @"(No external SD card found, sorry. Doesn't mean there isn't one, we just couldn't find it based on our criteria)";
            }

            // The card-path log and the mount table are appended in both branches, so the
            // diagnostics always carry the raw data behind the decision.
            _sdcardDiag += System.Environment.NewLine + System.Environment.NewLine + ExternalSdCardInfo.GetExternalSdCardPathLog + System.Environment.NewLine  + ExternalSdStorageHelper.GetProcMountsContents();


            // The SD card path may come back without a trailing slash. This keeps concatenation
            // such as root + "Pictures/" correct.
            if (!Path.EndsWith("/"))
            {
                Path += "/";
            }

            if (CreateIfNotExists && !System.IO.Directory.Exists(Path))
            {
                System.IO.Directory.CreateDirectory(Path);
            }
            return Path;
        }




        /// <summary>
        /// If Controls.xml is missing, the method returns an empty XDocument with a null Root. A
        /// malformed file makes Load throw, and that exception is not caught here.
        /// </summary>
        public System.Xml.Linq.XDocument GetControlsFile(int ProductId)
        {
            XDocument xdocument = new XDocument();
            var filename = StorageFile(ProductData(ProductId), "Controls.xml");
            if (File.Exists(filename))
            {
                xdocument = System.Xml.Linq.XDocument.Load(filename);
            }
            return xdocument;
        }

        public byte[] ZippedFile()
        {
            return _zippedFile;
        }
        /// <summary>
        /// Runs on a thread-pool task. Callers await it and then read ZippedFile and LastError.
        /// </summary>
        public async Task AsyncUploadData(int ProductId)
        {
            // Cleared first, so a run that fails or finds nothing leaves no zip from an earlier
            // call.
            _zippedFile = null;
            await Task.Run(() =>
            {
                var filename = StorageFile(ProductData(ProductId));
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    // A missing or unreadable Storage.xml lands in the outer catch and sets
                    // lastError.
                    xdoc.Load(filename);

                    // Drops items whose InspectionDate starts with year 0001, the form
                    // DateTime.MinValue takes, or that are marked uploaded="1". This only changes
                    // the copy in memory; the file on disk is not touched.
                    foreach (XmlNode Item in xdoc.SelectNodes("//Item[starts-with(InspectionDate, '0001') or (@uploaded = '1')]"))
                    {
                        Item.ParentNode.RemoveChild(Item);
                    }
                    // If no items are left, no zip is made and _zippedFile stays null.
                    if (xdoc.SelectNodes("//Item").Count > 0)
                    {
                        // Interments elements are removed from the copy that gets uploaded.
                        foreach (XmlNode Interments in xdoc.SelectNodes("//Interments"))
                        {
                            Interments.ParentNode.RemoveChild(Interments);
                        }
                        // The temporary zip goes inside the product folder and is named with a
                        // yyyyMMdd_HHmmss timestamp.
                        string zipPath = GetExternalStorageDirectory(true) + ProductData(ProductId) + "/" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_temp.zip";

                        using (FileStream zipToOpen = new FileStream(zipPath, FileMode.Create))
                        {

                            // leaveOpen is true, so the FileStream is closed by its own using
                            // block. The archive is disposed first, which writes the zip's central
                            // directory before the file is read back.
                            using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create, true))
                            {
                                //xml file
                                string xmlFilename = Path.GetFileName(StorageFile(ProductData(ProductId)));
                                // The XML entry takes Storage.xml's bare file name, so it sits at
                                // the top level of the archive.
                                using (Stream writer = archive.CreateEntry(xmlFilename, CompressionLevel.Optimal).Open())
                                {
                                    // The pruned document is saved to memory, and its bytes are
                                    // copied into the entry.
                                    MemoryStream memoryStream = new MemoryStream();
                                    xdoc.Save(memoryStream);

                                    var bytes = memoryStream.ToArray();
                                    writer.Write(bytes, 0, bytes.Length);
                                }
                                //images
                                foreach (XmlNode Item in xdoc.SelectNodes("//Item/Image1[string-length(.) > 0] | //Item/Image2[string-length(.) > 0] | //Item/Image3[string-length(.) > 0] | //Item/Image4[string-length(.) > 0]"))
                                {
                                    // A failing image is skipped so it does not stop the rest of
                                    // the archive.
                                    try
                                    {
                                        string FileName = Path.GetFileName(Item.InnerText);
                                        using (Stream writer = archive.CreateEntry(FileName, CompressionLevel.Optimal).Open())
                                        {
                                            var bytes = File.ReadAllBytes(Item.InnerText);
                                            writer.Write(bytes, 0, bytes.Length);
                                        }

                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                            }
                        }
                        // Read only after both using blocks have closed, so the bytes form a
                        // complete zip.
                        _zippedFile = File.ReadAllBytes(zipPath);
                        try
                        {
                            // The zip is already held in memory, so a failed delete is ignored.
                            File.Delete(zipPath);
                        }
                        catch (Exception)
                        {
                        }
                    }





                }
                catch (Exception e)
                {
                    // The message is kept for LastError, and _zippedFile stays null.
                    lastError = e.Message;
                }
            });
        }

        /// <summary>
        /// Returns true when Settings.xml names an application version different from the running
        /// one. LastCheck is only written to the log.
        /// </summary>
        public bool CheckNewVersion(int Product, string CurrentVersion, string LastCheck)
        {
            logging.LogToFile("CheckNewVersion: " + Product.ToString() + "," + CurrentVersion + "," + LastCheck);
            bool NewAppFound = false;
            bool CheckUpdate = true;
            logging.LogToFile("CheckUpdate: " + CheckUpdate.ToString());
            if (CheckUpdate == true)
            {
                XmlDocument doc = new XmlDocument();
                // Settings.xml is read from the storage root, outside any product folder.
                var SettingsFile = StorageFile("", "Settings.xml");
                lastError = "";

                // If the load fails, doc stays empty, SelectSingleNode returns null and
                // GetXmlAttribute returns "". The result is then false.
                try { doc.Load(SettingsFile); } catch (Exception e) { lastError = e.Message; logging.LogToFile("Settings.xml Error : "+ lastError); }
                try
                {
                    // Only product 1 is checked; every other product returns false.
                    if (Product == 1)
                    {
                        XmlNode app = doc.SelectSingleNode("//root/application");


                        string Version = GetXmlAttribute(app, "version", "");
                        // A leading "v" is stripped from the current version, so "v1.2" matches
                        // "1.2". Any mismatch counts as new, including an older version in the
                        // file.
                        if (Version != "" && CurrentVersion.Replace("v","") != Version)
                        {


                            NewAppFound = true;
                        }

                        logging.LogToFile("xmlVersion: "+ Version + ", CurrentVersion: " + CurrentVersion);
                    }
                }
                catch (Exception)
                {

                }
            }
            return NewAppFound;
        }

        /// <summary>
        /// FileType 1 writes Storage.xml and FileType 2 writes Controls.xml. Any other value writes
        /// nothing but still returns true.
        /// </summary>
        public bool SaveFile(int ProductId, int FileType, string Data)
        {
            string directory = "";
            try
            {
                string file = StorageFile(ProductData(ProductId));
                // The product folder is created first, so both file types can be written into it.
                directory = Path.GetDirectoryName(file);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);

                }
                if (FileType == 1)
                {
                    File.WriteAllText(file, Data);
                }
                else if (FileType == 2)
                {
                    File.WriteAllText(StorageFile(ProductData(ProductId), "Controls.xml"), Data);
                }
                return true;
            }

            catch (Exception e)
            {
                // Every failure, including a failed write, is logged under this directory message
                // and returns false.
                logging.LogToFile("Can't create directory: " + directory + " (" + e.Message + ")");
            }
            return false;
        }

        /// <summary>
        /// Saves the package bytes into the public Downloads folder and starts an ACTION_VIEW
        /// intent on it.
        /// </summary>
        public void OpenFile(byte[] data,string name)
        {


            // This lookup happens outside the try block.
            string targetPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString();
            string path = "";

            try
            {
                logging.LogToFile("OpenFile directory: " + targetPath);
                // GetFileName removes any directory part from name, so the file always lands
                // directly in Downloads.
                path = System.IO.Path.Combine(targetPath, System.IO.Path.GetFileName(name));
                logging.LogToFile("path: " + targetPath);
                // Every .apk already in Downloads is deleted first. A failure on one file is
                // logged, and the loop goes on.
                string[] fileNames = System.IO.Directory.GetFiles(targetPath);
                foreach (string filename in fileNames)
                {
                    logging.LogToFile("File: " + filename);
                    var extension = System.IO.Path.GetExtension(filename);
                    if (extension == ".apk")
                    {
                        logging.LogToFile("Deleting: " + filename);
                        try
                        {

                            File.Delete(filename);
                        }
                        catch(Exception e)
                        {
                            logging.LogToFile("Error Deleting: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logging.LogToFile("File Exception: " + e.Message);
            }
            // path stays empty only if the try block failed before it was assigned.
            if (path != "")
            {
                logging.LogToFile("WriteAllBytes: " + path + " (" + data.Length.ToString() + ")");
                // Overwrites any file with the same name. Write errors propagate to the caller.
                System.IO.File.WriteAllBytes(path, data);
                Intent intent = new Intent(Intent.ActionView);
                Android.Net.Uri apkUri = null;
                logging.LogToFile("Build.VERSION.SdkInt: " + ((int)Android.OS.Build.VERSION.SdkInt).ToString());
                if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
                {
                    logging.LogToFile("Uri.FromFile");
                    apkUri = Android.Net.Uri.FromFile(new Java.IO.File(path));
                    intent.SetFlags(ActivityFlags.NewTask);
                }
                else
                {
                    logging.LogToFile("GetUriForFile");
                    // Context and Authority both come from Samples.Droid.AutoUpdate.
                    apkUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Samples.Droid.AutoUpdate.Context, Samples.Droid.AutoUpdate.Authority, new Java.IO.File(path));  
                    // SetFlags replaces all flags, so this branch grants read access to the Uri
                    // but does not add NewTask.
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                }
                // The Android package MIME type sends the intent to the system package installer.
                intent.SetDataAndType(apkUri, "application/vnd.android.package-archive");
                logging.LogToFile("Starting StartActivity");
                Samples.Droid.AutoUpdate.Context.StartActivity(intent);
                logging.LogToFile("Finished StartActivity");
            }
            else
            {
                logging.LogToFile("path is empty");
            }
        }
        /// <summary>
        /// The map is rebuilt on every call. For example, Products.Cemetery gives "CM", and an
        /// unmapped id throws KeyNotFoundException.
        /// </summary>
        public string ProductData(int ProductId)
        {
            var map = new Dictionary<int, string>();
            map.Add((int)Products.Allotments, "Allotment");
            map.Add((int)Products.Cemetery, "CM");
            map.Add((int)Products.Playgrounds, "PL");
            map.Add((int)Products.AssetManagement, "AS");
            map.Add((int)Products.Market, "MK");
            map.Add((int)Products.Epitaph, "EP");
            return map[ProductId];
        }
        public string LastError()
        {
            return lastError;
        }
        /// <summary>
        /// Returns defaultValue when the node is null, when the XPath matches nothing, or when the
        /// match has empty text.
        /// </summary>
        string GetXmlNode(XmlNode xmlNode, string Xpath, string defaultValue)
        {
            if (xmlNode != null)
            {
                XmlNode xmlVersion = xmlNode.SelectSingleNode(Xpath);
                if (xmlVersion != null)
                {
                    if (xmlVersion.InnerText != "")
                    {
                        return xmlVersion.InnerText;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Casting a non-element node throws InvalidCastException. A null node or a missing
        /// attribute returns the default, and found values are trimmed.
        /// </summary>
        public String GetXmlAttribute(XmlNode objInXml, String strInAttribute, string strInDefault = "")
        {
            XmlElement objXmlElement = (XmlElement)objInXml;

            if (objXmlElement != null)
            {
                XmlAttribute objXmlAttribute = objXmlElement.GetAttributeNode(strInAttribute);
                if (objXmlAttribute != null)
                    return objXmlAttribute.Value.ToString().Trim();
            }
            return strInDefault;
        }

        /// <summary>
        /// Adds the attribute if it is missing and overwrites it otherwise. A null node is ignored.
        /// </summary>
        public static void SetXmlNodeAttribute(XmlNode objXMLDoc, string strAttribute, string strValue)
        {
            if (objXMLDoc != null)
            {
                if (objXMLDoc.Attributes[strAttribute] == null)
                {
                    ((XmlElement)objXMLDoc).SetAttribute(strAttribute, strValue);
                }
                else
                {
                    objXMLDoc.Attributes[strAttribute].Value = strValue;
                }
            }
        }



    }

    /// <summary>
    /// A plain id and value pair with public setters, so it can be built empty or in one call.
    /// </summary>
    public class XmlItems
    {
        public XmlItems() { }

        public XmlItems(string id, string value)
        {
            Id = id;
            Value = value;
        }

        public string Id { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// The constructor that takes values stamps CreatedDate with the local time. The parameterless
    /// one leaves it at DateTime.MinValue.
    /// </summary>
    public class XmlSites
    {
        public XmlSites() { }

        public XmlSites(string alotid, string name, string site)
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
