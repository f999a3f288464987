namespace LordaRio.UI.UserControls
{
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using WELVATOR;

    public partial class UGTreeControl
    {
        /// <summary>
        /// The destination menu's commands on a live server's node: read its folders again, disconnect its server.
        /// </summary>
        private void InitializeInjectionContextMenu()
        {
            refreshToolStripMenuItem.Click += (sender, e) =>
                mPublisher.GetSubLayer(_lastContextMenuNode.NodeInfo.Description.obj_id, ObjectSourceOf(_lastContextMenuNode.NodeInfo));
            disconnectToolStripMenuItem.Click += (sender, e) =>
            {
                var server = _lastContextMenuNode;
                while (server.Parent != null)
                {
                    server = (LordaRio.UI.Controls.UGTreeNode)server.Parent;
                }
                mPublisher.Notify(UGCommand.DisconnectEsTreeControlClick, server.NodeInfo.Description.obj_id);
            };
        }

        /// <summary>
        /// The source a node is read from: the opened file, or the live server (Exchange or SQL Server) it comes from.
        /// </summary>
        private ObjectSourcesTypes ObjectSourceOf(NodeInfo node)
        {
            return ControlOwned == ControlOwned.Destination ? node.ObjectSource : ObjectSourcesTypes.Main;
        }
    }
}
