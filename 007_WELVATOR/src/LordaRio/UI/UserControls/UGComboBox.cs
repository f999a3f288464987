/*
 * Implements a search bar made of a read-only scope label, a single-line query box, a start/cancel
 * button and a mode toggle, all backed by a UGSearchControl that the bar creates and owns.
 * Notification handles the commands this bar reacts to and then always forwards the same command
 * to SearchControl, while Query answers a few questions itself and delegates the rest. What
 * happens on each edit depends on UGController.IsDrsqlOpened: in one mode the text is pushed to
 * SearchControl and the scope label is rebuilt, and in the other it is validated and colored.
 * Flags are set around programmatic updates so the TextChanged and notification events those
 * updates raise are not echoed back. The autocomplete helper is only built once the publisher
 * raises Initted, so the handlers that use _keywordComplete expect that to have happened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using System.Drawing;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using System.Text.RegularExpressions;
using TinyPG.Controls;
using WELVATOR;
using Control = System.Windows.Forms.Control;
using UGSearchControl = WELVATOR.UserControls.UGSearchControl;

namespace LordaRio.UI.UserControls
{
    public partial class UGComboBox : UGContainer
    {
        private const int ErrorMessagesDelay = 2000; // 2 seconds

        /// <summary>
        /// Shared by this control and every descendant through AttachEventHandlers, so it reflects
        /// the pointer being anywhere over the composite control; reported by Query for
        /// GetComboBoxContainsMouse.
        /// </summary>
        private bool _containsMouse;
        /// <summary>
        /// Result of IsEntireFileSelected for the latest selection; when true the scope shows the
        /// entire file or entire db text instead of a path.
        /// </summary>
        private bool _entireDb;
        /// <summary>
        /// Built as SqlAutoComplete when IsDrsqlOpened was true at creation, otherwise as plain
        /// AutoComplete; the casts to SqlAutoComplete elsewhere rely on the mode not having changed
        /// since then.
        /// </summary>
        private AutoComplete _keywordComplete;
        /// <summary>
        /// Set by SetPreventShowSearchFlag; while true, ShowAdvancedSearch returns without opening
        /// the form.
        /// </summary>
        private bool _preventShowSearch;
        /// <summary>
        /// Names of the selected nodes; when it is null or empty, UpdateScope shows the "select
        /// folders/mailboxes" prompt instead of a scope.
        /// </summary>
        private string _searchInPath = "";
        /// <summary>
        /// First selected node in the IsDrsqlOpened mode; while it is null the parameterless
        /// SetMsrScopeText does nothing. It is cleared on open, reopen, clear and on a cancelled
        /// async operation.
        /// </summary>
        private UGTreeNode _sqlSearchNode;
        /// <summary>
        /// True only while SearchFormTextChanged writes into the box, so
        /// tSearchQuery_SqlTextChanged does not send the form's own text back to it.
        /// </summary>
        private bool _textChangedFromForm;
        /// <summary>
        /// True while tSearchQuery_TextChanged pushes text into SearchControl; any
        /// SearchQueryChanged handled in that window is ignored by OnSearchQueryChangedNotify.
        /// </summary>
        private bool _preventQueryChanged;

        public UGComboBox()
        {
            // Must run first: every control touched below is created there.
            InitializeComponent();            
            bStartSearch.Image = Images.Search.ToBitmap();
            // Turns the rich text box into a plain single-line input: no link detection, no scroll
            // bars, and Tab is kept by the box instead of moving focus.
            tSearchQuery.DetectUrls = false;
            tSearchQuery.AcceptsTab = true;
            tSearchQuery.ScrollBars = RichTextBoxScrollBars.None;
            tSearchQuery.Multiline = false;

            // Created once here; Notification and Query forward to this instance for their
            // lifetime.
            SearchControl = new UGSearchControl();

            MouseEnter += UGComboBox_MouseEnter;
            MouseLeave += UGComboBox_MouseLeave;
            // Hooks the mouse handlers on every child recursively so _containsMouse covers the
            // whole control.
            AttachEventHandlers(this);

            tSearchScope.Text = LordaRio.Resources.UGComboBox.SearchCueText;
            // Sizes the label to its text so the query box can start right after it; SetScopeText
            // repeats this on each label change.
            tSearchScope.Width = TextRenderer.MeasureText(tSearchScope.Text, tSearchScope.Font).Width;
            tSearchScope.TabStop = false;

            // Both TextChanged handlers run on every edit, but each returns early outside its own
            // mode, so at most one of them does any work.
            tSearchQuery.TextChanged += tSearchQuery_TextChanged;
            tSearchQuery.TextChanged += tSearchQuery_SqlTextChanged;
            tSearchQuery.SelectionChanged += tSearchQuery_SelectionChanged;
            tSearchQuery.SizeChanged += tSearchQuery_SizeChanged;
            // The label is read-only, so focus that lands on it is passed straight to the query
            // box.
            tSearchScope.GotFocus += tSearchScope_GotFocus;
            

            bStartSearchTooltip.SetToolTip(bStartSearch, LordaRio.Resources.UGSearchControl.StartSearchTooltip);            
            // An empty strip replaces the default text box menu on the label, so right-clicking it
            // offers nothing.
            tSearchScope.ContextMenuStrip = new ContextMenuStrip();
            tSearchQuery.ContextMenuStrip = new UGTextBoxContextMenu();

            tSearchQuery.KeyDown += tSearchQuery_KeyDown;

            SetColors();

            // Entering the panel, or clicking or entering either box, opens the advanced search
            // form through OnTextBoxEnter.
            pText.Enter += OnTextBoxEnter;
            Leave += OnLeave;
            tSearchScope.Click += OnTextBoxEnter;
            tSearchQuery.Click += OnTextBoxEnter;
            tSearchQuery.Enter += OnTextBoxEnter;

            // The mode toggle starts hidden and the query box is widened up to the start button.
            ChangeBtOpenSearchFormVisibility(false);

            // The toggle image follows the static UGSearchControl.SqlSearchMode, which may already
            // be set when this control is created.
            SetSearchModImage();

            InitializeStrings();


        }

        private void InitializeStrings()
        {
            // A new ToolTip is created for each call; the tooltip text is the resource string with
            // the shortcut hint appended.
            var toolTip = new ToolTip();
            toolTip.SetToolTip(cbSearchMod, ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SwitchSearchMod") + " (Ctrl+M)");
        }

        #region Events

        /// <summary>
        /// Used only in the IsDrsqlOpened mode: each caret move refreshes the SQL suggestions for
        /// the text before the caret.
        /// </summary>
        void tSearchQuery_SelectionChanged(object sender, EventArgs e)
        {
            if (mPublisher == null)
                return;
            if (UGController.IsDrsqlOpened)
            {
                var autoComplete = (TinyPG.Controls.SqlAutoComplete)_keywordComplete;
                // SqlAutoComplete can suspend these notifications; while it does, caret moves are
                // ignored.
                if (autoComplete.SuspendEditorSelectionChanged) return;
                
                Logger.Log(LogType.Info, "tSearchQuery.SelectionChanged.SelectionStart=" + tSearchQuery.SelectionStart);

                UpdateSqlAutoComplete();
            }
        }

        /// <summary>
        /// Autocomplete depends on the controller, so it is built when the publisher raises Initted
        /// rather than in the constructor.
        /// </summary>
        protected override void InitDelegates()
        {
            mPublisher.Initted += OnControllerInitted;
        }

        private void OnControllerInitted()
        {
            InitializeAutoComplete();
            // Removing before adding keeps one FieldsChanged subscription even if Initted is
            // raised more than once.
            mPublisher.SqlController.FieldsChanged -= SqlController_FieldsChanged;
            mPublisher.SqlController.FieldsChanged += SqlController_FieldsChanged;
        }

        void SqlController_FieldsChanged(object sender, EventArgs e)
        {
            UpdateSqlAutoComplete();
        }

        /// <summary>
        /// Focus leaving the bar keeps the search form open if SearchControl asked for it or if the
        /// autocomplete popup is showing, since focus often moves into that popup.
        /// </summary>
        void OnLeave(object sender, EventArgs e)
        {
            if (SearchControl.PreventCloseOnLoseFocus)
                return;
            if (_keywordComplete.Visible || _keywordComplete.IsShowing)
                return;
            mPublisher.Notify(UGCommand.SetSearchPreventCloseOnLoseFocus, false);
            // Strips the trailing colon; SetScopeText adds it back in the IsEdbOpened or
            // IsOlrOpened mode when the query box still has text.
            SetScopeText(tSearchScope.Text.TrimEnd(new char[] { ' ', ':' }));            
        }

        void OnTextBoxEnter(object sender, EventArgs e)
        {
            // Opens the advanced search form only when it is not already visible, so repeated
            // clicks do not re-send ShowAdvancedSearch.
            if (!SearchControl.SearchFormVisible)
                ShowAdvancedSearch();
            AddColonToScope();
            var containsPelnerixTab = mPublisher.IsRelatedSqlTabSelected();
            var containsSqlTab = mPublisher.IsSqlQueryTabSelected();
            if (!containsPelnerixTab)
                return;
        }        

        void tSearchQuery_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts a search only when the suggestion popup is hidden (so Enter can pick a
            // suggestion), the key was not already handled, and the start button is enabled.
            if (e.KeyValue == (int)Keys.Enter &&!_keywordComplete.Visible && e.Handled == false && bStartSearch.Enabled)
            {
                SearchControl.StartSearch();
            }
            // Escape closes the advanced search form, again only while the popup is hidden, so the
            // first Escape can close the popup instead.
            if (e.KeyValue == (int)Keys.Escape&&!_keywordComplete.Visible&& e.Handled == false)
            {
                mPublisher.Notify(UGCommand.HideAdvancedSearch);
            }
        }
        #endregion

        #region Constructor's Functions
        private void SetColors()
        {            
            bStartSearch.BackColor = Colors.ButtonBackColor;
        }

        /// <summary>
        /// Keeps the caret visible after the box is resized; any exception is logged so a layout
        /// event cannot throw out of the handler.
        /// </summary>
        void tSearchQuery_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                tSearchQuery.ScrollToCaret();
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGCombobox.tSearchQuery_SizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        void keywordComplete_AutoCompleteShown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// While the popup is about to show, the search form is told not to close on lost focus,
        /// because the popup takes focus from the box.
        /// </summary>
        void keywordComplete_AutoCompleteShowing(object sender, EventArgs e)
        {
            if (mPublisher == null)
                return;
            mPublisher.Notify(UGCommand.SetSearchPreventCloseOnLoseFocus, true);
        }

        /// <summary>
        /// Rebuilds the helper from scratch: the old instance is unsubscribed and released first so
        /// it no longer reacts to tSearchQuery.
        /// </summary>
        private void InitializeAutoComplete()
        {
            if (mPublisher == null)
                return;
            if (_keywordComplete != null)
            {
                _keywordComplete.AutoCompleteShowing -= keywordComplete_AutoCompleteShowing;
                _keywordComplete.AutoCompleteShown -= keywordComplete_AutoCompleteShown;
                _keywordComplete.UnsubscribeEvents();
                _keywordComplete = null;
            }
            // The concrete type follows the mode at this moment; a later mode change needs another
            // Initted to rebuild it.
            if (UGController.IsDrsqlOpened)
                _keywordComplete = new SqlAutoComplete(tSearchQuery);
            else
                _keywordComplete = new AutoComplete(tSearchQuery);            
            _keywordComplete.AutoCompleteShowing += keywordComplete_AutoCompleteShowing;
            _keywordComplete.AutoCompleteShown += keywordComplete_AutoCompleteShown;
            // The SQL helper keeps an empty list here because its suggestions come from
            // UpdateSqlAutoComplete; the other helper gets a fixed set of search operators.
            _keywordComplete.WordList.Items.Clear();
            if (UGController.IsDrsqlOpened)
                return;
            _keywordComplete.WordList.Items.Add("after:");
            _keywordComplete.WordList.Items.Add("before:");
            _keywordComplete.WordList.Items.Add("from:");
            _keywordComplete.WordList.Items.Add("has:attachment");
            _keywordComplete.WordList.Items.Add("body:");
            _keywordComplete.WordList.Items.Add("newer:");
            _keywordComplete.WordList.Items.Add("older:");
            _keywordComplete.WordList.Items.Add("subject:");
            _keywordComplete.WordList.Items.Add("to:");
        }

        #region MouseEvents
        /// <summary>
        /// Depth-first over the controls present at call time; controls added later are not hooked.
        /// </summary>
        private void AttachEventHandlers(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                c.MouseEnter += UGComboBox_MouseEnter;
                c.MouseLeave += UGComboBox_MouseLeave;
                AttachEventHandlers(c);
            }
        }

        private void UGComboBox_MouseLeave(object sender, EventArgs e)
        {
            _containsMouse = false;
        }

        private void UGComboBox_MouseEnter(object sender, EventArgs e)
        {
            _containsMouse = true;
        }
        #endregion
        
        private void tSearchScope_GotFocus(object sender, EventArgs e)
        {
            tSearchQuery.Focus();
        }

        /// <summary>
        /// Non-SQL path: trailing spaces are trimmed, so "from:bob " is stored as "from:bob" in
        /// SearchControl.QueryStringPelnerix.
        /// </summary>
        void tSearchQuery_TextChanged(object sender, EventArgs e)
        {            
            if (mPublisher == null || UGController.IsDrsqlOpened) return;

            var searchQueryText = tSearchQuery.Text.TrimEnd(new[] { ' ' });

            _preventQueryChanged = true;
            SearchControl.QueryStringPelnerix = searchQueryText;
            SearchControl.IsQueryInQueryString = true;
            
            // UpdateScope runs while _preventQueryChanged is set, so a SearchQueryChanged raised
            // by the property writes above cannot run it a second time.
            UpdateScope();
            _preventQueryChanged = false;
            // Re-applies the current label so the colon and widths reflect the new text, e.g. the
            // first character typed in the IsEdbOpened mode adds the colon.
            SetScopeText(tSearchScope.Text);
        }
        
        /// <summary>
        /// SQL path. Cases: Simplified mode forwards the text, then validates it; Advanced mode
        /// with the form visible forwards it, resets the color and stops; Advanced mode with the
        /// form hidden only validates.
        /// </summary>
        void tSearchQuery_SqlTextChanged(object sender, EventArgs e)
        {
            if (mPublisher == null || !UGController.IsDrsqlOpened) return;
            
            if (SearchControl.SearchFormVisible ||
                UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified)
            {
                // Text written by SearchFormTextChanged is not sent back to the form it came from.
                if (!_textChangedFromForm)
                    SearchControl.OnSqlTextChanged(tSearchQuery.Text);

                if (UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Simplified)
                {
                    tSearchQuery.ForeColor = SystemColors.ControlText;
                    return; //Only Advanced search needs to change text with check validation
                }
            } 
            var query = tSearchQuery.Text;
            
            // The debug form gets every query, including invalid ones, before validation.
            mPublisher.SqlController.UpdateDebugForm(query);
           
            // Invalid queries are shown in red; a valid query switches the text back to the normal
            // color.
            if (!mPublisher.SqlController.IsValidQuery(query))
            {
                tSearchQuery.ForeColor = Color.Red;
                return;
            }
            tSearchQuery.ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        /// Suggestions are skipped while the advanced form is open in Advanced mode. The prefix is
        /// the text before the caret, so "SELECT na|me" sends "SELECT na".
        /// </summary>
        private void UpdateSqlAutoComplete()
        {
            if (SearchControl.SearchFormVisible &&
                UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Simplified)
                return; 

            MethodInvoker mi = () =>
                {
                    var begin = tSearchQuery.Text.Substring(0, tSearchQuery.SelectionStart);
                    mPublisher.SqlController.UpdateSqlAutoComplete((SqlAutoComplete)_keywordComplete, begin);
                };            
            // Invoke runs the delegate on the control's thread and waits, because FieldsChanged
            // may be raised off that thread.
            Invoke(mi);
        }

        /// <summary>
        /// Builds Scope and the tooltip for the non-SQL mode from the selected nodes. Several nodes
        /// with a non-root first node give the first node's truncated path plus the count of the
        /// others (3 nodes → path and 2). Otherwise the single node's truncated path is used. The
        /// entire file or db text overrides both, and a user-defined selection overrides
        /// everything.
        /// </summary>
        private void SetPelnerixScopeText(List<UGTreeNode> selectedNodes, bool isUserDefined)
        {
            var rootNode = mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode;
            _searchInPath = UGSearchControl.GetSelectedNodesNames(selectedNodes, true, UGController.IsEdbOpened, rootNode);

            string toolTipText;
            var entireFileLocation = UGController.IsEdbOpened ? LordaRio.Resources.UGComboBox.SearchCueEntireDb : LordaRio.Resources.UGComboBox.SearchCueEntireFile;
            var path = "";
            _entireDb = UGSearchControl.IsEntireFileSelected(selectedNodes, rootNode);

            if (selectedNodes.Count > 1 && selectedNodes[0].Parent != null)
            {
                var scopeText = CommonUtils.TruncatePath(selectedNodes[0].FullPathNoRoot, 20);
                Scope = _entireDb ? entireFileLocation : string.Format(LordaRio.Resources.UGComboBox.SearchScopeMask, scopeText, selectedNodes.Count - 1);
                toolTipText = string.Format("{0}: {1}", LordaRio.Resources.UGSearchControl.SearchInLabelText, _searchInPath);
            }
            else
            {
                path = "";
                // An empty selection clears _searchInPath, which makes UpdateScope show the
                // selection prompt.
                if (selectedNodes.Count == 0)
                {
                    _searchInPath = null;
                    Scope = null;
                }
                else 
                    path = CommonUtils.TruncatePath(selectedNodes[0].FullPathNoRoot, 20);  
                
                Scope = _entireDb ? entireFileLocation : path;
                toolTipText = GetScopeText(_searchInPath, false, _entireDb);
                toolTipText = string.Format("{0} {1}", LordaRio.Resources.UGSearchControl.SearchInLabelText, _searchInPath);
            }

            if (isUserDefined)
                Scope = LordaRio.Resources.UGComboBox.UserDefinedLocationsText;

            // The label is only refreshed when there is an active workspace, and the refresh still
            // honors _preventQueryChanged.
            var wsp = (UGWorkspace) mPublisher.Request(UGCommand.GetActivePageWorkspace);
            if (wsp != null)
                OnSearchQueryChangedNotify();
            

            // Each match is 50 characters followed by a whitespace character, so a line break goes
            // after the first space at or beyond the 51st character; a long tooltip wraps into
            // lines of at least 51 characters.
            var wrapper = new Regex(@"(.{50}\s)");
            var wrappedPath = wrapper.Replace(toolTipText, "$1\n");
            
            MethodInvoker mi = () =>
                {
                    _searchCueToolTip.SetToolTip(tSearchQuery, wrappedPath);
                    _searchCueToolTip.SetToolTip(tSearchScope, wrappedPath);
                };
            // Tooltips are set on the UI thread because this can run on a notification from
            // another thread.
            InvokeIfRequired(mi);
        }

        /// <summary>
        /// A null or empty selection keeps the previous node rather than clearing it.
        /// </summary>
        private void SetMsrScopeText(List<UGTreeNode> selectedNodes)
        {
            if (selectedNodes == null || selectedNodes.Count == 0)
                return;

            _sqlSearchNode = selectedNodes[0];
            SetMsrScopeText();
        }

        /// <summary>
        /// Autocomplete is turned off, and the label shows the node name in the SearchIn resource
        /// format, truncated with a limit of 20. The box is editable only in Simplified mode; in
        /// Advanced mode it becomes read-only.
        /// </summary>
        private void SetMsrScopeText()
        {
            if (_sqlSearchNode == null)
                return;

            _keywordComplete.Enabled = false;

            var searchIn = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SearchIn");
            SetScopeText(string.Format(searchIn, CommonUtils.TruncatePath(_sqlSearchNode.NodeInfo.Name, 20)));

            tSearchQuery.ReadOnly = UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Simplified;
        }

        /// <summary>
        /// Handles the commands this bar cares about; breaking out of the switch never skips the
        /// forward to SearchControl at the end.
        /// </summary>
        public override void Notification(UGCommand command, object obj, string toElement)
        {
            switch (command)
            {
                case UGCommand.SetPublisher:
                    base.Notification(command, obj, toElement);
                    break;
                // Opening, reopening or clearing resets the query, label, tooltips and SQL node;
                // clearing Text also raises the TextChanged handlers.
                case UGCommand.OpenFile:
                case UGCommand.ReOpenFile:
                case UGCommand.ClearSearchStructs:
                    _searchInPath = "";
                    tSearchQuery.Text = "";
                    tSearchScope.Text = LordaRio.Resources.UGComboBox.SearchCueText;
                    _searchCueToolTip.SetToolTip(tSearchQuery, LordaRio.Resources.UGComboBox.SearchCueText);
                    _searchCueToolTip.SetToolTip(tSearchScope, LordaRio.Resources.UGComboBox.SearchCueText);                                        
                    _sqlSearchNode = null;
                    break;
                case UGCommand.SearchQueryChanged:
                    OnSearchQueryChangedNotify();
                    break;
                // Completed or Cancelled restores the search icon and makes the box editable; any
                // other status shows the cancel icon, greys the fields and locks the box while the
                // search runs.
                case UGCommand.SetSearchControlState:
                {
                    var status = (SearchProperties.SearchStatuses)obj;
                    MethodInvoker mi = () =>
                    {
                        if (status == SearchProperties.SearchStatuses.Completed ||
                            status == SearchProperties.SearchStatuses.Cancelled)
                        {
                            bStartSearch.Image = Images.Search.ToBitmap();
                            bStartSearchTooltip.SetToolTip(bStartSearch, LordaRio.Resources.UGSearchControl.StartSearchTooltip);
                            tSearchScope.BackColor = SystemColors.Window;
                            tSearchQuery.BackColor = SystemColors.Window;
                            pText.BackColor = SystemColors.Window;
                            tSearchQuery.ReadOnly = false;
                        }
                        else
                        {
                            bStartSearch.Image = Images.CancelSearch.ToBitmap();
                            bStartSearchTooltip.SetToolTip(bStartSearch, LordaRio.Resources.UGComboBox.CancelSearchTooltip);
                            tSearchScope.BackColor = SystemColors.ButtonFace;
                            tSearchQuery.BackColor = SystemColors.ButtonFace;
                            pText.BackColor = SystemColors.ButtonFace;
                            tSearchQuery.ReadOnly = true;
                        }
                    };

                    if (InvokeRequired)
                        Invoke(mi);
                    else
                        mi.Invoke();
                    break;
                }
                // Closes the suggestion popup, then in the IsDrsqlOpened mode reapplies the
                // read-only rule used by SetMsrScopeText.
                case UGCommand.HideAdvancedSearch:
                {
                    if(_keywordComplete != null)
                        _keywordComplete.Visible = false;
                    if (!UGController.IsDrsqlOpened) break;
                    tSearchQuery.ReadOnly = UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Simplified;
                    break;
                }
                // A null query empties the box. Otherwise the form's fields are loaded first and
                // the box then gets the query rendered as text.
                case UGCommand.LoadSearchFields:
                {
                    if (ProductManager.CriticalErrorOccured) break;
                    var query = (FindQuery)obj;
                    if (query == null)
                    {
                        tSearchQuery.Text = "";
                        break;
                    }

                    SearchControl.LoadSearchFields(query);

                    var text = SearchControl.CreateStringFromQuery(query);
                    tSearchQuery.Text = text;

                    break;
                }
                case UGCommand.ClearSearchFields:
                    tSearchQuery.Text = "";
                    // The active workspace's stored query is cleared only when a workspace exists.
                    var wsp = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace);
                    if (wsp == null)
                        break;
                    wsp.SearchQuery = null;
                    break;
                case UGCommand.EnableSearch:
                {
                    var isEnabled = (bool)obj;
                    if (isEnabled)
                        Enable();
                    else
                        Disable();
                    break;
                }
                // Disables the bar and blanks both boxes on the UI thread.
                case UGCommand.CriticalError:
                {
                    Disable();
                    MethodInvoker mi = () =>
                    {                        
                        tSearchScope.Text = "";
                        tSearchQuery.Text = "";    
                    };
                    InvokeIfRequired(mi);                
                    break;
                }
                // Both commands share this path; only SetScopeTextUserDefined sets the
                // user-defined flag. The SQL mode uses just the first node, the other mode uses
                // the whole list.
                case UGCommand.SetScopeText:
                case UGCommand.SetScopeTextUserDefined:
                {
                    if (ProductManager.CriticalErrorOccured) break;
                    var selectedNodes = (List<UGTreeNode>)obj;
                    var isUserDefined = command == UGCommand.SetScopeTextUserDefined;
                    if (mPublisher == null)
                        break;
                    if (UGController.IsDrsqlOpened)
                        SetMsrScopeText(selectedNodes);
                    else
                        SetPelnerixScopeText(selectedNodes, isUserDefined);
                   
                    break;
                }
                case UGCommand.RefreshScopeText:
                {
                    if(!UGController.IsDrsqlOpened)
                        break;
                    SetMsrScopeText();              
                    break;
                }
                case UGCommand.SetPreventShowSearchFlag:
                    _preventShowSearch = (bool)obj;
                    break;
                case UGCommand.SearchFormTextChanged:
                {
                    // The flag stays set only for this one assignment, covering the TextChanged
                    // events it raises.
                    _textChangedFromForm = true;
                    tSearchQuery.Text = (string)obj;
                    _textChangedFromForm = false;
                    break;
                }
                case UGCommand.ShowSpecificAdvancedSearch:
                {
                    if (obj == null)
                        break;
                    ShowAdvancedSearch(obj);
                    break;
                }
                // A cancelled async operation forgets the SQL node, so a later RefreshScopeText
                // does nothing.
                case UGCommand.DspchNotifyGot:
                {
                    var notify = (Notify)obj;
                    if (notify.Code == NotifyCode.AsyncOperationCancelled)
                        _sqlSearchNode = null;
                    break;
                }
            }
            // Every command, handled above or not, also reaches SearchControl.
            SearchControl.Notification(command, obj, toElement);
        }

        
        private void OnSearchQueryChangedNotify()
        {
            if(_preventQueryChanged) return;
            UpdateScope();                        
        }

        /// <summary>
        /// Without a selected path the prompt depends on IsEdbOpened. Otherwise the label is the
        /// prefix plus Scope; with a null Scope the format gives "prefix " and the trim leaves
        /// "prefix".
        /// </summary>
        private void UpdateScope()
        {
            if (string.IsNullOrEmpty(_searchInPath))
            {
                SetScopeText(UGController.IsEdbOpened
                                 ? LordaRio.Resources.UGComboBox.SelectMailboxesToSearch
                                 : LordaRio.Resources.UGComboBox.SelectFoldersToSearch);
                return;
            }
            var text = string.Format("{0} {1}", LordaRio.Resources.UGComboBox.SearchScopePrefix, Scope);
            SetScopeText(text.TrimEnd(new[] { ':', ' ' }));            
        }

        /// <summary>
        /// Trims spaces and colons, then adds one colon only in the IsEdbOpened or IsOlrOpened mode
        /// when the query has text or focus. The label is then resized and the query box fills the
        /// rest, ending 4 px before the toggle or the panel edge: label right edge 80 in a 426 px
        /// panel with the toggle hidden gives a width of 342.
        /// </summary>
        private void SetScopeText(String text)
        {
            MethodInvoker mi = () =>
            {
                text = text.TrimEnd(new[] { ' ', ':' });
                var addColon = false;
                if ((UGController.IsEdbOpened || UGController.IsOlrOpened))
                {
                    if (tSearchQuery.Text != string.Empty)
                        addColon = true;
                    else if (tSearchQuery.Focused)
                        addColon = true;
                }
                var newScopeStr = string.Format("{0}{1}", text, addColon ? ":" : "");
                if (tSearchScope.Text != newScopeStr)
                    tSearchScope.Text = newScopeStr;
                tSearchScope.Width = TextRenderer.MeasureText(tSearchScope.Text, tSearchScope.Font).Width;
                tSearchQuery.Left = tSearchScope.Right;
                tSearchQuery.Width = (cbSearchMod.Visible ? cbSearchMod.Left : pText.Width) - tSearchQuery.Left - 4; 
            };

            InvokeIfRequired(mi);
                
                
        }

        /// <summary>
        /// Builds "label[:] path forText" from the path with trailing spaces and semicolons
        /// removed. A path longer than 30 characters keeps its last 30 and cuts through the first
        /// '/' (prefix ".../") or else the first ';' (prefix "..."); those shortened forms leave
        /// out forText.
        /// </summary>
        private string GetScopeText(string path, bool useColon, bool entireDb)
        {
            string scopeLabel;
            var forText = "";

            if (entireDb && !string.IsNullOrEmpty(tSearchQuery.Text))
                forText = LordaRio.Resources.UGComboBox.SearchForPostfix;

            if (!string.IsNullOrEmpty(path))
            {
                path = path.TrimEnd(new[] { ' ', ';' });
                scopeLabel = string.Format("{0}{1} {2} {3}", LordaRio.Resources.UGSearchControl.SearchInLabelText, useColon ? ":" : "", path, forText);
                if (path.Length > 30)
                {
                    // Example: "Mailbox/Inbox/Customers/Archive/Old/Messages" (44 chars) keeps
                    // "Customers/Archive/Old/Messages", cuts after the first '/' and shows
                    // ".../Archive/Old/Messages".
                    path = path.Substring(path.Length - 30);
                    var slashIndex = path.IndexOf('/');
                    
                    if (slashIndex != -1)
                    {
                        path = path.Substring(slashIndex + 1);
                        scopeLabel = string.Format("{0}{1} .../{2}", LordaRio.Resources.UGSearchControl.SearchInLabelText, useColon ? ":" : "", path);
                    }
                    else
                    {
                        var semicolonIndex = path.IndexOf(';');
                        if (semicolonIndex != -1) path = path.Substring(semicolonIndex + 1);
                        scopeLabel = string.Format("{0}{1} ...{2}", LordaRio.Resources.UGSearchControl.SearchInLabelText, useColon ? ":" : "", path);                            
                    }
                }
            }
            else
                scopeLabel = string.Format("{0} {1}",
                                           UGController.IsEdbOpened ? LordaRio.Resources.UGComboBox.SelectMailboxesToSearch : LordaRio.Resources.UGComboBox.SelectFoldersToSearch,
                                           forText);

            return scopeLabel;
        }

        /// <summary>
        /// Any exception while answering is logged and the caller gets null instead.
        /// </summary>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            object result;
            try
            {
                switch (command)
                {
                    case UGCommand.GetSearchControl:
                        result = SearchControl;
                        break;
                    case UGCommand.GetSearchQueryFocus:
                        result = ContainsFocus;
                        break;
                    case UGCommand.GetComboBoxContainsMouse:
                        result = _containsMouse;
                        break;
                    case UGCommand.GetComboBoxWidth:
                        result = Width;
                        break;
                    case UGCommand.GetComboBoxLocation:
                        // Screen point one pixel above the panel's bottom-left corner, the same
                        // point ShowAdvancedSearch uses to place the form.
                        result = PointToScreen(new Point(pText.Left, pText.Bottom - 1));
                        break;
                    case UGCommand.GetSearchQuery:
                        result = tSearchQuery.Text;
                        break;
                    default:
                        result = SearchControl.Query(command, obj, toElement);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGComboBox_Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Opens the advanced search form below the panel, passing obj through for a specific
        /// search, and marks the form to stay open on lost focus.
        /// </summary>
        public void ShowAdvancedSearch(object obj = null)
        {
            if (_preventShowSearch) return;
            
            var location = PointToScreen(new Point(pText.Left, pText.Bottom - 1));
            var size = new Size(-1, -1);
            
            mPublisher.Notify(UGCommand.ShowAdvancedSearch, new AdvancedSearchShowProps(location, size, false, obj));
            mPublisher.Notify(UGCommand.SetSearchPreventCloseOnLoseFocus, true);
            AddColonToScope();

        }

        /// <summary>
        /// Non-SQL only; leaves exactly one ": " at the end, so "Inbox:" and "Inbox" both become
        /// "Inbox: ".
        /// </summary>
        private void AddColonToScope()
        {
            if (UGController.IsDrsqlOpened) return;
            tSearchScope.Text = tSearchScope.Text.TrimEnd(new[] { ':', ' ' }) + ": ";
        }

        private void bStartSearch_Click(object sender, EventArgs e)
        {
            // Same call as pressing Enter; the button keeps calling StartSearch even while it
            // shows the cancel icon.
            SearchControl.StartSearch();
        }

        public void Clear()
        {
            // Clears the form's fields as well, then resets the query box and the label cue.
            SearchControl.ClearSearchFields(true);
            tSearchQuery.Text = string.Empty;
            tSearchScope.Text = ProductManager.ReadResource("App/Strings/SearchStrings/SearchCue");
        }

        /// <summary>
        /// Runs synchronously on the UI thread and greys the panel and both boxes.
        /// </summary>
        public void Disable()
        {
            MethodInvoker mi = () =>
                {
                    Enabled = false;
                    tSearchScope.Enabled = false;
                    tSearchQuery.Enabled = false;
                    tSearchScope.BackColor = SystemColors.ButtonFace;
                    tSearchQuery.BackColor = SystemColors.ButtonFace;
                    pText.BackColor = SystemColors.ButtonFace;                    
                };

            if (InvokeRequired)
                Invoke(mi);
            else
                mi.Invoke();
        }

        /// <summary>
        /// Mirror of Disable, restoring the theme's text box color instead of the system window
        /// color.
        /// </summary>
        public void Enable()
        {
            MethodInvoker mi = () =>
                {
                    Enabled = true;
                    tSearchScope.Enabled = true;
                    tSearchQuery.Enabled = true;
                    tSearchScope.BackColor = Colors.TextBoxBackColor;
                    tSearchQuery.BackColor = Colors.TextBoxBackColor;
                    pText.BackColor = Colors.TextBoxBackColor;
                };

            if (InvokeRequired)
                Invoke(mi);
            else
                mi.Invoke();
        }

        /// <summary>
        /// Makes the button square at the panel's height and flush right, with the panel
        /// overlapping it by 1 px: width 456 and height 27 give a button at 429 and a panel 430
        /// wide.
        /// </summary>
        public void SetScalingOptions()
        {
            bStartSearch.Size = new Size(pText.Height, pText.Height);
            bStartSearch.Left = Width - bStartSearch.Width;
            pText.Width = Width - bStartSearch.Width + 1;
        }

        /// <summary>
        /// Only in the IsDrsqlOpened mode: closes the form, flips the static search mode, empties
        /// the query, then refreshes the label, read-only state and icon.
        /// </summary>
        private void cbSearchMod_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (UGController.IsDrsqlOpened)
                {
                    mPublisher.Notify(UGCommand.HideAdvancedSearch);
                    UGSearchControl.SqlSearchMode = UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified
                                                        ? UGSearchControl.SqlSearchMods.Advanced
                                                        : UGSearchControl.SqlSearchMods.Simplified;
                    tSearchQuery.Text = "";
                    SetMsrScopeText();
                    SetSearchModImage();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGComboBox cbSearchMod_CheckedChanged Error:" + ex.Message + " " + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Ignored while the toggle is hidden or either control is disabled; changing Checked
        /// raises the CheckedChanged handler.
        /// </summary>
        public void SwitchSearchMod()
        {
            if (!cbSearchMod.Visible || !Enabled || !cbSearchMod.Enabled)
                return;
            cbSearchMod.Checked = !cbSearchMod.Checked;
        }

        private void SetSearchModImage()
        {
            try
            {
                // The SqlOn image marks Simplified mode and SqlOff marks Advanced.
                cbSearchMod.Image = UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified
                                        ? Resources.Images.SqlOn.ToBitmap()
                                        : Resources.Images.SqlOff.ToBitmap();
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGComboBox SetSearchModImage Error:" + ex.Message + " " + ex.StackTrace);
            }            
        }

        /// <summary>
        /// The query box ends 4 px before the toggle when shown, or before the start button when
        /// hidden; with the designer layout hidden gives 425 - 135 - 4 = 286.
        /// </summary>
        private void ChangeBtOpenSearchFormVisibility(bool state)
        {
            cbSearchMod.Visible = state;
           tSearchQuery.Width = (state ? cbSearchMod.Left : bStartSearch.Left) - tSearchQuery.Left - 4;
        }

        /// <summary>
        /// A user click first toggles Checked, so the mode switch and its form hide run before this
        /// handler focuses the box and reopens the form.
        /// </summary>
        private void cbSearchMod_Click(object sender, EventArgs e)
        {
            try
            {
                if (!UGController.IsDrsqlOpened) return;
                tSearchQuery.Focus(); // Focus on textbox.
                ShowAdvancedSearch(); // Show drsql query on form.
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGComboBox cbSearchMod_Click Error:" + ex.Message + " " + ex.StackTrace);
            }
            
        }
    }
}
