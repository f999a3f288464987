using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Controls;

namespace LordaRio.UI.DataTypes
{
    /// <summary>
    /// A node whose sub-node count came before the node itself, kept until the node arrives.
    /// </summary>
    public struct MissCntStruct
    {
        public ObjId ObjId;
        public int Count;
    }

    /// <summary>
    /// The nodes chosen as the scope of a search, in the order they were chosen.
    /// </summary>
    public class SelectedNodesMap : List<UGTreeNode>
    {
    }

    /// <summary>
    /// The scope of a search sent to the search controls: the nodes, and whether the tree chose them.
    /// </summary>
    public class SetSelectedNodesParams
    {
        public bool FromTree;
        public List<UGTreeNode> Nodes;

        public SetSelectedNodesParams(bool fromTree, List<UGTreeNode> nodes)
        {
            FromTree = fromTree;
            Nodes = nodes;
        }
    }

    /// <summary>
    /// Items dragged from a list: the ids and the mailbox node they come from.
    /// </summary>
    public class DragDropItemsStruct
    {
        public UGTreeNode Mailbox;
        public List<ObjId> ItemsList = new List<ObjId>();
    }
}
