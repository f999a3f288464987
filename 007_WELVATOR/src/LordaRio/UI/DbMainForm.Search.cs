using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using WELVATOR;

namespace LordaRio.UI
{
    /// <summary>
    /// The search of the main window: the search box in the toolbar, its advanced search form, and the search tabs of
    /// the keyword and the SQL search.
    /// </summary>
    public partial class DbMainForm
    {
        #region Fields

        private UGComboBox _searchBox;
        private UGSearchForm _searchForm;

        #endregion

        /// <summary>
        /// The search box goes into the toolbar beside the file buttons; it is off until a file is open.
        /// </summary>
        private void InitializeSearch()
        {
            _searchBox = new UGComboBox { Location = new Point(serviceButtons1.Right + 8, 3), Anchor = AnchorStyles.Top | AnchorStyles.Left };
            pToolbar.Controls.Add(_searchBox);
            _searchBox.SetScalingOptions();
            _controller.AddContainer(_searchBox);
            _searchForm = new UGSearchForm(_controller, _searchBox);
            _controller.AddContainer(_searchForm);
            _searchBox.Disable();
        }

        /// <summary>
        /// A tab for the search's results: its list gets the found items.
        /// </summary>
        private void AddSearchTab(int workspaceId, FindQuery query)
        {
            InvokeIfRequired(() =>
            {
                UGWorkspace workspace = AddWorkspace((ControlOwned)workspaceId, SearchTabText(query, null));
                workspace.SearchQuery = query;
                workspace.TreeVisible = false;
                // The list shows the found items of all folders, with the columns of mail items.
                workspace.ListControl.ItemList.CurrentNode = new NodeInfo { Name = workspace.Parent.Text };
                foreach (string column in ProductManager.ReadResource("App/Strings/UGList/ItemColumns").Split(';'))
                {
                    workspace.ListControl.ItemList.Columns.Add(column, 150);
                }
                SelectTab(workspaceId);
            });
        }

        /// <summary>
        /// A tab for an SQL search's rows, or the rows of a related table in the tab of its search: its tree has the
        /// result, whose rows its list shows.
        /// </summary>
        private void AddSqlSearchTab(object obj)
        {
            var args = (NotifyArgs)obj;
            var result = (NodeInfo)args.Data;
            InvokeIfRequired(() =>
            {
                if (GetWorkspace(args.WorkspaceId) == null)
                {
                    AddWorkspace((ControlOwned)args.WorkspaceId, result.Name);
                }
                UGTreeNode node = _controller.AddSqlSearchNode(result, args.WorkspaceId);
                SelectTab(args.WorkspaceId);
                if (node != null && node.TreeView.SelectedNode == null)
                {
                    node.TreeView.SelectedNode = node;
                    // Its row count is not known yet: the list shows as its rows come.
                    _controller.Notify(UGCommand.ShowCtrl, "UGListControl", args.WorkspaceId.ToString());
                }
            });
        }

        private void SetSearchTabCaption(UGWorkspace workspace, int count)
        {
            TabPage page = GetTabPageByControlOwned((int)workspace.ControlOwned);
            if (page != null)
            {
                InvokeIfRequired(() => page.Text = SearchTabText(workspace.SearchQuery, count));
            }
        }

        /// <summary>
        /// The query as the search box shows it, with the found count once the search has ended.
        /// </summary>
        private string SearchTabText(FindQuery query, int? count)
        {
            var search = (WELVATOR.UserControls.UGSearchControl)_searchBox.Query(UGCommand.GetSearchControl, null);
            string text = query == null ? string.Empty : search.CreateStringFromQuery(query);
            if (text.Length == 0)
            {
                text = ProductManager.ReadResource("App/Strings/DbMainForm/SearchTab");
            }
            return count == null ? text : string.Format(ProductManager.ReadResource("App/Strings/DbMainForm/SearchTabFoundMask"), text, count);
        }

        /// <summary>
        /// The search tabs close with their file.
        /// </summary>
        private void RemoveSearchTabs()
        {
            InvokeIfRequired(() =>
            {
                foreach (int controlOwned in _workspaces.Keys.Where(k => k > (int)ControlOwned.Main).ToList())
                {
                    UGWorkspace workspace = _workspaces[controlOwned];
                    workspace.RemoveController(_controller);
                    _workspaces.Remove(controlOwned);
                    TabPage page = GetTabPageByControlOwned(controlOwned);
                    tabWorkspaces.TabPages.Remove(page);
                    page.Dispose();
                }
            });
        }
    }
}
