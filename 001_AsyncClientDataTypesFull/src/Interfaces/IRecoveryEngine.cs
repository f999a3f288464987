using System.Collections.Generic;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;

namespace AsyncClient.Interfaces
{
    /// <summary>
    /// A recovery engine as EngineClient loads it: the first public class of the engine dll implementing this interface.
    /// Every call is synchronous; the client makes it asynchronous. A failing Open throws
    /// AsyncClient.DataTypes.Exceptions.EngineException with the notification to send.
    /// </summary>
    public interface IRecoveryEngine
    {
        /// <summary>Called once after loading, with the path of the dll the engine was loaded from.</summary>
        void Init(string enginePath);

        List<string> GetFileExtensions();
        ProductFeatures GetProductFeature();
        List<int> GetIconList();
        void GetPartitions(TableEx table);

        /// <summary>Opens the file and returns the root node of its tree.</summary>
        NodeInfo Open(OpenFileParams parameters);

        /// <summary>Parameters of the opened file (may be empty).</summary>
        ParamList GetParams();

        /// <summary>Notifications of the last opening that did not stop it (logs not found or not matching).</summary>
        List<Notify> GetNotifications();

        void Close();

        List<NodeInfo> GetSubLayer(ObjId id);
        int GetSubCnt(ObjId id);
        int GetItemsCnt(ObjId id);
        List<ItemInfo> GetItems(ObjId id);

        /// <summary>The list entry of one item, null when there is none.</summary>
        ItemInfo GetItem(ObjId id);

        /// <summary>Preview of a node or item; no views when the id is unknown.</summary>
        DataInfo GetDataItem(ObjId id, out bool isNode);

        /// <summary>Builds the search index; returns the number of indexed items.</summary>
        ulong Index(byte mode);

        List<ObjectInfo> Search(FindQuery query);

        /// <summary>Returns a new node holding the matching rows of the table as its items.</summary>
        NodeInfo SqlSearch(SqlSearchRequest request);

        /// <summary>Writes the objects as files into recover.Fname and returns the report form for the user.</summary>
        UserForm Recover(Recover recover);

        /// <summary>The CREATE TABLE script of a table, or of the table of a SQL search result.</summary>
        string GetCreationScript(ObjId id);

        /// <summary>The table's name and columns with the rows first to first + count - 1 of a table or SQL search result.</summary>
        InjectionData GetInjectionData(ObjId id, int first, int count);

        /// <summary>
        /// The injector's XML of the object (an item, a folder or mailbox; the root of an EDB gives the MailboxID/MailboxGUID
        /// list of its mailboxes), or with subtree the XML of every folder and item below the node, each folder before its items.
        /// </summary>
        List<KeyValuePair<ObjId, string>> GetItemXml(ObjId id, bool subtree);
    }
}
