// Stand-in for Android's Android.OS namespace as the app calls it: Bundle, the platform version
// (Build.VERSION.SdkInt) and Environment's external storage, which is the folder named by
// EXTERNAL_STORAGE (default $HOME/.cemetery-storage), created when asked for.
using System.IO;

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        Q = 29,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".cemetery-storage");
                Directory.CreateDirectory(root);
                return new Java.IO.File(root);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string folder = Path.Combine(ExternalStorageDirectory.AbsolutePath, type);
            Directory.CreateDirectory(folder);
            return new Java.IO.File(folder);
        }
    }
}
