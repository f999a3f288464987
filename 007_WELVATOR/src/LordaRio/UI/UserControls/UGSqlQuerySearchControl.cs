/*
 * Lets the user type a SQL WHERE clause and turns it into a search request run by the publisher's
 * SqlController. The publisher arrives through Notification(SetPublisher); InitDelegates and the
 * text and selection handlers do nothing until it is set. Each text change validates and parses
 * the query, recolours it, enables Clear and Search, sets the slow-search warning and raises
 * events so a host can mirror that state. Selection changes and field changes refresh autocomplete
 * suggestions from the text before the caret. StartSearch parses again, hands the request to the
 * publisher and hides the search form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using LordaRio.ServiceClasses;
using TinyPG.Sql;
using System.ComponentModel;
using TinyPG.Controls;
using LordaRio.UI.Controls;
using WELVATOR;
using UGSearchControl = WELVATOR.UserControls.UGSearchControl;


namespace LordaRio.UI.UserControls
{
    public sealed partial class UGSqlQuerySearchControl : MiddleSearchControlClass, ICommonSqlSearchControl
    {
        #region ctor & dtor
        /// <summary>
        /// Defaults that InitializeStrings replaces with resource text during construction;
        /// SetWarningText and the two text properties read these fields.
        /// </summary>
        string _enterSearchQuery = "Please enter search query.";
        string _searchCanBeSlow = "Warning: this search can be slow because it includes fields that are not indexed. Consider exporting the entire table and searching it locally.";
        /// <summary>
        /// Holds the last value passed to SetWarningText, exposed through HasWarning.
        /// </summary>
        private bool _hasWarning;
        public UGSqlQuerySearchControl() {
            
            // Must run before InitializeStrings, which writes to the buttons and labels created
            // here.
            InitializeComponent();
            
            InitializeStrings();
            InitializeAdvancedSearchForm();

            this.Dock = DockStyle.Fill;

            SetWarningText(false);

            // Suggestions start empty; UpdateSqlAutoComplete fills them through the SqlController
            // once a publisher exists.
            _sqlAutoComplete = new SqlAutoComplete(tbWhere);
            _sqlAutoComplete.WordList.Items.Clear();
            tbWhere.ContextMenuStrip = new UGTextBoxContextMenu();

            // Reading Handle creates the window handle, which Control.Invoke in
            // UpdateSqlAutoComplete needs or it throws.
            var handle = Handle;
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region ctor private methods & fields

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGSqlSearchControlQueryMode]{0}", text));
        }
        private void InitializeStrings()
        {
            _enterSearchQuery = GetString("EnterSearchQuery");
            _searchCanBeSlow = GetString("SearchCanBeSlow");

            btSearch.Text = UI.Common.ProductManager.ReadResource(@"App/Strings/SearchStrings/drsql/Search");
            btClear.Text = UI.Common.ProductManager.ReadResource(@"App/Strings/SearchStrings/drsql/Clear");
            lExample.Text = GetString("Info");
        }
        /// <summary>
        /// Prefixes the area path, so "Info" reads
        /// "App/Strings/SearchStrings/drsql/SqlSearch/Info".
        /// </summary>
        private string GetString(string path)
        {
            string areaPath = @"App/Strings/SearchStrings/drsql/SqlSearch/";
            string fullPath = string.Format("{0}{1}", areaPath, path);
            return UI.Common.ProductManager.ReadResource(fullPath);
        }
        private void SetWarningText(bool isWarning)
        {
            _hasWarning = isWarning;
            if (isWarning)
            {
                lWarning.Text = _searchCanBeSlow;
                lWarning.ForeColor = Color.Orange;
            }
            else
            {
                lWarning.Text = _enterSearchQuery;
                lWarning.ForeColor = SystemColors.ControlText;
            }
            // Raised on every call, even when the warning state did not change.
            if (WarningStateEstablished != null)
            {
                WarningStateEstablished(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Notification and backend

        /// <summary>
        /// Only SetPublisher is handled, and only the first publisher is kept; a failed cast is
        /// logged, not thrown.
        /// </summary>
        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            try {
                switch (command) {
                    case UGCommand.SetPublisher: if (mPublisher == null) mPublisher = (UGController)obj; break;
                }
            }
            catch (Exception e) { 
                Log(LogType.FileOnly, "Notification Error: " + command + " " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribing first keeps repeated calls from attaching the handler twice.
        /// </summary>
        public void InitDelegates() {
            if (mPublisher == null) return;
            mPublisher.SqlController.FieldsChanged -= SqlController_FieldsChanged;
            mPublisher.SqlController.FieldsChanged += SqlController_FieldsChanged;
        }

        void SqlController_FieldsChanged(object sender, EventArgs e) {
            UpdateSqlAutoComplete();
        }

        #endregion
        #region ICommonSqlSearchControl Members
        /// <summary>
        /// Always true here, so StartSearch and tbWhere_SelectionChanged always pass their
        /// UseCurrentSearch checks.
        /// </summary>
        public bool UseCurrentSearch
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// The availability events are raised from tbWhere_TextChanged after the button states are
        /// set; HideSearchForm is raised by StartSearch, which falls back to HideAdvancedSearch
        /// when nothing subscribes.
        /// </summary>
        public event EventHandler AvailabilitySearchEstablished;
        public event EventHandler AvailabilityClearEstablished;
        public event EventHandler WarningStateEstablished;
        public event EventHandler HideSearchForm;

        /// <summary>
        /// The button Enabled flags are the single source for these availability properties.
        /// </summary>
        public bool SearchEnable { get { return btSearch.Enabled; } }
        public bool ClearEnable { get { return btClear.Enabled; } }
        public bool HasWarning { get { return _hasWarning; } }
        /// <summary>
        /// Prefilling is not supported: CanPrefill is false and Prefill ignores its argument.
        /// </summary>
        public bool CanPrefill { get { return false; } }
        public void OnSqlTextChanged(string text)
        {
            // Nothing to do here.
        }
        public void Prefill(AsyncClient.DataTypes.Full.ItemInfo itemInfo)
        {
        }

        #endregion
        #region Events Handlers

        /// <summary>
        /// Exceptions from the search are logged, not shown to the user.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                StartSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "btSearch_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        private void btClear_Click(object sender, EventArgs e)
        {
            try
            {
                Clear();
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "btClear_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        #region Public api

        /// <summary>
        /// Clearing a non-empty box raises TextChanged, which recomputes the Clear button and
        /// warning.
        /// </summary>
        public void Clear()
        {
            tbWhere.Clear();
        }
        /// <summary>
        /// Needs the publisher set. object.Equals handles nulls, so the first call with a non-null
        /// node and no previous node clears the query; the current node is then remembered.
        /// </summary>
        public void ClearIfNodeChanged()
        {
            if (!object.Equals(PreviousLoadedNode, this.mPublisher.SqlController.SearchNode))
            {
                Clear();
            }
            PreviousLoadedNode = this.mPublisher.SqlController.SearchNode;
        }
        public void FocusControl()
        {
            tbWhere.Focus();
        }
        /// <summary>
        /// Skips starting while the suggestion list is open, and when Search is disabled.
        /// </summary>
        public override void CheckStartSearch()
        {
            if (!_sqlAutoComplete.Visible && btSearch.Enabled)
            {
                StartSearch();
            }
        }
        public void StartSearch()
        {
            try
            {
                if (!UseCurrentSearch)
                {
                    return;
                }
                string query = tbWhere.Text;
                // An empty query is logged and ignored.
                if (String.IsNullOrEmpty(query))
                {
                    Log(LogType.FileOnly, "StartSearch Error: empty request.");
                    return;
                }

                // Parses again instead of relying on the button state; any parse error aborts the
                // search.
                ParseTree parseTree = mPublisher.SqlController.CreateTreeForBackEnd(query);
                if (parseTree.Errors.Count == 0)
                {
                    // The request carries the search node's Description, the criteria built from
                    // the tree and the raw query text.
                    var request = new AsyncClient.DataTypes.Full.SqlSearchRequest(mPublisher.SqlController.SearchNode.Description, mPublisher.SqlController.CreateSqlSearchCriterionsList(parseTree), query);
                    if (!request.IsNull())
                    {
                        mPublisher.StartSqlSearch(request);
                        // Resets a static flag on UGCommonSearchControl before the form is hidden.
                        UGCommonSearchControl.PreventCloseOnLoseFocus = false;
                        if (HideSearchForm != null)
                        {
                            HideSearchForm(this, EventArgs.Empty);
                        }
                        else {
                            HideAdvancedSearch();
                        }
                    }
                    else
                    {
                        Log(LogType.FileOnly, "StartSearch Error: null search request.");
                    }
                }
                else {
                    Log(LogType.FileOnly, "StartSearch Error: has some error.");
                }
            }
            catch (Exception e) {
                Log(LogType.FileOnly, "StartSearch Error: " + e.Message + " " + e.StackTrace);
            }
        }

        #endregion

        #region Back end methods
        /// <summary>
        /// Refreshes suggestions on caret moves, except while the autocomplete sets
        /// SuspendEditorSelectionChanged.
        /// </summary>
        private void tbWhere_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (mPublisher == null) return;
                if (UseCurrentSearch)
                {
                    if (_sqlAutoComplete.SuspendEditorSelectionChanged)
                    {
                        return;
                    }
                    UpdateSqlAutoComplete();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "tbWhere_SelectionChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Invoke runs the delegate on the control's thread and waits for it, so this also serves
        /// FieldsChanged raised off that thread.
        /// </summary>
        private void UpdateSqlAutoComplete() {
            MethodInvoker m = delegate () {
                // Only text before the caret is used: with "age > 5 AND na" and the caret after
                // "age", beforeText is "age".
                string beforeText = tbWhere.Text.Substring(0, tbWhere.SelectionStart);
                mPublisher.SqlController.UpdateSqlAutoComplete(_sqlAutoComplete, beforeText);
            };
            Invoke(m);
        }
        /// <summary>
        /// Recomputes colour, buttons, warning and events from the current text on every edit.
        /// </summary>
        private void tbWhere_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (mPublisher == null) return;
                string text = tbWhere.Text;
                bool isValid = mPublisher.SqlController.IsValidQuery(text);
                // Invalid text is drawn red.
                tbWhere.ForeColor = isValid ? SystemColors.ControlText : Color.Red;

                // Clear is enabled exactly when the box holds text.
                btClear.Enabled = !String.IsNullOrEmpty(tbWhere.Text);
                if (AvailabilityClearEstablished != null)
                {
                    AvailabilityClearEstablished(this, EventArgs.Empty);
                }
                if (isValid)
                {
                    bool isWarning = false;
                    // Empty but valid text skips parsing and resets the warning to the prompt.
                    if (!String.IsNullOrEmpty(tbWhere.Text))
                    {
                        ParseTree tree = mPublisher.SqlController.CreateTreeForBackEnd(text);
                        {
                            // Set by CreateSqlSearchCriterionsList; when it comes back true,
                            // Search stays disabled.
                            bool useCurrentSearch = false;
                            // CreateSqlSearchCriterionsList sets useCurrentSearch through the ref
                            // argument.
                            var criterions = mPublisher.SqlController.CreateSqlSearchCriterionsList(tree, ref useCurrentSearch);
                            if (!useCurrentSearch && tree.Errors.Count == 0)
                            {
                                var request = new AsyncClient.DataTypes.Full.SqlSearchRequest(mPublisher.SqlController.SearchNode.Description, criterions, text);
                                // Queries that QueryIsSimple rejects show the slow-search warning.
                                isWarning = !mPublisher.SqlController.QueryIsSimple(tree);
                                // Search is enabled only when the built request is not null.
                                btSearch.Enabled = !String.IsNullOrEmpty(tbWhere.Text) && !request.IsNull();
                            }
                            else {
                                btSearch.Enabled = false;
                            }
                        }
                    }
                    SetWarningText(isWarning);
                }
                else
                {
                    SetWarningText(false);
                    btSearch.Enabled = false;
                }
                // Raised after every edit, whichever branch set the Search button.
                if (AvailabilitySearchEstablished != null)
                {
                    AvailabilitySearchEstablished(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "tbWhere_TextChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion
        #region Form

        private TinyPG.Controls.SqlAutoComplete _sqlAutoComplete;
        public bool AutoCompleteVisible {
            get { return _sqlAutoComplete.Visible; }
        }

        /// <summary>
        /// For a node named "Users" this gives "SELECT * FROM Users WHERE".
        /// </summary>
        const string SqlText = "SELECT * FROM {0} WHERE";

        /// <summary>
        /// Leaves only the SELECT label, query box and example text visible.
        /// </summary>
        public void HideCommonControls() {
            lWarning.Visible = false;
            tlpButtons.Visible = false;
        }

        public UGSearchControl.SqlSearchMods SqlSearchMode
        {
            get { return UGSearchControl.SqlSearchMods.Query; }
        }
        public void InitSqlText(AsyncClient.DataTypes.Full.NodeInfo searchNode)
        {
            lSql.Text = string.Format(SqlText, searchNode.Name);
        }
        public string EnterSearchParamsText { get { return _enterSearchQuery; } }
        public string SearchCanBeSlowText { get { return _searchCanBeSlow; } }

        /// <summary>
        /// Draws a grey border in the panel's 1-pixel padding around tbWhere.
        /// </summary>
        void pWhere_Paint(object sender, PaintEventArgs e) {
            Panel p = sender as Panel;

            if (p != null) {
                Pen borderPen = new Pen(Color.FromArgb(180, 180, 180), 1);
                // DrawRectangle with a 1-pixel pen covers Width+1 pixels, so subtracting 1 keeps
                // the right and bottom edges visible; a 410x198 panel gives a 409x197 rectangle.
                Rectangle rec = new Rectangle(p.ClientRectangle.X, p.ClientRectangle.Y, p.ClientRectangle.Width - 1, p.ClientRectangle.Height - 1);
                e.Graphics.DrawRectangle(borderPen, rec);
                borderPen.Dispose();
            }
        }

        /// <summary>
        /// Gives focus to the query box, the same as FocusControl.
        /// </summary>
        public void SelectFirstControl() {
            tbWhere.Focus();
        }

        #endregion
    }

}
