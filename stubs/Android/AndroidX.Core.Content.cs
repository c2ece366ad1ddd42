// Stand-in for AndroidX's FileProvider: a content:// address for a file, named by the provider's
// authority followed by the file's absolute path.
namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            return new Android.Net.Uri("content://" + authority + file.AbsolutePath);
        }
    }
}
