// Stand-in for Android's Android.Net.Uri: file:// addresses of files and the content:// ones
// FileProvider hands out.
namespace Android.Net
{
    public sealed class Uri
    {
        private readonly string _address;

        internal Uri(string address)
        {
            _address = address;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => _address;
    }
}
