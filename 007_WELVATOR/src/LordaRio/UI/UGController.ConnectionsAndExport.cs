using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using injector;
using injector.eswrapper;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    /// <summary>
    /// Connections to live servers, and the export of the opened file's items and folders into them.
    /// </summary>
    public partial class UGController
    {
        #region Fields

        /// <summary>
        /// The settings handed to the injectors (see ESWrapper).
        /// </summary>
        private static readonly string[] InjectorSettings = { ESWrapper.EwsUrlKey, ESWrapper.PowerShellUrlKey };

        /// <summary>
        /// The classes of the folders whose icons an exported folder keeps; any other folder holds mail.
        /// </summary>
        private static readonly Dictionary<IconID, string> FolderClasses = new Dictionary<IconID, string>
        {
            { IconID.Calendar, "IPF.Appointment" }, { IconID.Contact, "IPF.Contact" }, { IconID.Journal, "IPF.Journal" },
            { IconID.StickyNote, "IPF.StickyNote" }, { IconID.Task, "IPF.Task" }
        };

        #endregion

        #region Connections

        /// <summary>
        /// Fills UGStartup.InitParams with the injectors' settings: each from the user XML (User/Injector/...) when it is
        /// there, else from the product XML (Common/Injector/...).
        /// </summary>
        public static void LoadInjectorSettings()
        {
            UGStartup.InitParams.Clear();
            foreach (string key in InjectorSettings)
            {
                string value;
                if (ProductManager.ReadResource("User/Injector/" + key, out value) || ProductManager.ReadResource("Common/Injector/" + key, out value))
                {
                    UGStartup.InitParams.Add(new InitParam { Key = key, Value = value });
                }
            }
        }

        public bool IsServerConnected(ConnectInfo info)
        {
            lock (_connectedServers)
            {
                return _connectedServers.Exists(s => s.InjectionType == info.InjectionType &&
                                                     string.Equals(s.Host, info.Host, StringComparison.OrdinalIgnoreCase) &&
                                                     string.Equals(s.Username, info.Username, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Connects to the server of the info with its injector; on success the info gets the server's node (and, with
        /// selectMailbox, the first mailbox's as its main node) and the destination tree shows the server. A refusal goes
        /// to the notification panel.
        /// </summary>
        public bool ConnectToServer(ref ConnectInfo info, bool selectMailbox)
        {
            ConnectionNodes nodes;
            string error = ProductManager.ReadResource("App/Strings/ESStrings/LoginRefused");
            try
            {
                nodes = GetInjector(info.InjectionType).Connect(new ConnectionParameters
                {
                    domain = info.Host,
                    username = info.Username,
                    password = info.Password,
                    sourceName = string.IsNullOrEmpty(info.Mailbox) ? null : info.Mailbox
                });
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ConnectToServer error: " + ex.Message + " " + ex.StackTrace);
                nodes = null;
                error = ex.Message;
            }
            if (nodes == null || nodes.RootNodes.Count == 0)
            {
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error,
                    string.Format(ProductManager.ReadResource("App/Strings/ESStrings/ConnectionFailed"), info.Host, error)));
                return false;
            }
            NodeInfo server = nodes.RootNodes[0];
            info.ServerNode = server.Description.obj_id;
            info.rootNode = info.ServerNode;
            info.MainSourceNode = selectMailbox && nodes.RootNodes.Count > 1 ? nodes.RootNodes[1].Description.obj_id : info.ServerNode;
            if (string.IsNullOrEmpty(info.muneItemText))
            {
                info.muneItemText = string.IsNullOrEmpty(info.Username) ? info.Host : info.Username + " - " + info.Host;
            }
            lock (_connectedServers)
            {
                _connectedServers.Add(info);
            }
            IsDestinationOpened = true;
            Notify(UGCommand.EnableDestinationTab);
            if (TreeRootGot != null)
            {
                TreeRootGot(server, ControlOwned.Destination.ToString());
            }
            return true;
        }

        /// <summary>
        /// Closes the connection of the info in its injector.
        /// </summary>
        public void Disconnect(ConnectInfo info)
        {
            GetInjector(info.InjectionType).Disconnect(info.ServerNode);
            lock (_connectedServers)
            {
                _connectedServers.RemoveAll(s => s.ServerNode == info.ServerNode && s.InjectionType == info.InjectionType);
                IsDestinationOpened = _connectedServers.Count > 0;
            }
        }

        /// <summary>
        /// How to reach the live mailbox of the GUID on the host: with the account of the Exchange connection to that host
        /// when there is one, else as the current Windows user.
        /// </summary>
        public ConnectionParameters GetOriginalMailboxParameters(string host, string guid)
        {
            ConnectInfo account;
            lock (_connectedServers)
            {
                account = _connectedServers.FirstOrDefault(s => s.InjectionType == InjectionTypes.Exchange &&
                                                                string.Equals(s.Host, host, StringComparison.OrdinalIgnoreCase));
            }
            return new ConnectionParameters { domain = host, username = account.Username ?? string.Empty, password = account.Password ?? string.Empty, guid = guid };
        }

        /// <summary>
        /// The host of the first Exchange connection, where the original mailboxes are looked for first.
        /// </summary>
        public string GetExchangeHost()
        {
            lock (_connectedServers)
            {
                return _connectedServers.Where(s => s.InjectionType == InjectionTypes.Exchange).Select(s => s.Host).FirstOrDefault() ?? string.Empty;
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Starts an export run of the owner's tree: export mode on, the previous run's failures and counts forgotten.
        /// </summary>
        public void ClearInjectionStatus(ControlOwned controlOwned)
        {
            InjectionControlOwned = controlOwned;
            CancelInjectionFlag = false;
            SelectedInjectionMode = false;
            FailedIdList.Clear();
            DaDItemCount = 0;
            TotalMsgCount = 0;
            IsInjection = true;
            CurrentState = State.ST_SAVING;
            // The progress dialog comes back as for a save, and shows no read speed for an export, as for the SQL export.
            Notify(UGCommand.ReInitProgress);
            Notify(UGCommand.SetInitializingStatus);
            StartTimer();
            Notify(UGCommand.EnableExportMode, true);
        }

        /// <summary>
        /// Items dropped on a destination folder: the engine gives each item's XML, which OnGotItemXmlData creates there.
        /// </summary>
        public void StartItemsInjection(UGTreeNode node, List<ObjId> items, ControlOwned controlOwned = ControlOwned.Unknown, bool dragAndDrop = false)
        {
            if (node == null || items == null || items.Count == 0)
            {
                return;
            }
            if (!IsInjection)
            {
                ClearInjectionStatus(controlOwned);
            }
            lock (DaDItems)
            {
                DaDItems.Add(new DaDItemsStruct { Items = items, DaDNode = node, DragAndDrop = dragAndDrop, ControlOwned = controlOwned });
                DaDItemCount += items.Count;
                TotalMsgCount += items.Count;
            }
            foreach (ObjId id in items)
            {
                Client.GetItemXmlData(id);
            }
        }

        /// <summary>
        /// A folder dropped on a destination node (thread entry): the folder and the folders below it are copied under the
        /// node, then the engine gives the XML of everything below the folder, which OnGotItemXmlData puts into the copies.
        /// </summary>
        public void StartInjection(object obj)
        {
            var ins = (InjectionNodeStruct)obj;
            if (!IsInjection)
            {
                ClearInjectionStatus(ControlOwned.Main);
            }
            Interlocked.Increment(ref PerformedNodesInjectionCount);
            try
            {
                if (!MailboxesMatch(ins.SourceNode, ins.CreatedNode))
                {
                    return;
                }
                LoadSubnodes(ins.SourceNode);
                int items = AddInjectionNodes(ins.SourceNode, ins.CreatedNode, ins.DragAndDrop, true);
                DaDItemCount += items;
                TotalMsgCount += items;
                Client.GetItemXmlData(ins.SourceNode.NodeInfo.Description.obj_id, true);
            }
            catch (Exception ex)
            {
                CreateFolderErrors++;
                if (!CheckWebException(ex))
                {
                    CheckWebException(ex.InnerException);
                }
                Logger.Log(LogType.L_ERROR, "StartInjection error: " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                Interlocked.Decrement(ref PerformedNodesInjectionCount);
                CheckInjectionEnd();
            }
        }

        /// <summary>
        /// Copies the source folder under the destination and adds its injection node, then the same for its sub-folders.
        /// A node waits for its items and sub-folders (whose XML only tells that their copy exists). Returns the number of
        /// items below the source.
        /// </summary>
        private int AddInjectionNodes(UGTreeNode source, UGTreeNode destination, bool dragAndDrop, bool root)
        {
            UGTreeNode created = CreateFolder(destination, source);
            List<UGTreeNode> subnodes = RealNodes(source);
            int items = (int)Math.Max(0, source.TotalItemsCount);
            lock (InjectionNodes)
            {
                InjectionNodes.Add(new InjectionNodeStruct
                {
                    ControlOwned = ControlOwned.Main,
                    SourceNode = source,
                    CreatedNode = created,
                    DestinationNode = destination,
                    DragAndDrop = dragAndDrop,
                    RootNode = root,
                    TotalInjectItemsCount = items + subnodes.Count,
                    InjectionEnd = items + subnodes.Count == 0
                });
            }
            foreach (UGTreeNode subnode in subnodes)
            {
                items += AddInjectionNodes(subnode, created, dragAndDrop, false);
            }
            return items;
        }

        /// <summary>
        /// The copy of the source folder under the destination node, made by the injector from a folder XML with the
        /// folder's name and class; the node of the destination tree when it shows it.
        /// </summary>
        private UGTreeNode CreateFolder(UGTreeNode destination, UGTreeNode source)
        {
            ObjId parent = destination.NodeInfo.Description.obj_id;
            string folderClass;
            FolderClasses.TryGetValue(GetInjectionIcon(source), out folderClass);
            var xml = new XElement("Item", new XElement("ItemPath", source.NodeInfo.Name), new XElement("FolderClass", folderClass ?? "IPF.Note"));
            CreateFolderIsProcessing = true;
            try
            {
                EsInjector.CreateFolderOriginal(parent, xml.ToString());
            }
            finally
            {
                CreateFolderIsProcessing = false;
            }
            NodeInfo folder = EsInjector.GetSubLayer(parent).First(n => string.Equals(n.Name, source.NodeInfo.Name, StringComparison.OrdinalIgnoreCase));
            return Request(UGCommand.FindNode, folder.Description.obj_id, ControlOwned.Destination.ToString()) as UGTreeNode ?? new UGTreeNode(folder);
        }

        /// <summary>
        /// Creates the item of the engine's XML in the destination folder of the node and counts it; the cause of a failure
        /// is kept for EndInjection. A folder's XML from below a dropped folder needs nothing: its copy exists already.
        /// </summary>
        public bool CreateItemInFolder(UGTreeNode node, string xml)
        {
            try
            {
                if (XElement.Parse(xml).Element("ItemType") == null)
                {
                    return true;
                }
                // Only an EDB's items have a mailbox to compare with the destination's.
                bool checkMailbox = ShowMailboxMismatchWarning && !MailboxMismatchAnswer && IsEdbOpened;
                if (EsInjector.CreateItemInFolder(node.NodeInfo.Description.obj_id, xml, checkMailbox, false) != null)
                {
                    CreatedItemsCount++;
                    return true;
                }
            }
            catch (EswMailboxMismatchException ex)
            {
                // Declined, the item is left out without an error.
                return !AskMailboxMismatch(ex.Message) || CreateItemInFolder(node, xml);
            }
            catch (Exception ex)
            {
                if (ex is EswExportToMailboxRootException)
                {
                    ExportToMailboxRootException = true;
                }
                else if (ex is EswBadDestinationException)
                {
                    BadDestinationException = true;
                }
                else if (ex is EswBadItemException)
                {
                    BadItemException = true;
                }
                else
                {
                    UnknownErrorCount++;
                    ExceptionMessagesList.Add(ex.Message);
                    if (!CheckWebException(ex))
                    {
                        CheckWebException(ex.InnerException);
                    }
                }
                Logger.Log(LogType.L_ERROR, "CreateItemInFolder error: " + ex.Message + " " + ex.StackTrace);
            }
            CreateItemErrors++;
            return false;
        }

        /// <summary>
        /// Before a dropped folder's copies are made: with the mismatch warning on, a folder of an EDB mailbox that is not
        /// the destination's asks whether to go on. The mailbox's GUID comes with the root's GUID list (the node waits for
        /// it in WaitGuidMailboxesList).
        /// </summary>
        private bool MailboxesMatch(UGTreeNode source, UGTreeNode destination)
        {
            if (!ShowMailboxMismatchWarning || MailboxMismatchAnswer || !IsEdbOpened)
            {
                return true;
            }
            UGTreeNode mailbox = source;
            while (mailbox.Parent != null && mailbox.Parent.Parent != null)
            {
                mailbox = (UGTreeNode)mailbox.Parent;
            }
            if (mailbox.GuidXml == null)
            {
                lock (WaitGuidMailboxesList)
                {
                    WaitGuidMailboxesList.Add(mailbox);
                }
                Client.GetItemXmlData(((UGTreeNode)mailbox.Parent).NodeInfo.Description.obj_id);
                for (int i = 0; i < 100 && mailbox.GuidXml == null; i++)
                {
                    Thread.Sleep(100);
                }
            }
            try
            {
                EsInjector.CheckMailbox(destination.NodeInfo.Description.obj_id, mailbox.GuidXml);
            }
            catch (EswMailboxMismatchException ex)
            {
                return AskMailboxMismatch(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Items of one mailbox go into another (the destination's address): asked once per export whether to go on. The
        /// answer Yes stays in MailboxMismatchAnswer for the rest of the export; No cancels it.
        /// </summary>
        private bool AskMailboxMismatch(string mailbox)
        {
            if (!CancelInjectionFlag)
            {
                string text = string.Format(ProductManager.ReadResource("App/Strings/ESStrings/MailboxMismatchQuestion"), mailbox);
                MainForm.Invoke((MethodInvoker)(() => MailboxMismatchAnswer =
                    ShowYesNoDialog(text, ProductManager.ProductName, MainForm.Icon, SystemIcons.Question, MainForm) == DialogResult.Yes));
                CancelInjectionFlag = !MailboxMismatchAnswer;
            }
            return MailboxMismatchAnswer;
        }

        /// <summary>
        /// An item the injector created: the destination list shows it when its folder is listed.
        /// </summary>
        public void OnGotItemConnection(ItemInfo item, ObjId folderId)
        {
            if (ItemGot != null)
            {
                ItemGot(item, ControlOwned.Destination.ToString());
            }
        }

        /// <summary>
        /// A folder the injector created: it goes into the destination tree, among the folders the program may rename or
        /// remove (CreatedObjectsIdsList, by mailbox); one of an export counts in its report.
        /// </summary>
        public void OnFolderCreateEs(NodeInfo folder, ObjId parentId)
        {
            if (IsInjection)
            {
                CreatedFoldersCount++;
            }
            var parent = Request(UGCommand.FindNode, parentId, ControlOwned.Destination.ToString()) as UGTreeNode;
            if (parent != null)
            {
                ObjId mailbox = GetMailboxIdFromNode(parent);
                lock (CreatedObjectsIdsList)
                {
                    if (!CreatedObjectsIdsList.ContainsKey(mailbox))
                    {
                        CreatedObjectsIdsList[mailbox] = new List<ObjId>();
                    }
                    CreatedObjectsIdsList[mailbox].Add(folder.Description.obj_id);
                }
            }
            if (NodeGot != null)
            {
                NodeGot(folder, ControlOwned.Destination.ToString());
            }
        }

        /// <summary>
        /// The id of the mailbox node a destination node belongs to (the node below the server).
        /// </summary>
        public ObjId GetMailboxIdFromNode(UGTreeNode node)
        {
            while (node.Parent != null && node.Parent.Parent != null)
            {
                node = (UGTreeNode)node.Parent;
            }
            return node.NodeInfo.Description.obj_id;
        }

        /// <summary>
        /// Only what comes from the opened file (not from a live server) can be exported.
        /// </summary>
        public bool CheckOriginalMailboxFromNode(UGTreeNode node, ObjId destination)
        {
            return node != null && node.ControlOwned != ControlOwned.Destination;
        }

        /// <summary>
        /// Unchecks the source folders that were exported whole.
        /// </summary>
        public void UnselectExportedItems()
        {
            foreach (UGTreeNode node in UnselectNodesList.Where(n => n.TreeView != null))
            {
                var tree = (UGTree)node.TreeView;
                tree.Invoke((MethodInvoker)(() => tree.SetTreeCheckBoxes(node, UGTree.m_FALSE, false, false)));
            }
        }

        /// <summary>
        /// The node of the subtree that holds the object: the folder itself, or the folder of an item.
        /// </summary>
        public UGTreeNode ItemInUGTreeNode(UGTreeNode node, ObjId id)
        {
            ObjId own = node.NodeInfo.Description.obj_id;
            if (SameId(own, id))
            {
                return node;
            }
            UGTreeNode below = RealNodes(node).Select(n => ItemInUGTreeNode(n, id)).FirstOrDefault(n => n != null);
            return below ?? (SameId(own, id.Parent) ? node : null);
        }

        /// <summary>
        /// The node when the object is that folder itself; null for an item in it.
        /// </summary>
        public UGTreeNode ItemIsNode(UGTreeNode node, ObjId id)
        {
            return SameId(node.NodeInfo.Description.obj_id, id) ? node : null;
        }

        /// <summary>
        /// The export of the checked source mailboxes into the mailboxes with their GUIDs on the host (the found ones of the
        /// standard injection dialog): their folders are read into the tree (those of a mailbox not found too, or it would
        /// wait for them in WaitInjectionNodes for good), then a run starts per found mailbox.
        /// </summary>
        public void StartStandardExport(List<StandardInjectionStruct> found, string host)
        {
            StandartInjectionHost = host;
            FoundMailboxes.Clear();
            FoundMailboxes.AddRange(found);
            StandartInjectionFlag = true;
            foreach (StandardInjectionStruct mailbox in found)
            {
                LoadSubnodes(mailbox.Mailbox);
            }
            var root = (UGTreeNode)Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString());
            CollectNodesForStandardInjection(root.Nodes, ControlOwned.Main);
        }

        /// <summary>
        /// The export of one source mailbox into its original mailbox (thread entry): its injection node learns how many
        /// folders and items come, then the engine gives the XML of everything below its checked folders.
        /// </summary>
        public void StartStandardInjection(object obj)
        {
            var sid = (StandardInjection)obj;
            var checkedNodes = new List<UGTreeNode>();
            int total = CountChecked(sid.Node, checkedNodes);
            lock (InjectionNodes)
            {
                int i = InjectionNodes.FindIndex(n => n.SourceNode == sid.Node);
                InjectionNodeStruct node = InjectionNodes[i];
                node.TotalInjectItemsCount = total;
                node.InjectionEnd = total == 0;
                InjectionNodes[i] = node;
            }
            int messages = checkedNodes.Sum(n => CountBelow(n, 0));
            DaDItemCount += messages;
            TotalMsgCount += messages;
            foreach (UGTreeNode node in checkedNodes)
            {
                Client.GetItemXmlData(node.NodeInfo.Description.obj_id, true);
            }
            if (sid.CheckEnd)
            {
                CheckInjectionEnd();
            }
        }

        /// <summary>
        /// A search tab's mailbox goes the same way as the file's.
        /// </summary>
        public void StartSearchStandardInjection(object obj)
        {
            StartStandardInjection(obj);
        }

        /// <summary>
        /// Adds the checked nodes (a partly checked node gives its checked sub-folders) and returns the number of folders and
        /// items below them.
        /// </summary>
        private static int CountChecked(UGTreeNode node, List<UGTreeNode> checkedNodes)
        {
            if (node.StateImageIndex == (int)CheckState.Checked)
            {
                checkedNodes.Add(node);
                return CountBelow(node);
            }
            return node.StateImageIndex == (int)CheckState.Indeterminate ? RealNodes(node).Sum(n => CountChecked(n, checkedNodes)) : 0;
        }

        private static int CountBelow(UGTreeNode node, int perFolder = 1)
        {
            return (int)Math.Max(0, node.TotalItemsCount) + RealNodes(node).Sum(n => perFolder + CountBelow(n, perFolder));
        }

        #endregion

        #region Source tree

        /// <summary>
        /// True when the node's counts are known and its sub-folders are all in the tree (recursive: the same below them).
        /// </summary>
        public bool AllNodesGot(UGTreeNode node, bool recursive)
        {
            List<UGTreeNode> subnodes = RealNodes(node);
            return node.SubnodesCountGot && node.ItemsCountGot && subnodes.Count >= node.TotalNodesCount &&
                   (!recursive || subnodes.All(n => AllNodesGot(n, true)));
        }

        /// <summary>
        /// Waits (on a worker thread) until every folder below the node is in the tree with its counts, asking the engine for
        /// the layers not read yet.
        /// </summary>
        private void LoadSubnodes(UGTreeNode node)
        {
            bool loaded = false;
            for (DateTime end = DateTime.Now.AddSeconds(30); !loaded && DateTime.Now < end && node.TreeView != null; Thread.Sleep(50))
            {
                node.TreeView.Invoke((MethodInvoker)(() =>
                {
                    loaded = AllNodesGot(node, true);
                    AskSubnodes(node);
                }));
            }
        }

        private void AskSubnodes(UGTreeNode node)
        {
            List<UGTreeNode> subnodes = RealNodes(node);
            if (!node.NodesAsked && subnodes.Count < node.TotalNodesCount)
            {
                node.NodesAsked = true;
                GetSubLayer(node.NodeInfo.Description.obj_id);
            }
            subnodes.ForEach(AskSubnodes);
        }

        /// <summary>
        /// The node's sub-folders, without the placeholder of a layer not read yet.
        /// </summary>
        private static List<UGTreeNode> RealNodes(UGTreeNode node)
        {
            return node.Nodes.OfType<UGTreeNode>().Where(n => n.NodeInfo.Description.Id != UGTree.FAKEELEM && n.NodeInfo.Description.Id != UGTree.PROCESS).ToList();
        }

        private static bool SameId(BaseId a, BaseId b)
        {
            return a.Id == b.Id && a.RootId == b.RootId && a.SubId == b.SubId;
        }

        #endregion
    }
}
