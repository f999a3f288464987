/*
 * Turns a TreeView into a tri-state check tree whose UGTreeNode nodes carry NodeInfo ids, and
 * adds, finds, relabels and removes those nodes by id. Worker threads feed it through AddElement,
 * AddSubCount and AddProcessingNode, and most changes to the native tree are wrapped in delegates
 * that Invoke runs on the UI thread. Nodes with the reserved PROCESS and FAKEELEM ids stand in for
 * content that is still loading, and they are replaced or cleared as real children arrive. A click
 * on a state image or a space key press calls SetNextState, which pushes the new state down with
 * SetChildStates and reports it through SendNodeCheckState to the controller of the parent
 * UGContainer. It then rolls states up to the root with SetParentState or SetParentStateLight, and
 * WndProc rebuilds the state images as themed check boxes on the first themed paint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using Microsoft.API;
using MyVisualStyleApp;
using static belrara.Installation;
using WELVATOR.ServiceClasses;
using WELVATOR;
using WELVATOR.UGControls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// The StateImageIndex of each node is the check state: 0, 1 and 2 pick the unchecked, checked
    /// and indeterminate images that WndProc puts into StateImageList in that order.
    /// </summary>
    public class UGTree : TreeView
    {
        #region == ATRIBUTES ==
        /// <summary>
        /// Theme handle for the "Button" class, opened lazily by WndProc on the first paint while
        /// visual styles are active; zero means not opened yet.
        /// </summary>
        private IntPtr _Theme = IntPtr.Zero;

        public bool accept_list_checks = true;
        #endregion

        #region == PROPERTIES ==
        /// <summary>
        /// Set by AddElement when it adds a node whose parent id is the default ObjId;
        /// AddProcessingNode and DeleteProcessingNode do nothing while it is null.
        /// </summary>
        public UGTreeNode RootNode
        { get; set; }

        /// <summary>
        /// SetNextState returns at once while this is false, and an auto property starts false, so
        /// check toggling stays off until a caller enables it.
        /// </summary>
        public bool EnableCheckBoxProcessing
        {get; set;}

        /// <summary>
        /// Raw-pointer overload used by HideCheckBox to send TVM_SETITEM with a marshalled TVITEM.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Bit values of the native tree-view hit-test result flags; OnItem combines the icon,
        /// label and state-icon bits.
        /// </summary>
        [Flags]
        public enum TVHit
        {
            NoWhere = 0x0001,
            OnItemIcon = 0x0002,
            OnItemLabel = 0x0004,
            OnItemIndent = 0x0008,
            OnItemButton = 0x0010,
            OnItemRight = 0x0020,
            OnItemStateIcon = 0x0040,
            OnItem = (OnItemIcon | OnItemLabel | OnItemStateIcon),
            Above = 0x0100,
            Below = 0x0200,
            ToRight = 0x0400,
            ToLeft = 0x0800
        }

        /// <summary>
        /// Fields are in the order of the native TVITEM structure, and a C# struct is laid out
        /// sequentially by default, so it can be marshalled as is.
        /// </summary>
        public struct TVITEM
        {
            /// <summary>
            /// Item mask flag.
            /// </summary>
            public int mask;

            /// <summary>
            /// Item handle
            /// </summary>
            public IntPtr hItem;

            /// <summary>
            /// Returns or sets the item state.
            /// </summary>
            public int state;

            /// <summary>
            /// Item state mask.
            /// </summary>
            public int stateMask;

            /// <summary>
            /// Item text.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;

            /// <summary>
            /// Item text buffer length.
            /// </summary>
            public int cchTextMax;

            /// <summary>
            /// Item image to use.
            /// </summary>
            public int iImage;

            /// <summary>
            /// Image to use when item is selected.
            /// </summary>
            public int iSelectedImage;

            /// <summary>
            /// Left at zero by HideCheckBox, because its mask names only TVIF_STATE and the control
            /// reads only state and stateMask.
            /// </summary>
            public int cChildren;

            /// <summary>
            /// Item specific data.
            /// </summary>
            public IntPtr lParam;
        }

        /// <summary>
        /// A point, then the hit flags, then the item handle, matching the native hit-test
        /// structure that TVM_HITTEST fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TV_HITTESTINFO
        {
            public Point pt;
            public TVHit flags;
            public IntPtr hItem;
        }

        /// <summary>
        /// The struct goes by reference so the control can write flags and hItem back into it.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, TreeViewMessages msg, int wParam, ref TV_HITTESTINFO lParam);

        /// <summary>
        /// TVM_HITTEST works out to 0x1100 + 17 = 0x1111.
        /// </summary>
        public enum TreeViewMessages
        {
            /// <summary>
            /// first message of TreeView
            /// </summary>
            TV_FIRST = 0x1100,

            /// <summary>
            /// TVM_HITTEST
            /// </summary>
            TVM_HITTEST = TV_FIRST + 17
        }

        /// <summary>
        /// ControlAdd expands any node whose Description.Id is in this list as soon as the node is
        /// added.
        /// </summary>
        public List<ulong> TreeRootIdList = new List<ulong>();
        #endregion

        #region
        /// <summary>
        /// Parameterless delegate type used for the UI-thread blocks handed to Invoke.
        /// </summary>
        public delegate void EmptyDel();

        /// <summary>
        /// In LightMod, ControlAdd reads a parent's check state from this map instead of from the
        /// parent's StateImageIndex; a parent with no entry counts as m_FALSE.
        /// </summary>
        public Dictionary<UGTreeNode, int> OriginalNodesChecks = new Dictionary<UGTreeNode, int>();

        /// <summary>
        /// When false, SendNodeCheckState returns without notifying, and SetParentState skips its
        /// root-level counting branch.
        /// </summary>
        public bool RememberChecks = true;

        /// <summary>
        /// SetNextState holds this lock, so two toggles from a click and a key press cannot
        /// interleave.
        /// </summary>
        public object lockCheckObj = new object();

        /// <summary>
        /// Set once WndProc has built the themed state images, so later paints do not rebuild them.
        /// </summary>
        private bool _ThemeOpened;

        /// <summary>
        /// Compared with ControlOwned.OBJECT to decide whether CheckStateInform is sent and whether
        /// updates are dropped while NeedStopActions is set; Tab sends its name with
        /// SelectFirstListItem.
        /// </summary>
        public ControlOwned ControlOwned;

        /// <summary>
        /// Both counters are zeroed and rebuilt by SetParentState when the root changes: fully
        /// checked nodes here, checked items of partly checked nodes in the next field.
        /// </summary>
        public int _checkedNodesCount;
        public int _checkedItemsCount;

        /// <summary>
        /// TVIF_STATE tells the control that state and stateMask are valid; the state image index
        /// lives in bits 12 to 15, which TVIS_STATEIMAGEMASK selects.
        /// </summary>
        public const int TVIF_STATE = 0x8;
        public const int TVIS_STATEIMAGEMASK = 0xF000;
        public const int TV_FIRST = 0x1100;

        /// <summary>
        /// Set by SetController; ModifyNodeText drops its update while this is null, and
        /// DeleteProcessingNode reads it directly, so SetController has to run first.
        /// </summary>
        private UGController _controller;

        /// <summary>
        /// Lightweight check mode: toggles use SetParentStateLight, send no NodeCheckChanged, and
        /// new children inherit from OriginalNodesChecks.
        /// </summary>
        public bool LightMod = false;

        /// <summary>
        /// Images 0 and 1 are the processing icons set by AddProcessingNode, so item icons are
        /// shifted by two: IconId 3 becomes image 5. Being static, the offset is shared by every
        /// tree.
        /// </summary>
        public static int ImageOffset = 2;

        /// <summary>
        /// While true, Invoke spins on threads other than the UI thread; OnHandleCreated clears it,
        /// which releases them.
        /// </summary>
        public bool WaitHandle = false;

        /// <summary>
        /// 0x1100 + 63 = 0x113F, the wide-character form of the set-item message.
        /// </summary>
        public const int TVM_SETITEM = TV_FIRST + 63;

        /// <summary>
        /// All 64 bits set; the id of the processing placeholder that AddProcessingNode puts under
        /// the root.
        /// </summary>
        public const UInt64 PROCESS = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// PROCESS minus one, 0xFFFFFFFFFFFFFFFE; the id of placeholder children built by
        /// CreateFakeNodeInfo.
        /// </summary>
        public const UInt64 FAKEELEM = PROCESS - 1;

        public bool stop_hook_mouse_wheel = false;
        #endregion 


        public UGTree()
        {
            // All painting happens in WM_PAINT into an off-screen buffer, which keeps the tree
            // from flickering during the many small updates below.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            RootNode = null;

            if (_Theme != IntPtr.Zero)
            {
                NativeMethods.CloseThemeData(_Theme);
                _Theme = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Off the UI thread it first spins while WaitHandle is true, then runs the delegate
        /// synchronously. The cast to Delegate makes the call bind to Control.Invoke rather than to
        /// this overload again, and on the UI thread Control.Invoke simply runs the delegate in
        /// place.
        /// </summary>
        public void Invoke(EmptyDel del)
        {
            if (this.InvokeRequired == true)
            {
                while (WaitHandle)
                {
                }
            }
            this.Invoke((Delegate)del);
        }

        /// <summary>
        /// Same as the EmptyDel overload, for the MethodInvoker delegates that SetParentState and
        /// GetSelectedNode build.
        /// </summary>
        public void Invoke(MethodInvoker del)
        {
            if (this.InvokeRequired == true)
            {
                while (WaitHandle)
                {
                }
            }
            this.Invoke((Delegate)del);
        }

#region UI
        protected override void OnHandleCreated (EventArgs e)
        {
            try
            {
                // Clearing the flag here lets any Invoke call spinning on it go on once the handle
                // exists.
                WaitHandle = false;
                // Read, OR in WS_EX_COMPOSITED and write back, so other extended styles are kept;
                // composited windows paint children bottom to top with double buffering.
                int exStyle = Win32.GetWindowLong(this.Handle, Win32.GWL_EXSTYLE);
                exStyle |= Win32.WS_EX_COMPOSITED;
                Win32.SetWindowLong(this.Handle, Win32.GWL_EXSTYLE, exStyle);
            }
            catch (Exception ex)
            {
                // Errors are logged through the controller of the parent UGContainer; with any
                // other parent or no controller the exception is dropped.
                UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
                if (container != null)
                {
                    UGController controller = container.GetPublisher();
                    if (controller != null && controller.Inst != null)
                    {
                        controller.Inst.Log(belrara.Installation.LogType.error, "[UGTree]OnHandleCreated Error: " + ex.Message + " " + ex.StackTrace);
                    }
                }
            }

            // Runs even if the style change failed, so handle-created handlers still fire.
            base.OnHandleCreated(e);
        }

        public UGTreeNode GetRootNode()
        {
            return RootNode;
        }

        public void SetController(UGController controller)
        {
            _controller = controller;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Call the base OnPaint method.
            base.OnPaint(pevent);
        }

        /// <summary>
        /// The base method is not called, so MouseWheel handlers attached to this tree never run.
        /// </summary>
        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
        }
#endregion

#region TreeControl
        /// <summary>
        /// Builds a UGTreeNode for node and attaches it under its parent found by id. Depth-first
        /// search (the default) also returns an existing node with the same id instead of adding a
        /// duplicate; breadth-first search skips that check. Returns null when the parent is not in
        /// the tree yet.
        /// </summary>
        public UGTreeNode AddElement(NodeInfo node, bool useWidthFind = false, bool FromES = false)
        {
            UGTreeNode new_node = new UGTreeNode(node.Name, node);

            if (FromES == false)
            {
                // Nodes from any other source start unchecked; with FromES the state the
                // UGTreeNode constructor gives is kept.
                new_node.StateImageIndex = m_FALSE;
            }

            UGTreeNode findElement;
            if (useWidthFind == false)
            {
                findElement = FindNode(node.Description.obj_id, this.Nodes);
                if (findElement != null)
                {
                    return findElement; 
                }
            }

            ObjId base_id = new ObjId();
            // A default ObjId as parent marks a top-level node, and each such node replaces
            // RootNode.
            if (node.Description.Parent == base_id)
            {
                ControlAdd(this.Nodes, new_node, false);
                RootNode = new_node;
            }
            else
            {
                UGTreeNode par = null;
                if (useWidthFind == false)
                {
                    par = FindNode(node.Description.Parent, this.Nodes);
                }
                else
                {
                    par = FindElementWidth(node.Description.Parent, this.Nodes);
                }
                // The node is dropped when its parent is unknown, so parents must be added before
                // their children.
                if (par == null)
                    return null;

                if (par != null)
                {
                    // The child starts with the parent's Checked value.
                    new_node.Checked = par.Checked;
                    if (new_node.node_info.Description.Id == PROCESS)
                    {
                        // A processing result fills in the parent's one existing child (its icon,
                        // stored name and text) and marks the parent fully loaded; new_node itself
                        // is never added but is still returned.
                        if (par.Nodes.Count == 1)
                        {
                            var del = new EmptyDel(() =>
                            {
                                par.Nodes[0].ImageIndex = new_node.node_info.IconId + ImageOffset;
                                par.Nodes[0].SelectedImageIndex = new_node.node_info.IconId + ImageOffset;
                                ((UGTreeNode)par.Nodes[0]).node_info.Name = new_node.node_info.Name;

                                par.Nodes[0].Text = new_node.Text;
                                par.AllNodesGot = true;
                            });
                            Invoke(del);
                        }
                    }
                    else
                    {
                        // Once a real child is in, placeholder children are removed one per pass
                        // until the non-recursive search of the direct children finds none.
                        ControlAdd(par.Nodes, new_node, false);
                        var fake_id = CreateObjId(FAKEELEM);

                        while (true)
                        {
                            var element = FindNode(fake_id, par.Nodes, false);

                            if(element == null)
                                break;

                            var del = new EmptyDel(() =>
                            {
                                BeginUpdate();
                                element.Remove();
                                EndUpdate();
                            });

                            Invoke(del);
                        }
                    }
                }
            }
            return new_node;
        }

        /// <summary>
        /// Shows a child count on the node with the given id. A positive count on a node that has
        /// no children yet, when is_sub is set, adds a fake "processing" child so the node can be
        /// expanded. The label becomes the stored Name without "..." plus the count: "Mail..." with
        /// 5 gives "Mail (5)".
        /// </summary>
        public void AddSubCount(ObjId obj, int count, bool is_sub)
        {
            var node = FindNode(obj, this.Nodes);
            if (node != null)
            {
                if (count > 0 && node.Nodes.Count == 0 && is_sub == true)
                {
                    var node_info = CreateFakeNodeInfo(node.node_info.Description.obj_id);
                    var new_node_child = new UGTreeNode(UGStrings.ProcessingText, node_info);

                    // The "..." that ControlAdd added while the count was pending is stripped
                    // before the placeholder child goes in.
                    if (node.node_info.CountType != SubView.NoSubs && node.Text.EndsWith("..."))
                    {
                        DeletePoints(node);
                    }

                    if (node.Nodes.Count == 0)
                    ControlAdd(node.Nodes, new_node_child, true);
                }

                if (node.node_info.CountType != SubView.NoSubs)
                {
                    // For OnlyCounts nodes only the call with is_sub false relabels; Recursively
                    // nodes relabel only on the is_sub call, as the condition below also requires.
                    if (is_sub == true && node.node_info.CountType == SubView.OnlyCounts)
                        return;

                    var t_name = node.node_info.Name;

                    if (t_name.EndsWith("..."))
                        t_name = t_name.Substring(0, t_name.Length - 3);

                    // The count is formatted with the current culture.
                    var new_name = t_name + string.Format(" ({0})", count.ToString(CultureInfo.CurrentCulture));

                    if ((is_sub == true && node.node_info.CountType == SubView.Recursively) || (is_sub == false && node.node_info.CountType == SubView.OnlyCounts))
                    {
                        ModifyNodeText(node, new_name);
                    }
                }
            }
        }

        /// <summary>
        /// The fake id takes the parent of the given id, not the id itself, as its Parent.
        /// </summary>
        private NodeInfo CreateFakeNodeInfo(ObjId par)
        {
            ObjId fake_id = CreateObjId(FAKEELEM);
            NodeInfo node_info = new NodeInfo();
            node_info.Description.obj_id = fake_id;
            node_info.Description.Parent = par.Parent;
            return node_info;
        }

        /// <summary>
        /// Writes each node's text and id, one line per node, indenting every level two more spaces
        /// than the one above.
        /// </summary>
        private void DumpTreeNode(StreamWriter log, TreeNodeCollection col, string tab)
        {
            var new_tab = "  " + tab;
            var format = "Name is {0}, id is {1}";

            foreach (UGTreeNode node in col)
            {
                log.WriteLine(new_tab + string.Format(format, node.Text, node.node_info.Description.Id));
                DumpTreeNode(log, node.Nodes, new_tab);
            }
        }

        /// <summary>
        /// Puts the placeholder with the PROCESS id under the root, labelled by status. Only OK
        /// uses image 0; every other status, the default branch included, uses image 1. The root is
        /// then expanded so the placeholder is visible.
        /// </summary>
        public void AddProcessingNode(ProcessingNodeStatus status)
        {
            if (RootNode != null)
            {
                ObjId id = CreateObjId(PROCESS);

                NodeInfo node_info = new NodeInfo();
                node_info.Description.obj_id = id;
                UGTreeNode new_node = null;
                if (status == ProcessingNodeStatus.OK)
                    new_node = new UGTreeNode(UGStrings.ProcessingText, node_info);
                else if (status == ProcessingNodeStatus.Ndr)
                    new_node = new UGTreeNode(UGStrings.NdrText, node_info);
                else if (status == ProcessingNodeStatus.NoMoreMemory)
                    new_node = new UGTreeNode(UGStrings.NoMoreMemoryTextLight, node_info);
                else if (status == ProcessingNodeStatus.ConnectionBreak)
                    new_node = new UGTreeNode(UGStrings.ConnectionBreakNodeText, node_info);
                else
                    new_node = new UGTreeNode(UGStrings.NodeCanceledText, node_info);

                if (status == ProcessingNodeStatus.OK)
                {
                    new_node.ImageIndex = 0;
                    new_node.SelectedImageIndex = 0;
                }
                else
                {
                    new_node.ImageIndex = 1;
                    new_node.SelectedImageIndex = 1;
                }

                new_node.IsFake = true;
                // process=true keeps ControlAdd from marking the root fully loaded just because
                // the placeholder makes its child count match TotalNodesCount.
                ControlAdd(RootNode.Nodes, new_node, true); //true!!!
                var del = new EmptyDel(() =>
                {
                    BeginUpdate();
                    RootNode.Expand();
                    EndUpdate();
                });
                Invoke(del);
            }
        }

        public void DeleteProcessingNode(bool FromES = false)
        {
            EmptyDel del;
            if (RootNode != null)
            {
                del = new EmptyDel(() =>
                {
                    BeginUpdate();
                    // The root is cleared only when its only child is a PROCESS or FAKEELEM
                    // placeholder whose text is not the NDR message, so real children and NDR
                    // notices are kept.
                    if (RootNode != null && RootNode.Nodes.Count == 1 && ((UGTreeNode)RootNode.Nodes[0]).Text != UGStrings.NdrText)
                    {
                        if (((UGTreeNode)RootNode.Nodes[0]).node_info.Description.Id == FAKEELEM ||
                           ((UGTreeNode)RootNode.Nodes[0]).node_info.Description.Id == PROCESS)
                        {
                            RootNode.Nodes.Clear();
                        }
                    }

                    EndUpdate();
                });

                // Skipped while the controller asks to stop actions on an OBJECT-owned tree.
                if (_controller.NeedStopActions == false || ControlOwned != ControlOwned.OBJECT)
                {
                    Invoke(del);
                }
            }
        }

        /// <summary>
        /// Only Id is set; the other fields keep their defaults. Used to build the PROCESS and
        /// FAKEELEM ids compared throughout.
        /// </summary>
        public ObjId CreateObjId(UInt64 id)
        {
            ObjId base_id = new ObjId();
            base_id.Id = id;
            return base_id;
        }

        public bool ContainElement(ObjId id)
        {
            // Depth-first search through the whole tree.
            UGTreeNode element = FindNode(id, this.Nodes);
            if (element != null)
                return true;

            return false;
        }

        /// <summary>
        /// Strips a trailing "..." from the node's text. Any exception is ignored.
        /// </summary>
        public void DeletePoints(UGTreeNode node)
        {
            // Runs on the UI thread, because it changes a node's text.
            var del = new EmptyDel(() =>
            {
                try
                {

                    if (node.Text.EndsWith("..."))
                    {
                        node.Text = node.Text.Substring(0, node.Text.Length - 3);
                    }
                 }
                catch
                {
                    
                }
            });
            Invoke(del);
        }

        /// <summary>
        /// Adds node to col on the UI thread after setting its icon and label, updates the parent's
        /// load counters, gives the child the parent's check state and expands it when listed in
        /// TreeRootIdList. The process flag keeps a placeholder from counting toward AllNodesGot.
        /// </summary>
        public void ControlAdd (TreeNodeCollection col, UGTreeNode node, bool process)
        {
                var del = new EmptyDel(() =>
                    {
                    // Placeholders keep the icon they already have; other nodes get IconId plus
                    // ImageOffset, and IconId -10 picks the last image in the list.
                    if (node.node_info.Description.obj_id.Id != CreateObjId(PROCESS).Id &&
                        node.node_info.Description.obj_id != CreateFakeNodeInfo(node.node_info.Description.obj_id).Description.obj_id)
                    {
                        if (node.node_info.IconId >= 0)
                        { 
                            node.ImageIndex = node.node_info.IconId + ImageOffset;
                            node.SelectedImageIndex = node.ImageIndex;
                        }
                        else if (node.node_info.IconId == -10)
                        {
                            node.ImageIndex = ImageList.Images.Count - 1;
                            node.SelectedImageIndex = node.ImageIndex;
                        }
                    }

                    if (node.node_info.CountType != SubView.NoSubs)
                    {
                        // A node that will get a count shows "..." until AddSubCount replaces the
                        // label.
                        if (node.Text.EndsWith("...") == false)
                        {
                            node.Text += "...";
                        }
                    }

                    col.Add(node);
                    // Parent is valid only after col.Add.
                    var parent = node.Parent as UGTreeNode;
                    // TotalNodesCount grows only for real children of a top-level NoSubs node.
                    if (node.Parent != null && parent.node_info.CountType == SubView.NoSubs
                        && node.node_info.Description.Id != FAKEELEM && 
                        node.node_info.Description.Id != PROCESS &&
                        parent.Parent==null)//only root node
                    {
                        parent.TotalNodesCount++;
                    }


                    // When the number of children reaches TotalNodesCount the parent is treated as
                    // fully loaded.
                    if (parent != null && parent.Nodes.Count == parent.TotalNodesCount && process != true) //!!!! PROCESSING node
                    {
                        parent.AllNodesGot = true;
                    }

                    if (parent != null && node.node_info.Description.base_id.Id != FAKEELEM)
                    {
                        // The parent's check state comes from its image normally, or from
                        // OriginalNodesChecks in LightMod.
                        int parent_state = m_FALSE;
                        if (LightMod == false)
                        {
                            parent_state = parent.StateImageIndex;
                        }
                        else if (OriginalNodesChecks.ContainsKey(parent))
                        {
                            parent_state = OriginalNodesChecks[parent];
                        }

                        // A checked parent makes the new child checked and, when checks are
                        // remembered on an OBJECT-owned tree, tells the controller that something
                        // is checked.
                        if (parent_state == m_TRUE)
                        {
                            UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
                            UGController controller = container.GetPublisher();

                            if (RememberChecks && ControlOwned == ControlOwned.OBJECT)
                            {
                                controller.Notify(UGCommand.CheckStateInform, true);
                            }

                            node.StateImageIndex = m_TRUE;
                        }

                        // Under an indeterminate parent the child takes the state the parent had
                        // before becoming indeterminate.
                        if (parent_state == m_UNKNOWN)
                        {
                            node.StateImageIndex = parent.StateBeforeUnknown;
                        }
                    }

                    if (TreeRootIdList.Contains(node.node_info.Description.Id))
                    {
                        node.Expand();
                    }
                });

                // Runs synchronously, so the node is in the tree when ControlAdd returns.
                Invoke(del);
        }

        /// <summary>
        /// The new text is applied on the UI thread inside BeginUpdate/EndUpdate; the update is
        /// dropped when no controller is set or when stopping applies to an OBJECT-owned tree.
        /// </summary>
        public void ModifyNodeText(UGTreeNode node, string text)
        {
            EmptyDel del = new EmptyDel(() =>
                {
                    this.BeginUpdate();
                    node.Text = text;
                    this.EndUpdate();
                });

            if (_controller != null && (_controller.NeedStopActions == false || ControlOwned != ControlOwned.OBJECT)) 
            {
                Invoke(del);
            }
        }

        /// <summary>
        /// Depth-first pre-order search that returns the first node whose Id, RootId and SubId all
        /// match. With useRecursion false only the given level is searched.
        /// </summary>
        public UGTreeNode FindNode(BaseId nodeId, TreeNodeCollection nodes, bool useRecursion = true)
        {
            foreach (UGTreeNode node in nodes)
            {
                if (node.node_info.Description.base_id.Id == nodeId.Id && node.node_info.Description.base_id.RootId == nodeId.RootId && node.node_info.Description.base_id.SubId == nodeId.SubId)
                {
                    return node;
                }

                if (useRecursion) 
                {
                    var element = FindNode(nodeId, node.Nodes);

                    if (element != null)
                        return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Breadth-first search on the same three fields, so the shallowest match wins; a queue
        /// holds each level before the next.
        /// </summary>
        public UGTreeNode FindElementWidth (BaseId id, TreeNodeCollection col)
        {
            Queue<UGTreeNode> q = new Queue<UGTreeNode>();
            UGTreeNode temp;

            foreach (UGTreeNode item in col)
            {
                q.Enqueue(item);
            }

            while (q.Count != 0)
            {
                temp = q.Dequeue();

                if (temp.node_info.Description.base_id.Id == id.Id && temp.node_info.Description.base_id.RootId == id.RootId && temp.node_info.Description.base_id.SubId == id.SubId)
                {
                    return temp;
                }

                foreach (UGTreeNode node in temp.Nodes)
                {
                    q.Enqueue(node);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first node, depth-first, whose Id and RootId match the parent part of id and
        /// whose SubId matches id's own SubId.
        /// </summary>
        public UGTreeNode FindParentNodeById(ObjId id, TreeNodeCollection col)
        {
            foreach (UGTreeNode node in col)
            {
                if (node.node_info.Description.base_id.Id == id.Parent.Id && node.node_info.Description.base_id.RootId == id.Parent.RootId && node.node_info.Description.base_id.SubId == id.SubId)
                {
                    return node;
                }

                var element = FindParentNodeById(id, node.Nodes);
                
                if (element != null)
                    return element;
            }

            return null;
        }

        public static ObjId GetObjId(NodeInfo node)
        {
            return node.Description.obj_id;
        }

        #region == CHECKBOXES ==
        public void HideCheckBox(UGTreeNode node)
        {
            // State 0 under the state-image mask sets the state image index to zero, which removes
            // the check box of that node.
            TVITEM tvi = new TVITEM();
            tvi.hItem = node.Handle;
            tvi.mask = TVIF_STATE;
            tvi.stateMask = TVIS_STATEIMAGEMASK;
            tvi.state = 0;
            // The struct is copied into unmanaged memory because this overload takes a raw
            // pointer; SendMessage returns after the control has handled the message, so the
            // buffer is freed right after.
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(tvi));
            Marshal.StructureToPtr(tvi, lParam, false);
            SendMessage(this.Handle, TVM_SETITEM, IntPtr.Zero, lParam);
            Marshal.FreeHGlobal(lParam);
        }
        #endregion
#endregion

#region Themes
        protected override void WndProc(ref System.Windows.Forms.Message messg)
        {
            // WM_ERASEBKGND is swallowed so the background is not erased before each paint, which
            // works with the double buffering set in the constructor.
            if (messg.Msg == 0x14)
            {
                return;
            }

            // On WM_PAINT with visual styles on, the state images are replaced once with themed
            // check boxes.
            if (messg.Msg == 0xF &&
                System.Windows.Forms.Application.RenderWithVisualStyles == true)
            {
                if (NativeMethods.IsThemeActive() == 1 &&
                    _Theme == IntPtr.Zero)
                {
                    _Theme = NativeMethods.OpenThemeData(this.Handle, "Button");
                }
                // Needs an open theme and an assigned StateImageList; _ThemeOpened makes this run
                // only once per tree.
                if (_Theme != IntPtr.Zero &&
                    this.StateImageList != null && _ThemeOpened == false)
                {
                    Size itemSize = this.StateImageList.ImageSize;
                    Bitmap imgUnchecked = new Bitmap(itemSize.Width,
                                                     this.StateImageList.ImageSize.Height);
                    Graphics gfx = Graphics.FromImage(imgUnchecked);
                    Rectangle rect = new Rectangle(0, 0, imgUnchecked.Width,
                                                   imgUnchecked.Height);
                    Rectangle cbBounds = this.ClientRectangle;
                    RECT cbRect = new RECT(rect);

                    // Clear the image list.
                    this.StateImageList.Images.Clear();

                    // Draw the unchecked box and add a copy of the image to the list.
                    IntPtr hdc = gfx.GetHdc();
                    // Part 3 of the Button theme is drawn in states 1, 5 and 9, giving unchecked,
                    // checked and indeterminate, added in the order of m_FALSE, m_TRUE and
                    // m_UNKNOWN.
                    NativeMethods.DrawThemeBackground(_Theme, hdc, 3, 1,
                                                      ref cbRect, ref cbRect);
                    gfx.ReleaseHdc(hdc);
                    this.StateImageList.Images.Add(imgUnchecked);

                    // Draw the checked box and add a copy of the image to the list.
                    hdc = gfx.GetHdc();
                    NativeMethods.DrawThemeBackground(_Theme, hdc, 3, 5,
                                                      ref cbRect, ref cbRect);
                    gfx.ReleaseHdc(hdc);
                    StateImageList.Images.Add(imgUnchecked);

                    hdc = gfx.GetHdc();
                    NativeMethods.DrawThemeBackground(_Theme, hdc, 3, 9,
                                                      ref cbRect, ref cbRect); //Draw indeterminate
                    gfx.ReleaseHdc(hdc);
                    StateImageList.Images.Add(imgUnchecked);
                    gfx.Dispose();
                    imgUnchecked.Dispose();

                    _ThemeOpened = true;

                    // That paint message returns here without going to the base procedure.
                    return;
                }
            }
            base.WndProc(ref messg);
            return;
        }
#endregion

#region CheckBox
        /// <summary>
        /// Toggles a node when the click lands on its state image and the controller is not in
        /// silent mode; any exception is logged through the controller.
        /// </summary>
        protected override void OnClick(EventArgs e)
            {
                try
                {
            base.OnClick(e);

            var hitTestinfo = new TV_HITTESTINFO();
            // The cursor position is converted to client coordinates so it matches the node
            // layout.
            hitTestinfo.pt = PointToClient(Control.MousePosition);

            // The managed hit test: Mono has it too, and no TVM_HITTEST message.
            if (HitTest(hitTestinfo.pt).Location == TreeViewHitTestLocations.StateImage)
            {
                var hitNode = this.GetNodeAt(hitTestinfo.pt);

                UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
                if (container == null)
                    return;

                UGController controller = container.GetPublisher();

                // Clicks are ignored while the controller is in silent mode.
                if(hitNode == null || controller.IsSilentMode == true)
                    return;

                if (controller != null && controller.Inst != null)
                {
                    controller.Inst.Log(LogType.info, "[UGTreeControl] check changed: " + hitNode.FullPath);
                }

                SetNextState(hitNode);
            }
            }
            catch (Exception exception)
            {
                UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
                if (container == null)
                    return;

                UGController controller = container.GetPublisher();
                if (controller != null && controller.Inst != null)
                {
                    controller.Inst.Log(LogType.error, "NodeTreeOnClick Error: " + exception.Message + " " + exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Space toggles the selected node; Tab asks the controller to select the first item of the
        /// list for this ControlOwned.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            try
            {
                UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
            if (container == null)
                return;

            UGController controller = container.GetPublisher();

            if (e.KeyCode == Keys.Space)
            {
                if (controller.IsSilentMode == true)
                    return;

                if (controller != null && controller.Inst != null)
                {
                    controller.Inst.Log(LogType.info, "[UGTreeControl] Space Press " + this.SelectedNode.FullPath);
                }
                SetNextState(SelectedNode);
            }
            else if (e.KeyCode == Keys.Tab)
            {
                    if (controller != null && controller.Inst != null)
                    {
                        controller.Inst.Log(LogType.info, "[UGTreeControl] Tab Press.");
                    }

                // The owner's name lets the controller tell which tree sent the request.
                controller.Notify(UGCommand.SelectFirstListItem, null, this.ControlOwned.ToString());
            }

            }
            catch (Exception exception)
            {
                UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
                if (container == null)
                    return;

                UGController controller = container.GetPublisher();
                if (controller != null && controller.Inst != null)
                {
                    controller.Inst.Log(LogType.error, "NodeTreeOnKeyDown Error: " + exception.Message + " " + exception.StackTrace);
                }
            }
        }

        public void SendTab()
        {
            // Runs the Tab branch of OnKeyDown by hand; IsInputKey lets a real Tab reach it too.
            this.OnKeyDown(new KeyEventArgs(Keys.Tab));
        }

        /// <summary>
        /// Collects ids of checked content below node. A checked node adds only its own id and
        /// counts as one node, since its whole subtree is implied; an indeterminate node adds its
        /// checked items and then walks its children; an unchecked node adds nothing.
        /// </summary>
        public void FillCheckedElementsList(List<ObjId> ids, UGTreeNode node)
        {
            if (node.StateImageIndex == m_TRUE)
            {
                ids.Add(node.node_info.Description.obj_id);
                _checkedNodesCount++;
            }
            else if (node.StateImageIndex == m_UNKNOWN)
            {
                _checkedItemsCount += CalculateCheckItemsCount(node, ids);
                foreach (UGTreeNode child in node.Nodes)
                {
                    FillCheckedElementsList(ids, child);
                }
            }
        }

        /// <summary>
        /// Adds the ids of node's checked items to ids and returns how many were added. A
        /// CheckedItemsCount of 0 ends early, but -1 does not.
        /// </summary>
        public int CalculateCheckItemsCount(UGTreeNode node, List<ObjId> ids)
        {
            if (node.CheckedItemsCount == 0)
                return 0;

            List<IdParentId> checked_ids = new List<IdParentId>();
            var items = node.node_info.Items;
            int checked_items_count = 0;

            // The items table is locked while it is read, since other code locks the same SyncRoot
            // while writing it.
            lock (items.SyncRoot)
            {
                foreach (NodeInfoStruct item in items.Values)
                {
                    if (item.Checked == false)
                        continue;

                    checked_items_count++;
                    ids.Add(item.Description.obj_id);

                    IdParentId pair = new IdParentId()
                    {
                        Id = item.Description.obj_id.Id,
                        SubId = item.Description.obj_id.SubId,
                        RootId = item.Description.obj_id.RootId,

                        ParentId = item.Description.obj_id.Parent.Id,
                        ParentRootId = item.Description.obj_id.Parent.RootId
                    };

                    checked_ids.Add(pair);
                }
            }

            UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
            if (container == null)
                return checked_items_count;

            UGController controller = container.GetPublisher();
            if (controller == null)
                return checked_items_count;

            // Checked items the controller knows from search results are merged in. Example: local
            // A and B checked, controller list has B and C true, so C is added and 3 is returned.
            Dictionary<IdSubIdRootId, Dictionary<IdParentId, bool>> emul_node_list = (Dictionary<IdSubIdRootId, Dictionary<IdParentId, bool>>)controller.Request(UGCommand.GetSearchItemsEmulNodeList);

            lock (emul_node_list)
            {
                IdSubIdRootId id = new IdSubIdRootId()
                {
                    Id = node.node_info.Description.obj_id.Id,
                    SubId = node.node_info.Description.obj_id.SubId,
                    RootId = node.node_info.Description.obj_id.RootId
                };

                if (emul_node_list.ContainsKey(id) == true)
                {
                    var checked_server_node_items = emul_node_list[id];

                    foreach (IdParentId id_pair in checked_server_node_items.Keys)
                    {
                        if (checked_server_node_items[id_pair] == true && checked_ids.Contains(id_pair) == false)
                        {
                            ObjId obj = new ObjId()
                            { Id = id_pair.Id, SubId = id_pair.SubId, RootId = id_pair.RootId };

                            obj.Parent.Id = id_pair.ParentId;
                            obj.Parent.RootId = id_pair.ParentRootId;

                            checked_items_count++;
                            ids.Add(obj);
                            checked_ids.Add(id_pair);
                        }
                    }
                }
            }

            return checked_items_count;
        }

        /// <summary>
        /// Recomputes check states upward from sender's parent, or from sender itself with
        /// setThisNodeState, and recurses to the root. Reaching the root with RememberChecks set
        /// recounts checked nodes and items and sends the totals to the controller.
        /// </summary>
        public void SetParentState (UGTreeNode sender, bool setThisNodeState = false)
        {
            if (sender == null)
                return;

            if (RememberChecks && sender.Parent == null)
            {
                UserControls.UGContainer container = this.Parent as UserControls.UGContainer;
                if (container == null)
                    return;

                UGController controller = container.GetPublisher();

                // Any non-false root state means something is checked, so the counts are rebuilt
                // from the root down.
                if (sender.StateImageIndex != m_FALSE)
                {
                    if (ControlOwned == ControlOwned.OBJECT)
                    {
                        controller.Notify(UGCommand.CheckStateInform, true);
                    }

                    _checkedItemsCount = 0;
                    _checkedNodesCount = 0;
                    var ids = new List<ObjId>();
                    FillCheckedElementsList(ids, sender);
                }
                else
                {
                    _checkedItemsCount = 0;
                    _checkedNodesCount = 0;
                    if (ControlOwned == ControlOwned.OBJECT)
                    {
                        controller.Notify(UGCommand.CheckStateInform, false);
                    }
                }

                CheckedElementsCnt cnt = new CheckedElementsCnt();
                cnt.checked_itemes = _checkedItemsCount;
                cnt.checked_nodes = _checkedNodesCount;
                if(controller.IsSilentMode == false)
                    controller.Notify(UGCommand.FillCheckedElementsCount, cnt);

                return;
            }


            UGTreeNode parent;

            if (setThisNodeState == false)
            {
                parent = sender.Parent as UGTreeNode;
            }
            else
            {
                parent = sender;
            }

            if (parent == null) return;

            bool allChildsChecked = true;
            bool oneChildChecked = false;

            // allChildsChecked stays true only when every child is checked; oneChildChecked turns
            // true on any checked or indeterminate child.
            foreach (TreeNode ch in parent.Nodes)
            {
                if (ch.StateImageIndex == m_FALSE || ch.StateImageIndex == m_UNKNOWN)
                {
                    allChildsChecked = false;
                }
                if (ch.StateImageIndex != m_FALSE)
                {
                    oneChildChecked = true;
                }
            }

            // A node with no child nodes but known item counts is judged by its items: 5 of 5
            // checked makes it checked, 2 of 5 indeterminate, 0 of 5 unchecked.
            if (parent.Nodes.Count == 0 && parent.ItemsCountGot == true)
            {
                if (parent.CheckedItemsCount == parent.TotalItemsCount) // full filled node
                {
                    allChildsChecked = true;
                    oneChildChecked = false;
                    var del = new MethodInvoker(() =>
                        {
                            parent.StateImageIndex = m_TRUE;
                        });

                    if (this.InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del.Invoke();
                    }
                }
                else if (parent.CheckedItemsCount > 0 && parent.CheckedItemsCount < parent.TotalItemsCount) // node unknown
                {
                    oneChildChecked = true;
                    allChildsChecked = false;
                    var del = new MethodInvoker(() =>
                        {
                            // The state before going indeterminate is kept so that ControlAdd can
                            // give it to children added later.
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = m_UNKNOWN;
                        });

                    if (this.InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del.Invoke();
                    }
                }
                else
                {
                    oneChildChecked = false;
                    allChildsChecked = false;
                    var del = new MethodInvoker(() =>
                        {
                            parent.StateImageIndex = m_FALSE;
                        });

                    if (this.InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del.Invoke();
                    }
                }
            }

            // A single placeholder child means the children are not loaded, so it counts as
            // nothing checked.
            if (parent.Nodes.Count == 1)
            {
                var node = parent.Nodes[0] as UGTreeNode;
                if (node != null && node.node_info.Description.obj_id.Id == FAKEELEM)
                {
                    allChildsChecked = false;
                    oneChildChecked = false;
                }
            }
            // A top-level parent takes its state from the child flags alone, then the recursion
            // hits the root counting branch.
            if (parent.Parent == null)
                {
                    var del = new MethodInvoker(() =>
                    {
                        if (allChildsChecked)
                        {
                            parent.StateImageIndex = m_TRUE;
                        }
                        else if (oneChildChecked)
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = m_UNKNOWN;
                        }
                        else
                        {
                            parent.StateImageIndex = m_FALSE;
                        }
                            
                    });
                    if (this.InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del.Invoke();
                    }

                SetParentState(parent);
                return;
            }

            // Unchecked when no child is checked and no items are checked, or -1 items are, or
            // items were never asked for.
            if ((allChildsChecked == false || parent.TotalNodesCount == 0) &&
                oneChildChecked == false &&
                (parent.CheckedItemsCount == 0 ||
                 parent.CheckedItemsCount == -1 ||
                 parent.ItemsAsked == false))
            {
                var del = new MethodInvoker(() =>
                {
                    parent.StateImageIndex = m_FALSE;
                });
                if (this.InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del.Invoke();
                }
            }
            else if (allChildsChecked == true ||
                parent.AllNodesGot == false)
            {
                var del = new MethodInvoker(() =>
                {
                    // Checked only when all items are checked, or the total is -1 with counts
                    // received, and every child node has arrived; otherwise indeterminate.
                    if ((parent.CheckedItemsCount == parent.TotalItemsCount || ((parent.TotalItemsCount == -1) && (parent.ItemsCountGot == true))) && parent.AllNodesGot == true)
                    {
                        parent.StateImageIndex = m_TRUE;
                    }
                    else
                    {
                        parent.StateBeforeUnknown = parent.StateImageIndex;
                        parent.StateImageIndex = m_UNKNOWN;
                    }


                    // Even with the first test passed, a partly checked child set with item counts
                    // that differ forces indeterminate.
                    if (allChildsChecked == false && (long)parent.ItemsCount != parent.TotalItemsCount)
                    {
                        parent.StateBeforeUnknown = parent.StateImageIndex;
                        parent.StateImageIndex = m_UNKNOWN;
                    }
                });
                if (this.InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del.Invoke();
                }
            }
            else
               {
                   var del = new MethodInvoker(() =>
                   {
                       if (oneChildChecked || parent.CheckedItemsCount > 0)
                       {
                           parent.StateBeforeUnknown = parent.StateImageIndex;
                           parent.StateImageIndex = m_UNKNOWN;
                       }
                       else
                       {
                           parent.StateImageIndex = m_FALSE;
                       }

                   });
                   if (this.InvokeRequired)
                   {
                       Invoke(del);
                   }
                   else
                   {
                       del.Invoke();
                   }
               }

            // The parent's new state is reported before moving up one level.
            SendNodeCheckState(parent, parent.StateImageIndex);

            SetParentState(parent);
        }

        /// <summary>
        /// Light-mode roll-up: sets each ancestor from its children only, with no item counts, no
        /// controller messages and no thread marshalling, up to and including the top-level node.
        /// </summary>
        public void SetParentStateLight (UGTreeNode sender)
        {
            if (sender == null)
                return;

            UGTreeNode parent = sender.Parent as UGTreeNode;

            if (parent == null) 
                return;
            bool allChildsChecked = true;
            bool oneChildChecked = false;

            foreach (TreeNode ch in parent.Nodes)
            {
                if (ch.StateImageIndex == m_FALSE || ch.StateImageIndex == m_UNKNOWN)
                {
                    allChildsChecked = false;
                }
                if (ch.StateImageIndex != m_FALSE)
                {
                    oneChildChecked = true;
                }
            }

           if(allChildsChecked == true)
            {
                parent.StateImageIndex = m_TRUE;
            }
           else if (oneChildChecked)
            {
                parent.StateImageIndex = m_UNKNOWN;
            }
           else
           {
               parent.StateImageIndex = m_FALSE;
           }

            SetParentStateLight(parent);
        }

        /// <summary>
        /// Pushes checkState to every descendant. Fake nodes are skipped together with their
        /// subtrees, nodes with image -1 keep it, and outside LightMod each node is reported to the
        /// controller.
        /// </summary>
        protected void SetChildStates(TreeNode parent, int checkState)
        {
            foreach (UGTreeNode node in parent.Nodes)
            {
                if (node.IsFake == true)
                    continue;
                if (node.StateImageIndex != -1)
                {
                    node.StateImageIndex = checkState;
                }

                if (LightMod == false)
                {
                    SendNodeCheckState(node, checkState);
                }

                SetChildStates(node, checkState);
            }
        }

        /// <summary>
        /// Toggles node: unchecked becomes checked, and checked or indeterminate becomes unchecked,
        /// so clicking a partial node clears it. Children follow, then the change is reported, then
        /// the parents are recomputed.
        /// </summary>
        public void SetNextState(TreeNode node)
        {
            lock (lockCheckObj)
            {
                if (EnableCheckBoxProcessing == false)
                    return;

                if (this.StateImageList == null)
                    return;
                
                if (node == null)
                    return;

                int nodeState = node.StateImageIndex;
                int nextState = m_TRUE;

                if (nodeState != m_FALSE)
                {
                    nextState = m_FALSE;
                }

                node.StateImageIndex = nextState;
                SetChildStates(node,nextState);

                if (LightMod == false)
                {
                    SendNodeCheckState(node as UGTreeNode, nextState);
                }

                if (LightMod == false)
                {
                    SetParentState(node as UGTreeNode);
                }
                else
                {
                    SetParentStateLight(node as UGTreeNode);
                }
            }
        }

        public void SendNodeCheckState(UGTreeNode node, int state)
        {
            // Indeterminate states and trees that do not remember checks send nothing.
            if (RememberChecks == false)
            {
                return;
            }

            if (state == m_UNKNOWN)
                return;

            UserControls.UGContainer container = (this.Parent as UserControls.UGContainer);
            if (container != null)
            {
                UGController controller = container.GetPublisher();

                // The counters are set to match: none checked, or all TotalItemsCount.
                if (state == m_FALSE)
                {
                    node.CheckedItemsCount = 0;
                }
                if (state == m_TRUE)
                {
                    node.CheckedItemsCount = node.TotalItemsCount;
                }

                lock (node.node_info.Items.SyncRoot)
                {
                    // New values go into a separate table first, because a Hashtable cannot be
                    // changed while its keys are enumerated.
                    Hashtable newValues = new Hashtable();
                    foreach (IdSubId node_id in node.node_info.Items.Keys)
                    {
                        var node_info = (NodeInfoStruct)node.node_info.Items[node_id];

                        node_info.Checked = state == m_TRUE ? true : false;

                        newValues.Add(node_id, node_info);
                    }

                    foreach (DictionaryEntry entry in newValues)
                    {
                        node.node_info.Items[entry.Key] = entry.Value;
                    }
                };

                // One NodeCheckChanged notice per node carries its id and new state.
                NodeCheckChangedEnum node_state_changed = new NodeCheckChangedEnum()
                {
                    obj_id = node.node_info.Description.obj_id,
                    state = state
                };

                controller.Notify(UGCommand.NodeCheckChanged, node_state_changed);

            }
        }

        public int GetCheck(UGTreeNode node)
        {
            // Checked only when every item is checked and both counts are positive, so 0 of 0
            // gives m_FALSE.
            if (node != null && node.CheckedItemsCount == node.TotalItemsCount && node.CheckedItemsCount > 0 && node.TotalItemsCount > 0)
            {
                return m_TRUE;
            }
            return m_FALSE;
        }

        public int GetStateImageIndex(UGTreeNode node)
        {
            // A null node reads as unchecked.
            if (node != null)
            {
                return node.StateImageIndex;
            }
            return m_FALSE;
        }

        public NodeInfo GetItemData(UGTreeNode node)
        {
            if (node != null)
            {
                return node.node_info;
            }
            return null;
        }

        public void SelectNode(UGTreeNode node)
        {
            this.SelectedNode = node;
        }

        public void TestFunc(string text)
        {
        }

        /// <summary>
        /// Depth-first lookup by id; the selection stays as it is when nothing matches.
        /// </summary>
        public void SelectNode(BaseId nodeId)
        {
            UGTreeNode element = FindNode(nodeId, this.Nodes);
            if (element != null)
                this.SelectedNode = element;
        }

        public UGTreeNode GetSelectedNode()
        {
            UGTreeNode res = null;

            // The selection is read on the UI thread and, because Invoke waits, is in res when it
            // returns.
            var del = new MethodInvoker(() =>
                {
                    res = SelectedNode as UGTreeNode;
                });

            Invoke(del);

            return res;

        }

        /// <summary>
        /// Runs only for a node that has a parent and when nRoot is set. The parent's items count
        /// alongside the node and its siblings. All checked sets the parent checked, none unchecks
        /// it, and a mix makes it indeterminate. Example: 1 of 3 items checked gives indeterminate.
        /// </summary>
        public void SetTreeCheckBoxes(UGTreeNode hItem, int nCurS, bool nRoot, bool bFromList)
        {
            // Without bFromList, hItem counts with the opposite of its current Checked value, as
            // if its toggle had already happened; with bFromList every sibling counts with its
            // current value. The parent's items are counted too.
            if(hItem != null)
            if (nRoot && hItem.Parent != null )
            {
                bool allChecked = true;
                bool oneChecked = false;

                foreach (UGTreeNode ch in hItem.Parent.Nodes)
                {
                    if ((!bFromList && !ch.Checked && hItem != ch) || (!bFromList && ch.Checked && hItem == ch) || (bFromList && !ch.Checked))
                    {
                        allChecked = false;
                    }
                    if ((!bFromList && !ch.Checked && hItem == ch) || (!bFromList && ch.Checked && hItem != ch) || (bFromList && ch.Checked))
                    {
                        oneChecked = true;
                    }
                }

                NodeInfo par_descr;

                if (hItem.Parent != null)
                {
                    par_descr = (hItem.Parent as UGTreeNode).node_info;
                    if (par_descr != null)
                    {
                        lock (par_descr.Items.SyncRoot)
                        {
                            foreach (NodeInfoStruct ch_descr in par_descr.Items.Values)
                            {
                                if (ch_descr.Checked == true)
                                {
                                    oneChecked = true;
                                }
                                else
                                {
                                    allChecked = false;
                                }
                            }
                        }
                    }

                    if (oneChecked == false || allChecked == true)
                    {
                        hItem.Parent.Checked = allChecked;
                    }
                    else
                    {
                        (hItem.Parent as UGTreeNode).StateBeforeUnknown = hItem.Parent.StateImageIndex;
                        hItem.Parent.StateImageIndex = m_UNKNOWN;
                    }
                    SetParentState(hItem);
                }
        }
        }

        /// <summary>
        /// Makes Tab an input key so it reaches OnKeyDown instead of moving focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Tab)
                return true;

            return base.IsInputKey(keyData);
        }
        #endregion

        #region LordaRio members

        /// <summary>
        /// Check states of the state images: unchecked, checked, some children checked.
        /// </summary>
        public const int m_FALSE = 0;
        /// <summary>
        /// These values are the indexes of the three images WndProc adds to StateImageList.
        /// </summary>
        public const int m_TRUE = 1;
        public const int m_UNKNOWN = 2;

        /// <summary>
        /// Ids of the server nodes of live connections (a destination tree).
        /// </summary>
        public List<ulong> ServersIdList = new List<ulong>();

        /// <summary>
        /// True for the tree of a dialog, which has no check boxes of its own.
        /// </summary>
        public bool DialogTree { get; set; }

        /// <summary>
        /// Selects the node and, when asked, scrolls it into view.
        /// </summary>
        public void SelectNode(UGTreeNode node, bool ensureVisible)
        {
            SelectedNode = node;
            // A null node clears the selection without scrolling.
            if (ensureVisible && node != null)
            {
                node.EnsureVisible();
            }
        }

        /// <summary>
        /// A table of an MDF file.
        /// </summary>
        public static bool NodeIsTable(UGTreeNode node)
        {
            // Null nodes and nodes without NodeInfo give false.
            return node != null && node.node_info != null && node.node_info.IconId == (int)IconID.Table;
        }

        /// <summary>
        /// The result node of an SQL search.
        /// </summary>
        public static bool NodeIsSearch(UGTreeNode node)
        {
            return node != null && node.node_info != null && node.node_info.ObjectSource == ObjectSourcesTypes.DrSqlSearch;
        }

        /// <summary>
        /// True when a node below the root is collapsed.
        /// </summary>
        public bool ContainsCollapsedMailboxes()
        {
            // Looks only at the children of the first top-level node, counting a child only if it
            // has children of its own and is collapsed.
            if (Nodes.Count == 0)
            {
                return false;
            }
            foreach (TreeNode node in Nodes[0].Nodes)
            {
                if (node.Nodes.Count > 0 && !node.IsExpanded)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
