// Stand-in for Plugin.Media: the device's camera. Taking a photo writes a small blank JPEG
// placeholder to <storage root>/DCIM/IMG_<timestamp>.jpg, the storage root being the environment variable EXTERNAL_STORAGE or else $HOME/.cemetery-storage.
// With CAMERA_CANCELLED set to "1" or "true" the user backs out of the camera: no file, null.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        // The file stays on disk; nothing else is held.
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();
    }

    internal class Camera : IMedia
    {
        private static readonly object FileGate = new object();

        // A blank 1x1 greyscale baseline JPEG.
        private static readonly byte[] BlankJpeg = Convert.FromBase64String("/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z");

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            var cancelled = Environment.GetEnvironmentVariable("CAMERA_CANCELLED");
            if (cancelled == "1" || string.Equals(cancelled, "true", StringComparison.OrdinalIgnoreCase))
                return Task.FromResult<MediaFile>(null);

            var folder = Path.Combine(StorageRoot(), "DCIM");
            Directory.CreateDirectory(folder);
            lock (FileGate)
            {
                var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".jpg");
                File.WriteAllBytes(path, BlankJpeg);
                return Task.FromResult(new MediaFile(path));
            }
        }

        private static string StorageRoot()
        {
            var root = Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cemetery-storage");
            return root;
        }
    }
}
