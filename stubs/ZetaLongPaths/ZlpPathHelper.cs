// Stand-in for the ZetaLongPaths library: the one path helper the program calls. Paths here are never too long for
// the platform, so the framework's own path functions do the work.
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpPathHelper
    {
        /// <summary>
        /// The extension of the path with its dot (".pst"), or an empty string.
        /// </summary>
        public static string GetExtension(string path)
        {
            return Path.GetExtension(path) ?? string.Empty;
        }
    }
}
