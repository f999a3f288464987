/*
 * Hosts a tree view of nodes and connects its mouse, drag-and-drop and context-menu events to
 * handlers that work through a shared publisher (mPublisher), using Notify for commands and
 * Request for lookups. A right-click passes through two handlers. NodeTree_NodeMouseClick decides
 * which items of the search/collapse/clear menu are available for the clicked node.
 * NodeTree_MouseUp then chooses which menu to show: the injection menu in a destination tree, the
 * search menu for EDB or OLR sources, or the SQL menu for table and search nodes. A dragged node
 * or item list ends in DoDropInNode, which starts item injection directly or starts node injection
 * on a new STA thread, while _previousNode remembers the last highlighted drop target so its
 * colours can be reset. The menu, mouse and drag handlers below each catch their own exceptions
 * and log them through Log instead of letting them propagate.
 */
namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Threading;
    using System.Windows.Forms;
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Exceptions;
    using AsyncClient.DataTypes.Full;
    using LordaRio.ServiceClasses;
    using LordaRio.UI;
    using LordaRio.UI.Common;
    using LordaRio.UI.Controls;
    using LordaRio.UI.Forms;
    using LordaRio.UI.DataTypes;
    using WELVATOR;
    using belrara;

    public partial class UGTreeControl : UGContainer
    {
        /// <summary>
        /// Names used as keys into _nodeContextMenu.Items by the visibility code; the string
        /// indexer returns null for a name that matches no item, so these constants and the Name
        /// set in InitializeNodeContextMenu must stay identical.
        /// </summary>
        private const string SearchInMailboxMenuItemName = "mailboxMenuItem";
        private const string SearchInFolderMenuItemName = "folderMenuItem";
        private const string SeparatorMenuItemName = "separator";
        private const string CollapseMenuItemName = "collapseMenuItem";
        private const string ClearMenuItemName = "clearMenuItem";
        /// <summary>
        /// Static, so one value is shared by every instance of the control.
        /// </summary>
        public static bool CreateFolderFromTree = false;
        private readonly List<BaseId> _requestedSubLayers = new List<BaseId>();
        private readonly ContextMenuStrip _nodeContextMenu = new ContextMenuStrip();
        private readonly List<UGTreeNode> _originalSelectedNodes = new List<UGTreeNode>();
        private readonly List<MissCntStruct> _listMissCntNodes = new List<MissCntStruct>();
        private readonly List<NodeInfo> _listMissNodes = new List<NodeInfo>();
        private readonly Dictionary<UGTreeNode, bool> _originalNodesExpands = new Dictionary<UGTreeNode, bool>();
        private bool _acceptNotify = true;
        private bool _addNode = true;
        private bool _getSubLayerAfterEdit;
        private UGTreeNode _lastAddedNode;
        private UGTreeNode _lastContextMenuNode;
        private ObjId _lastDisplayedTreeView;
        private bool _needCancelOpening;
        private bool _needGetNode = true;
        private string _nodeTextBeforeEditing;
        private bool _renameNode;
        private UGTreeNode _selectedNodeBeforeEdit;
        /// <summary>
        /// Rebuilt from _searchMenuNode each time a search menu item is clicked; a copy of it is
        /// what gets sent with SetSelectedNodes.
        /// </summary>
        private readonly SelectedNodesMap _selectedNodes = new SelectedNodesMap();
        private readonly List<UGTreeNode> _nodeList = new List<UGTreeNode>();
        private bool _isDialogTree;
        private System.ComponentModel.IContainer components;
        public UGTree NodeTree;
        private ImageList CheckBoxStateList;
        private ImageList ProcessImagelist;
        private ContextMenuStrip InjectionContextMenu;
        private ToolStripMenuItem createFolderToolStripMenuItem;
        private ToolStripMenuItem renameFolderToolStripMenuItem;
        private ToolStripMenuItem deleteFolderToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem disconnectToolStripMenuItem;
        /// <summary>
        /// Last node highlighted during a drag; DragOver, DragLeave and DragDrop reset its colours,
        /// and it becomes null when the pointer is over empty space.
        /// </summary>
        private TreeNode _previousNode;
        private ContextMenuStrip drSqlContextMenu;
        private ToolStripMenuItem drSqlShowScriptToolStripMenuItem;
        private ToolStripMenuItem newMailboxToolStripMenuItem;
        /// <summary>
        /// Set only by SetContextMenuItemsVisibility for a non-fake node that has a parent, and
        /// read by NodeMenuItemClick as the search scope.
        /// </summary>
        private UGTreeNode _searchMenuNode;
        private bool _suspendNodePreview;
        private bool _imageListGot;
        private UGTreeNode _lastRequestedPreviewNode;
        private UGTreeNode _lastLoadedDataNode;

        public bool CanDrag { get; set; }

        public bool CanDrop { get; set; }

        /// <summary>
        /// The setter pushes the flag down to NodeTree so the two stay in step;
        /// SetContextMenuItemsVisibility reads it to hide the search items in dialog trees.
        /// </summary>
        public bool IsDialogTree
        {
            get => _isDialogTree;
            set
            {
                _isDialogTree = value;
                NodeTree.DialogTree = value;
            }
        }

        public bool IsSearchInTree { get; set; }

        /// <summary>
        /// CanDrag starts true while CanDrop keeps its default false, so drops are refused until a
        /// caller enables them. The event wiring dereferences NodeTree, so it has to follow
        /// InitializeComponent.
        /// </summary>
        public UGTreeControl()
        {
            CanDrag = true;
            ContainerName = "UGTreeControl";
            InitializeComponent();
            InitializeStrings();
            InitializeImages();
            NodeTree.AfterExpand += NodeTree_AfterExpand;
            NodeTree.AfterCollapse += NodeTree_AfterCollapse;
            NodeTree.BeforeSelect += NodeTree_BeforeSelect;
            NodeTree.AfterSelect += NodeTree_AfterSelect;
            NodeTree.GotFocus += NodeTree_GotFocus;
            ControlFiller();
            NodeTree.AllowDrop = true;
            NodeTree.ItemDrag += NodeTree_ItemDrag;
            NodeTree.DragEnter += NodeTree_DragEnter;
            NodeTree.DragDrop += NodeTree_DragDrop;
            NodeTree.DragOver += NodeTree_DragOver;
            NodeTree.DragLeave += NodeTree_DragLeave;
            NodeTree.MouseUp += NodeTree_MouseUp;
            NodeTree.AfterLabelEdit += NodeTree_AfterLabelEdit;
            NodeTree.KeyDown += NodeTree_KeyDown;
            NodeTree.BeforeLabelEdit += NodeTree_BeforeLabelEdit;
            NodeTree.NodeMouseClick += NodeTree_NodeMouseClick;
            
            SetColors();
            SetFontSetting();
            // Both context menus are built after the colours and font are applied.
            // InitializeNodeContextMenu starts every one of its items unavailable.
            InitializeNodeContextMenu();
            InitializeInjectionContextMenu();
            Disposed += UGTreeControl_Disposed;
        }

        private void SetColors()
        {
            BackColor = Resources.Colors.TreeBackColor;
            NodeTree.BackColor = Resources.Colors.TreeBackColor;
            NodeTree.ForeColor = Resources.Colors.FontColor;
        }

        /// <summary>
        /// Keeps the current font family and replaces only its size with the configured one.
        /// </summary>
        private void SetFontSetting()
        {
            Font = new Font(Font.FontFamily, Resources.Common.FontSize);
        }

        /// <summary>
        /// Prefixes each entry with the owning role, e.g. "[UGTreeControl][Destination]MouseUp
        /// Error: ..." for a destination tree.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGTreeControl][{0}]{1}", ControlOwned, text));
        }

        /// <summary>
        /// Every item starts with Available false, so nothing shows until
        /// SetContextMenuItemsVisibility opens items up. Items.Clear runs before the adds, so
        /// calling this again rebuilds the menu instead of duplicating its entries. Both search
        /// items share NodeMenuItemClick and tell their scopes apart only through _searchMenuNode.
        /// </summary>
        public void InitializeNodeContextMenu()
        {
            var searchInMailboxesItem =
                new ToolStripMenuItem
                {
                    Name = SearchInMailboxMenuItemName,
                    Available = false,
                    Text = Resources.UGTreeControl.SearchInMailboxText
                };
            searchInMailboxesItem.Click += NodeMenuItemClick;
            var searchInFolderItem =
                new ToolStripMenuItem
                {
                    Name = SearchInFolderMenuItemName,
                    Available = false,
                    Text = Resources.UGTreeControl.SearchInFolderText
                };
            searchInFolderItem.Click += NodeMenuItemClick;
            var separator =
                new ToolStripSeparator
                {
                    Name = SeparatorMenuItemName,
                    Available = false
                };
            var collapseMailboxesItem =
                new ToolStripMenuItem
                {
                    Name = CollapseMenuItemName,
                    Available = false,
                    Text = Resources.UGTreeControl.CollapseAllMailboxesText
                };
            collapseMailboxesItem.Click += CollapseMenuItemClick;
            var clearItem =
                new ToolStripMenuItem
                {
                    Name = ClearMenuItemName,
                    Available = false,
                    Text = Resources.UGTreeControl.ClearAllSelectionsText
                };
            clearItem.Click += ClearMenuItemClick;
            _nodeContextMenu.Items.Clear();
            _nodeContextMenu.Items.Add(searchInMailboxesItem);
            _nodeContextMenu.Items.Add(searchInFolderItem);
            _nodeContextMenu.Items.Add(separator);
            _nodeContextMenu.Items.Add(collapseMailboxesItem);
            _nodeContextMenu.Items.Add(clearItem);
        }

        /// <summary>
        /// Both search items share this handler; the scope comes from _searchMenuNode. The selection
        /// set is rebuilt from that node, and a copy of it is sent, before search focus is
        /// requested.
        /// </summary>
        private void NodeMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                NodeTree.SelectNode(_searchMenuNode, true);
                _selectedNodes.Clear();
                AddSelectedNodes(_searchMenuNode);
                mPublisher.Notify(UGCommand.SetSelectedNodes, 
                    new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)));
                mPublisher.Notify(UGCommand.FocusSearchScope, null);
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "NodeMenuItemClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only the direct children of the first root node are collapsed. Nodes under any other
        /// root are untouched, and deeper nodes keep their own IsExpanded value, hidden beneath
        /// their collapsed parent.
        /// </summary>
        private void CollapseMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (NodeTree.Nodes.Count > 0)
                {
                    foreach (UGTreeNode node in NodeTree.Nodes[0].Nodes)
                    {
                        if (node.IsExpanded)
                        {
                            node.Collapse();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "CollapseMenuItemClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Acts only when the first root's state image index is above 0, the same test that enables
        /// the menu item in SetContextMenuItemsVisibility. It then advances that root's state
        /// exactly once through SetNextState.
        /// </summary>
        private void ClearMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (NodeTree.Nodes.Count > 0)
                {
                    if (NodeTree.Nodes[0].StateImageIndex > 0)
                    {
                        NodeTree.SetNextState(NodeTree.Nodes[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "ClearMenuItemClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// No drag starts while the publisher is parsing. It is also refused for a root whose first
        /// child carries one of the three ids at the top of the ulong range, or that has no
        /// children; for a node whose own id is ulong.MaxValue - 2; and for the DrSql product.
        /// Beyond that, CanDrag must be set, standard export mode must be off, a destination root
        /// must exist, and the node's id must not be ulong.MaxValue or ulong.MaxValue - 1. For
        /// example, a non-root node with id ulong.MaxValue - 1 passes the earlier checks but fails
        /// the final condition.
        /// </summary>
        public void NodeTree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                if (mPublisher.CurrentState == State.ST_PARSING ||
                    mPublisher.CurrentState == State.ST_PARSINGSAVING)
                {
                    return;
                }
                var node = (UGTreeNode) e.Item;
                if (node.Parent == null)
                {
                    if (node.Nodes.Count == 0 ||
                        ((UGTreeNode) node.Nodes[0]).NodeInfo.Description.Id == ulong.MaxValue - 1 ||
                        ((UGTreeNode) node.Nodes[0]).NodeInfo.Description.Id == ulong.MaxValue ||
                        ((UGTreeNode) node.Nodes[0]).NodeInfo.Description.Id == ulong.MaxValue - 2)
                    {
                        return;
                    }
                }
                if (node.NodeInfo.Description.Id == ulong.MaxValue - 2)
                {
                    return;
                }
                if (UGController.InitedDll == UGController.ProductsNames.DrSql)
                {
                    return;
                }
                if (CanDrag && !mPublisher.StandardExportMode &&
                    mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Destination.ToString()) != null && 
                    node.NodeInfo.Description.Id != ulong.MaxValue - 1 && 
                    node.NodeInfo.Description.Id != ulong.MaxValue)
                {
                    // AfterSelect and GotFocus are detached so that the temporary selection of the
                    // dragged node, and its restore once the drop finishes, do not run those
                    // handlers. DoDragDrop blocks until the drop ends. Both handlers are
                    // reattached on the success path and in the catch block, so each one stays
                    // subscribed exactly once.
                    NodeTree.AfterSelect -= NodeTree_AfterSelect;
                    NodeTree.GotFocus -= NodeTree_GotFocus;
                    try
                    {
                        var oldSelectedNode = (UGTreeNode) NodeTree.SelectedNode;
                        NodeTree.SelectedNode = (UGTreeNode) e.Item;
                        DoDragDrop(e.Item, DragDropEffects.Move);
                        NodeTree.SelectedNode = oldSelectedNode;
                    }
                    catch (Exception)
                    {
                        NodeTree.AfterSelect += NodeTree_AfterSelect;
                        NodeTree.GotFocus += NodeTree_GotFocus;
                        NodeTree.Invalidate();
                        throw;
                    }
                    NodeTree.AfterSelect += NodeTree_AfterSelect;
                    NodeTree.GotFocus += NodeTree_GotFocus;
                    NodeTree.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "ItemDrag Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the effect to None only when neither a DragDropItemsStruct nor a UGTreeNode is
        /// present. Otherwise the effect is left unchanged here, and DragOver decides it per target
        /// node.
        /// </summary>
        private void NodeTree_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (!CanDrop)
                {
                    return;
                }
                if (!e.Data.GetDataPresent(typeof (DragDropItemsStruct)) &&
                    !e.Data.GetDataPresent(typeof (UGTreeNode)))
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "DragEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// On each move, the old target's colours are reset, the node under the pointer is
        /// hit-tested, and that node is highlighted and Move allowed only if CanDropInNode accepts
        /// it.
        /// </summary>
        private void NodeTree_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (!CanDrop)
                {
                    return;
                }
                if (_previousNode != null)
                {
                    _previousNode.BackColor = SystemColors.HighlightText;
                    _previousNode.ForeColor = SystemColors.ControlText;
                }
                Point point = ((TreeView) sender).PointToClient(new Point(e.X, e.Y));
                // GetNodeAt returns null over empty space. CanDropInNode returns false for null,
                // so the highlight lines are never reached with a null node, and _previousNode
                // becomes null.
                var node = (UGTreeNode) NodeTree.GetNodeAt(point);
                if (CanDropInNode(node, NodeTree.TreeRootIdList, NodeTree.ServersIdList, e.Data))
                {
                    e.Effect = DragDropEffects.Move;
                    node.BackColor = SystemColors.Highlight;
                    node.ForeColor = SystemColors.HighlightText;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
                _previousNode = node;
                // Uses the current cursor position rather than the event coordinates. Sending
                // message 277 when within 20 pixels of the bottom (wParam 1) or the top (wParam 0)
                // lets the user drag to nodes outside the visible area.
                Point p = NodeTree.PointToClient(Cursor.Position);
                if (p.Y + 20 > NodeTree.Height)
                {
                    // scrolls down
                    Microsoft.API.Win32.SendMessage(NodeTree.Handle, 277, 1, 0);
                }
                else if (p.Y < 20)
                {
                    // scrolls up
                    Microsoft.API.Win32.SendMessage(NodeTree.Handle, 277, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "DragOver Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A drop is accepted only when the target exists, the data is one of the two known types,
        /// and the target's id is not in serversNodes. Root ids accept only dragged tree nodes. For
        /// example, an item list dropped on a root gives dataType 0 and returns false, while a tree
        /// node dropped on the same root gives dataType 1 and returns true. If both formats are
        /// present, the item struct is tested first, so the data counts as 0.
        /// </summary>
        public static bool CanDropInNode(UGTreeNode selectedNode, List<ulong> rootNodes, List<ulong> serversNodes, IDataObject data)
        {
            var dataType = -1; //0 - selected items struct, 1 - selected node
            if (data.GetDataPresent(typeof (DragDropItemsStruct)))
            {
                dataType = 0;
            }
            else if (data.GetDataPresent(typeof (UGTreeNode)))
            {
                dataType = 1;
            }
            if (selectedNode != null && 
                (!rootNodes.Contains(selectedNode.NodeInfo.Description.Id) || dataType == 1) && 
                (dataType != -1 && !serversNodes.Contains(selectedNode.NodeInfo.Description.Id)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only restores the last target's colours. _previousNode keeps its value until the next
        /// DragOver or DragDrop.
        /// </summary>
        private void NodeTree_DragLeave(object sender, EventArgs e)
        {
            try
            {
                if (!CanDrop)
                {
                    return;
                }
                if (_previousNode != null)
                {
                    _previousNode.BackColor = SystemColors.HighlightText;
                    _previousNode.ForeColor = SystemColors.ControlText;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "DragLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Colours are reset before the demo check, so a refused drop still leaves no highlight
        /// behind. The target is hit-tested the same way as in DragOver, but CanDropInNode is not
        /// consulted here; DoDropInNode applies its own checks.
        /// </summary>
        private void NodeTree_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (!CanDrop)
                {
                    return;
                }
                if (_previousNode != null)
                {
                    _previousNode.BackColor = SystemColors.HighlightText;
                    _previousNode.ForeColor = SystemColors.ControlText;
                }
                if (mPublisher.CheckDemoLimitations())
                {
                    return;
                }
                Point point = ((TreeView) sender).PointToClient(new Point(e.X, e.Y));
                var node = (UGTreeNode) NodeTree.GetNodeAt(point);
                DoDropInNode(node, e.Data);
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "DragDrop Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The busy check runs before the null check, so dropping on empty space while the
        /// publisher is not idle and no injection is running still posts the warning. Item lists
        /// are ignored on root targets, matching CanDropInNode. Both paths stop quietly when
        /// CheckOriginalMailboxFromNode returns false.
        /// </summary>
        private void DoDropInNode(UGTreeNode tn, IDataObject data)
        {
            if (mPublisher.CurrentState != State.ST_IDLE && !mPublisher.IsInjection)
            {
                string strMessage = ProductManager.ReadResource("App/Strings/ESStrings/OperationIsNotAvailable");
                mPublisher.Notify(UGCommand.AddMessage, 
                    new NotificationMessage(NotificationMessage.MessageTypes.Warning, strMessage));
                return;
            }
            if (tn == null)
            {
                return;
            }
            if (data.GetDataPresent(typeof (DragDropItemsStruct)))
            {
                if (!NodeTree.TreeRootIdList.Contains(tn.NodeInfo.Description.Id))
                {
                    var itemsInfo = (DragDropItemsStruct) data.GetData(typeof (DragDropItemsStruct));
                    if (!mPublisher.CheckOriginalMailboxFromNode(itemsInfo.Mailbox, tn.NodeInfo.Description.obj_id))
                    {
                        return;
                    }
                    // TotalMsgCount is reset before StartItemsInjection begins the new injection.
                    mPublisher.TotalMsgCount = 0;
                    mPublisher.StartItemsInjection(tn, itemsInfo.ItemsList, ControlOwned.Unknown, true);
                }
            }
            else if (data.GetDataPresent(typeof (UGTreeNode)))
            {
                var oldNode = (UGTreeNode) data.GetData(typeof (UGTreeNode));
                if (!mPublisher.CheckOriginalMailboxFromNode(oldNode, tn.NodeInfo.Description.obj_id))
                {
                    return;
                }
                // Unlike item lists, dragged nodes may land on a root. The source and target nodes
                // travel together in one InjectionNodeStruct.
                var injInfo = new InjectionNodeStruct
                    {DragAndDrop = true, SourceNode = oldNode, CreatedNode = tn};
                var thInjection = new Thread(mPublisher.StartInjection) {Name ="UGTreeControl.StartInjection"};
                // SetApartmentState has to be called before Start, which is why it comes first.
                // Passing injInfo to Start means StartInjection receives it as its object
                // parameter.
                thInjection.SetApartmentState(ApartmentState.STA);
                thInjection.Start(injInfo);
            }
        }

        /// <summary>
        /// Only the right button is handled. In a destination tree, a node's menu is built only
        /// once its subnode count is known or when the node is a root, and it is shown only if at
        /// least one group of items ended up visible.
        /// </summary>
        private void NodeTree_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    var node = (UGTreeNode) NodeTree.GetNodeAt(e.X, e.Y);
                    if (ControlOwned == ControlOwned.Destination)
                    {
                        if (node != null)
                        {
                            _lastContextMenuNode = node;
                            bool show = false;
                            if (_lastContextMenuNode.SubnodesCountGot || 
                                NodeTree.TreeRootIdList.Contains(_lastContextMenuNode.NodeInfo.Description.Id))
                            {
                                if (NodeTree.TreeRootIdList.Contains(_lastContextMenuNode.NodeInfo.Description.Id) || 
                                    NodeTree.ServersIdList.Contains(_lastContextMenuNode.NodeInfo.Description.Id))
                                {
                                    show = true;
                                    refreshToolStripMenuItem.Visible = true;
                                    disconnectToolStripMenuItem.Visible = true;
                                    newMailboxToolStripMenuItem.Visible = ProductManager.CreateNewMailboxEnabled;
                                }
                                else
                                {
                                    refreshToolStripMenuItem.Visible = false;
                                    disconnectToolStripMenuItem.Visible = false;
                                    newMailboxToolStripMenuItem.Visible = false;
                                }
                                if (CanRenameAndRemove(node))
                                {
                                    show = true;
                                    deleteFolderToolStripMenuItem.Visible = true;
                                    renameFolderToolStripMenuItem.Visible = true;
                                }
                                else
                                {
                                    deleteFolderToolStripMenuItem.Visible = false;
                                    renameFolderToolStripMenuItem.Visible = false;
                                }
                                bool showCreateFolder = node.NodeInfo.ObjectSource != ObjectSourcesTypes.ExDbAtt &&
                                                        !NodeTree.ServersIdList.Contains(
                                                            _lastContextMenuNode.NodeInfo.Description.Id);
                                createFolderToolStripMenuItem.Visible = showCreateFolder;
                                newMailboxToolStripMenuItem.Visible = node.NodeInfo.ObjectSource != ObjectSourcesTypes.ExDbAtt &&
                                    ProductManager.CreateNewMailboxEnabled && !showCreateFolder;
                                show = showCreateFolder ? true : show;
                                if (show)
                                {
                                    // The node is selected before the menu opens, so it stays the
                                    // selected node when a command from the injection menu runs.
                                    NodeTree.SelectedNode = _lastContextMenuNode;
                                    InjectionContextMenu.Show(NodeTree, e.Location);
                                }
                            }
                        }
                        else if (NodeTree.TreeRootIdList.Count == 1)
                        {
                            refreshToolStripMenuItem.Visible = true;
                            disconnectToolStripMenuItem.Visible = true;
                            newMailboxToolStripMenuItem.Visible = ProductManager.CreateNewMailboxEnabled;
                            deleteFolderToolStripMenuItem.Visible = false;
                            renameFolderToolStripMenuItem.Visible = false;
                            createFolderToolStripMenuItem.Visible = false;
                            _lastContextMenuNode = NodeTree.GetRootNode();
                            InjectionContextMenu.Show(NodeTree, e.Location);
                        }
                    }
                    // For EDB sources, and OLR ones with PST search on, the search, collapse and
                    // clear menu is shown. For a node, its items keep the visibility set in
                    // NodeTree_NodeMouseClick. On empty space the search items are hidden and
                    // collapse and clear stay.
                    if ((int) ControlOwned >= 0 &&
                        (UGController.IsEdbOpened || (UGController.IsOlrOpened && mPublisher.EnablePstSearch)) &&
                        NodeTree.Nodes.Count > 0 && mPublisher.CurrentState != State.ST_PARSING)
                    {
                        if (node == null)
                        {
                            SetContextMenuItemsVisibility(null);
                        }
                        _nodeContextMenu.Show(NodeTree, e.Location);
                    }
                    else if (node != null)
                    {
                        // && binds tighter than ||, so this reads as (non-negative owner and DrSql
                        // opened) or node source ExDbAtt. Only table or search nodes get the SQL
                        // menu.
                        if ((int) ControlOwned >= 0 && UGController.IsDrsqlOpened ||
                            node.NodeInfo.ObjectSource == ObjectSourcesTypes.ExDbAtt)
                        {
                            if (UGTree.NodeIsTable(node) || UGTree.NodeIsSearch(node))
                            {
                                _lastContextMenuNode = node;
                                NodeTree.SelectedNode = _lastContextMenuNode;
                                drSqlContextMenu.Show(NodeTree, e.Location);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "MouseUp Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Any click other than a qualifying right-click marks all five items unavailable. This
        /// prevents a visibility state left from an earlier click from carrying over.
        /// </summary>
        private void NodeTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right &&
                    (int) ControlOwned >= 0 && mPublisher.CurrentState != State.ST_PARSING &&
                    (UGController.IsEdbOpened || 
                     (UGController.IsOlrOpened && mPublisher.EnablePstSearch)))
                {
                    SetContextMenuItemsVisibility((UGTreeNode)e.Node);
                }
                else
                {
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
                    _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                    _nodeContextMenu.Items[CollapseMenuItemName].Available = false;
                    _nodeContextMenu.Items[ClearMenuItemName].Available = false;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "NodeMouseClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A null node means empty space: the search items and separator are hidden, and collapse
        /// and clear are still offered. A fake node hides everything and returns before the
        /// collapse and clear settings.
        /// </summary>
        private void SetContextMenuItemsVisibility(UGTreeNode node)
        {
            if (node != null && node.IsFake)
            {
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[CollapseMenuItemName].Available = false;
                _nodeContextMenu.Items[ClearMenuItemName].Available = false;
                return;
            }
            if (node != null && node.Parent != null)
            {
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = true;
                _searchMenuNode = node;
                if (UGController.IsEdbOpened)
                {
                    // With EDB open, a node whose parent is a root gets the mailbox search, and
                    // deeper nodes get the folder search. For example, in root > mailbox > Inbox,
                    // the mailbox node shows "search in mailbox" and Inbox shows "search in
                    // folder". A root itself (no parent) gets neither.
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = node.Parent.Parent == null;
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Enabled = node.HasItemsIncludeSubnodes();
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = node.Parent.Parent != null;
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Enabled =
                        node.HasItemsIncludeSubnodes() && !node.IsFake;
                }
                else
                {
                    // Without EDB, every non-root node offers only the folder search, enabled when
                    // it or its subnodes hold items.
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Enabled = false;
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = true;
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Enabled =
                        node.HasItemsIncludeSubnodes() && !node.IsFake;
                }
            }
            else
            {
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
            }
            _nodeContextMenu.Items[CollapseMenuItemName].Available = true;
            if (!UGController.IsEdbOpened)
            {
                // Outside EDB the collapse item is given the folders text; no line here sets the
                // mailboxes text again.
                _nodeContextMenu.Items[CollapseMenuItemName].Text = Resources.UGTreeControl.CollapseAllFoldersText;
            }
            _nodeContextMenu.Items[CollapseMenuItemName].Enabled = NodeTree.ContainsCollapsedMailboxes();
            _nodeContextMenu.Items[ClearMenuItemName].Available = true;
            // Nodes[0] exists on both call paths: NodeMouseClick passes a clicked node, and
            // MouseUp checks Nodes.Count first.
            _nodeContextMenu.Items[ClearMenuItemName].Enabled = NodeTree.Nodes[0].StateImageIndex > 0;
            // Dialog trees hide the separator and both search items, whatever was set above.
            if (IsDialogTree)
            {
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
            }
        }

        /// <summary>
        /// Returns true only when the node's obj_id is recorded in CreatedObjectsIdsList under the
        /// node's mailbox id. ContainsKey is checked first, so a mailbox with no entry gives false
        /// instead of a KeyNotFoundException.
        /// </summary>
        private bool CanRenameAndRemove(UGTreeNode node)
        {
            ObjId mailboxId = mPublisher.GetMailboxIdFromNode(node);
            if (mPublisher.CreatedObjectsIdsList.ContainsKey(mailboxId) && mPublisher.CreatedObjectsIdsList[mailboxId].Contains(node.NodeInfo.Description.obj_id))
            {
                return true;
            }
            return false;
        }
    }
}
