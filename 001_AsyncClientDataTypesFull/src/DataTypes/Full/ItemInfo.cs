using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// An item of a node's list. Data holds the list columns: for a message From, Subject, To, Date; for a table row its values.
    /// </summary>
    public class ItemInfo
    {
        public ObjectInfo Description = new ObjectInfo();
        public string Name;
        public bool Checked;
        public List<SimpleField> Data = new List<SimpleField>();
    }

    public class SimpleField
    {
        public string Text;
    }
}
