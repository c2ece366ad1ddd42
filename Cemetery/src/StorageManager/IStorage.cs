/*
 * Declares the storage and file-access contract: overloads resolve file and picture paths by
 * default, folder, file name or integer product id, while other members load a product's controls
 * as an XDocument, save or open data, check for a newer version, upload asynchronously and return
 * zipped bytes.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StorageManager
{
    public interface IStorage
    {
        string EdgeUrl();
        string sdcardDiag();
        string LastError();
        string StorageFile();
        string StorageFile(string folder);
        string StorageFile(string folder, string filename);
        string StorageFile(int ProductId);

        string GetExternalPictureDirectory();
        string GetExternalPictureDirectory(int ProductId);
        string GetExternalPictureDirectory(string folder);

        string GetExternalStorageDirectory();
        string GetExternalStorageDirectory(bool CreateIfNotExists);

        XDocument GetControlsFile(int ProductId);
        bool CheckNewVersion(int Product, string CurrentVersion, string LastCheck);
        bool SaveFile(int ProductId, int FileType, string Data);
        void OpenFile(byte[] data, string name);
        Task AsyncUploadData(int ProductId);
        byte[] ZippedFile();

        string ProductData(int ProductId);
    }
}
