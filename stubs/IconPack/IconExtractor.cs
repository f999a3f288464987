// Stand-in for the TAFactory.IconPack library, which reads the icon resources of a Windows dll. The recovery engines
// here are managed stand-ins without Win32 icon resources, so each icon id gets a blank placeholder icon.
using System;
using System.Drawing;
using System.IO;

namespace TAFactory.IconPack
{
    public class IconExtractor : IDisposable
    {
        #region Fields

        private readonly string _fileName;

        #endregion

        /// <summary>
        /// Opens the icon resources of the file; the file must exist.
        /// </summary>
        public IconExtractor(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found", fileName);
            }
            _fileName = fileName;
        }

        /// <summary>
        /// The 16x16 icon with the resource id; a blank placeholder here.
        /// </summary>
        public Icon GetIconById(int id)
        {
            using (var bitmap = new Bitmap(16, 16))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }

        public void Dispose()
        {
        }
    }
}
