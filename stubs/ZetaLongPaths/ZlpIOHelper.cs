// Stand-in for the ZetaLongPaths library: the file system helpers the console recoverer calls, done by the
// framework's own functions (paths here are never too long for the platform).
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
