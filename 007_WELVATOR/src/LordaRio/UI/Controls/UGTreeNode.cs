using System;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using WELVATOR;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Tree node for a recovered folder that tracks lazy-loading flags and item counts alongside
    /// its NodeInfo.
    /// </summary>
    public class UGTreeNode : TreeNode
    {
        public bool NodesAsked { get; set; }
        public bool WaitForPreview { get; set; }
        public bool ItemsAsked { get; set; }
        public bool AllNodesGot { get; set; }
        public bool SubnodesCountGot { get; set; }
        public bool ItemsCountGot { get; set; }
        public bool IsFake { get; set; }
        public long TotalItemsCount { get; set; } //DB items count                        
        public int TotalNodesCount { get; set; } //DB nodes count
        public UInt64 ItemsCount { get; set; } //Written nodes count
        public long CheckedItemsCount { get; set; } // Checked items count

        private int _stateBeforeUnknown;
        public int StateBeforeUnknown
        {
            get
            {
                return _stateBeforeUnknown;
            }

            // m_UNKNOWN is ignored, so this always holds the last known check state to restore
            // from.
            set
            {
                if (value != UGTree.m_UNKNOWN)
                {
                    _stateBeforeUnknown = value;
                }
            }
        }


        private NodeInfo m_info;
        public NodeInfo node_info
        {
            get { return m_info; }
            set { m_info = value; }
        }

        public UGTreeNode(NodeInfo info)
            : base()
        {
            StateBeforeUnknown = UGTree.m_FALSE;
            m_info = info;
            ItemsCount = 0;
            // -1 marks the total count as not yet known.
            TotalItemsCount = -1;
        }

        public UGTreeNode(string name, NodeInfo info)
            : base(name)
        {
            StateBeforeUnknown = UGTree.m_FALSE;
            m_info = info;
            ItemsCount = 0;
            TotalItemsCount = -1;
        }

        /// <summary>
        /// Equality uses NodeInfo reference equality, and GetHashCode is the NodeInfo's hash, so two
        /// equal nodes hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is UGTreeNode)
            {
                UGTreeNode other = obj as UGTreeNode;
                if (this.node_info == other.node_info)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Throws if node_info is null.
            return m_info.GetHashCode();
        }

        /// <summary>
        /// Hides TreeNode.FullPath, so the result depends on the static type used to call it. It
        /// uses " - " as the separator, so a root A with child B gives "A - B". Every ancestor must
        /// be a UGTreeNode or the cast throws.
        /// </summary>
        public string FullPath
        {
            get
            {
                string path = node_info.Name;
                for (UGTreeNode parent = (UGTreeNode)this.Parent; parent != null; parent = (UGTreeNode)parent.Parent)
                {
                    path = parent.node_info.Name + " - " + path;
                }
                return path;

            }
        }

        /// <summary>
        /// Adds an item keyed by Id and SubId under the Items lock; a duplicate key is rejected and
        /// returns false without touching ItemsCount. ItemsCount itself is changed under that lock,
        /// which other writers to it do not share.
        /// </summary>
        public bool AddItemInfo(ItemInfo info)
        {
            IdSubId newKey = new IdSubId();
            newKey.Id = info.Description.Id;
            newKey.SubId = info.Description.SubId;

            lock (node_info.Items.SyncRoot)
            {
                if (!node_info.Items.ContainsKey(newKey))
                {
                    ItemsCount++;
                    IdSubId key = new IdSubId();
                    key.Id = info.Description.Id;
                    key.SubId = info.Description.SubId;
                    NodeInfoStruct infoStruct = new NodeInfoStruct();
                    infoStruct.Checked = info.Checked;
                    infoStruct.Description = info.Description;
                    node_info.Items.Add(key, infoStruct);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Copies state and display fields only. The node_info, the child nodes and the checked
        /// state are not copied.
        /// </summary>
        public void CloneNode(UGTreeNode node)
        {
            NodesAsked = node.NodesAsked;
            WaitForPreview = node.WaitForPreview;
            ItemsAsked = node.ItemsAsked;
            AllNodesGot = node.AllNodesGot;
            SubnodesCountGot = node.SubnodesCountGot;
            ItemsCountGot = node.ItemsCountGot;
            IsFake = node.IsFake;
            TotalItemsCount = node.TotalItemsCount;
            TotalNodesCount = node.TotalNodesCount;
            ItemsCount = node.ItemsCount;
            CheckedItemsCount = node.CheckedItemsCount;
            _stateBeforeUnknown = node._stateBeforeUnknown;
            StateBeforeUnknown = node.StateBeforeUnknown;
            this.ImageIndex = node.ImageIndex;
            this.SelectedImageIndex = node.SelectedImageIndex;
            this.Text = node.Text;

        }

        #region LordaRio members

        /// <summary>
        /// The engine's data of the node (the older controls call it node_info).
        /// </summary>
        public NodeInfo NodeInfo
        {
            get { return m_info; }
            set { m_info = value; }
        }

        /// <summary>
        /// The tree (file, live server or search tab) the node belongs to.
        /// </summary>
        public ControlOwned ControlOwned { get; set; }

        /// <summary>
        /// Set when the last load of the node's sub-layer from a live server failed with a web error.
        /// </summary>
        public bool GotWebException { get; set; }

        /// <summary>
        /// The engine's XML with the GUID of the mailbox the node stands for.
        /// </summary>
        public string GuidXml { get; set; }

        /// <summary>
        /// The path of names below the root node.
        /// </summary>
        public string FullPathNoRoot
        {
            get
            {
                string path = node_info.Name;
                for (UGTreeNode parent = Parent as UGTreeNode; parent != null && parent.Parent != null; parent = parent.Parent as UGTreeNode)
                {
                    path = parent.node_info.Name + " - " + path;
                }
                return path;
            }
        }

        /// <summary>
        /// True when the node or any folder below it holds items.
        /// </summary>
        public bool HasItemsIncludeSubnodes()
        {
            if (TotalItemsCount > 0)
            {
                return true;
            }
            foreach (TreeNode node in Nodes)
            {
                var child = node as UGTreeNode;
                if (child != null && !child.IsFake && child.HasItemsIncludeSubnodes())
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
