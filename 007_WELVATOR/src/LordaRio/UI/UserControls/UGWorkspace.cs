using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using WELVATOR;
using WELVATOR.UserControls;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// One tab of the main window: the tree of a file, a live server or a search result, the item list of the chosen
    /// folder and the preview of the chosen item. Its controls carry the workspace's ControlOwned.
    /// </summary>
    public class UGWorkspace : UserControl
    {
        #region Fields

        private readonly SplitContainer _splitTree = new SplitContainer();
        private readonly SplitContainer _splitList = new SplitContainer();

        #endregion

        public UGWorkspace(ControlOwned controlOwned)
        {
            ControlOwned = controlOwned;
            TreeControl = new UGTreeControl { ControlOwned = controlOwned, CanDrop = controlOwned == ControlOwned.Destination };
            ListControl = new UGListControl { ControlOwned = controlOwned };
            PreviewTab = new UGPreviewTab { ControlOwned = controlOwned };

            _splitTree.Dock = DockStyle.Fill;
            _splitTree.SplitterDistance = 260;
            _splitTree.Panel1.Controls.Add(TreeControl);
            _splitList.Dock = DockStyle.Fill;
            _splitList.Orientation = Orientation.Horizontal;
            _splitList.Panel1.Controls.Add(ListControl);
            _splitList.Panel2.Controls.Add(PreviewTab);
            _splitTree.Panel2.Controls.Add(_splitList);
            Controls.Add(_splitTree);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// The tree takes a third of the width and the list half of the height, once the workspace has its size.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            _splitTree.SplitterDistance = Width / 3;
            _splitList.SplitterDistance = Height / 2;
        }

        #region Properties

        public ControlOwned ControlOwned { get; private set; }

        public UGTreeControl TreeControl { get; private set; }

        public UGListControl ListControl { get; private set; }

        public UGPreviewTab PreviewTab { get; private set; }

        /// <summary>
        /// The query of a search tab (null for the file's own tab).
        /// </summary>
        public FindQuery SearchQuery { get; set; }

        /// <summary>
        /// A keyword search tab lists its found items without a tree.
        /// </summary>
        public bool TreeVisible
        {
            get { return !_splitTree.Panel1Collapsed; }
            set { _splitTree.Panel1Collapsed = !value; }
        }

        #endregion

        /// <summary>
        /// Puts the workspace's controls on the controller's bus.
        /// </summary>
        public void SetController(UGController controller)
        {
            controller.AddContainer(TreeControl);
            controller.AddContainer(ListControl);
            controller.AddContainer(PreviewTab);
        }

        /// <summary>
        /// Takes the workspace's controls off the bus, for a tab that closes.
        /// </summary>
        public void RemoveController(UGController controller)
        {
            controller.RemoveContainer(TreeControl);
            controller.RemoveContainer(ListControl);
            controller.RemoveContainer(PreviewTab);
        }
    }
}
