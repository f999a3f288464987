/*
 * Builds and keeps the folder tree of one control from what the publisher sends, and answers the
 * bus for it. InitDelegates subscribes to the publisher's root, node and count events. Each
 * handler drops messages addressed to another control. AddNode places a node and asks for its
 * sub-folder and item counts, and a count that arrives before its node is parked until AddNode
 * finds that node. Expanding a node asks for its sub-layer once, and selecting one tells the list
 * and, in the Main control, the search scope. Check state flows the other way: items checked in
 * the list update their folder's counts, and GetCheckedElements gathers what a save takes.
 */
namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;
    using AsyncClient.DataTypes;
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;
    using LordaRio.UI.Controls;
    using LordaRio.UI.DataTypes;
    using WELVATOR;
    using WELVATOR.ServiceClasses;
    using WELVATOR.UGControls;

    public partial class UGTreeControl
    {
        /// <summary>
        /// The icons of a live Exchange server's objects that an exported folder may keep.
        /// </summary>
        public static readonly List<IconID> IconListEs = new List<IconID>
        {
            IconID.Calendar, IconID.Contact, IconID.Folder, IconID.Journal, IconID.Mailbox, IconID.StickyNote, IconID.Task
        };

        /// <summary>
        /// A check change of the list, for the tree: the node, its new state, and where the change started.
        /// </summary>
        public struct TreeCheckBoxesStruct
        {
            public UGTreeNode hItem;
            public int nCurS;
            public bool nRoot;
            public bool bFromList;
        }

        #region Initialization

        /// <summary>
        /// Fills the context menu captions from the product's resource strings, so it can only run
        /// once the menu items exist.
        /// </summary>
        private void InitializeStrings()
        {
            createFolderToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/CreateFolderText");
            renameFolderToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/RenameFolderText");
            deleteFolderToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/DeleteFolderText");
            refreshToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/RefreshText");
            disconnectToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/DisconnectText");
            newMailboxToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/NewMailboxText");
            drSqlShowScriptToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/ShowScriptText");
        }

        /// <summary>
        /// The check box images (unchecked, checked, some checked) and the two status images the icons follow.
        /// </summary>
        private void InitializeImages()
        {
            foreach (ButtonState state in new[] { ButtonState.Normal, ButtonState.Checked, ButtonState.Normal })
            {
                var bitmap = new Bitmap(16, 16);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    ControlPaint.DrawCheckBox(graphics, new Rectangle(2, 2, 13, 13), state | ButtonState.Flat);
                    // Images.Count before each Add is the index the new bitmap will take, so only
                    // the image landing at index UGTree.m_UNKNOWN gets a dark square drawn over
                    // its box.
                    if (CheckBoxStateList.Images.Count == UGTree.m_UNKNOWN)
                    {
                        graphics.FillRectangle(SystemBrushes.ControlDarkDark, 5, 5, 7, 7);
                    }
                }
                CheckBoxStateList.Images.Add(bitmap);
            }
            // Two blank 16x16 images start ProcessImagelist; SetImageList later keeps the first
            // UGTree.ImageOffset images and appends the received icons after them.
            ProcessImagelist.Images.Add(new Bitmap(16, 16));
            ProcessImagelist.Images.Add(new Bitmap(16, 16));
        }

        protected override void InitDelegates()
        {
            // Each handler is removed before it is added, so calling InitDelegates again never
            // subscribes it twice and each publisher event runs each handler once.
            mPublisher.TreeRootGot -= OnTreeRootGot;
            mPublisher.TreeRootGot += OnTreeRootGot;
            mPublisher.NodeGot -= OnNodeGot;
            mPublisher.NodeGot += OnNodeGot;
            mPublisher.NodesGot -= OnNodesGot;
            mPublisher.NodesGot += OnNodesGot;
            mPublisher.SubCntGot -= OnSubCntGot;
            mPublisher.SubCntGot += OnSubCntGot;
            mPublisher.ItemsCntGot -= OnItemsCntGot;
            mPublisher.ItemsCntGot += OnItemsCntGot;
            // NodeTree gets the same publisher and this control's ControlOwned; check-box
            // processing starts on and can later be switched by EnableTreeCheckProcessing or
            // EnableTreeCheckBoxes.
            NodeTree.SetController(mPublisher);
            NodeTree.ControlOwned = ControlOwned;
            NodeTree.EnableCheckBoxProcessing = true;
        }

        /// <summary>
        /// Unsubscribes every publisher handler, so the publisher keeps no reference to the
        /// disposed control and no longer calls into it.
        /// </summary>
        private void UGTreeControl_Disposed(object sender, EventArgs e)
        {
            if (mPublisher != null)
            {
                mPublisher.TreeRootGot -= OnTreeRootGot;
                mPublisher.NodeGot -= OnNodeGot;
                mPublisher.NodesGot -= OnNodesGot;
                mPublisher.SubCntGot -= OnSubCntGot;
                mPublisher.ItemsCntGot -= OnItemsCntGot;
            }
        }

        #endregion

        #region Data from the publisher

        /// <summary>
        /// A null or empty target is a broadcast that every tree takes; otherwise only the control
        /// whose ControlOwned name matches does. Example: toElement "Destination" is ignored by the
        /// Main tree.
        /// </summary>
        private bool IsForMe(string toElement)
        {
            return string.IsNullOrEmpty(toElement) || toElement == ControlOwned.ToString();
        }

        private QueryState OnTreeRootGot(NodeInfo node, string toElement)
        {
            if (!IsForMe(toElement))
            {
                return QueryState.GQST_STUB;
            }
            // TreeRootIdList is changed through InvokeIfRequired, so the update happens on the
            // tree's thread whichever thread raised the event.
            InvokeIfRequired(() => NodeTree.TreeRootIdList.Add(node.Description.Id));
            if (ControlOwned == ControlOwned.Destination)
            {
                // A destination's root is a live server, where nothing can be dropped.
                NodeTree.ServersIdList.Add(node.Description.Id);
            }
            AddNode(node);
            // The root opens at once: its sub-layer is asked without waiting for an expand.
            UGTreeNode root = NodeTree.GetRootNode();
            if (root != null)
            {
                // NodesAsked is set before the request so a later AfterExpand of the root does not
                // ask for the same sub-layer again.
                root.NodesAsked = true;
                mPublisher.GetSubLayer(node.Description.obj_id, ObjectSourceOf(node));
            }
            return QueryState.GQST_STUB;
        }

        private QueryState OnNodeGot(NodeInfo node, string toElement)
        {
            if (IsForMe(toElement))
            {
                AddNode(node);
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// Nodes are added in list order, so a child listed before its parent is not placed and
        /// ends up in _listMissNodes.
        /// </summary>
        private void OnNodesGot(List<NodeInfo> nodes, string toElement)
        {
            if (!IsForMe(toElement))
            {
                return;
            }
            foreach (NodeInfo node in nodes)
            {
                AddNode(node);
            }
        }

        /// <summary>
        /// Adds the node under its parent and asks its counts: its sub-nodes decide whether it can be expanded.
        /// A count that came before its node waits in _listMissCntNodes.
        /// </summary>
        private void AddNode(NodeInfo node)
        {
            // AddElement returns null when it places nothing; the node is then kept in
            // _listMissNodes under its lock and nothing is asked for it.
            UGTreeNode added = NodeTree.AddElement(node, false, ControlOwned == ControlOwned.Destination);
            if (added == null)
            {
                lock (_listMissNodes)
                {
                    _listMissNodes.Add(node);
                }
                return;
            }
            added.ControlOwned = ControlOwned;
            // ObjectSource is copied onto the tree's NodeInfo, since later requests for this node
            // take it through ObjectSourceOf.
            added.NodeInfo.ObjectSource = node.ObjectSource;
            // Once the parent has as many folders as its count tells, its check can follow them.
            var parent = added.Parent as UGTreeNode;
            // Example: a parent told it has 3 sub-folders gets AllNodesGot when its third child
            // arrives (3 >= 3). While its count has not come, SubnodesCountGot is false and
            // OnSubCntGot decides instead.
            if (parent != null && parent.SubnodesCountGot && parent.Nodes.Count >= parent.TotalNodesCount)
            {
                parent.AllNodesGot = true;
            }
            // Both counts are asked for every placed node; the answers come back through
            // OnSubCntGot and OnItemsCntGot.
            mPublisher.GetSubCnt(node.Description.obj_id, ObjectSourceOf(node));
            mPublisher.GetItemsCnt(node.Description.obj_id, ObjectSourceOf(node));
            lock (_listMissCntNodes)
            {
                // FindAll returns a separate list, so removing from _listMissCntNodes inside the
                // loop is allowed; each parked count is applied once and dropped.
                foreach (MissCntStruct miss in _listMissCntNodes.FindAll(m => m.ObjId == node.Description.obj_id))
                {
                    NodeTree.AddSubCount(miss.ObjId, miss.Count, true);
                    _listMissCntNodes.Remove(miss);
                }
            }
        }

        private void OnSubCntGot(ObjId id, int count, string toElement)
        {
            if (!IsForMe(toElement))
            {
                return;
            }
            UGTreeNode node = NodeTree.FindNode(id, NodeTree.Nodes);
            if (node == null)
            {
                lock (_listMissCntNodes)
                {
                    // A sub-folder count whose node is not in the tree yet is parked here, and
                    // AddNode applies it when the node arrives.
                    _listMissCntNodes.Add(new MissCntStruct { ObjId = id, Count = count });
                }
                return;
            }
            node.SubnodesCountGot = true;
            node.TotalNodesCount = count;
            // A folder without sub-folders has them all: its check follows its items alone.
            node.AllNodesGot = node.AllNodesGot || count == 0;
            // The last argument true marks a sub-folder count; OnItemsCntGot passes false for an
            // item count.
            NodeTree.AddSubCount(id, count, true);
        }

        private void OnItemsCntGot(ObjId id, int count, string toElement)
        {
            if (!IsForMe(toElement))
            {
                return;
            }
            UGTreeNode node = NodeTree.FindNode(id, NodeTree.Nodes);
            // An item count for a node not in the tree is dropped, unlike a sub-folder count,
            // which is parked.
            if (node != null)
            {
                node.ItemsCountGot = true;
                // ItemsAsked is set as well, so a count that arrives without a request still marks
                // the items as asked.
                node.ItemsAsked = true;
                node.TotalItemsCount = count;
                NodeTree.AddSubCount(id, count, false);
            }
        }

        #endregion

        #region Tree events

        private void NodeTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            var node = e.Node as UGTreeNode;
            // A sub-layer is asked at most once: NodesAsked stays true after a collapse, so
            // expanding again reuses the loaded nodes.
            if (node == null || node.NodesAsked)
            {
                return;
            }
            node.NodesAsked = true;
            // The base_id goes into _requestedSubLayers, which ClearTree empties along with the
            // tree.
            _requestedSubLayers.Add(node.NodeInfo.Description.base_id);
            mPublisher.GetSubLayer(node.NodeInfo.Description.obj_id, ObjectSourceOf(node.NodeInfo));
        }

        /// <summary>
        /// Collapsing keeps the loaded nodes and asks for nothing.
        /// </summary>
        private void NodeTree_AfterCollapse(object sender, TreeViewEventArgs e)
        {
        }

        private void NodeTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node as UGTreeNode;
            // Nodes of another type, fake nodes and the UGTree.PROCESS node can never be selected,
            // so AfterSelect only sees real folders.
            e.Cancel = node == null || node.IsFake || node.NodeInfo.Description.Id == UGTree.PROCESS;
        }

        /// <summary>
        /// A chosen folder is shown in the list and the preview of its workspace.
        /// </summary>
        private void NodeTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var node = e.Node as UGTreeNode;
            // Nothing is sent while _suspendNodePreview is set or while there is no publisher.
            if (node == null || _suspendNodePreview || mPublisher == null)
            {
                return;
            }
            _lastRequestedPreviewNode = node;
            // ObjCount carries the node's check image index, id, item count and NodeInfo,
            // addressed by the ControlOwned name to this control's list only.
            var objCount = new ObjCount
            {
                state = node.StateImageIndex,
                obj_id = node.NodeInfo.Description.obj_id,
                count = node.TotalItemsCount,
                NodeInfo = node.NodeInfo
            };
            mPublisher.Notify(UGCommand.SetListCurNode, objCount, ControlOwned.ToString());
            // The chosen folder is where the search looks.
            if (ControlOwned == ControlOwned.Main)
            {
                // The scope is rebuilt from the single selected node and sent as a copy, so later
                // changes to _selectedNodes do not reach the receivers.
                _selectedNodes.Clear();
                AddSelectedNodes(node);
                mPublisher.Notify(UGCommand.SetSelectedNodes, new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)));
            }
        }

        private void NodeTree_GotFocus(object sender, EventArgs e)
        {
            if (mPublisher != null)
            {
                mPublisher.Notify(UGCommand.SetActiveControl, NodeTree);
            }
        }

        private void NodeTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Label editing is allowed only while _renameNode is true; AfterLabelEdit clears it,
            // so each rename has to set it again.
            e.CancelEdit = !_renameNode;
        }

        private void NodeTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            _renameNode = false;
            // The event args go along, so EndFolderEdit sees the new label, which is null when the
            // edit was cancelled.
            EndFolderEdit((UGTreeNode)e.Node, e);
        }

        private void NodeTree_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab moves to the next tree through the publisher instead of the default focus move;
            // Handled keeps the key from going further.
            if (e.KeyCode == Keys.Tab && mPublisher != null)
            {
                mPublisher.SelectTreeAfterTab(ControlOwned);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Adds the node and, for a node not yet expanded, nothing below it: the search covers its sub-folders.
        /// </summary>
        private void AddSelectedNodes(UGTreeNode node)
        {
            // Null and fake nodes, and nodes already listed, are skipped, so the scope holds no
            // duplicates.
            if (node != null && !node.IsFake && !_selectedNodes.Contains(node))
            {
                _selectedNodes.Add(node);
            }
        }

        /// <summary>
        /// Empties the tree and forgets what was asked for the last file.
        /// </summary>
        private void ClearTree()
        {
            // Tree nodes and root ids are cleared on the tree's thread; BeginUpdate and EndUpdate
            // keep the view from redrawing during the clear.
            InvokeIfRequired(() =>
            {
                NodeTree.BeginUpdate();
                NodeTree.Nodes.Clear();
                NodeTree.EndUpdate();
                NodeTree.TreeRootIdList.Clear();
            });
            _requestedSubLayers.Clear();
            _selectedNodes.Clear();
            // The parked lists are emptied under the same locks the publisher handlers use.
            lock (_listMissCntNodes)
            {
                _listMissCntNodes.Clear();
            }
            lock (_listMissNodes)
            {
                _listMissNodes.Clear();
            }
            _lastRequestedPreviewNode = null;
        }

        /// <summary>
        /// An item checked in the list: its folder counts it and takes the check its items and sub-folders give.
        /// </summary>
        private void SetNodeItemCheck(ItemInfo item)
        {
            // The folder is found by the item's parent id; an item whose folder is not in the tree
            // changes nothing.
            UGTreeNode node = NodeTree.FindNode(item.Description.Parent, NodeTree.Nodes);
            if (node == null)
            {
                return;
            }
            var key = new IdSubId(item.Description.Id, item.Description.SubId);
            lock (node.NodeInfo.Items.SyncRoot)
            {
                // An item checked in the search results may not be listed yet: the folder keeps it too.
                if (!node.AddItemInfo(item) && node.NodeInfo.Items.ContainsKey(key))
                {
                    // The entry is read, changed and stored back under the same key, so a
                    // value-type entry is updated as well.
                    var entry = (NodeInfoStruct)node.NodeInfo.Items[key];
                    entry.Checked = item.Checked;
                    node.NodeInfo.Items[key] = entry;
                }
                // The count is recomputed from all items rather than adjusted. Example: a folder
                // holding 5 items of which 2 are checked gets CheckedItemsCount 2, whatever this
                // item's state was before.
                node.CheckedItemsCount = node.NodeInfo.Items.Values.Cast<NodeInfoStruct>().Count(i => i.Checked);
            }
            // Runs after the lock is released, with the updated count already in place for
            // SetParentState.
            NodeTree.SetParentState(node, true);
        }

        /// <summary>
        /// What a save takes: the fully checked folders, and the checked items of the others. The counts of both
        /// stay in the tree.
        /// </summary>
        private List<ObjId> GetCheckedElements()
        {
            var ids = new List<ObjId>();
            UGTreeNode root = NodeTree.GetRootNode();
            // Both counters are reset first so each call counts from zero.
            NodeTree._checkedNodesCount = 0;
            NodeTree._checkedItemsCount = 0;
            if (root != null)
            {
                NodeTree.FillCheckedElementsList(ids, root);
            }
            // Items checked in the search results whose folders the tree has not loaded.
            lock (mPublisher.SearchItemsEmulList)
            {
                // Only marks set to true are taken, and a mark whose parent folder is found in the
                // tree is skipped here.
                foreach (KeyValuePair<IdParentId, bool> mark in mPublisher.SearchItemsEmulList.Where(m => m.Value))
                {
                    if (NodeTree.FindNode(new ObjId { Id = mark.Key.ParentId, SubId = mark.Key.SubId, RootId = mark.Key.ParentRootId }, NodeTree.Nodes) == null)
                    {
                        // The ObjId is rebuilt from the mark's key together with its parent's id
                        // and root id, so the save knows which folder the item belongs to.
                        var id = new ObjId { Id = mark.Key.Id, SubId = mark.Key.SubId, RootId = mark.Key.RootId };
                        id.Parent.Id = mark.Key.ParentId;
                        id.Parent.RootId = mark.Key.ParentRootId;
                        ids.Add(id);
                        NodeTree._checkedItemsCount++;
                    }
                }
            }
            // The totals are sent on the bus before the list is returned.
            mPublisher.Notify(UGCommand.FillCheckedElementsCount, new CheckedElementsCnt { checked_nodes = NodeTree._checkedNodesCount, checked_itemes = NodeTree._checkedItemsCount });
            return ids;
        }

        #endregion

        #region Bus

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            // Any exception is logged with the command and its stack trace and is not rethrown, so
            // a failing command never reaches the sender.
            try
            {
                switch (command)
                {
                    case UGCommand.SetImageList:
                        var images = (ImageList)obj;
                        InvokeIfRequired(() =>
                        {
                            // Images past the first UGTree.ImageOffset are removed before the new
                            // ones are appended, so a repeated SetImageList replaces the icons
                            // instead of adding to them.
                            while (ProcessImagelist.Images.Count > UGTree.ImageOffset)
                            {
                                ProcessImagelist.Images.RemoveAt(ProcessImagelist.Images.Count - 1);
                            }
                            foreach (Image image in images.Images)
                            {
                                ProcessImagelist.Images.Add(image);
                            }
                        });
                        _imageListGot = true;
                        break;
                    case UGCommand.ClearCtrl:
                        // Clears only when obj is null or names this container, and the message is
                        // addressed to this control.
                        if ((obj == null || obj as string == mContainerName) && IsForMe(toElement))
                        {
                            ClearTree();
                        }
                        break;
                    case UGCommand.DspchNotifyGot:
                        var notify = (Notify)obj;
                        // Only the Main tree clears on NTFY_STARTED or NTFY_CLEAR_FILE_INFO, and
                        // it also tells the lists of the same owner to clear.
                        if (ControlOwned == ControlOwned.Main &&
                            (notify.Code == NotifyCode.NTFY_STARTED || notify.Code == NotifyCode.NTFY_CLEAR_FILE_INFO))
                        {
                            ClearTree();
                            // The items the lists keep are of the file that goes.
                            mPublisher.Notify(UGCommand.ClearCtrl, "UGListControl", ControlOwned.ToString());
                        }
                        break;
                    // These are answered by Query; here they stop without reaching the base class.
                    case UGCommand.FindNode:
                    case UGCommand.GetRootNode:
                    case UGCommand.GetSelectedNode:
                        break;
                    case UGCommand.EnableTreeCheckProcessing:
                    case UGCommand.EnableTreeCheckBoxes:
                        if (IsForMe(toElement))
                        {
                            NodeTree.EnableCheckBoxProcessing = (bool)obj;
                        }
                        break;
                    case UGCommand.SetNodeItemCheck:
                        if (IsForMe(toElement))
                        {
                            InvokeIfRequired(() => SetNodeItemCheck((ItemInfo)obj));
                        }
                        break;
                    case UGCommand.TreeCheckRoot:
                        UGTreeNode root = NodeTree.GetRootNode();
                        // Only the Main tree acts, and only when its root is not already m_TRUE;
                        // SetNextState moves the root to its next check state.
                        if (ControlOwned == ControlOwned.Main && root != null && root.StateImageIndex != UGTree.m_TRUE)
                        {
                            InvokeIfRequired(() => NodeTree.SetNextState(root));
                        }
                        break;
                    default:
                        base.Notification(command, obj, toElement);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            // Same addressing as IsForMe: a null or empty target, or this control's name.
            if (!string.IsNullOrEmpty(toElement) && toElement != ControlOwned.ToString())
            {
                return null;
            }
            switch (command)
            {
                case UGCommand.FindNode:
                    // A null key returns null without a search.
                    return obj == null ? null : NodeTree.FindNode((BaseId)obj, NodeTree.Nodes);
                case UGCommand.GetRootNode:
                    return NodeTree.GetRootNode();
                case UGCommand.GetSelectedNode:
                    return NodeTree.GetSelectedNode();
                case UGCommand.GetCheck:
                    return NodeTree.GetCheck((UGTreeNode)obj);
                case UGCommand.GetStateImageIndex:
                    return NodeTree.GetStateImageIndex((UGTreeNode)obj);
                case UGCommand.GetCheckedElementsForRecover:
                    return GetCheckedElements();
            }
            return null;
        }

        #endregion
    }
}
