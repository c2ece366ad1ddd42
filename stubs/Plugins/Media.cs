// Stand-in for Plugin.Media: the device's camera. Taking a photo writes a plain grey JPEG
// (1600x1200, or scaled to MaxWidthHeight) to <storage root>/DCIM/IMG_<timestamp>.jpg, the
// storage root being the environment variable EXTERNAL_STORAGE or else $HOME/.cemetery-storage.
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
        private const int SensorWidth = 1600;
        private const int SensorHeight = 1200;
        private static readonly object FileGate = new object();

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

            int width = SensorWidth, height = SensorHeight;
            if (options.PhotoSize == PhotoSize.MaxWidthHeight && options.MaxWidthHeight is int max && max > 0 && max < width)
            {
                height = Math.Max(1, height * max / width);
                width = max;
            }

            var folder = Path.Combine(StorageRoot(), "DCIM");
            Directory.CreateDirectory(folder);
            var bytes = GreyJpeg.Encode(width, height);
            lock (FileGate)
            {
                var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".jpg");
                File.WriteAllBytes(path, bytes);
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

    // A baseline JPEG of one mid-grey greyscale component. Every 8x8 block has all-zero
    // coefficients, so each block is coded as "DC difference 0" then "end of block", one bit
    // each with one-symbol Huffman tables.
    internal static class GreyJpeg
    {
        public static byte[] Encode(int width, int height)
        {
            var o = new MemoryStream();
            o.Write(new byte[] { 0xFF, 0xD8 });                                    // SOI
            Segment(o, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0,
                1, 1, 0, 0, 1, 0, 1, 0, 0 });                                       // APP0 JFIF 1.1
            var table = new byte[65];
            for (var i = 1; i < table.Length; i++)
                table[i] = 1;
            Segment(o, 0xDB, table);                                               // DQT 0, all ones
            Segment(o, 0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height,
                (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0 });                  // SOF0, 1 component
            Segment(o, 0xC4, HuffmanTable(0x00));                                  // DHT DC 0: {category 0}
            Segment(o, 0xC4, HuffmanTable(0x10));                                  // DHT AC 0: {EOB}
            Segment(o, 0xDA, new byte[] { 1, 1, 0x00, 0, 63, 0 });                 // SOS

            // Two zero bits per block, the last byte padded with one bits.
            long blocks = (long)((width + 7) / 8) * ((height + 7) / 8);
            long bits = blocks * 2;
            var data = new byte[(bits + 7) / 8];
            if (bits % 8 != 0)
                data[data.Length - 1] = (byte)(0xFF >> (int)(bits % 8));
            o.Write(data);
            o.Write(new byte[] { 0xFF, 0xD9 });                                    // EOI
            return o.ToArray();
        }

        // One code of length 1 for the single symbol 0.
        private static byte[] HuffmanTable(byte classAndId)
        {
            var t = new byte[18];
            t[0] = classAndId;
            t[1] = 1;
            t[17] = 0;
            return t;
        }

        private static void Segment(Stream o, byte marker, byte[] body)
        {
            var length = body.Length + 2;
            o.Write(new byte[] { 0xFF, marker, (byte)(length >> 8), (byte)length });
            o.Write(body);
        }
    }
}
