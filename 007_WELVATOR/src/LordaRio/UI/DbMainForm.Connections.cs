using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    /// <summary>
    /// The connections to live servers: their menus, the destination tab beside the workspaces, the export into the
    /// original mailboxes and of an MDF's tables into SQL Server.
    /// </summary>
    public partial class DbMainForm
    {
        #region Fields

        private const int MaxSavedConnections = 10;

        private readonly ToolStripMenuItem mStandardExport = new ToolStripMenuItem();
        private readonly ToolStripMenuItem mSqlExport = new ToolStripMenuItem();
        private readonly ToolStripSeparator sepDisconnect = new ToolStripSeparator();
        private SplitContainer _destinationSplit;
        private StandardInjectionForm _standardInjectionForm;

        #endregion

        /// <summary>
        /// The click handlers of the connection menus, and the export into the original mailboxes under them.
        /// </summary>
        private void InitializeConnections()
        {
            mAttachToEs.Click += (sender, e) => _controller.InitEs();
            mAttachToO365.Click += (sender, e) => _controller.InitO365();
            // Office 365 is an Exchange server: its item comes and goes with the Exchange one (SetLiveServerMode).
            mAttachToEs.AvailableChanged += (sender, e) => mAttachToO365.Available = mAttachToEs.Available;
            mStandardExport.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/StandardExport");
            mStandardExport.Click += (sender, e) => _controller.Notify(UGCommand.ShowStandardInjectionForm);
            mAttachToSqlServer.Click += (sender, e) => _controller.InitSql();
            mCreateMailbox.Click += (sender, e) => _controller.CreateMailboxForm();
            mSqlExport.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/SqlExport");
            mSqlExport.Click += (sender, e) => ExportCheckedTables();
            mAllowConnections.DropDownItems.AddRange(new ToolStripItem[] { mStandardExport, mSqlExport });
            mAllowConnections.DropDownOpening += (sender, e) =>
            {
                bool idle = _controller.Client.IsConnected && _controller.CurrentState == State.ST_NONE && UGController.IsDestinationOpened;
                mStandardExport.Enabled = idle && UGController.IsEdbOpened;
                mSqlExport.Enabled = idle && UGController.IsDrsqlOpened;
            };
            sepDisconnect.Available = false;
            mNewConnection.DropDownItems.Add(sepDisconnect);
        }

        #region Destination

        /// <summary>
        /// The destination tab beside the workspaces, made at the first connection, so that the source can be dragged onto it.
        /// </summary>
        private void EnableDestinationTab()
        {
            InvokeIfRequired(() =>
            {
                if (_destinationSplit == null)
                {
                    _destinationSplit = new SplitContainer { Dock = DockStyle.Fill };
                    splitMessages.Panel1.Controls.Remove(tabWorkspaces);
                    _destinationSplit.Panel1.Controls.Add(tabWorkspaces);
                    splitMessages.Panel1.Controls.Add(_destinationSplit);
                    AddWorkspace(ControlOwned.Destination, ProductManager.ReadResource("App/Strings/DbMainForm/DestinationTab"));
                    TabPage page = GetTabPageByControlOwned((int)ControlOwned.Destination);
                    tabWorkspaces.TabPages.Remove(page);
                    var tabs = new TabControl { Dock = DockStyle.Fill };
                    tabs.TabPages.Add(page);
                    _destinationSplit.Panel2.Controls.Add(tabs);
                    _destinationSplit.SplitterDistance = _destinationSplit.Width / 2;
                }
                ShowDestinationDialog();
            });
        }

        private void ShowDestinationDialog()
        {
            InvokeIfRequired(() =>
            {
                if (_destinationSplit != null)
                {
                    _destinationSplit.Panel2Collapsed = false;
                }
            });
        }

        /// <summary>
        /// A connection made: its disconnect item, and its place among the saved connections.
        /// </summary>
        private void OnConnectedNotify(ConnectInfo info)
        {
            if (info.ServerNode == null)
            {
                return;
            }
            InvokeIfRequired(() =>
            {
                var item = new ToolStripMenuItem(string.Format(ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Disconnect"), info.muneItemText)) { Tag = info };
                item.Click += (sender, e) => DisconnectConnection((ConnectInfo)((ToolStripItem)sender).Tag);
                mNewConnection.DropDownItems.Add(item);
                _disconnectItemsList.Add(item);
                sepDisconnect.Available = true;
                LoadConnectionInfo(info);
            });
        }

        /// <summary>
        /// Keeps the connection (with its password, encrypted) in the user settings, and the recent connections menus with it.
        /// </summary>
        private void LoadConnectionInfo(ConnectInfo info)
        {
            XmlManager.SaveConnection(info.muneItemText, info.Host, MaxSavedConnections, info.InjectionType, info.Username,
                info.Password, info.Mailbox, string.Empty, !string.IsNullOrEmpty(info.Mailbox));
            InvokeIfRequired(ReloadConnectionMenus);
        }

        private void RemoveSavedConnections(ConnectInfo info)
        {
            XmlManager.RemoveConnection(info.muneItemText);
            InvokeIfRequired(ReloadConnectionMenus);
        }

        /// <summary>
        /// Closes the connection: its server leaves the destination tree and its disconnect item the menu.
        /// </summary>
        private void DisconnectConnection(ConnectInfo info)
        {
            _controller.Disconnect(info);
            InvokeIfRequired(() =>
            {
                foreach (ToolStripMenuItem item in _disconnectItemsList.Where(i => ((ConnectInfo)i.Tag).ServerNode == info.ServerNode).ToList())
                {
                    mNewConnection.DropDownItems.Remove(item);
                    _disconnectItemsList.Remove(item);
                }
                sepDisconnect.Available = _disconnectItemsList.Count > 0;
                UGTree tree = GetWorkspace((int)ControlOwned.Destination).TreeControl.NodeTree;
                UGTreeNode server = tree.FindNode(info.ServerNode, tree.Nodes, false);
                if (server != null)
                {
                    tree.Nodes.Remove(server);
                    tree.TreeRootIdList.Remove(info.ServerNode.Id);
                }
                _destinationSplit.Panel2Collapsed = !UGController.IsDestinationOpened;
                ReloadConnectionMenus();
            });
        }

        /// <summary>
        /// The recent connections menus filled anew from the user settings: SetLiveServerMode reads them only with both
        /// kinds of server, and Mono then shows a menu once open empty, so in that mode the sub-menus are filled in place.
        /// </summary>
        private void ReloadConnectionMenus()
        {
            ClearConnectionMenu(mRecentEs, false);
            ClearConnectionMenu(mRecentSql, false);
            LoadConnections();
            if (_controller.LiveServerMode == LiveServerMode.All)
            {
                CheckSeparatorVisibility();
            }
            else
            {
                SetLiveServerMode(_controller.LiveServerMode);
            }
        }

        #endregion

        #region Export into the original mailboxes

        /// <summary>
        /// The dialog of the export of the checked mailboxes into their original mailboxes: it looks for each by its GUID on
        /// the host; Export starts the run.
        /// </summary>
        private void ShowStandardInjectionForm()
        {
            InvokeIfRequired(() =>
            {
                using (_standardInjectionForm = new StandardInjectionForm(_controller, Icon))
                {
                    _standardInjectionForm.hostText.Text = _controller.GetExchangeHost();
                    _standardInjectionForm.Shown += (sender, e) => RequestMailboxes();
                    if (_standardInjectionForm.ShowDialog(this) == DialogResult.OK)
                    {
                        List<StandardInjectionStruct> found = _standardInjectionForm.FoundMailboxes;
                        string host = _standardInjectionForm.hostText.Text;
                        new Thread(() => _controller.StartStandardExport(found, host)) { Name = "StandardExport" }.Start();
                    }
                }
                _standardInjectionForm = null;
            });
        }

        /// <summary>
        /// Asks the engine for the XML (with the GUID) of each checked mailbox of the source; AddMailboxInfo gets it.
        /// </summary>
        private void RequestMailboxes()
        {
            UGTreeNode root = GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree.GetRootNode();
            List<UGTreeNode> mailboxes = root == null ? new List<UGTreeNode>()
                : root.Nodes.OfType<UGTreeNode>().Where(n => n.StateImageIndex == (int)CheckState.Checked || n.StateImageIndex == (int)CheckState.Indeterminate).ToList();
            _standardInjectionForm.RequestedMailboxes = mailboxes.Count;
            if (mailboxes.Count == 0)
            {
                _standardInjectionForm.EnableForm();
            }
            // Every mailbox is listed before the first is asked for: an answer holds this lock while it waits for this thread.
            lock (_controller.RequestMailboxes)
            {
                _controller.RequestMailboxes.AddRange(mailboxes);
            }
            foreach (UGTreeNode mailbox in mailboxes)
            {
                _controller.Client.GetItemXmlData(mailbox.NodeInfo.Description.obj_id);
            }
        }

        /// <summary>
        /// The checked tables of the opened MDF go into the database or schema chosen in the destination tree.
        /// </summary>
        private void ExportCheckedTables()
        {
            var destination = GetWorkspace((int)ControlOwned.Destination).TreeControl.NodeTree.SelectedNode as UGTreeNode;
            UGTreeNode root = GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree.GetRootNode();
            List<NodeInfo> tables = root == null ? new List<NodeInfo>()
                : root.Nodes.OfType<UGTreeNode>().Where(n => n.StateImageIndex == (int)CheckState.Checked).Select(n => n.NodeInfo).ToList();
            if (destination == null || destination.NodeInfo.ObjectSource != ObjectSourcesTypes.DrSqlSearch || tables.Count == 0)
            {
                _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Warning,
                    ProductManager.ReadResource("App/Strings/SqlStrings/ChooseTablesAndDestination")));
                return;
            }
            // The export keeps the demo limit, as the drop export does.
            if (_controller.CheckDemoLimitations())
            {
                return;
            }
            _controller.SqlInjectionController.StartInjection(tables, destination.NodeInfo.Description.obj_id);
        }

        private void AddMailboxInfo(UGTreeNode mailbox, string xml)
        {
            StandardInjectionForm form = _standardInjectionForm;
            if (form != null)
            {
                form.AddMailbox(mailbox, xml);
            }
        }

        #endregion
    }
}
