using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Controls;
using WELVATOR;

namespace LordaRio.UI
{
    /// <summary>
    /// A window or control on the controller's bus: the controller's Notify and Request reach it through these.
    /// </summary>
    public interface IContainer
    {
        void Notification(UGCommand command, object obj, string toElement = "");

        object Query(UGCommand command, object obj, string toElement = "");
    }

    /// <summary>
    /// Which live servers the loaded engines can export into.
    /// </summary>
    public enum LiveServerMode
    {
        All,
        Exchange,
        Sql
    }

    /// <summary>
    /// Kinds of transaction logs an opened database can be read with.
    /// </summary>
    public enum LogsType
    {
        Pelnerix,
        Sql
    }

    /// <summary>
    /// The demo edition's limit level; None for a licensed edition.
    /// </summary>
    public enum DemoModes
    {
        None,
        Green,
        Yellow,
        Red
    }

    /// <summary>
    /// A request to open a container file, as the engine's "give up" form names it.
    /// </summary>
    public class Init
    {
        public bool InContainer;
        public bool OpenExisting;
        public bool SilentMode;
        public bool FullScan;
        public string Fname;
    }

    /// <summary>
    /// The node and source of a request run on its own thread against a live server.
    /// </summary>
    public class ConnectionThreadParams
    {
        public ObjId ObjId;
        public ObjectSourcesTypes Source;

        public ConnectionThreadParams(ObjId objId, ObjectSourcesTypes source)
        {
            ObjId = objId;
            Source = source;
        }
    }

    /// <summary>
    /// A payload meant for one workspace of the main window.
    /// </summary>
    public class NotifyArgs
    {
        public int WorkspaceId;
        public object Data;
    }

    /// <summary>
    /// The thread argument of an export into the original mailbox.
    /// </summary>
    public class StandardInjection
    {
        public InjectionNodeStruct Ins;
        public UGTreeNode Node;
        public bool CheckEnd;
    }

    /// <summary>
    /// The engine's XML details of a mailbox, for the mailboxes dialog.
    /// </summary>
    public struct MailboxXmlStruct
    {
        public UGTreeNode Mailbox;
        public string XmlText;
    }

    /// <summary>
    /// Items dropped on a destination folder. A struct: a changed copy must be written back.
    /// </summary>
    public struct DaDItemsStruct
    {
        public List<ObjId> Items;
        public int InjectItemCount;
        public UGTreeNode DaDNode;
        public bool DragAndDrop;
        public ControlOwned ControlOwned;
    }
}
