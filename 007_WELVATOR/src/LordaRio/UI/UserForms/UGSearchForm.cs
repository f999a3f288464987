/*
 * Hosts the search box's own search control and a SQL condition panel in a borderless owned window
 * driven by bus commands. ShowForm chooses the panel by UGController.IsDrsqlOpened, sizes and
 * places the form and decides where the focus goes. HideForm is the single way to close: it resets
 * the keep-open flag and reports the close. It is reached from Escape, from Deactivate, and from
 * an application-wide mouse message filter registered in the constructor. The SQL controller's
 * FieldsChanged event rebuilds the related tables list, whose height ShowForm then uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.DataTypes;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserControls.SearchEngine;
using WELVATOR;
using WELVATOR.UserControls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// The advanced search form: it opens under the search box with the search fields (for an MDF the SQL condition of
    /// the searched table and the tables related to it), and closes when a search starts, on Escape, or when the focus
    /// leaves it for another window than the box. On the bus it also carries the
    /// folders chosen in the tree to the box's scope, turns the box on while a file is open and has the opened file
    /// indexed.
    /// </summary>
    public class UGSearchForm : Form, IContainer, IMessageFilter
    {
        #region Fields

        private readonly UGController _controller;
        private readonly UGComboBox _searchBox;
        private readonly UGSearchControl _keywordSearch;
        private readonly Panel _sqlPanel = new Panel { Dock = DockStyle.Fill, Visible = false };
        private readonly UGSqlQuerySearchControl _sqlSearch = new UGSqlQuerySearchControl();
        private readonly Label _relatedLabel = new Label { Dock = DockStyle.Bottom, Height = 20, Padding = new Padding(8, 4, 0, 0) };
        private readonly SqlTableFieldsPanel _relatedTables = new SqlTableFieldsPanel { Dock = DockStyle.Bottom, Padding = new Padding(8, 0, 0, 0) };
        /// <summary>
        /// Number of related tables from the last FieldsChanged; ShowForm makes room for them only
        /// when it is above zero.
        /// </summary>
        private int _relatedCount;

        #endregion

        public UGSearchForm(UGController controller, UGComboBox searchBox)
        {
            _controller = controller;
            _searchBox = searchBox;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            // The keyword search control is taken from the search box and hosted here, and
            // SearchForm points it back at this form.
            _keywordSearch = (UGSearchControl)searchBox.Query(UGCommand.GetSearchControl, null);
            _keywordSearch.Dock = DockStyle.Fill;
            _keywordSearch.SearchForm = this;
            Controls.Add(_keywordSearch);
            _relatedLabel.Text = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/RelatedTables");
            _sqlPanel.Controls.Add(_relatedLabel);
            _sqlPanel.Controls.Add(_relatedTables);
            _sqlPanel.Controls.Add(_sqlSearch);
            _sqlSearch.BringToFront();
            Controls.Add(_sqlPanel);
            // The SQL control gets the controller as its publisher before its delegates are set
            // up.
            _sqlSearch.Notification(UGCommand.SetPublisher, controller);
            _sqlSearch.InitDelegates();
            _keywordSearch.SqlQueryControl = _sqlSearch;
            controller.SqlController.RelatedTablesPanel = _relatedTables;
            controller.SqlController.FieldsChanged += SqlController_FieldsChanged;
            ClientSize = new Size(370, 300);
            // The search control invokes on its window from the search thread, so its window exists from the start.
            IntPtr handle = _keywordSearch.Handle;
            KeyDown += UGSearchForm_KeyDown;
            Deactivate += UGSearchForm_Deactivate;
            // From here the filter sees every message of the application thread; PreFilterMessage
            // always returns false, so it only watches.
            Application.AddMessageFilter(this);
        }

        protected override bool ShowWithoutActivation
        {
            // Show does not take the focus from the search box; ShowForm calls Activate itself
            // when the form should have it.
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
                    if (UGController.IsDrsqlOpened && nodes.Count > 0)
                    {
                        // While IsDrsqlOpened, the first chosen node becomes the searched table if
                        // it is a table; otherwise no table is searched.
                        _controller.SqlController.SearchNode = UGTree.NodeIsTable(nodes[0]) ? nodes[0].NodeInfo : null;
                    }
                    _controller.Notify(UGCommand.SetScopeText, nodes);
                    string names = UGSearchControl.GetSelectedNodesNames(nodes, true, UGController.IsEdbOpened, null);
                    // Trailing spaces and semicolons are cut, for example "Inbox; Sent; " becomes
                    // "Inbox; Sent".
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
                        // Search is enabled on NTFY_INIT_INFO and disabled on NTFY_STARTED and
                        // NTFY_CLEAR_FILE_INFO; indexing starts only with NTFY_INIT_INFO.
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
            // Only GetPreventCloseSearchFlag is answered, with the shared flag boxed; every other
            // query returns null.
            return command == UGCommand.GetPreventCloseSearchFlag ? (object)UGCommonSearchControl.PreventCloseOnLoseFocus : null;
        }

        #endregion

        #region Showing

        private void ShowForm(AdvancedSearchShowProps props)
        {
            bool sql = UGController.IsDrsqlOpened;
            _keywordSearch.Visible = !sql;
            _sqlPanel.Visible = sql;
            // Example: with 6 related tables and a field height of 20, FieldsChanged set the list
            // to 4 * 20 + 2 = 82, so the form becomes 440 by 320 + 20 + 82 = 422. With no related
            // tables it is 440 by 320.
            ClientSize = sql ? new Size(440, 320 + (_relatedCount > 0 ? _relatedLabel.Height + _relatedTables.Height : 0)) : new Size(370, 300);
            Location = props.Location;
            // A size from props overrides the computed one only when both of its sides are
            // positive.
            if (props.Size.Width > 0 && props.Size.Height > 0)
            {
                Size = props.Size;
            }
            if (!Visible)
            {
                // The focused control is saved only on the first show, before Show changes what is
                // active.
                _controller.Notify(UGCommand.SaveFocusedControlBeforeShowSearch);
                Show(_controller.MainForm);
            }
            // The form takes the focus when asked to, or while IsDrsqlOpened with a SQL search
            // mode other than Simplified.
            if (props.TakeFocus || (sql && UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Simplified))
            {
                // The condition is typed in the form.
                Activate();
                _sqlSearch.FocusControl();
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
                // Every close leaves the keep-open flag false, so the next show starts without it.
                UGCommonSearchControl.PreventCloseOnLoseFocus = false;
                _controller.Notify(UGCommand.SearchFormClosed);
            }
        }

        /// <summary>
        /// Another table is searched: its name above the condition, and the tables related to it.
        /// </summary>
        private void SqlController_FieldsChanged(object sender, EventArgs e)
        {
            InvokeIfRequired(() =>
            {
                NodeInfo table = _controller.SqlController.SearchNode;
                if (table != null)
                {
                    _sqlSearch.InitSqlText(table);
                }
                _sqlSearch.ClearIfNodeChanged();
                var related = new List<object>();
                // Foreign keys are grouped by TableId, so each related table becomes one entry.
                // Each key of that table adds a one-pair list linking its column to the searched
                // table's RefColumn.
                foreach (IGrouping<ulong, SqlSearchController.ForeignKey> keys in _controller.SqlController.GetForeignKeys().GroupBy(k => k.TableId))
                {
                    var tableId = new SqlTableFieldsPanel.TableId(keys.Key, keys.First().TableName);
                    tableId.FieldsNames.AddRange(keys.Select(k => new List<SqlSearchController.RefKeyField>
                    {
                        new SqlSearchController.RefKeyField { Column = k.Column, RefTable = table.Name, RefColumn = k.RefColumn }
                    }));
                    related.Add(tableId);
                }
                _relatedTables.LoadFields(related, null, null, null);
                // At most four rows are shown. Example: 2 related tables with a field height of 20
                // give 2 * 20 + 2 = 42.
                _relatedTables.Height = Math.Min(related.Count, 4) * _relatedTables.GetFieldHeight() + 2;
                _relatedCount = related.Count;
                _relatedLabel.Visible = _relatedTables.Visible = related.Count > 0;
            });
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
            // The check is posted with BeginInvoke so it runs after the focus has moved; if the
            // focus is now in the search box, the form stays.
            BeginInvoke((MethodInvoker)(() =>
            {
                if (!_searchBox.ContainsFocus)
                {
                    HideForm();
                }
            }));
        }

        /// <summary>
        /// A click outside the form, its suggestion lists and the search box closes the form too: the system may not
        /// tell the form that it has lost the focus.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_LBUTTONDOWN = 0x201;
            const int WM_RBUTTONDOWN = 0x204;
            // FromHandle returns null for windows that are not .NET controls, so clicks there
            // never close the form.
            Control target = Visible && (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN) ? FromHandle(m.HWnd) : null;
            if (target != null && target.FindForm() != this && !(target.FindForm() is TinyPG.Controls.AutoComplete) &&
                target != _searchBox && !_searchBox.Contains(target))
            {
                HideForm();
            }
            // Returning false lets the click reach its target as usual.
            return false;
        }

        /// <summary>
        /// Runs the method on the form's thread, waiting for it when called from another thread.
        /// </summary>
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
