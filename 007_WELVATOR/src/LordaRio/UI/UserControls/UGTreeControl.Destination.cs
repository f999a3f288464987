namespace LordaRio.UI.UserControls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;
    using LordaRio.UI.Controls;
    using WELVATOR;

    public partial class UGTreeControl
    {
        /// <summary>
        /// The destination menu's commands on a live server's node: read its folders again, a new mailbox on its server,
        /// disconnect its server.
        /// </summary>
        private void InitializeInjectionContextMenu()
        {
            refreshToolStripMenuItem.Click += (sender, e) =>
                mPublisher.GetSubLayer(_lastContextMenuNode.NodeInfo.Description.obj_id, ObjectSourceOf(_lastContextMenuNode.NodeInfo));
            newMailboxToolStripMenuItem.Click += (sender, e) => mPublisher.CreateMailboxForm(_lastContextMenuNode.NodeInfo.Description.obj_id);
            disconnectToolStripMenuItem.Click += (sender, e) =>
            {
                var server = _lastContextMenuNode;
                while (server.Parent != null)
                {
                    server = (UGTreeNode)server.Parent;
                }
                mPublisher.Notify(UGCommand.DisconnectEsTreeControlClick, server.NodeInfo.Description.obj_id);
            };
            createFolderToolStripMenuItem.Click += (sender, e) =>
            {
                // The new folder's node is edited under the chosen one; its name creates the folder (EndFolderEdit).
                _selectedNodeBeforeEdit = _lastContextMenuNode;
                CreateFolderFromTree = true;
                string name = ProductManager.ReadResource("App/Strings/UGTreeControl/NewFolderText");
                var node = new UGTreeNode(name, new NodeInfo { Name = name, ObjectSource = _selectedNodeBeforeEdit.NodeInfo.ObjectSource });
                _selectedNodeBeforeEdit.Nodes.Add(node);
                _selectedNodeBeforeEdit.Expand();
                EditLabel(node);
            };
            renameFolderToolStripMenuItem.Click += (sender, e) =>
            {
                _selectedNodeBeforeEdit = _lastContextMenuNode;
                EditLabel(_lastContextMenuNode);
            };
            deleteFolderToolStripMenuItem.Click += (sender, e) => DeleteFolder(_lastContextMenuNode);
        }

        #region Folders of a live mailbox

        private void EditLabel(UGTreeNode node)
        {
            _nodeTextBeforeEditing = node.Text;
            _renameNode = true;
            node.BeginEdit();
        }

        /// <summary>
        /// The label typed for a new folder creates it in the live mailbox (the injector's folder then comes into the tree
        /// in place of the edited node); for a folder, renames it there. Escape, an empty or an unchanged name keep things
        /// as they were.
        /// </summary>
        private void EndFolderEdit(UGTreeNode node, NodeLabelEditEventArgs e)
        {
            string name = e.Label == null ? null : e.Label.Trim();
            bool create = CreateFolderFromTree;
            CreateFolderFromTree = false;
            _getSubLayerAfterEdit = create;
            e.CancelEdit = create || string.IsNullOrEmpty(name) || name == _nodeTextBeforeEditing;
            if (create)
            {
                BeginInvoke((MethodInvoker)node.Remove);
            }
            if (string.IsNullOrEmpty(name) || name == _nodeTextBeforeEditing && !create)
            {
                return;
            }
            ObjId chosen = _selectedNodeBeforeEdit.NodeInfo.Description.obj_id;
            try
            {
                if (create)
                {
                    mPublisher.GetInjector(_selectedNodeBeforeEdit.NodeInfo.ObjectSource)
                        .CreateFolderOriginal(chosen, new XElement("Item", new XElement("ItemPath", name)).ToString());
                }
                else
                {
                    mPublisher.GetInjector(node.NodeInfo.ObjectSource).RenameFolder(chosen, name);
                    node.NodeInfo.Name = name;
                }
            }
            catch (Exception ex)
            {
                e.CancelEdit = true;
                Log(LogType.Exception, "EndFolderEdit Error: " + ex.Message + " " + ex.StackTrace);
                mPublisher.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error,
                    string.Format(ProductManager.ReadResource("App/Strings/ESStrings/EditFolderError"), name, ex.Message)));
            }
            if (_getSubLayerAfterEdit)
            {
                // A folder of that name that was there already is shown too.
                mPublisher.GetSubLayer(chosen, ObjectSourceOf(_selectedNodeBeforeEdit.NodeInfo));
            }
        }

        /// <summary>
        /// Deletes the folder from the live mailbox and its node from the tree, after asking when Show Remove Folder
        /// Warning is on.
        /// </summary>
        private void DeleteFolder(UGTreeNode node)
        {
            if (mPublisher.ShowRemoveFolderWarning &&
                mPublisher.ShowYesNoDialog(string.Format(ProductManager.ReadResource("App/Strings/ESStrings/RemoveFolderQuestion"), node.Text),
                    ProductManager.ProductName, ParentForm.Icon, SystemIcons.Question, ParentForm) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                mPublisher.GetInjector(node.NodeInfo.ObjectSource).RemoveFolder(node.NodeInfo.Description.obj_id);
                node.Remove();
            }
            catch (Exception ex)
            {
                Log(LogType.Exception, "DeleteFolder Error: " + ex.Message + " " + ex.StackTrace);
                mPublisher.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error,
                    string.Format(ProductManager.ReadResource("App/Strings/ESStrings/EditFolderError"), node.Text, ex.Message)));
            }
        }

        #endregion

        /// <summary>
        /// The source a node is read from: the live server (Exchange or SQL Server) of a destination's node, else the
        /// opened file (its search tabs too).
        /// </summary>
        private ObjectSourcesTypes ObjectSourceOf(NodeInfo node)
        {
            return ControlOwned == ControlOwned.Destination ? node.ObjectSource : ObjectSourcesTypes.Main;
        }
    }
}
