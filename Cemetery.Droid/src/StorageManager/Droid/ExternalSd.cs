/*
 * Finds a removable SD card by scanning /proc/mounts, where each line's second field is the mount
 * point and the third is the file system type. Mounts splits the file into fields, IsCard decides
 * which entries qualify, and FindCard takes the first match. Every read of Path rescans the file,
 * so the answer follows cards being inserted or removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace StorageManager.Droid.ExternalSd.StorageClasses
{
    /// <summary>
    /// Sizes of the file system that holds a folder.
    /// </summary>
    public class FileSystemBlockInfo
    {
        public long TotalSizeBytes { get; set; }
        public long AvailableSizeBytes { get; set; }
        public long FreeSizeBytes { get; set; }
    }

    /// <summary>
    /// A removable SD card, found among the mounts as Android mounts one: a vfat or exfat file
    /// system under /storage or /mnt/media_rw.
    /// </summary>
    public static class ExternalSdCardInfo
    {
        public static string Path => FindCard();

        public static bool ExternalSdCardExists => Path != null;

        /// <summary>
        /// Proves the card is writable by creating and deleting an empty probe file; any failure,
        /// including a missing card, gives false.
        /// </summary>
        public static bool IsWritable
        {
            get
            {
                string card = Path;
                if (card == null)
                    return false;
                try
                {
                    string probe = System.IO.Path.Combine(card, ".write_test");
                    File.WriteAllText(probe, "");
                    File.Delete(probe);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static FileSystemBlockInfo FileSystemBlockInfo
        {
            get
            {
                // Call only while ExternalSdCardExists, because Path is null when no card is
                // mounted.
                var drive = new DriveInfo(Path);
                return new FileSystemBlockInfo { TotalSizeBytes = drive.TotalSize, AvailableSizeBytes = drive.AvailableFreeSpace, FreeSizeBytes = drive.TotalFreeSpace };
            }
        }

        public static string GetExternalSdCardPathLog
        {
            get
            {
                var log = new StringBuilder("Looked for a vfat/exfat mount under /storage or /mnt/media_rw:");
                // Each mount adds a line such as "/storage/X (vfat) card", where the trailing word
                // marks entries that IsCard accepts.
                foreach (var mount in ExternalSdStorageHelper.Mounts())
                    log.AppendLine().Append(mount[1]).Append(" (").Append(mount[2]).Append(IsCard(mount) ? ") card" : ")");
                return log.ToString();
            }
        }

        static bool IsCard(string[] mount)
        {
            return (mount[1].StartsWith("/storage/") || mount[1].StartsWith("/mnt/media_rw/")) && (mount[2] == "vfat" || mount[2] == "exfat");
        }

        static string FindCard()
        {
            return ExternalSdStorageHelper.Mounts().Where(IsCard).Select(m => m[1]).FirstOrDefault();
        }
    }

    public static class ExternalSdStorageHelper
    {
        public static string GetProcMountsContents()
        {
            return File.Exists("/proc/mounts") ? File.ReadAllText("/proc/mounts") : "";
        }

        internal static string[][] Mounts()
        {
            // Lines with fewer than three fields are dropped so that IsCard can index [1] and [2].
            // With no /proc/mounts the result is empty and Path is null.
            return GetProcMountsContents().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(' ')).Where(f => f.Length > 2).ToArray();
        }
    }
}
