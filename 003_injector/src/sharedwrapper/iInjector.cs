using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using injector.sqlwrapper;

namespace injector.sharedwrapper
{
    /// <summary>
    /// An item the injector created or read in a live folder.
    /// </summary>
    public delegate void GetItemHandler(ItemInfo item, ObjId folderId);

    /// <summary>
    /// A folder the injector created under parentId.
    /// </summary>
    public delegate void FolderCreateHandler(NodeInfo folder, ObjId parentId);

    public delegate void ReconnectionAttemptHandler(ObjId serverId, int currentNumber, int totalNumber, bool connectionLost);

    public delegate void EndReconnectingHandler(bool isConnected);

    /// <summary>
    /// A live destination (Exchange mailboxes, SQL Server databases) as the program browses it and exports into it.
    /// Its nodes are AsyncClient NodeInfo objects whose ids the injector gives out.
    /// </summary>
    public interface iInjector
    {
        event GetItemHandler OnGetItem;
        event FolderCreateHandler OnFolderCreate;
        event ReconnectionAttemptHandler OnReconnectionAttempt;
        event EndReconnectingHandler OnEndReconnecting;

        /// <summary>
        /// Starts the injector's own log in the folder; false when it can't be written.
        /// </summary>
        bool InitLog(string folder);

        /// <summary>
        /// True: the dates of exported items are local times; false: UTC.
        /// </summary>
        void SetLocalTimeZone(bool value);

        /// <summary>
        /// Connects to the server of the parameters and returns its root nodes; null when the server refuses.
        /// </summary>
        ConnectionNodes Connect(ConnectionParameters parameters);

        /// <summary>
        /// Closes the connection whose root node has the id.
        /// </summary>
        void Disconnect(ObjId serverId);

        List<NodeInfo> GetSubLayer(ObjId id);

        int GetSubCnt(ObjId id);

        /// <summary>
        /// The server and the account a node belongs to.
        /// </summary>
        ServerInfo GetServerInfo(ObjId id);

        /// <summary>
        /// Creates the folder described by the engine's folder XML under the destination.
        /// </summary>
        void CreateFolderOriginal(ObjId destinationId, string xml);

        /// <summary>
        /// Gives the folder the name in the destination.
        /// </summary>
        void RenameFolder(ObjId folderId, string name);

        /// <summary>
        /// Deletes the folder, with all it holds, from the destination.
        /// </summary>
        void RemoveFolder(ObjId folderId);

        /// <summary>
        /// Throws EswMailboxMismatchException when the MailboxGUID of the XML is not the destination mailbox's.
        /// </summary>
        void CheckMailbox(ObjId destinationId, string xml);

        /// <summary>
        /// Creates the item of the engine's item XML in the destination folder; null when it was not created.
        /// </summary>
        ItemInfo CreateItemInFolder(ObjId destinationId, string xml, bool checkMailbox, bool originalFolder);
    }
}
