using System.IO;
using System.Xml;

namespace LordaRio.UI.Common.Helpers
{
    /// <summary>
    /// An XmlDocument whose Load leaves the file open to other processes (the updater and the main
    /// program share the user XML).
    /// </summary>
    public class XmlDocumentEx : XmlDocument
    {
        public override void Load(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Load(stream);
            }
        }
    }
}
