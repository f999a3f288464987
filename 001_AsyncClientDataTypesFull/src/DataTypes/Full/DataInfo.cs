using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Preview data of a node or item: one view per tab. A message view (ViewMode._Message) carries the message as HTML
    /// in StringValue and its attachments in Files.
    /// </summary>
    public class DataInfo
    {
        public List<Data> Views = new List<Data>();
    }

    public class Data
    {
        public ViewMode Type;
        public string Caption;
        public string StringValue;
        public List<FileInfo> Files = new List<FileInfo>();
    }

    public class FileInfo
    {
        public string Name;
        public byte[] Body;
    }
}
