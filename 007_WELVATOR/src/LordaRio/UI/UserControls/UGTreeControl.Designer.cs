namespace LordaRio.UI.UserControls
{
    using System.Drawing;
    using System.Windows.Forms;
    using LordaRio.UI.Controls;

    partial class UGTreeControl
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            NodeTree = new UGTree();
            CheckBoxStateList = new ImageList(components);
            ProcessImagelist = new ImageList(components);
            InjectionContextMenu = new ContextMenuStrip(components);
            createFolderToolStripMenuItem = new ToolStripMenuItem();
            renameFolderToolStripMenuItem = new ToolStripMenuItem();
            deleteFolderToolStripMenuItem = new ToolStripMenuItem();
            refreshToolStripMenuItem = new ToolStripMenuItem();
            disconnectToolStripMenuItem = new ToolStripMenuItem();
            newMailboxToolStripMenuItem = new ToolStripMenuItem();
            drSqlContextMenu = new ContextMenuStrip(components);
            drSqlShowScriptToolStripMenuItem = new ToolStripMenuItem();
            InjectionContextMenu.SuspendLayout();
            drSqlContextMenu.SuspendLayout();
            SuspendLayout();
            //
            // NodeTree
            //
            NodeTree.Dock = DockStyle.Fill;
            NodeTree.BorderStyle = BorderStyle.None;
            NodeTree.HideSelection = false;
            NodeTree.LabelEdit = true;
            NodeTree.ImageList = ProcessImagelist;
            NodeTree.StateImageList = CheckBoxStateList;
            NodeTree.Name = "NodeTree";
            NodeTree.TabIndex = 0;
            //
            // CheckBoxStateList, ProcessImagelist: the state images and the two status images the tree starts with
            //
            CheckBoxStateList.ColorDepth = ColorDepth.Depth32Bit;
            CheckBoxStateList.ImageSize = new Size(16, 16);
            ProcessImagelist.ColorDepth = ColorDepth.Depth32Bit;
            ProcessImagelist.ImageSize = new Size(16, 16);
            //
            // InjectionContextMenu
            //
            InjectionContextMenu.Items.AddRange(new ToolStripItem[]
            {
                createFolderToolStripMenuItem, renameFolderToolStripMenuItem, deleteFolderToolStripMenuItem,
                refreshToolStripMenuItem, disconnectToolStripMenuItem, newMailboxToolStripMenuItem
            });
            InjectionContextMenu.Name = "InjectionContextMenu";
            createFolderToolStripMenuItem.Name = "createFolderToolStripMenuItem";
            renameFolderToolStripMenuItem.Name = "renameFolderToolStripMenuItem";
            deleteFolderToolStripMenuItem.Name = "deleteFolderToolStripMenuItem";
            refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            newMailboxToolStripMenuItem.Name = "newMailboxToolStripMenuItem";
            //
            // drSqlContextMenu
            //
            drSqlContextMenu.Items.AddRange(new ToolStripItem[] { drSqlShowScriptToolStripMenuItem });
            drSqlContextMenu.Name = "drSqlContextMenu";
            drSqlShowScriptToolStripMenuItem.Name = "drSqlShowScriptToolStripMenuItem";
            //
            // UGTreeControl
            //
            Controls.Add(NodeTree);
            Name = "UGTreeControl";
            Size = new Size(250, 400);
            InjectionContextMenu.ResumeLayout(false);
            drSqlContextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
