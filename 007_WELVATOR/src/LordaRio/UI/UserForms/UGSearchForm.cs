using System;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.DataTypes;
using LordaRio.UI.UserControls;
using WELVATOR;
using WELVATOR.UserControls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// The advanced search form: it opens under the search box with the search fields, and closes when a search
    /// starts, on Escape, or when the focus leaves it for another window than the box. On the bus it also carries the
    /// folders chosen in the tree to the box's scope, turns the box on while a file is open and has the opened file
    /// indexed.
    /// </summary>
    public class UGSearchForm : Form, IContainer
    {
        #region Fields

        private readonly UGController _controller;
        private readonly UGComboBox _searchBox;
        private readonly UGSearchControl _keywordSearch;

        #endregion

        public UGSearchForm(UGController controller, UGComboBox searchBox)
        {
            _controller = controller;
            _searchBox = searchBox;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            _keywordSearch = (UGSearchControl)searchBox.Query(UGCommand.GetSearchControl, null);
            _keywordSearch.Dock = DockStyle.Fill;
            _keywordSearch.SearchForm = this;
            Controls.Add(_keywordSearch);
            ClientSize = new Size(370, 300);
            // The search control invokes on its window from the search thread, so its window exists from the start.
            IntPtr handle = _keywordSearch.Handle;
            KeyDown += UGSearchForm_KeyDown;
            Deactivate += UGSearchForm_Deactivate;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        #region Bus

        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            switch (command)
            {
                case UGCommand.ShowAdvancedSearch:
                    var props = (AdvancedSearchShowProps)obj;
                    InvokeIfRequired(() => ShowForm(props));
                    break;
                case UGCommand.HideAdvancedSearch:
                    InvokeIfRequired(HideForm);
                    break;
                case UGCommand.SetSelectedNodes:
                    var nodes = ((SetSelectedNodesParams)obj).Nodes;
                    _controller.Notify(UGCommand.SetScopeText, nodes);
                    string names = UGSearchControl.GetSelectedNodesNames(nodes, true, UGController.IsEdbOpened, null);
                    _controller.Notify(UGCommand.SetSearchInText, names.TrimEnd(' ', ';'));
                    break;
                case UGCommand.CurrentDllChanged:
                    InvokeIfRequired(_searchBox.OnCurrentDllChanged);
                    break;
                case UGCommand.FocusSearchScope:
                    InvokeIfRequired(() => _searchBox.FocusQuery());
                    break;
                case UGCommand.DspchNotifyGot:
                    var code = ((Notify)obj).Code;
                    if (code == NotifyCode.NTFY_INIT_INFO || code == NotifyCode.NTFY_STARTED || code == NotifyCode.NTFY_CLEAR_FILE_INFO)
                    {
                        _controller.Notify(UGCommand.EnableSearch, code == NotifyCode.NTFY_INIT_INFO);
                    }
                    if (code == NotifyCode.NTFY_INIT_INFO)
                    {
                        _controller.StartIndexing();
                    }
                    break;
            }
        }

        public object Query(UGCommand command, object obj, string toElement = "")
        {
            return command == UGCommand.GetPreventCloseSearchFlag ? (object)UGCommonSearchControl.PreventCloseOnLoseFocus : null;
        }

        #endregion

        #region Showing

        private void ShowForm(AdvancedSearchShowProps props)
        {
            Location = props.Location;
            if (props.Size.Width > 0 && props.Size.Height > 0)
            {
                Size = props.Size;
            }
            if (!Visible)
            {
                _controller.Notify(UGCommand.SaveFocusedControlBeforeShowSearch);
                Show(_controller.MainForm);
            }
            if (props.TakeFocus)
            {
                Activate();
            }
            else
            {
                // Typing goes on in the search box.
                _controller.MainForm.Activate();
                _searchBox.FocusQuery();
            }
        }

        private void HideForm()
        {
            if (Visible)
            {
                Hide();
                UGCommonSearchControl.PreventCloseOnLoseFocus = false;
                _controller.Notify(UGCommand.SearchFormClosed);
            }
        }

        private void UGSearchForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                HideForm();
            }
        }

        /// <summary>
        /// The form stays while the focus is back in the search box.
        /// </summary>
        private void UGSearchForm_Deactivate(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (!_searchBox.ContainsFocus)
                {
                    HideForm();
                }
            }));
        }

        private void InvokeIfRequired(MethodInvoker method)
        {
            if (InvokeRequired)
            {
                Invoke(method);
            }
            else
            {
                method();
            }
        }

        #endregion
    }
}
