// Stand-in for Java's java.io.File as the app calls it: a path and its absolute form.
namespace Java.IO
{
    public class File
    {
        private readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public override string ToString() => _path;
    }
}
