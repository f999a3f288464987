using System.Threading;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using WELVATOR;
using WELVATOR.UserControls;

namespace LordaRio.UI
{
    /// <summary>
    /// The search of the opened file: the engine's index, the keyword search, and the tabs of both searches.
    /// </summary>
    public partial class UGController
    {
        #region Fields

        /// <summary>
        /// The last workspace number given to a search tab; the tabs count on from the file's (Main).
        /// </summary>
        private int _lastSearchWorkspaceId = (int)ControlOwned.Main;

        #endregion

        #region Properties

        /// <summary>
        /// The workspace of the running (or last) search: its tab lists the found items.
        /// </summary>
        public int SearchWorkspaceId { get; private set; }

        /// <summary>
        /// The engine indexes the file for the keyword search (not the SQL engine).
        /// </summary>
        public bool UseIndexing
        {
            get { return Client != null && (Client.GetProductFeature() & ProductFeatures.Search) != 0; }
        }

        /// <summary>
        /// The index covers the whole file, so no search gives partial results.
        /// </summary>
        public bool UseFullIndexing
        {
            get { return true; }
        }

        public bool FileIndexCompleted { get; private set; }

        public bool ApplicationClose
        {
            get { return MainForm != null && MainForm.IsDisposed; }
        }

        #endregion

        #region Keyword search

        /// <summary>
        /// Indexes the file just opened; its progress comes through ChangedIndex.
        /// </summary>
        public void StartIndexing()
        {
            FileIndexCompleted = false;
            if (UseIndexing)
            {
                Client.RestartIndex(UseFullIndexing ? (byte)1 : (byte)0);
            }
        }

        /// <summary>
        /// Starts the search of the search control's query in a new search tab; the engine hands the searcher to
        /// StartedSearch.
        /// </summary>
        public void StartSearch()
        {
            if (StopActions || Client == null || !Client.IsConnected)
            {
                Notify(UGCommand.CancelStartSearch);
                return;
            }
            var search = Request(UGCommand.GetSearchControl) as UGSearchControl;
            SearchWorkspaceId = NewSearchWorkspaceId();
            Notify(UGCommand.HideAdvancedSearch);
            Notify(UGCommand.AddSearchTab, new NotifyArgs { WorkspaceId = SearchWorkspaceId, Data = search == null ? new FindQuery() : search.CurrentQuery });
            Notify(UGCommand.SetSearchControlState, SearchProperties.SearchStatuses.Running);
            Client.StartSearch();
        }

        /// <summary>
        /// The searcher has given all its hits.
        /// </summary>
        public void EndSearch()
        {
            Notify(UGCommand.SetSearchControlState, SearchProperties.SearchStatuses.Completed);
        }

        public void GetSearchItem(ObjId id)
        {
            if (!StopActions)
            {
                Client.GetSearchItem(id);
            }
        }

        #endregion

        #region Search tabs

        /// <summary>
        /// The workspace number of a new search tab.
        /// </summary>
        public int NewSearchWorkspaceId()
        {
            return Interlocked.Increment(ref _lastSearchWorkspaceId);
        }

        /// <summary>
        /// Puts a result of the SQL search into the tree of its search tab, as a root of its own, and gives its node:
        /// the result's rows (engine items under it) are then shown in that tab.
        /// </summary>
        public UGTreeNode AddSqlSearchNode(NodeInfo result, int workspaceId)
        {
            var node = new NodeInfo { Name = result.Name, IconId = result.IconId, CountType = result.CountType };
            node.Description.Id = result.Description.Id;
            node.Description.SubId = result.Description.SubId;
            node.Description.RootId = result.Description.RootId;
            node.Description.Type = result.Description.Type;
            if (TreeRootGot != null)
            {
                TreeRootGot(node, workspaceId.ToString());
            }
            // Added as a root, the result keeps its table: its rows have the table's columns.
            node.Description.Parent = result.Description.Parent;
            var treeNode = Request(UGCommand.FindNode, node.Description, workspaceId.ToString()) as UGTreeNode;
            if (treeNode != null)
            {
                SqlSearchList[new IdSubId(node.Description.Id, node.Description.SubId)] = treeNode;
            }
            return treeNode;
        }

        #endregion
    }
}
