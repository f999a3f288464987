using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using WELVATOR;
using WELVATOR.UserControls;
using UGWorkspace = LordaRio.UI.UserControls.UGWorkspace;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The search of the main window: the query typed in the search box, run as Enter runs it, in search tabs.
    /// </summary>
    public class SearchTests
    {
        private static DbMainForm Open(string sample)
        {
            ProductFixture.Install();
            var form = new DbMainForm(LicenseVersion.DemoVersion);
            form.Show();
            form.OpenFile(Path.Combine(ProductFixture.Bin, "data", "engine", sample));
            DataBrowserTests.Pump(() => Tree(form).Count == 1 && Tree(form)[0].Nodes.Count > 0 && (form.Controller.FileIndexCompleted || !form.Controller.UseIndexing));
            return form;
        }


        private static TreeNodeCollection Tree(DbMainForm form)
        {
            return form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree.Nodes;
        }

        private static UGSearchControl SearchControl(DbMainForm form)
        {
            return (UGSearchControl)form.Controller.Request(UGCommand.GetSearchControl);
        }

        /// <summary>
        /// Types the query into the search box and presses Enter; gives the caption of the tab that opens.
        /// </summary>
        private static string Search(DbMainForm form, string query, bool counted = true)
        {
            int tabs = TabCount(form);
            var box = (UGComboBox)form.Controls.Find("UGComboBox", true)[0];
            var text = (RichTextBox)box.Controls.Find("tSearchQuery", true)[0];
            text.Text = query;
            text.GetType().GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(text, new object[] { new KeyEventArgs(Keys.Enter) });
            DataBrowserTests.Pump(() => TabCount(form) == tabs + 1 && (!counted || Caption(form).EndsWith(")")));
            return Caption(form);
        }

        private static int TabCount(DbMainForm form)
        {
            return ((TabControl)form.Controls.Find("tabWorkspaces", true)[0]).TabCount;
        }

        private static string Caption(DbMainForm form)
        {
            var tabs = (TabControl)form.Controls.Find("tabWorkspaces", true)[0];
            return tabs.TabPages[tabs.TabCount - 1].Text;
        }

        private static string[] Found(DbMainForm form)
        {
            return SearchControl(form).GetHtmlCtrl()._items.Select(i => i.ItemInfo.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Each field of the query narrows the search to the items that match it, in the folder chosen in the tree.
        /// </summary>
        [Fact]
        public void EachQueryOpensATabWithItsMatchesInTheChosenFolder()
        {
            using (DbMainForm form = Open("sample.pst"))
            {
                Assert.Equal("report (2)", Search(form, "report"));
                Assert.Equal(new[] { "Quarterly report", "Re: Quarterly report" }, Found(form));
                Assert.Equal("report.txt (1)", Search(form, "report.txt"));
                Assert.Equal("from:carl (1)", Search(form, "from:carl"));
                Assert.Equal(new[] { "Lunch" }, Found(form));
                Assert.Equal("subject:plan (1)", Search(form, "Subject:plan"));
                Assert.Equal(new[] { "Project plan" }, Found(form));
                Assert.Equal("-lunch to:bob (2)", Search(form, "to:bob -lunch"));
                Assert.Equal(new[] { "Project plan", "Quarterly report" }, Found(form));
                Assert.Equal("has:attachment (1)", Search(form, "has:attachment"));
                Assert.Equal("after:05.03.2021 before:06.03.2021 (2)", Search(form, "newer:05.03.2021 older:06.03.2021"));

                var tree = form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree;
                tree.SelectedNode = Tree(form)[0].Nodes.Cast<UGTreeNode>().Single(n => n.NodeInfo.Name == "Sent Items");
                Assert.Equal("report (1)", Search(form, "report"));
                Assert.Equal(new[] { "Re: Quarterly report" }, Found(form));

                // A right-click on a folder offers the search in it, which takes that folder as the scope.
                ContextMenuStrip menu = RightClick(form, Tree(form)[0].Nodes.Cast<UGTreeNode>().Single(n => n.NodeInfo.Name == "Inbox"));
                Assert.True(menu.Visible && menu.Items["folderMenuItem"].Available && menu.Items["folderMenuItem"].Enabled);
                menu.Items["folderMenuItem"].PerformClick();
                menu.Close();
                Assert.Equal("report (1)", Search(form, "report"));
                Assert.Equal(new[] { "Quarterly report" }, Found(form));
            }
        }

        /// <summary>
        /// Right-clicks the node in the tree of the file, as the mouse does: the node's click, then the button's release; gives
        /// the tree's node menu.
        /// </summary>
        private static ContextMenuStrip RightClick(DbMainForm form, UGTreeNode node)
        {
            LordaRio.UI.UserControls.UGTreeControl control = form.GetWorkspace((int)ControlOwned.Main).TreeControl;
            System.Drawing.Rectangle bounds = node.Bounds;
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            typeof(TreeView).GetMethod("OnNodeMouseClick", flags).Invoke(control.NodeTree,
                new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, bounds.X + 2, bounds.Y + 2) });
            typeof(Control).GetMethod("OnMouseUp", flags).Invoke(control.NodeTree,
                new object[] { new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 2, bounds.Y + 2, 0) });
            return (ContextMenuStrip)typeof(LordaRio.UI.UserControls.UGTreeControl).GetField("_nodeContextMenu", flags).GetValue(control);
        }

        /// <summary>
        /// The found items are listed in their tab with their preview; the ones checked there are saved.
        /// </summary>
        [Fact]
        public void FoundItemsAreListedPreviewedAndTheCheckedOnesSaved()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pelnerix-search-" + Guid.NewGuid().ToString("N"));
            using (DbMainForm form = Open("sample.edb"))
            {
                Assert.Equal("budget (2)", Search(form, "budget"));
                var tabs = (TabControl)form.Controls.Find("tabWorkspaces", true)[0];
                UGWorkspace workspace = form.GetWorkspace((int)tabs.SelectedTab.Tag);
                var list = workspace.ListControl.ItemList;
                Assert.Equal(new[] { "Budget", "Re: Budget" }, list.ListItems.Select(i => i.item_info.Name));
                list.Items[1].Selected = true;
                DataBrowserTests.Pump(() => workspace.PreviewTab.Views.Any(v => v.Key == "Re: Budget" && v.Value.Contains("Looks fine.")));

                list.Items[1].Checked = true;
                form.Controller.LastSaveFolder = folder;
                // The folder dialog, then the engine's report at the end of the save.
                DataBrowserTests.AnswerDialogs(dialog => dialog.AcceptButton, dialog => dialog.AcceptButton);
                form.Controller.Notify(UGCommand.RunRecover, true);
                DataBrowserTests.Pump(() => File.Exists(Path.Combine(folder, "Bob Brown", "Inbox", "Re_ Budget.eml")) && form.Controller.CurrentState == State.ST_NONE);
                Assert.Equal(new[] { Path.Combine("Bob Brown", "Inbox", "Re_ Budget.eml") },
                    Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)));
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Opening another file, as File > Open does, leaves nothing of the last file's search: no tab, no scope or
        /// query in the box, no tick; the next search runs in the whole new file.
        /// </summary>
        [Fact]
        public void OpeningAnotherFileLeavesNoSearchOrTickOfTheLastOne()
        {
            using (DbMainForm form = Open("sample.edb"))
            {
                var tree = form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree;
                tree.SelectedNode = Tree(form)[0].Nodes[0];
                Assert.Equal("budget (1)", Search(form, "budget"));
                var tabs = (TabControl)form.Controls.Find("tabWorkspaces", true)[0];
                form.GetWorkspace((int)tabs.SelectedTab.Tag).ListControl.ItemList.Items[0].Checked = true;
                Assert.Single(form.Controller.GetCheckedElements());
                // The folder of the found item, ticked in the file's tree, is what the save takes.
                Tree(form)[0].Nodes[0].Expand();
                DataBrowserTests.Pump(() => Tree(form)[0].Nodes[0].Nodes.Cast<UGTreeNode>().Any(n => n.NodeInfo.Name == "Inbox" && n.ItemsCountGot));
                UGTreeNode inbox = Tree(form)[0].Nodes[0].Nodes.Cast<UGTreeNode>().Single(n => n.NodeInfo.Name == "Inbox");
                tree.SetNextState(inbox);
                Assert.Equal(new[] { inbox.NodeInfo.Description.Id }, form.Controller.GetCheckedElements().Select(id => id.Id));

                form.OpenFile(Path.Combine(ProductFixture.Bin, "data", "engine", "sample.pst"));
                DataBrowserTests.Pump(() => Tree(form).Count == 1 && Tree(form)[0].Text == "sample.pst" && Tree(form)[0].Nodes.Count > 0 && form.Controller.FileIndexCompleted);
                Assert.Equal(1, TabCount(form));
                Assert.Equal("", ((RichTextBox)form.Controls.Find("tSearchQuery", true)[0]).Text);
                Assert.Empty(form.Controller.GetCheckedElements());
                Assert.Equal("report (2)", Search(form, "report"));
            }
        }

        private static UGSqlQuerySearchControl SelectTable(DbMainForm form, string name)
        {
            var tree = form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree;
            tree.SelectedNode = Tree(form)[0].Nodes.Cast<UGTreeNode>().Single(n => n.NodeInfo.Name == name);
            return SearchControl(form).SqlQueryControl;
        }

        /// <summary>
        /// The condition of the searched table: red and no Search while it is not whole or names a column the table
        /// doesn't have, the slow-search warning for a column without index.
        /// </summary>
        [Fact]
        public void TheSqlConditionIsCheckedAgainstTheTable()
        {
            using (DbMainForm form = Open("sample.mdf"))
            {
                UGSqlQuerySearchControl query = SelectTable(form, "dbo.Customers");
                var text = (RichTextBox)query.Controls.Find("tbWhere", true)[0];
                query.QueryText = "City = 'Paris";
                Assert.False(query.SearchEnable);
                Assert.Equal(System.Drawing.Color.Red, text.ForeColor);
                query.QueryText = "Country = 'FR'";
                Assert.False(query.SearchEnable);
                query.QueryText = "Id > 1";
                Assert.True(query.SearchEnable && !query.HasWarning);
                Assert.NotEqual(System.Drawing.Color.Red, text.ForeColor);
                query.QueryText = "Id > 1 AND City LIKE 'P%'";
                Assert.True(query.SearchEnable && query.HasWarning);
            }
        }

        /// <summary>
        /// The condition typed in the box opens a tab listing the matching rows; a ticked related table adds the rows
        /// whose foreign key refers to them.
        /// </summary>
        [Fact]
        public void ASqlSearchListsTheMatchingRowsAndTheRelatedOnes()
        {
            using (DbMainForm form = Open("sample.mdf"))
            {
                SelectTable(form, "dbo.Customers");
                ((CheckBox)form.Controller.SqlController.RelatedTablesPanel.Controls.OfType<SqlTableField>().Single().Controls[0]).Checked = true;
                Assert.Equal("dbo.Customers: City = 'Paris' OR Name LIKE 'B%'", Search(form, "City = 'Paris' OR Name LIKE 'B%'", false));
                var tabs = (TabControl)form.Controls.Find("tabWorkspaces", true)[0];
                UGWorkspace workspace = form.GetWorkspace((int)tabs.SelectedTab.Tag);
                var list = workspace.ListControl.ItemList;
                DataBrowserTests.Pump(() => list.Items.Count == 3 && workspace.TreeControl.NodeTree.Nodes.Count == 2);
                Assert.Equal(new[] { "Id", "Name", "City" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                Assert.Equal(new[] { "1", "2", "3" }, list.ListItems.Select(i => i.SubItems[0].Text));

                // The result ticked in the tab's tree: the save takes its rows, as it takes a row ticked in the list.
                var result = (UGTreeNode)workspace.TreeControl.NodeTree.Nodes[0];
                workspace.TreeControl.NodeTree.SetNextState(result);
                Assert.Equal(list.ListItems.Select(i => i.item_info.Description.Id), form.Controller.GetCheckedElements().Select(id => id.Id).OrderBy(id => id));
                workspace.TreeControl.NodeTree.SetNextState(result);

                TreeNode related = workspace.TreeControl.NodeTree.Nodes[1];
                Assert.StartsWith("dbo.Orders: [CustomerId] IN (1, 2, 3)", related.Text);
                workspace.TreeControl.NodeTree.SelectedNode = related;
                DataBrowserTests.Pump(() => list.Items.Count == 2);
                Assert.Equal(new[] { "10", "11" }, list.ListItems.Select(i => i.SubItems[0].Text));
            }
        }

        /// <summary>
        /// A date range must have both ends, in order; otherwise no search starts and the panel tells why.
        /// </summary>
        [Fact]
        public void AReversedOrHalfDateRangeStartsNoSearch()
        {
            using (DbMainForm form = Open("sample.edb"))
            {
                var panel = (NotificationPanel)form.Controls.Find("notificationPanel", true)[0];
                foreach (string query in new[] { "after:10.01.2022 before:01.01.2022", "after:01.01.2022" })
                {
                    SearchControl(form).QueryStringPelnerix = query;
                    SearchControl(form).StartSearch();
                }
                Assert.Equal(1, TabCount(form));
                Assert.Contains(panel.Messages, m => m.Contains("The end of the date range is earlier than its beginning."));
                Assert.Contains(panel.Messages, m => m.Contains("Invalid date range submitted."));
            }
        }
    }
}
