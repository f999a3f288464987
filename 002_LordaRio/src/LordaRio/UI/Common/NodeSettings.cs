using System.Collections.Generic;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The list columns layout saved for one node type.
    /// </summary>
    public class NodeSettings
    {
        public int NodeTypeId;
        public List<ColumnSettings> ColumnsSettings = new List<ColumnSettings>();

        public class ColumnSettings
        {
            public string ColumnName;
            public int DisplayIndex;
            public int Width;
            public bool Visible;
        }
    }
}
