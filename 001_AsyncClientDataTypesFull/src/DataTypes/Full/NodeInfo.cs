using System;
using System.Collections;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// A node of the tree (file, mailbox, folder, table) as the engine sends it.
    /// Items holds the check state of the node's items, keyed by IdSubId with NodeInfoStruct values.
    /// </summary>
    public class NodeInfo
    {
        public ObjectInfo Description = new ObjectInfo();
        public string Name;
        public int IconId;
        public SubView CountType;
        public ObjectSourcesTypes ObjectSource;
        public Hashtable Items = new Hashtable();
        public List<ObjId> InjectionItemsList = new List<ObjId>();
    }
}
