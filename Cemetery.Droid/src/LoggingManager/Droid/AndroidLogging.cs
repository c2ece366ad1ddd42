/*
 * Registers the Android logging and storage services with the Forms dependency service. Log lines
 * are appended to Log.txt in the package's files folder on external storage.
 */
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(LoggingManager.Droid.AndroidLogging))]
[assembly: Xamarin.Forms.Dependency(typeof(StorageManager.Droid.AndroidStorage))]
namespace LoggingManager.Droid
{
    /// <summary>
    /// Appends each entry, time-stamped, to Log.txt under the storage root.
    /// </summary>
    public class AndroidLogging : ILogging
    {
        private static readonly object sync = new object();

        public void LogToFile(string strDetails)
        {
            string folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android/data/" + Android.App.Application.Context.PackageName + "/files");
            // The static lock stops concurrent calls from interleaving their lines in Log.txt, and
            // CreateDirectory does nothing when the folder already exists.
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strDetails + System.Environment.NewLine);
            }
        }
    }
}
