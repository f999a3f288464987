/*
 * Runs a mail-style search panel: the left pane collects criteria into a FindQuery, and the right
 * pane pages, sorts, marks and shows the matches held by the embedded UGSearchHtmlControl. A
 * search starts in StartSearch, which calls the publisher; the handler subscribed to the
 * publisher's StartedSearch event (OnStartedSearch) then starts a worker thread. That thread runs
 * the searcher twice: first by match order into _searchIDs, then by date order into
 * _searchIDsDate, while it builds the emulated check list. Paging, sorting and Show all first ask
 * the publisher for items that are not loaded yet, then reorder the result control's _items list
 * with SortingFunc before showing them. State shared across threads (Searching, SearchThread,
 * _stopSearchFlag, NextPage, MarkAllThreadSet) decides which controls are enabled, and every UI
 * change made from a worker goes through Invoke.
 */
namespace WELVATOR.UserControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;
    using Microsoft.API;
    using AsyncClient;
    using AsyncClient.DataTypes.Full;
    using AsyncClient.SearchSystem;
    using belrara;
    using LogType = belrara.Installation.LogType;
    using WELVATOR.UGControls;
    using LordaRio.UI.Controls;
    using LordaRio.UI.UserControls;
    using WELVATOR.UserControls;
    using WELVATOR.Utilities;

    /// <summary>
    /// UG Search Form Control.
    /// </summary>
    public partial class UGSearchControl : UGContainer
    {
        /// <summary>
        /// Asterisk string
        /// </summary>
        public const string Asterisk = "*";

        /// <summary>
        /// Date format string
        /// </summary>
        public const string DateFormat = "dd.MM.yyyy";

        #region UI control

        #region vars

        /// <summary>
        /// Begin Index.
        /// </summary>
        public int _beginIndex;

        /// <summary>
        /// End Index.
        /// </summary>
        public int _endIndex;

        /// <summary>
        /// Indicates whether bool value of markall is not messed up
        /// </summary>
        public bool banMarkAll = false;

        /// <summary>
        /// Indicates whether a search is running.
        /// </summary>
        public bool Searching = false;

        #endregion

        #region Resuorces

        /// <summary>
        /// Owns the sort image list and the tooltip created in InitializeComponent; Dispose
        /// releases it together with them.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// One query object reused by every search. StartSearch rebuilds FindFields each time,
        /// SetSelectedNodes fills FindIn, and the clear paths empty both. The same instance is
        /// passed to the worker thread as its start argument.
        /// </summary>
        private readonly FindQuery _searchQuery = new FindQuery();

        // Search controls
        private SplitContainer splitContainer1;
        private Button bStartSearch;
        private Button bSearchIn;

        private CheckBox cbHasAttach;
        private TextBox tHasWords;
        private TextBox tSubject;
        private TextBox tTo;
        private TextBox tFrom;
        private TextBox tDoesntHave;
        /// <summary>
        /// Read-only; it shows UGStrings.EntireDbText or the text pushed in by SetSearchInText.
        /// CheckClearAllState compares it to EntireDbText ignoring case to decide whether there is
        /// anything to clear.
        /// </summary>
        private TextBox tSearchIn;

        private Label lDoesntHave;
        private Label lHasWords;
        private Label lTo;
        private Label lDateTo;
        private Label lDateRange;
        private Label lSubject;
        private Label lFrom;

        private Panel panel1;

        /// <summary>
        /// Image 0 is shown for ascending order and image 1 for descending. bSort_Click and
        /// InitSorting switch between them along with the tooltip text.
        /// </summary>
        private ImageList ilSort;
        private ToolTip bSortToolTip;

        #endregion

        #endregion

        /// <summary>
        /// The result view. This class reads and changes its lists (_searchIDs, _searchIDsDate,
        /// _items, _itemsEmul, _itemsHash) directly, so any change to how those lists are laid out
        /// affects the sorting and paging code here.
        /// </summary>
        private UGSearchHtmlControl ugSearchHtmlControl1;
        /// <summary>
        /// Set by OnStartedSearch just before the worker starts; only ThreadProcSearch uses it.
        /// </summary>
        private Searcher _searcher;

        /// <summary>
        /// Non-null while a search worker is active. The worker's final UI delegate clears it, and
        /// so does OnSearchFinish. Together with IsRunning it decides whether the Search button
        /// stops a search or starts one, and whether ProcessButtons disables the inputs.
        /// </summary>
        private Thread SearchThread;
        /// <summary>
        /// Volatile because StopSearch sets it on the UI thread while the worker reads it on every
        /// loop iteration.
        /// </summary>
        private volatile bool _stopSearchFlag;
        /// <summary>
        /// Counts the items returned by both search passes. OnSearchFinish only checks whether it
        /// is zero, and shows the no-results page when it is.
        /// </summary>
        private int _totalFound;

        /// <summary>
        /// Latest indexing progress reported through OnChangedIndex, replaced with an empty
        /// instance when a file is opened. bStartSearch_Click and OnSearchFinish use it to choose
        /// warnings.
        /// </summary>
        private IndexInfo _searchIndexInfo = new IndexInfo();
        /// <summary>
        /// False only while the UpdateMarkAll notification sets the check box from code. It makes
        /// CheckedChangedThread skip MarkAllItems, so that a state pushed into the box is not
        /// applied to every item again.
        /// </summary>
        private bool _acceptMarkAllCheckedChanged = true;

        /// <summary>
        /// Set by PreviewKeyDown for any key other than Up or Down, and consumed by the next
        /// KeyPress, which is then marked handled. Typed characters therefore never change the sort
        /// selection, while the arrow keys still do.
        /// </summary>
        private bool _needCancelSortKeyPress;

        private Panel panel2;
        private Panel pTopControls;
        private LinkLabel linkNext;
        private LinkLabel linkPrevoius;
        private Label lCurrentItems;
        private Button bSort;
        private CheckBox cbMarkAll;
        private CheckBox cbShowAll;
        private ComboBox cbSort;
        private UGDateTimePickerControl dtFrom;
        private UGDateTimePickerControl dtTo;
        private Button bClearAll;
        /// <summary>
        /// True while the label shows a page range, false after Show all switched it to the total
        /// count. InitializeStrings uses it to pick the right format when the language changes.
        /// </summary>
        private bool lCurrentItemsNotAll = true;
        /// <summary>
        /// Serializes cbMarkAll_CheckedChanged, so that two quick toggles each test banMarkAll and
        /// start their worker one after the other.
        /// </summary>
        private object lockCheckedChangedThread = new object();
        /// <summary>
        /// Set on every Search click and cleared once the "indexing disabled, results incomplete"
        /// warning has been shown, so that warning appears at most once per click.
        /// </summary>
        private bool needShowIndexingIsDisabledMsg;
        /// <summary>
        /// True while the mark-all worker runs. It keeps EnableAllInputControls from re-enabling
        /// the Mark all box before that worker finishes.
        /// </summary>
        private bool MarkAllThreadSet = false;
        /// <summary>
        /// The page that the last navigation aimed at; new searches reset it to 0. AllItemGot sorts
        /// and navigates to this page once the requested items have arrived.
        /// </summary>
        private int NextPage;

        /// <summary>
        /// Initializes a new instance of the UGSearchControl class.
        /// </summary>
        public UGSearchControl()
        {
            this.InitializeComponent();
            // Keeps the left pane wide enough for the Clear button plus a 20 px margin. With the
            // designer layout this is 229 + 62 + 20 = 311, which replaces the designer's 300.
            this.splitContainer1.Panel1MinSize = this.bClearAll.Location.X + this.bClearAll.Size.Width + 20;
            this.ugSearchHtmlControl1.Visible = false;
            this.InitializeStrings();

            // Without visual styles the buttons get the flat ButtonFace background. RedrawButtons
            // repeats this choice whenever the theme changes.
            if (!Application.RenderWithVisualStyles)
            {
                this.bStartSearch.BackColor =
                this.bSearchIn.BackColor =
                this.bSort.BackColor =
                this.cbShowAll.BackColor =
                this.bClearAll.BackColor = SystemColors.ButtonFace;
            }

            this.mContainerName = "UGSearchControl";

            // Page changes in the result view update the range label and the Previous and Next
            // links.
            this.ugSearchHtmlControl1.PageChanged += this.ugSearchHtmlControl1_PageChanged;
            
            this.bSortToolTip.SetToolTip(this.bSort, UGStrings.SortDescHint);

            // PreviewKeyDown and KeyPress work as a pair; see _needCancelSortKeyPress.
            this.cbSort.PreviewKeyDown += this.cbSort_PreviewKeyDown;
            this.cbSort.KeyPress += this.cbSort_KeyPress;

            // Starts disabled because every field starts at its default. FieldChanged re-evaluates
            // this on each edit.
            this.bClearAll.Enabled = false;

            // Every criteria input ends in CheckClearAllState, so the Clear button tracks whether
            // any field differs from its default.
            this.tSearchIn.TextChanged += this.FieldChanged;
            this.tHasWords.TextChanged += this.FieldChanged;
            this.tDoesntHave.TextChanged += this.FieldChanged;
            this.tFrom.TextChanged += this.FieldChanged;
            this.tTo.TextChanged += this.FieldChanged;
            this.cbHasAttach.CheckedChanged += this.FieldChanged;
            this.tSubject.TextChanged += this.FieldChanged;
            this.dtFrom.ValueChanged += this.FieldChanged;
            this.dtTo.ValueChanged += this.FieldChanged;

            // Goes through this class's Notification, which always forwards the command to the
            // result view first and then passes it to the base class, because this class has no
            // case for it.
            this.Notification(UGCommand.DisableWebBrowserContextMenu, null);

            // Raised by the result view; AllItemGot finishes a page change, sort or Show all after
            // the missing items have been received.
            this.ugSearchHtmlControl1.AllItemGot += this.AllItemGot;

            this.panel2.Resize += this.Panel2SizeChenged;

            // The visibility of the seven top-bar controls decides whether panel2 keeps
            // auto-scroll; see Panel2ItemsVisibleChanged.
            this.cbMarkAll.VisibleChanged += this.Panel2ItemsVisibleChanged;
            this.cbSort.VisibleChanged += this.Panel2ItemsVisibleChanged;
            this.bSort.VisibleChanged += this.Panel2ItemsVisibleChanged;
            this.cbShowAll.VisibleChanged += this.Panel2ItemsVisibleChanged;
            this.linkPrevoius.VisibleChanged += this.Panel2ItemsVisibleChanged;
            this.lCurrentItems.VisibleChanged += this.Panel2ItemsVisibleChanged;
            this.linkNext.VisibleChanged += this.Panel2ItemsVisibleChanged;

            // pTopControls forwards its horizontal scrolling to panel2, which is the panel that
            // actually scrolls.
            this.pTopControls.Scroll += this.pTopControlsScroll;
        }

        /// <summary>
        /// Resize search panel controls.
        /// </summary>
        public void ResizeSearchPanel()
        {
            // Measures the texts with this control's Graphics so that widths follow the current
            // font and the current localized strings.
            using (Graphics g = this.CreateGraphics())
            {
                SizeF size = g.MeasureString(this.cbShowAll.Text, this.cbShowAll.Font);
                // 15 px is added for the check box glyph and the padding around the text.
                this.cbShowAll.Width = (int)size.Width + 15;
                
                int width = 0;
                // The sort box becomes as wide as its longest item. With no items, width stays 0
                // and the box keeps its current width.
                foreach (string s in this.cbSort.Items)
                {
                    size = g.MeasureString(s, this.cbSort.Font);
                    if (size.Width > width)
                    {
                        width = (int)size.Width;
                    }
                }
                if (width > 0)
                {
                    this.cbSort.Width = width + 15;
                }
            }

            // Lays the top bar out left to right, each control starting after the one before it,
            // with gaps of 2, 6, 6, 9, 9 and 14 px. Call it after texts change, since the
            // positions depend on the widths set just above.
            this.cbSort.Location = new Point(this.cbMarkAll.Location.X + this.cbMarkAll.Size.Width + 2, this.cbSort.Location.Y);
            this.bSort.Location = new Point(this.cbSort.Location.X + this.cbSort.Size.Width + 6, this.bSort.Location.Y);
            this.cbShowAll.Location = new Point(this.bSort.Location.X + this.bSort.Size.Width + 6, this.cbShowAll.Location.Y);
            this.linkPrevoius.Location = new Point(this.cbShowAll.Location.X + this.cbShowAll.Size.Width + 9, this.linkPrevoius.Location.Y);
            this.lCurrentItems.Location = new Point(this.linkPrevoius.Location.X + this.linkPrevoius.Size.Width + 9, this.lCurrentItems.Location.Y);
            this.linkNext.Location = new Point(this.lCurrentItems.Location.X + this.lCurrentItems.Size.Width + 14, this.linkNext.Location.Y);
            // The container ends 16 px after the Next link, so panel2 can scroll horizontally to
            // it when space is short.
            this.pTopControls.Width = this.linkNext.Location.X + this.linkNext.Size.Width + 16;
        }

        /// <summary>
        /// TopControls scroll event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">ScrollEventArgs</param>
        public void pTopControlsScroll(object sender, ScrollEventArgs e)
        {
            // Only horizontal scrolling is forwarded. Increments send a WM_HSCROLL with
            // SB_LINERIGHT (1); every other scroll type, including decrements and thumb drags,
            // sends SB_LINELEFT (0).
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                int i = 0;
                if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.LargeIncrement)
                {
                    i = 1;
                }

                Win32.SendMessage(this.panel2.Handle, 0x0114 /*WM_HSCROLL*/, (IntPtr)i, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Panel2 item visible changed.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        public void Panel2ItemsVisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // With no top-bar control visible there is nothing to scroll, so auto-scroll is
                // turned off. Otherwise it is turned on and the vertical bar is hidden with
                // ShowScrollBar(SB_VERT = 1, false), which leaves only horizontal scrolling.
                if (this.AllInvisible())
                {
                    this.panel2.AutoScroll = false;
                }
                else
                {
                    this.panel2.AutoScroll = true;
                    Win32.ShowScrollBar(this.panel2.Handle, 1, false);
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "[SearchControl] Panel2ItemsVisibleChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Check whether allmost all items are invisible.
        /// </summary>
        /// <returns>True if all items - invisible</returns>
        public bool AllInvisible()
        {
            // Returns true only when all seven top-bar controls are hidden; the first visible one
            // makes it return false.
            if (this.cbMarkAll.Visible)
            {
                return false;
            }

            if (this.cbSort.Visible)
            {
                return false;
            }

            if (this.bSort.Visible)
            {
                return false;
            }

            if (this.cbShowAll.Visible)
            {
                return false;
            }

            if (this.linkPrevoius.Visible)
            {
                return false;
            }

            if (this.lCurrentItems.Visible)
            {
                return false;
            }

            if (this.linkNext.Visible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Panel2 size changed.
        /// </summary>
        /// <param name="e">Object</param>
        /// <param name="args">EventArgs</param>
        public void Panel2SizeChenged(object e, EventArgs args)
        {
            try
            {
                // Hides the vertical bar again (SB_VERT = 1) after each resize, so that only
                // horizontal scrolling remains visible.
                Win32.ShowScrollBar(this.panel2.Handle, 1, false);
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "[SearchControl] Panel2SizeChenged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drops the message when there is no publisher or installation yet, and swallows any
        /// exception, so logging can never break the handler that called it.
        /// </summary>
        private void Log(LogType type, string text)
        {
            try
            {
                if (this.mPublisher != null && this.mPublisher.Inst != null)
                {
                    this.mPublisher.Inst.Log(type, text);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Completes a navigation, sort or Show all after the missing items have been received. In
        /// Show all mode it sorts the whole list and shows every item. Otherwise it sorts and opens
        /// the page stored in NextPage.
        /// </summary>
        private void AllItemGot(object sender, EventArgs eventArgs)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] AllItemGot");

                // A disabled sort box while not in Show all mode means the controls were disabled
                // for a fetch; ProcessButtons re-enables them according to the running state.
                if (!this.cbSort.Enabled && !this.ugSearchHtmlControl1._isAllShown)
                {
                    this.ProcessButtons();
                }

                if (this.ugSearchHtmlControl1._isAllShown)
                {
                    // Page -1 makes SortingFunc reorder the whole list rather than a single page.
                    if (this.ugSearchHtmlControl1.SortingType == (int)SortType.ByDate)
                    {
                        this.SortingFunc(-1, (int)SortType.ByDate);
                    }
                    else
                    {
                        this.SortingFunc(-1, (int)SortType.ByMatch);
                    }

                    // The event may arrive off the UI thread, so the display and the re-enabling
                    // are marshalled with Invoke when needed.
                    MethodInvoker m = () =>
                    {
                        this.ugSearchHtmlControl1.ShowAllItems();
                        this.ChangedwebbrowserVisible(true);
                        this.bStartSearch.Enabled =
                        this.cbMarkAll.Enabled =
                        this.cbSort.Enabled =
                        this.bSort.Enabled = true;
                    };

                    if (this.InvokeRequired)
                    {
                        this.Invoke(m);
                    }
                    else
                    {
                        m.Invoke();
                    }
                }
                else
                {
                    if (this.ugSearchHtmlControl1.SortingType == (int)SortType.ByDate)
                    {
                        // Uses NextPage, the target stored by the Previous/Next handlers, rather
                        // than the current page, because the result view has not moved to it yet.
                        this.SortingFunc(this.NextPage, (int)SortType.ByDate);
                    }
                    else
                    {
                        this.SortingFunc(this.NextPage, (int)SortType.ByMatch);
                    }

                    this.ugSearchHtmlControl1.NavigateToPage(this.NextPage);
                    this.ChangedwebbrowserVisible(true);
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_AllItemGot Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// FieldChanged event - clearing possibility !
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="eventArgs">EventArgs</param>
        private void FieldChanged(object sender, EventArgs eventArgs)
        {
            this.CheckClearAllState();
        }

        /// <summary>
        /// Init strings.
        /// </summary>
        /// <param name="Inst">Installation to get app GUI Lang path</param>
        public void InitializeStrings(Installation Inst = null)
        {
            // The Clear caption is set every time. The remaining texts are reloaded only when an
            // Installation is supplied.
            this.bClearAll.Text = SelteraResources.UG.ClearAll;

            if (Inst != null)
            {
                string CurrLang;
                // When the language has changed, CurrentLanguage is temporarily set back to the
                // previous language, so that UGStrings returns the old texts for comparison. It is
                // switched to the new language only while each replacement text is read. This way
                // only texts still showing an old default are replaced.
                if (Installation.PreviousLanguage != Installation.CurrentLanguage)
                {
                    CurrLang = Installation.CurrentLanguage;
                    Installation.CurrentLanguage = Installation.PreviousLanguage;
                    if (this.tSearchIn.Text == UGStrings.EntireDbText)
                    {
                        Installation.CurrentLanguage = CurrLang;
                        this.tSearchIn.Text = UGStrings.EntireDbText;
                        Installation.CurrentLanguage = Installation.PreviousLanguage;
                    }

                    // If the button shows the old Start text it gets the new Start text. Any other
                    // text is taken to be the Stop caption and is replaced with the new Stop text.
                    if (this.bStartSearch.Text == UGStrings.bStartSearchText)
                    {
                        Installation.CurrentLanguage = CurrLang;
                        this.bStartSearch.Text = UGStrings.bStartSearchText;
                        Installation.CurrentLanguage = Installation.PreviousLanguage;
                    }
                    else
                    {
                        Installation.CurrentLanguage = CurrLang;
                        this.bStartSearch.Text = UGStrings.bStopSearchText;
                        Installation.CurrentLanguage = Installation.PreviousLanguage;
                    }

                    // The matches label is formatted in the new language.
                    Installation.CurrentLanguage = CurrLang;
                    // Rebuilds the label from the stored indices, or from the total count after
                    // Show all, because the old text was formatted in the previous language.
                    if (this.lCurrentItemsNotAll)
                    {
                        this.lCurrentItems.Text = string.Format(UGStrings.SearchMatchesMask, this._beginIndex, this._endIndex, this.ugSearchHtmlControl1.RealItemCount);
                    }
                    else
                    {
                        this.lCurrentItems.Text = string.Format(UGStrings.FoundMatchesMask, this.ugSearchHtmlControl1.RealItemCount);
                    }
                }

                // Detaches the handler so that InitSorting's reset of the selection does not
                // trigger a re-sort. The previous selection and sort arrow are put back before the
                // handler is attached again.
                this.cbSort.SelectedIndexChanged -= this.cbSort_SelectedIndexChanged;
                int imageIndex = this.bSort.ImageIndex;
                int selIndex = this.cbSort.SelectedIndex;
                this.InitSorting();
                this.cbSort.SelectedIndex = selIndex;
                this.bSort.ImageIndex = imageIndex;
                this.cbSort.SelectedIndexChanged += this.cbSort_SelectedIndexChanged;
                // Each label below is right-aligned against its input: X = input.X - label.Width.
                // For example, Has words at 84 with a 60 px label lands at 24. The "to" label is
                // shifted 3 px further right.
                this.bSearchIn.Text = Inst.Resource("App/UG/SearchStrings/SearchIn", "Search &in...");
                this.lHasWords.Text = Inst.Resource("App/UG/SearchStrings/HasWords", "Has &words:");
                this.lHasWords.Location = new Point(this.tHasWords.Location.X - this.lHasWords.Size.Width, this.lHasWords.Location.Y);
                this.lDoesntHave.Text = Inst.Resource("App/UG/SearchStrings/DoesnHave", "&Doesn't have:");
                this.lDoesntHave.Location = new Point(this.tDoesntHave.Location.X - this.lDoesntHave.Size.Width, this.lDoesntHave.Location.Y);
                this.cbHasAttach.Text = Inst.Resource("App/UG/SearchStrings/HasAttachments", "Has &attachments");
                this.lFrom.Text = Inst.Resource("App/UG/SearchStrings/From", "Fro&m:");
                this.lFrom.Location = new Point(this.tFrom.Location.X - this.lFrom.Size.Width, this.lFrom.Location.Y);
                this.lTo.Text = Inst.Resource("App/UG/SearchStrings/To", "T&o:");
                this.lTo.Location = new Point(this.tTo.Location.X - this.lTo.Size.Width, this.lTo.Location.Y);
                this.lSubject.Text = Inst.Resource("App/UG/SearchStrings/Subject", "Sub&ject:");
                this.lSubject.Location = new Point(this.tSubject.Location.X - this.lSubject.Size.Width, this.lSubject.Location.Y);
                this.lDateRange.Text = Inst.Resource("App/UG/SearchStrings/DateRange", "Date ran&ge:");
                this.lDateRange.Location = new Point(this.dtFrom.Location.X - this.lDateRange.Size.Width, this.lDateRange.Location.Y);
                this.lDateTo.Text = Inst.Resource("App/UG/SearchStrings/DateTo", "to&:");
                this.lDateTo.Location = new Point(this.dtTo.Location.X - this.lDateTo.Size.Width + 3, this.lDateTo.Location.Y);
                this.cbMarkAll.Text = Inst.Resource("App/UG/SearchStrings/MarkAll", "Mar&k all");
                this.cbShowAll.Text = Inst.Resource("App/UG/SearchStrings/ShowAll", "Show a&ll");
                this.linkPrevoius.Text = Inst.Resource("App/UG/SearchStrings/Previous", "< Previous");
                this.linkNext.Text = Inst.Resource("App/UG/SearchStrings/Next", "Next >");
                // The result view reloads its own strings from the same installation.
                this.ugSearchHtmlControl1.InitializeStrings(Inst);
            }
        }

        /// <summary>
        /// Cancel cbSort KeyPress event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">KeyPressEventArgs</param>
        private void cbSort_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Swallows exactly one character after a non-arrow key press, then clears the
                // flag.
                if (this._needCancelSortKeyPress)
                {
                    this._needCancelSortKeyPress = false;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_cbSort_KeyPress Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Indicates whether cbSort KeyPress event needs to be canceled.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">PreviewKeyDownEventArgs</param>
        private void cbSort_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            try
            {
                // Up and Down are allowed through, so the arrow keys can still change the sort
                // order.
                if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down)
                {
                    this._needCancelSortKeyPress = true;
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_cbSort_PreviewKeyDown Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribed to the result view's PageChanged event; it updates the range label and the
        /// navigation links for the new page index.
        /// </summary>
        private void ugSearchHtmlControl1_PageChanged(int currentPage)
        {
            try
            {
                // The whole top bar is shown exactly when the search has at least one real item.
                this.linkNext.Visible =
                this.linkPrevoius.Visible =
                this.lCurrentItems.Visible =
                this.cbSort.Visible =
                this.cbShowAll.Visible =
                this.bSort.Visible = 
                this.cbMarkAll.Visible = 
                this.ugSearchHtmlControl1.RealItemCount != 0;

                // While the worker is running, it owns the enabled state of these controls, so
                // they are left alone here.
                if (!this.Searching)
                {
                    this.cbShowAll.Enabled =
                    this.linkNext.Enabled =
                    this.linkPrevoius.Enabled = this.ugSearchHtmlControl1.PageCount > 1;
                }

                // page
                int begin = currentPage * UGSearchHtmlControl.PageSize + 1;
                // Builds a 1-based range. With a page size of 50, page 2 gives 101 to 150; if the
                // search found 120 items, end is clipped to 120.
                int end = begin + UGSearchHtmlControl.PageSize - 1;
                if (end > this.ugSearchHtmlControl1.RealItemCount)
                {
                    end = this.ugSearchHtmlControl1.RealItemCount;
                }

                if (!this.Searching)
                {
                    // Previous is enabled on any page after the first, and Next on any page before
                    // the last.
                    this.linkPrevoius.Enabled = currentPage > 0;
                    this.linkNext.Enabled = currentPage < this.ugSearchHtmlControl1.PageCount - 1;
                }

                // Skips the label update if a negative page index made begin negative. Otherwise
                // it stores the bounds for InitializeStrings.
                if (begin >= 0)
                {
                    this.lCurrentItems.Text = string.Format(UGStrings.SearchMatchesMask, begin, end, this.ugSearchHtmlControl1.RealItemCount);
                    this._beginIndex = begin;
                    this._endIndex = end;
                    this.lCurrentItemsNotAll = true;
                }

                // If the longer label text now reaches the Next link, the link is moved 6 px past
                // the label and the container is widened to 12 px past the link.
                if (this.lCurrentItems.Left + this.lCurrentItems.Width + 6 > this.linkNext.Left)
                {
                    this.linkNext.Left = this.lCurrentItems.Left + this.lCurrentItems.Width + 6;
                    this.pTopControls.Width = this.linkNext.Left + this.linkNext.Width + 12;
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_ugSearchHtmlControl1_PageChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Init event delegates.
        /// </summary>
        protected override void InitDelegates()
        {
            // Connects the publisher's search-start and indexing-progress callbacks to this
            // control.
            this.mPublisher.StartedSearch += this.OnStartedSearch;
            this.mPublisher.ChangedIndex += this.OnChangedIndex;
        }

        /// <summary>
        /// Notification.
        /// </summary>
        /// <param name="command">UGCommand</param>
        /// <param name="obj">Object</param>
        /// <param name="toElement">Element to control name</param>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // Every command goes to the result view first, whatever this control then does
                // with it.
                this.ugSearchHtmlControl1.Notification(command, obj);
                switch (command)
                {
                    case UGCommand.ThemeChanged:
                        this.RedrawButtons();
                        break;
                    case UGCommand.SearchFinished:
                        // Finishing the search changes controls, so it runs on the UI thread.
                        MethodInvoker m = this.OnSearchFinish;
                        if (this.InvokeRequired)
                        {
                            this.Invoke(m);
                        }
                        else
                        {
                            m.Invoke();
                        }

                        break;
                    case UGCommand.ClearSearchPanel:
                        // Reading Handle creates the window handle if it does not exist yet; the
                        // Invoke below needs one.
                        IntPtr hndl = this.Handle;
                        MethodInvoker m2 = () =>
                        {
                            this.mPublisher.Notify(UGCommand.HideSearchTab, null);
                            this.bStartSearch.Text = UGStrings.bStartSearchText;
                            // Resets the query, every field and the result pages, and asks the
                            // publisher to hide the search tab, all on the UI thread.
                            this._searchQuery.FindFields.Clear();
                            this._searchQuery.FindIn.Clear();
                            this.tSearchIn.Text = UGStrings.EntireDbText;
                            this.tHasWords.Text = "";
                            this.tDoesntHave.Text = "";
                            this.tFrom.Text = "";
                            this.tTo.Text = "";
                            this.tSubject.Text = "";
                            this.cbHasAttach.Checked = false;
                            this.dtFrom.DateTimeValue = DateTime.MinValue;
                            this.dtTo.DateTimeValue = DateTime.MinValue;
                            this.ProcessButtons();
                            this.ugSearchHtmlControl1.ClearPages();
                        };

                        this.Invoke(m2);
                        break;
                    // Sets the Mark all box from code without side effects: the handler is
                    // detached, banMarkAll is raised and _acceptMarkAllCheckedChanged is lowered.
                    // Then the result view's flag is set, and all three are restored in reverse.
                    case UGCommand.UpdateMarkAll:
                        bool allMarked = (bool)obj;
                        this._acceptMarkAllCheckedChanged = false;
                        this.cbMarkAll.CheckedChanged -= this.cbMarkAll_CheckedChanged;
                        this.banMarkAll = true;
                        MethodInvoker mc = () =>
                        {
                            this.cbMarkAll.Checked = allMarked;
                        };
                        if (this.InvokeRequired)
                        {
                            this.Invoke(mc);
                        }
                        else
                        {
                            mc.Invoke();
                        }

                        this.ugSearchHtmlControl1.MarkAll = allMarked;
                        this.cbMarkAll.CheckedChanged += this.cbMarkAll_CheckedChanged;
                        this.banMarkAll = false;
                        this._acceptMarkAllCheckedChanged = true;
                        break;
                    case UGCommand.StartSearch:
                        this.StartSearch();
                        break;
                    case UGCommand.CancelStartSearch:
                        this.EnableAllInputControls(true);
                        break;
                    case UGCommand.ResetSearchControl:
                        // Acts only when a worker thread exists or the result view is running: it
                        // returns to the first page and then asks the worker to stop.
                        if (!(this.SearchThread == null && !this.ugSearchHtmlControl1.IsRunning))
                        {
                            this.ugSearchHtmlControl1.NavigateToPage(0);
                            this.StopSearch();
                        }

                        break;
                    case UGCommand.OpenFile:
                        // A newly opened file has no index data yet, so the indexing indicator is
                        // switched off.
                        this._searchIndexInfo = new IndexInfo();
                        this.ugSearchHtmlControl1.SetIndexing(false);
                        break;
                    case UGCommand.SetSearchInText:
                        string s = (string)obj;
                        this.tSearchIn.Text = s;
                        break;
                    case UGCommand.SetSelectedNodes:
                        // Replaces the search scope with the object ids of the chosen tree nodes,
                        // in list order; an empty list leaves FindIn empty.
                        List<UGTreeNode> nodeList = ((LordaRio.UI.DataTypes.SetSelectedNodesParams)obj).Nodes;
                        this._searchQuery.FindIn.Clear();
                        foreach (UGTreeNode node in nodeList)
                        {
                            this._searchQuery.FindIn.Add(node.node_info.Description.obj_id);
                        }

                        break;
                    case UGCommand.ProcessButtons:
                        this.ProcessButtons();
                        break;
                    // Commands this control does not handle go to the base class.
                    default:
                        base.Notification(command, obj);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_Notofication Error: " + command.ToString() + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Query.
        /// </summary>
        /// <param name="command">UGCommand</param>
        /// <param name="obj">Object</param>
        /// <param name="toElement">Element to control name string</param>
        /// <returns>Object</returns>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // A query aimed at a different owner gets null.
                if (!string.IsNullOrEmpty(toElement) && this.ControlOwned.ToString() != toElement)
                {
                    return null;
                }

                // Only the result view can answer; this control adds no answers of its own and
                // returns null otherwise.
                object o = this.ugSearchHtmlControl1.Query(command, obj);

                if (o != null)
                {
                    return o;
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "UGSearchControl_Query Error: " + command.ToString() + " " + ex.Message + " " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Link hot-keys.
        /// </summary>
        /// <param name="link">Boolean</param>
        public void LinkHotKey(bool link)
        {
            // true moves to the previous page and false to the next one, and only when that link
            // is both enabled and visible, so the hotkey behaves like clicking it. The null event
            // args are never read by the handlers.
            if (link)
            {
                if (this.linkPrevoius.Enabled && this.linkPrevoius.Visible)
                {
                    this.linkPrevoius_LinkClicked(this, null);
                }
            }
            else
            {
                if (this.linkNext.Enabled && this.linkNext.Visible)
                {
                    this.linkNext_LinkClicked(this, null);
                }
            }
        }

        /// <summary>
        /// Select combo box item function.
        /// </summary>
        /// <param name="sort">True - Ascending, False - Descending</param>
        public void SortComboBox(bool sort)
        {
            // true selects match order and false selects date order. Setting SelectedIndex raises
            // SelectedIndexChanged, which re-sorts the results.
            if (this.cbSort.Enabled && this.cbSort.Visible)
            {
                if (sort)
                {
                    this.cbSort.SelectedIndex = (int)SortType.ByMatch;
                }
                else
                {
                    this.cbSort.SelectedIndex = (int)SortType.ByDate;
                }
            }
        }
        #region UI funcs

        #region UI events

        #region Start search

        /// <summary>
        /// Search button click event.
        /// </summary>
        /// <param name="sender">Sender object - search button</param>
        /// <param name="e">EventArgs</param>
        private void bStartSearch_Click(object sender, EventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] bStartSearch Click");

                // Every click re-arms the one-time "indexing disabled" warning shown by
                // OnSearchFinish.
                this.needShowIndexingIsDisabledMsg = true;
                // If a worker exists, the result view is running or Searching is set, the click
                // stops the search: the button is disabled, the view goes back to page 0 and the
                // stop flag is raised.
                if (!(this.SearchThread == null && !this.ugSearchHtmlControl1.IsRunning && !this.Searching))
                {
                    this.bStartSearch.Enabled = false;
                    this.ugSearchHtmlControl1.NavigateToPage(0);
                    this.StopSearch();
                }
                else
                {
                    // Warnings are added only when index data exists or indexing is on. They are
                    // messages only; the search below starts in every case.
                    if (this._searchIndexInfo.Indexed != 0 || this.mPublisher.UseIndexing)
                    {
                        if (this.mPublisher.UseIndexing)
                        {
                            // While the file is being parsed or saved, the only warning is that
                            // indexing is paused, shown if the file index is not complete.
                            if (this.mPublisher.current_state == State.ST_PARSINGSAVING || this.mPublisher.current_state == State.ST_SAVING)
                            {
                                if (!this.mPublisher.FileIndexCompleted)
                                {
                                    WizardMessage msg = new WizardMessage(WizardMessage.MessageTypes.Warning, SelteraResources.UG.IndexingPausedTip);
                                    this.mPublisher.Notify(UGCommand.AddMessage, msg);
                                }
                            }
                            else
                            {
                                // A partial index (indexed below total) may give incomplete
                                // results, so the user is warned.
                                if (this._searchIndexInfo.Indexed < this._searchIndexInfo.Total)
                                {
                                    WizardMessage msg = new WizardMessage(WizardMessage.MessageId.IndexInProgressWarning, WizardMessage.MessageTypes.Warning, UGStrings.IndexingInProgress);
                                    this.mPublisher.Notify(UGCommand.AddMessage, msg);
                                }

                                if (!this.mPublisher.UseFullIndexing)
                                {
                                    // In light indexing mode, the warning is shown when the
                                    // publisher reports a maximum index above 0 or the file index
                                    // is not yet complete.
                                    if ((ulong)this.mPublisher.Request(UGCommand.GetMaxIndex, null) > 0 || !this.mPublisher.FileIndexCompleted)
                                    {
                                        WizardMessage msg = new WizardMessage(WizardMessage.MessageId.LightIndexingSearchWarning, WizardMessage.MessageTypes.Warning, SelteraResources.UG.LightIndexingSearchWarning);
                                        this.mPublisher.Notify(UGCommand.AddMessage, msg);
                                    }
                                }
                            }
                        }
                    }

                    this.StartSearch();
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_bStartSearch_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Start Search func.
        /// </summary>
        public void StartSearch()
        {
            // An MDF is searched with its SQL condition.
            if (this.StartSqlSearch())
            {
                return;
            }

            // FindFields is rebuilt from the current inputs on every search; FindIn keeps the
            // scope chosen earlier.
            this._searchQuery.FindFields.Clear();

            // Text fields that are empty, or contain only an asterisk, add nothing.
            this.AddSearchField(ref this._searchQuery.FindFields, SearchField.HasWords);
            this.AddSearchField(ref this._searchQuery.FindFields, SearchField.DoesntHaveWords);
            this.AddSearchField(ref this._searchQuery.FindFields, SearchField.From);
            this.AddSearchField(ref this._searchQuery.FindFields, SearchField.To);
            this.AddSearchField(ref this._searchQuery.FindFields, SearchField.Subject);

            //// HasAttach check
            this.AddSearchField(ref this._searchQuery.FindFields, SearchField.HasAttach);

            //// Date fields
            AsfResult dateAdd = this.AddSearchDateField(ref this._searchQuery.FindFields, SearchField.DateFrom);
            // A date shown by the picker that did not become a field means parsing failed, so the
            // search is cancelled with the format error.
            if (dateAdd != AsfResult.Added && !string.IsNullOrEmpty(this.GetSearchFieldText(SearchField.DateFrom)))
            {
                //// Error or Not Added, when it needs to.
                this.ShowError(UGStrings.InvalidDateFormatText);
                return;
            }

            dateAdd = this.AddSearchDateField(ref this._searchQuery.FindFields, SearchField.DateTo);
            if (dateAdd != AsfResult.Added && !string.IsNullOrEmpty(this.GetSearchFieldText(SearchField.DateTo)))
            {
                //// Error or Not Added, when it needs to.
                this.ShowError(UGStrings.InvalidDateFormatText);
                return;
            }

            // Both dates or neither must be set. If only the From date is picked, nullfields
            // becomes 1 and the search is rejected.
            int nullfields = 0;
            if (string.IsNullOrEmpty(this.GetSearchFieldText(SearchField.DateTo)))
            {
                nullfields++;
            }

            if (string.IsNullOrEmpty(this.GetSearchFieldText(SearchField.DateFrom)))
            {
                nullfields++;
            }

            if (nullfields == 1)
            {
                this.ShowError(UGStrings.InvalidDateFormatText);
                return;
            }

            // Unset pickers hold DateTime.MinValue, so two empty dates pass this test. A To date
            // earlier than the From date is rejected.
            if (this.dtTo.DateTimeValue < this.dtFrom.DateTimeValue)
            {
                this.ShowError(SelteraResources.UG.InvalidDateRange);

                return;
            }

            //// Disable ErrorAllert till the end of search.
            this.mPublisher.Notify(UGCommand.DisableErrorMessages, null);

            //// Clear Html cuch;
            this.ugSearchHtmlControl1.ClearPages();
            // The old pages are cleared before the view is marked running, so ProcessButtons below
            // sees a running search and disables the inputs.
            this.ugSearchHtmlControl1.SetRunning();

            this.bStartSearch.Text = UGStrings.bStopSearchText;

            // Leaves Show all mode. If the box was checked, its handler runs and switches the view
            // back to pages.
            this.cbShowAll.Checked = false;

            // Same pattern as the UpdateMarkAll notification: clearing Mark all for the new search
            // must not start the mark-all worker.
            this.cbMarkAll.CheckedChanged -= this.cbMarkAll_CheckedChanged;
            this.banMarkAll = true;
            this.cbMarkAll.Checked = false;
            this.ugSearchHtmlControl1.MarkAll = false;
            this.cbMarkAll.CheckedChanged += this.cbMarkAll_CheckedChanged;
            this.banMarkAll = false;
            // Each search starts sorted by match in ascending order, which matches the reset done
            // in OnStartedSearch.
            this.InitSorting();
            this.ProcessButtons();
            this.mPublisher.StartSearch();
        }

        /// <summary>
        /// Init Sort ComboBox items.
        /// </summary>
        private void InitSorting()
        {
            // The item order must match SortType: index 0 is ByMatch and index 1 is ByDate,
            // because the code casts between SelectedIndex and SortType.
            this.cbSort.Items.Clear();
            this.cbSort.Items.Add(UGStrings.SortByMatch);
            this.cbSort.Items.Add(UGStrings.SortByDate);
            this.cbSort.SelectedIndex = (int)SortType.ByMatch;
            this.bSort.ImageIndex = 0;
            this.bSortToolTip.SetToolTip(this.bSort, UGStrings.SortAscHint);
        }
        #endregion
        #endregion

        #region Search thread

        /// <summary>
        /// On Started Search.
        /// </summary>
        /// <param name="searcher">Searcher</param>
        /// <returns>QueryState</returns>
        private QueryState OnStartedSearch(Searcher searcher)
        {
            // Resets sorting to ascending by match and NextPage to 0, stores the searcher and
            // clears the stop flag, all before the worker starts so that it sees fresh state.
            try
            {
                this.Log(LogType.info, "[UGSearchControl] OnStartedSearch");
                this.ugSearchHtmlControl1.SortingADType = true;
                this.ugSearchHtmlControl1.SortingType = (int)SortType.ByMatch;
                this.NextPage = 0;
                this._searcher = searcher;
                this._stopSearchFlag = false;
                this.SearchThread = new Thread(this.ThreadProcSearch) { Name = "SearchThread" };
                // The shared _searchQuery is passed as the thread argument; ThreadProcSearch casts
                // it back to FindQuery.
                this.SearchThread.Start(this._searchQuery);
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_OnStartedSearch Error: " + ex.Message + " " + ex.StackTrace);
            }

            // Returns Running even when starting the worker failed; the failure is only logged.
            return QueryState.Running;
        }

        /// <summary>
        /// Search thread proc.
        /// </summary>
        /// <param name="searchQuery">Search query</param>
        private void ThreadProcSearch(object searchQuery)
        {
            // Runs on the worker thread. Every UI change goes through Invoke, while result-list
            // updates go straight to the result view.
            try
            {
                this.Log(LogType.info, "[UGSearchControl] ThreadProcSearch Start");

                // Searching is set on the UI thread together with disabling the result controls,
                // so UI handlers never see Searching false while these are disabled.
                MethodInvoker disableControls = () =>
                {
                    //// Disable buttons while the search continues
                    this.Searching = true;
                    this.cbMarkAll.Enabled = false;
                    this.cbSort.Enabled = false;
                    this.cbShowAll.Enabled = false;
                    this.bSort.Enabled = false;
                };

                if (this.InvokeRequired)
                {
                    this.Invoke(disableControls);
                }
                else
                {
                    disableControls.Invoke();
                }

                this.ugSearchHtmlControl1.RefreshSearchingItemsEmulList();
                // Replaces the emulated check table while holding the lock of the table being
                // replaced.
                lock (this.ugSearchHtmlControl1._itemsEmul.SyncRoot)
                {
                    this.ugSearchHtmlControl1._itemsEmul = new Hashtable();
                }

                this._totalFound = 0;

                FindQuery sQuery = (FindQuery)searchQuery;
                // The first pass asks for match order; its results fill _searchIDs and the
                // emulated check list.
                sQuery.DateOrder = false;
                this._searcher.DoSearch(sQuery);

                ObjectInfo f = null;
                int curr = 0;
                // Ends when the searcher has no more results or the stop flag is set.
                while (this._searcher.GetNextSearchValue(ref f))
                {
                    if (this._stopSearchFlag)
                    {
                        break;
                    }

                    curr++;
                    this._totalFound++;
                    SearchItemID searchItemId = new SearchItemID();
                    // Range is the 1-based rank in match order.
                    searchItemId.Range = curr;
                    searchItemId.ObjInfo = f;
                    this.ugSearchHtmlControl1.AddSearchItemId(searchItemId);

                    // curr - 1 is the zero-based position that AddItemInEmulList reads back from
                    // _searchIDs.
                    this.AddItemInEmulList(curr - 1);

                    // The key has the same Id / SubId / ParentId shape that AddItemInEmulList
                    // stored the entry under.
                    IdParentId objKey = new IdParentId();
                    objKey.Id = searchItemId.ObjInfo.obj_id.Id;
                    objKey.SubId = searchItemId.ObjInfo.obj_id.SubId;
                    objKey.ParentId = searchItemId.ObjInfo.obj_id.Parent.Id;

                    // Asks the tree for the item's parent node and its check state; a fully
                    // checked parent marks the item checked in the emulated list.
                    UGTreeNode itemNode = (UGTreeNode)this.mPublisher.Request(UGCommand.GetItemParentNodeById, searchItemId.ObjInfo);
                    int nodeCheck = (int)this.mPublisher.Request(UGCommand.GetCheck, itemNode);
                    if (nodeCheck == UGTree.m_TRUE)
                    {
                        lock (this.ugSearchHtmlControl1._itemsEmul.SyncRoot)
                        {
                            NodeInfoStruct nodeInf = (NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey];
                            nodeInf.Checked = true;
                            this.ugSearchHtmlControl1._itemsEmul[objKey] = nodeInf;
                            this.ugSearchHtmlControl1.UpdateEmulListItem(nodeInf, true);
                        }
                    }
                    else if ((int)this.mPublisher.Request(UGCommand.GetStateImageIndex, itemNode) == UGTree.m_UNKNOWN)
                    {
                        // For a parent in the unknown (partial) state, the item is marked checked
                        // only if SearchingItemsEmulList recorded it as true under the full key
                        // that includes RootId and ParentRootId.
                        lock (this.ugSearchHtmlControl1._itemsEmul.SyncRoot)
                        {
                            IdParentId itemIdPathRestoring = new IdParentId
                            {
                                Id = ((NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey]).Description.obj_id.Id,
                                SubId = ((NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey]).Description.obj_id.SubId,
                                RootId = ((NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey]).Description.obj_id.RootId,
                                ParentId = ((NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey]).Description.obj_id.Parent.Id,
                                ParentRootId = ((NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey]).Description.obj_id.Parent.RootId
                            };
                            if (this.ugSearchHtmlControl1.SearchingItemsEmulList.ContainsKey(itemIdPathRestoring) && this.ugSearchHtmlControl1.SearchingItemsEmulList[itemIdPathRestoring])
                            {
                                NodeInfoStruct nodeInf = (NodeInfoStruct)this.ugSearchHtmlControl1._itemsEmul[objKey];
                                nodeInf.Checked = true;
                                this.ugSearchHtmlControl1._itemsEmul[objKey] = nodeInf;
                            }
                        }
                    }

                    // Only the first page's items are requested during the search, so the first
                    // page can be shown; later pages are fetched on demand by RequestItems.
                    if (curr <= UGSearchHtmlControl.PageSize)
                    {
                        this.mPublisher.GetSearchItem(f);
                    }
                }

                // After the first pass, the mark-all state and the range label are refreshed on
                // the UI thread, before the date pass starts.
                MethodInvoker m = () =>
                {
                    this.ugSearchHtmlControl1.UpdateMarkAll();
                    //// CurrentItems label
                    int begin = this.ugSearchHtmlControl1.CurrentPageNum * UGSearchHtmlControl.PageSize + 1;

                    int end = begin + UGSearchHtmlControl.PageSize - 1;

                    if (end > this.ugSearchHtmlControl1.RealItemCount)
                    {
                        end = this.ugSearchHtmlControl1.RealItemCount;
                    }

                    if (begin >= 0)
                    {
                        this.lCurrentItems.Text = string.Format(UGStrings.SearchMatchesMask, begin, end, this.ugSearchHtmlControl1.RealItemCount);
                        this._beginIndex = begin;
                        this._endIndex = end;
                        this.lCurrentItemsNotAll = true;
                    }
                };

                if (this.InvokeRequired)
                {
                    this.Invoke(m);
                }
                else
                {
                    m.Invoke();
                }

                // The second pass asks for date order and fills _searchIDsDate, which the
                // date-sort paths index in parallel with _searchIDs.
                sQuery = (FindQuery)searchQuery;
                sQuery.DateOrder = true;
                this._searcher.DoSearch(sQuery);

                f = null;
                curr = 0;
                while (this._searcher.GetNextSearchValue(ref f))
                {
                    // A stop request ends this pass only once the date list is at least as long as
                    // the match list, so every index valid in _searchIDs is also valid in
                    // _searchIDsDate.
                    if (this._stopSearchFlag && this.ugSearchHtmlControl1._searchIDsDate.Count >= this.ugSearchHtmlControl1._searchIDs.Count)
                    {
                        break;
                    }

                    curr++;
                    this._totalFound++;
                    SearchItemID searchItemId = new SearchItemID();
                    searchItemId.Range = curr;
                    searchItemId.ObjInfo = f;
                    this.ugSearchHtmlControl1.AddSearchItemIdDate(searchItemId);
                }

                this.mPublisher.EndSearch();

                // Re-enables the result controls, restores the Start caption and clears
                // SearchThread and Searching on the UI thread.
                MethodInvoker m2 = () =>
                {
                    this.cbMarkAll.Enabled =
                    this.cbSort.Enabled =
                    this.cbShowAll.Enabled =
                    this.bSort.Enabled = true;
                    if (!this.bStartSearch.Enabled)
                    {
                        this.bStartSearch.Enabled = true;
                    }

                    this.bStartSearch.Text = UGStrings.bStartSearchText;
                    this.SearchThread = null;
                    this.Searching = false;
                };

                if (this.InvokeRequired)
                {
                    this.Invoke(m2);
                }
                else
                {
                    m2.Invoke();
                }

                // Sent after Searching is cleared, so OnSearchFinish, which Notification runs for
                // this command, sees the finished state.
                this.mPublisher.Notify(UGCommand.SearchFinished, null);

                this.Log(LogType.info, "[UGSearchControl] ThreadProcSearch End");
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_ThreadProcSearch Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Add item to emulated list.
        /// </summary>
        /// <param name="number">int - separately item's number in list</param>
        private void AddItemInEmulList(int number)
        {
            // Builds the emulated-list entry for one result; it is checked if _itemsChecked holds
            // an entry with the same Id, SubId and parent Id.
            SearchItemFullInfo it = new SearchItemFullInfo();
            it.ItemInfo = new ItemInfo();
            it.ItemInfo.Description = this.ugSearchHtmlControl1._searchIDs[number].ObjInfo;

            int nIndex = this.ugSearchHtmlControl1._itemsChecked.FindIndex(value =>
            {
                if (value != null && value.ObjInfo.Id == this.ugSearchHtmlControl1._searchIDs[number].ObjInfo.Id
                && value.ObjInfo.SubId == this.ugSearchHtmlControl1._searchIDs[number].ObjInfo.SubId &&
               value.ObjInfo.Parent.Id == this.ugSearchHtmlControl1._searchIDs[number].ObjInfo.Parent.Id)
                {
                    return true;
                }

                return false;
            });
            // FindIndex returns -1 when no match exists, and the entry then starts unchecked.
            if (nIndex != -1)
            {
                it.ItemInfo.Checked = true;
            }
            else
            {
                it.ItemInfo.Checked = false;
            }

            IdParentId objKey = new IdParentId();
            objKey.Id = it.ItemInfo.Description.obj_id.Id;
            objKey.SubId = it.ItemInfo.Description.obj_id.SubId;
            objKey.ParentId = it.ItemInfo.Description.obj_id.Parent.Id;

            NodeInfoStruct inf = new NodeInfoStruct();
            inf.Checked = it.ItemInfo.Checked;
            inf.Description = it.ItemInfo.Description;

            // Hashtable.Add throws on a duplicate key; the exception reaches ThreadProcSearch's
            // catch, which logs it and ends that search run.
            lock (this.ugSearchHtmlControl1._itemsEmul.SyncRoot)
            {
                this.ugSearchHtmlControl1._itemsEmul.Add(objKey, inf);
                this.ugSearchHtmlControl1.UpdateEmulListItem(inf, inf.Checked);
            }
        }
        #endregion

        #region Search Fields

        /// <summary>
        /// Add search field if have.
        /// </summary>
        /// <param name="fieldList">Search field list by ref</param>
        /// <param name="field">Search field</param>
        /// <returns>AsfResult</returns>
        private AsfResult AddSearchField(ref List<FindField> fieldList, SearchField field)
        {
            // Returns Error when the field has no engine name, NotAdded when its text is empty,
            // and Added after appending one FindField.
            string fieldName = GetSearchFieldName(field);
            string fieldText = this.GetSearchFieldText(field);
            if (!string.IsNullOrEmpty(fieldName))
            {
                if (!string.IsNullOrEmpty(fieldText))
                {
                    FindField newField = new FindField();
                    newField.FieldName = fieldName;
                    newField.FindString = fieldText;
                    fieldList.Add(newField);
                    return AsfResult.Added;
                }

                return AsfResult.NotAdded;
            }

            return AsfResult.Error;
        }

        /// <summary>
        /// Add search date field.
        /// </summary>
        /// <param name="fieldList">Search field list by ref</param>
        /// <param name="field">Search field</param>
        /// <returns>AsfResult</returns>
        private AsfResult AddSearchDateField(ref List<FindField> fieldList, SearchField field)
        {
            string fieldName = GetSearchFieldName(field);
            string fieldText = this.GetSearchFieldText(field);
            if (string.IsNullOrEmpty(fieldName))
            {
                return AsfResult.Error;
            }

            if (string.IsNullOrEmpty(fieldText))
            {
                return AsfResult.NotAdded;
            }

            DateTime fieldDate;
            // Parses exactly dd.MM.yyyy with a culture-independent DateTimeFormatInfo, so the
            // user's locale does not change how the date is read.
            if (DateTime.TryParseExact(fieldText, UGSearchControl.DateFormat, new DateTimeFormatInfo(), DateTimeStyles.None, out fieldDate))
            {
                // The engine receives yyyyMMdd with zero padding, so day 5 of month 3 ends in
                // "0305".
                FindField newField = new FindField { FieldName = fieldName, FindString = fieldDate.Year.ToString("0000") + fieldDate.Month.ToString("00") + fieldDate.Day.ToString("00") };
                fieldList.Add(newField);
                return AsfResult.Added;
            }

            // A parse failure returns NotAdded; StartSearch turns that into the format error
            // because the text is not empty.
            return AsfResult.NotAdded;
        }

        /// <summary>
        /// Get search field name in AF.
        /// </summary>
        /// <param name="field">Search field</param>
        /// <returns>String - search field name</returns>
        public static string GetSearchFieldName(SearchField field)
        {
            // Maps each criterion to the field name the search engine expects.
            switch (field)
            {
                case SearchField.HasWords:
                    return "HaveWords";
                case SearchField.DoesntHaveWords:
                    return "Exclude";
                case SearchField.From:
                    return "From";
                case SearchField.To:
                    return "To";
                case SearchField.Subject:
                    return "Subject";
                case SearchField.DateFrom:
                    return "DateFrom";
                case SearchField.DateTo:
                    return "DateTo";
                case SearchField.HasAttach:
                    return "HaveAtt";
            }

            // Unmapped values return an empty name, which AddSearchField and AddSearchDateField
            // report as Error.
            return "";
        }

        /// <summary>
        /// Get search field text from GUI.
        /// </summary>
        /// <param name="field">Search field</param>
        /// <returns>Search field text</returns>
        private string GetSearchFieldText(SearchField field)
        {
            // A field holding only an asterisk is treated as empty, so it adds no criterion.
            switch (field)
            {
                case SearchField.HasWords:
                    if (this.tHasWords.Text == Asterisk)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return this.tHasWords.Text;
                    }

                case SearchField.DoesntHaveWords:
                    if (this.tDoesntHave.Text == Asterisk)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return this.tDoesntHave.Text;
                    }

                case SearchField.From:
                    if (this.tFrom.Text == Asterisk)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return this.tFrom.Text;
                    }

                case SearchField.To:
                    if (this.tTo.Text == Asterisk)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return this.tTo.Text;
                    }

                case SearchField.Subject:
                    if (this.tSubject.Text == Asterisk)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return this.tSubject.Text;
                    }

                case SearchField.DateFrom:
                    // DateTime.MinValue marks an unset picker (the designer starts both at tick
                    // 0). Set dates are formatted with DateFormat, so AddSearchDateField can parse
                    // them back.
                    if (this.dtFrom.DateTimeValue == DateTime.MinValue)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        DateTime date = this.dtFrom.DateTimeValue;
                        return date.ToString(UGSearchControl.DateFormat);
                    }

                case SearchField.DateTo:
                    if (this.dtTo.DateTimeValue == DateTime.MinValue)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return this.dtTo.DateTimeValue.ToString(UGSearchControl.DateFormat);
                    }

                case SearchField.HasAttach:
                    // The attachment criterion is "1" when checked and empty, so not added,
                    // otherwise.
                    return this.cbHasAttach.Checked ? "1" : "";
            }

            return "";
        }

        /// <summary>
        /// Show error function.
        /// </summary>
        /// <param name="message">Message text</param>
        private void ShowError(string message)
        {
            // Errors are shown through the publisher's message area rather than a dialog.
            this.mPublisher.Notify(UGCommand.AddMessage, new WizardMessage(WizardMessage.MessageTypes.Error, message));
        }
        #endregion

        #region safe search buttons

        /// <summary>
        /// Stop search func.
        /// </summary>
        private void StopSearch()
        {
            // The button stays disabled until the worker finishes. If no search is marked as
            // running, the Start state is restored at once, since no worker will do it.
            this.bStartSearch.Enabled = false;
            this._stopSearchFlag = true;
            if (!this.Searching)
            {
                this.bStartSearch.Enabled = true;
                this.bStartSearch.Text = UGStrings.bStartSearchText;
            }
        }

        /// <summary>
        /// Process Start button.
        /// </summary>
        public void ProcessButtons()
        {
            // Always uses Invoke, so the control needs a window handle. While a search runs,
            // inputs are disabled; when idle they are enabled, but Mark all stays off when there
            // are no results.
            MethodInvoker m = () =>
            {
                if (this.SearchThread != null || this.ugSearchHtmlControl1.IsRunning)
                {
                    this.EnableAllInputControls(false);
                }
                else
                {
                    this.EnableAllInputControls(true);
                    if (this.ugSearchHtmlControl1.GetSearchItemCount() == 0)
                    {
                        this.cbMarkAll.Enabled = false;
                    }
                }
            };

            this.Invoke(m);
        }

        /// <summary>
        /// Enable or disable al UI controls func.
        /// </summary>
        /// <param name="enable">Bool - true - enable, false - disable</param>
        private void EnableAllInputControls(bool enable)
        {
            // Mark all is left alone while its worker runs or a search is running; those paths set
            // its state themselves.
            if (!this.MarkAllThreadSet && !this.Searching)
            {
                this.cbMarkAll.Enabled = enable;
            }

            this.bSearchIn.Enabled = enable;
            this.tSearchIn.Enabled = enable;
            this.tHasWords.Enabled = enable;
            this.tDoesntHave.Enabled = enable;
            this.tFrom.Enabled = enable;
            this.tTo.Enabled = enable;
            this.tSubject.Enabled = enable;
            this.dtFrom.Enabled = enable;
            this.dtTo.Enabled = enable;
            this.cbHasAttach.Enabled = enable;
            // While searching, sort and Show all belong to the worker and are not touched here.
            if (!this.Searching)
            {
                this.cbShowAll.Enabled = enable;
                this.bSort.Enabled = enable;
                this.cbSort.Enabled = enable;
            }

            // On enable, Previous is turned on only after the first page and Next only before the
            // last. On disable both are turned off; an enable call never turns either of them off.
            if (enable && this.ugSearchHtmlControl1.CurrentPageNum > 0)
            {
                this.linkPrevoius.Enabled = enable;
            }
            else if (!enable)
            {
                this.linkPrevoius.Enabled = enable;
            }

            if (enable && this.ugSearchHtmlControl1.CurrentPageNum < this.ugSearchHtmlControl1.PageCount - 1)
            {
                this.linkNext.Enabled = enable;
            }
            else if (!enable)
            {
                this.linkNext.Enabled = enable;
            }

            // Restores the results layout that ShowNoResultsPage changes: the top bar visible and
            // the browser placed just under it, taking the remaining height.
            this.panel2.Visible = true;
            this.ugSearchHtmlControl1.Top = this.panel2.Height - 1; // browser Top offset.
            this.ugSearchHtmlControl1.Height = this.splitContainer1.Panel2.Height - this.panel2.Height;

            // The result view is hidden, with a wait cursor, while inputs are disabled.
            if (enable)
            {
                this.ugSearchHtmlControl1.Visible = true;
                this.splitContainer1.Panel2.UseWaitCursor = false;
            }
            else
            {
                this.ugSearchHtmlControl1.Visible = false;
                this.splitContainer1.Panel2.UseWaitCursor = true;
            }

            this.RedrawButtons();
            this.CheckClearAllState();
        }

        /// <summary>
        /// Safe OnSearchFinish call.
        /// </summary>
        private void OnSearchFinish()
        {
            // While Searching is still set, the button stays as StopSearch left it.
            if (!this.Searching)
            {
                this.bStartSearch.Enabled = true;
            }

            // Finishes when nothing is listed and nothing is pending, or when the result view
            // reports it can finish. && binds before ||, so CanFinish alone is enough.
            if (this.ugSearchHtmlControl1.GetSearchItemCount() == 0 && this.ugSearchHtmlControl1.GetWaitingItemsCount() == 0 || this.ugSearchHtmlControl1.CanFinish)
            {
                this.ugSearchHtmlControl1.SetNotRunning();

                if (!this.Searching)
                {
                    this.bStartSearch.Text = UGStrings.bStartSearchText;
                }

                this.SearchThread = null;
                this.ProcessButtons();

                // No results shows the empty page with a summary of the query. Otherwise, with
                // indexing off and no index data, the incomplete-results warning is shown once per
                // click.
                if (this._totalFound == 0)
                {
                    this.ShowNoResultsPage();
                }
                else if (this._searchIndexInfo.Indexed == 0 && !this.mPublisher.UseIndexing && this.needShowIndexingIsDisabledMsg)
                {
                    WizardMessage msg = new WizardMessage(WizardMessage.MessageId.IndexingIsDisabledResultIncomplete, WizardMessage.MessageTypes.Warning, SelteraResources.UG.IndexingIsDisabledResultIncomplete);
                    this.mPublisher.Notify(UGCommand.AddMessage, msg);
                    this.needShowIndexingIsDisabledMsg = false;
                }

                this.ugSearchHtmlControl1.Focus();
            }
        }
        #endregion

        /// <summary>
        /// Show no results page.
        /// </summary>
        private void ShowNoResultsPage()
        {
            // The top bar is hidden and the browser fills the whole right pane (Top -1, full
            // height); EnableAllInputControls undoes this.
            this.panel2.Visible = false;

            // hide scrollbar
            this.panel2.AutoScroll = false;
            this.ugSearchHtmlControl1.Top = -1; // browser Top offset.
            this.ugSearchHtmlControl1.Height = this.splitContainer1.Panel2.Height;

            string query = this.GetSearchQuery();
            // The empty page describes the query in the labels' words; see GetSearchQuery.
            this.ugSearchHtmlControl1.ShowPage(this.ugSearchHtmlControl1.GetEmptyBody(query));
        }

        /// <summary>
        /// Get HTML control.
        /// </summary>
        /// <returns>UGSearchHtmlControl</returns>
        public UGSearchHtmlControl GetHtmlCtrl()
        {
            return this.ugSearchHtmlControl1;
        }

        #region Show search tree dialog

        /// <summary>
        /// Search in button click event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArg</param>
        private void bSearchIn_Click(object sender, EventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] bSearch Click");

                // Asks the main control to open the tree dialog where the search scope is chosen;
                // its answer comes back as SetSelectedNodes and SetSearchInText.
                this.mPublisher.Notify(UGCommand.ShowTreeDialog, null, WELVATOR.ControlOwned.main.ToString());
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_bSearchIn_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Indexing - OnChangedIndex.
        /// </summary>
        /// <param name="indexLeft">Index left</param>
        /// <param name="total">Total</param>
        /// <param name="indexed">Indexed</param>
        /// <param name="text">Text</param>
        /// <param name="isFull">True, if full</param>
        /// <returns>QueryState</returns>
        public QueryState OnChangedIndex(int indexLeft, ulong total, ulong indexed, string text, bool isFull)
        {
            try
            {
                // Stores the progress for the warnings chosen in bStartSearch_Click and
                // OnSearchFinish.
                this._searchIndexInfo.Total = total;
                this._searchIndexInfo.Indexed = indexed;
                this._searchIndexInfo.Left = indexLeft;
                this._searchIndexInfo.Text = text;

                // The indexing indicator stays on while indexed < total; 40 of 100 turns it on,
                // and 100 of 100 turns it off.
                this.ugSearchHtmlControl1.SetIndexing(indexed < total);
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_OnChangedIndex Error: " + ex.Message + " " + ex.StackTrace);
            }

            // Returns Running whether or not storing the values failed.
            return QueryState.Running;
        }

        /// <summary>
        /// Get search start button.
        /// </summary>
        /// <returns>Button</returns>
        public Button GetStartButton()
        {
            return this.bStartSearch;
        }

        /// <summary>
        /// Mark all - call all items mark function.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void cbMarkAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] MarkAll");

                Thread th;
                // Under the lock, a user change disables Search and Mark all and starts the
                // mark-all worker; changes made from code with banMarkAll raised start nothing.
                lock (this.lockCheckedChangedThread)
                {
                    if (!this.banMarkAll)
                    {
                        this.bStartSearch.Enabled = false;
                        this.cbMarkAll.Enabled = false;
                        this.MarkAllThreadSet = true;
                        th = new Thread(this.CheckedChangedThread);
                        th.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_cbMarkAll_CheckedChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CheckedChangedThread()
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] CheckedChangedThread Start");

                // Copies the emulated entries under the table lock, stopping early if the
                // application is closing, so MarkAllItems works on a snapshot.
                List<SearchItemFullInfo> list = new List<SearchItemFullInfo>();
                lock (this.ugSearchHtmlControl1._itemsEmul.SyncRoot)
                {
                    foreach (NodeInfoStruct nodeInfo in this.ugSearchHtmlControl1._itemsEmul.Values)
                    {
                        if (this.mPublisher.ApplicationClose)
                        {
                            break;
                        }

                        SearchItemFullInfo item = new SearchItemFullInfo();
                        item.ItemInfo = new ItemInfo();
                        item.ItemInfo.Checked = nodeInfo.Checked;
                        item.ItemInfo.Description = nodeInfo.Description;
                        list.Add(item);
                    }
                }

                // The flag is always updated. Only in page mode are the visible page's check boxes
                // updated as well.
                this.ugSearchHtmlControl1.MarkAll = this.cbMarkAll.Checked;
                if (!this.cbShowAll.Checked)
                {
                    this.ugSearchHtmlControl1.UpdatePageChecks(this.cbMarkAll.Checked);
                }

                // Skipped when the change came from the UpdateMarkAll notification, which set the
                // state from outside.
                if (this._acceptMarkAllCheckedChanged)
                {
                    this.ugSearchHtmlControl1.MarkAllItems(this.cbMarkAll.Checked, this.cbShowAll.Checked, list);
                }

                MethodInvoker m = () =>
                {
                    this.cbMarkAll.Enabled = true;
                    this.bStartSearch.Enabled = true;
                };
                // Re-enables the two controls disabled by cbMarkAll_CheckedChanged on the UI
                // thread, then clears MarkAllThreadSet.
                this.Invoke(m);

                this.MarkAllThreadSet = false;

                this.Log(LogType.info, "[UGSearchControl] CheckedChangedThread End");
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_CheckedChangedThread Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #region Sorting

        /// <summary>
        /// Sort AD button click event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void bSort_Click(object sender, EventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] SortAD");

                // Flips between ascending (true) and descending (false) and hides the view until
                // it is redrawn.
                this.ugSearchHtmlControl1.SortingADType = !this.ugSearchHtmlControl1.SortingADType;

                this.ChangedwebbrowserVisible(false);
                // Descending shows image 1 with the descending hint, and ascending shows image 0
                // with the ascending hint.
                if (!this.ugSearchHtmlControl1.SortingADType)
                {
                    this.bSort.ImageIndex = 1;
                    this.bSortToolTip.SetToolTip(this.bSort, UGStrings.SortDescHint);
                }
                else
                {
                    this.bSort.ImageIndex = 0;
                    this.bSortToolTip.SetToolTip(this.bSort, UGStrings.SortAscHint);
                }

                // Works only with a valid current page; the sort type is taken from the combo box.
                if (this.ugSearchHtmlControl1.CurrentPageNum >= 0 && this.ugSearchHtmlControl1.CurrentPageNum < this.ugSearchHtmlControl1.PageCount)
                {
                    this.ugSearchHtmlControl1.SortingType = this.cbSort.SelectedIndex;
                    // In Show all mode the whole list is re-sorted and shown at once, since every
                    // item is already loaded.
                    if (this.ugSearchHtmlControl1._isAllShown)
                    {
                        if (this.ugSearchHtmlControl1.SortingType == (int)SortType.ByDate)
                        {
                            this.SortingFunc(-1, (int)SortType.ByDate);
                        }
                        else
                        {
                            this.SortingFunc(-1, (int)SortType.ByMatch);
                        }

                        this.ugSearchHtmlControl1.ShowAllItems();
                        this.ChangedwebbrowserVisible(true);
                    }
                    else if (!this.RequestItems(this.ugSearchHtmlControl1.CurrentPageNum))
                    {
                        // RequestItems returned false, so every item of the page is already
                        // loaded: the page is sorted locally and shown again. When it returns true
                        // the view stays hidden until the items arrive.
                        if (this.cbSort.SelectedIndex == (int)SortType.ByDate)
                        {
                            this.SortingFunc(this.ugSearchHtmlControl1.CurrentPageNum, (int)SortType.ByDate);
                        }
                        else
                        {
                            this.SortingFunc(this.ugSearchHtmlControl1.CurrentPageNum, (int)SortType.ByMatch);
                        }

                        this.ugSearchHtmlControl1.NavigateToPage(this.ugSearchHtmlControl1.CurrentPageNum);
                        this.ChangedwebbrowserVisible(true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_bSort_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region Links Prev and Next

        /// <summary>
        /// Link to previous click event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">LinkLabelLinkClickedEventArgs</param>
        private void linkPrevoius_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] Previous");

                // The view is hidden with a wait cursor while the target page is prepared.
                this.ChangedwebbrowserVisible(false);
                int prevPage = this.ugSearchHtmlControl1.CurrentPageNum - 1;
                // Stored before any fetch, so AllItemGot opens this page when the requested items
                // arrive.
                this.NextPage = prevPage;
                // From the first page, prevPage is -1 and nothing happens apart from the view
                // being hidden.
                if (prevPage >= 0 && prevPage < this.ugSearchHtmlControl1.PageCount)
                {
                    if (!this.RequestItems(prevPage))
                    {
                        if (this.cbSort.SelectedIndex == (int)SortType.ByDate)
                        {
                            this.SortingFunc(prevPage, (int)SortType.ByDate);
                        }
                        else
                        {
                            this.SortingFunc(prevPage, (int)SortType.ByMatch);
                        }

                        // The items were already loaded, so the page is sorted and the result view
                        // moves back one page at once.
                        this.ugSearchHtmlControl1.GoPrevious();
                        this.ChangedwebbrowserVisible(true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_linkPrevoius_LinkClicked Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Double click in PreviousLink event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void linkPrevoius_DoubleClick(object sender, EventArgs e)
        {
            // Double clicks go to the same handler, so the second click of a double click is
            // another page move.
            this.linkPrevoius_LinkClicked(this, null);
        }

        private void ChangedwebbrowserVisible(bool state)
        {
            // Runs on the UI thread in both states: hidden with a wait cursor while work is
            // pending, shown with the normal cursor afterwards.
            MethodInvoker m1 = () =>
            {
                if (state)
                {
                    this.ugSearchHtmlControl1.Visible = true;
                    this.splitContainer1.Panel2.UseWaitCursor = false;
                }
                else
                {
                    this.ugSearchHtmlControl1.Visible = false;
                    this.splitContainer1.Panel2.UseWaitCursor = true;
                }
            };

            if (this.InvokeRequired)
            {
                this.Invoke(m1);
            }
            else
            {
                m1.Invoke();
            }
        }

        /// <summary>
        /// Link to Next click event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">LinkLabelLinkClickedEventArgs</param>
        private void linkNext_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] Next");

                this.ChangedwebbrowserVisible(false);

                int nextPage = this.ugSearchHtmlControl1.CurrentPageNum + 1;
                // Stored before any fetch, so AllItemGot opens this page when the requested items
                // arrive.
                this.NextPage = nextPage;
                // Beyond the last page nothing happens apart from the view being hidden.
                if (nextPage >= 0 && nextPage < this.ugSearchHtmlControl1.PageCount)
                {
                    if (!this.RequestItems(nextPage))
                    {
                        if (this.cbSort.SelectedIndex == (int)SortType.ByDate)
                        {
                            this.SortingFunc(nextPage, (int)SortType.ByDate);
                        }
                        else
                        {
                            this.SortingFunc(nextPage, (int)SortType.ByMatch);
                        }

                        // The items were already loaded, so the page is sorted and the result view
                        // moves forward one page at once.
                        this.ugSearchHtmlControl1.GoNext();
                        this.ChangedwebbrowserVisible(true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_linkNext_LinkClicked Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Double click in NextLink event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void linkNext_DoubleClick(object sender, EventArgs e)
        {
            // Double clicks go to the same handler, so the second click of a double click is
            // another page move.
            this.linkNext_LinkClicked(this, null);
        }
        #endregion

        #region Request and sort
        /// <summary>
        /// Request items on page.
        /// </summary>
        /// <param name="pageNum">Page number</param>
        /// <returns>True, if found items.</returns>
        private bool RequestItems(int pageNum)
        {
            // Zero-based range for the page. With a page size of 50, page 1 covers indices 50 to
            // 99 (end is exclusive), with end clipped to the real item count.
            int begin = pageNum * UGSearchHtmlControl.PageSize;
            int end = begin + UGSearchHtmlControl.PageSize;
            if (end >= this.ugSearchHtmlControl1.RealItemCount)
            {
                end = this.ugSearchHtmlControl1.RealItemCount;
            }

            // The result view is marked running only when the range holds at least one index.
            if (begin < end)
            {
                this.ugSearchHtmlControl1.IsRunning = true;
            }

            int tempvar;
            // Descending order mirrors the range from the end: begin' = count - end and end' =
            // count - begin. With 120 items and a page size of 50, page 0 (0 to 50) becomes 70 to
            // 120.
            if (!this.ugSearchHtmlControl1.SortingADType) //// sort date descending
            {
                begin = this.ugSearchHtmlControl1.RealItemCount - begin;
                end = this.ugSearchHtmlControl1.RealItemCount - end;
                tempvar = end;
                end = begin;
                begin = tempvar;
            }

            // Requested and received counters start at zero for this batch.
            this.ugSearchHtmlControl1.NumberRequested = 0;
            this.ugSearchHtmlControl1.NumberReceived = 0;
            bool res = false;
            try
            {
                for (int i = begin; i < end; i++)
                {
                    this.ugSearchHtmlControl1._IsRunning = true;
                    ObjId objInfo;
                    // The ID list is chosen by the current sort selection, so the page matches
                    // what SortingFunc will arrange.
                    if (cbSort.SelectedIndex == (int)SortType.ByDate)
                    {
                        objInfo = this.ugSearchHtmlControl1._searchIDsDate[i].ObjInfo;
                    }
                    else
                    {
                        objInfo = this.ugSearchHtmlControl1._searchIDs[i].ObjInfo;
                    }

                    IdParentId objKey = new IdParentId();
                    objKey.Id = objInfo.Id;
                    objKey.SubId = objInfo.SubId;
                    objKey.ParentId = objInfo.Parent.Id;
                    // Only items missing from _itemsHash are requested; res is true if at least
                    // one request was sent, which means the caller must wait for AllItemGot.
                    if (!this.ugSearchHtmlControl1._itemsHash.ContainsKey(objKey))
                    {
                        this.ugSearchHtmlControl1.NumberRequested++;
                        this.mPublisher.GetSearchItem(objInfo);
                        res = true;
                    }
                }
            }
            catch (Exception e)
            {
                this.mPublisher.Log(LogType.error, "RequestItems error: " + e.Message + "  " + e.StackTrace);
            }

            // Cleared even when the loop threw, since the exception is caught above.
            this.ugSearchHtmlControl1._IsRunning = false;
            return res;
        }

        private bool RequestAllItems()
        {
            // Marks the result view running before any request, since this method runs on a worker
            // thread started by Show all.
            this.ugSearchHtmlControl1.IsRunning = true;

            this.ugSearchHtmlControl1.NumberRequested = 0;
            this.ugSearchHtmlControl1.NumberReceived = 0;
            bool res = false;
            int cbSortSelectedIndex = 0;
            // SelectedIndex is read on the UI thread because this method runs on a worker.
            MethodInvoker m = () =>
            {
                cbSortSelectedIndex = this.cbSort.SelectedIndex;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(m);
            }
            else
            {
                m.Invoke();
            }

            try
            {
                // Uses the length of _searchIDs for both lists; the stop rule in ThreadProcSearch
                // keeps _searchIDsDate at least as long.
                for (int i = 0; i < this.ugSearchHtmlControl1._searchIDs.Count; i++)
                {
                    // Stops requesting items once the application is closing.
                    if (this.mPublisher.ApplicationClose)
                    {
                        break;
                    }

                    this.ugSearchHtmlControl1._IsRunning = true;
                    ObjId objInfo;
                    if (cbSortSelectedIndex == (int)SortType.ByDate)
                    {
                        objInfo = this.ugSearchHtmlControl1._searchIDsDate[i].ObjInfo;
                    }
                    else
                    {
                        objInfo = this.ugSearchHtmlControl1._searchIDs[i].ObjInfo;
                    }

                    IdParentId objKey = new IdParentId();
                    objKey.Id = objInfo.Id;
                    objKey.SubId = objInfo.SubId;
                    objKey.ParentId = objInfo.Parent.Id;
                    if (!this.ugSearchHtmlControl1._itemsHash.ContainsKey(objKey))
                    {
                        this.ugSearchHtmlControl1.NumberRequested++;
                        this.mPublisher.GetSearchItem(objInfo);
                        res = true;
                    }
                }
            }
            catch (Exception e)
            {
                this.mPublisher.Log(LogType.error, "RequestAllItems error: " + e.Message + "  " + e.StackTrace);
            }

            this.ugSearchHtmlControl1._IsRunning = false;
            // When requests were sent, SearchInHash is set on the result view.
            if (res)
            {
                this.ugSearchHtmlControl1.SearchInHash = true;
            }

            return res;
        }

        /// <summary>
        /// Sorting function.
        /// </summary>
        /// <param name="page">Page</param>
        /// <param name="type">Sort type</param>
        private void SortingFunc(int page, int type)
        {
            // Reorders the result view's _items so that positions begin to end follow the chosen
            // ID list; it swaps entries and pads with nulls, and fetches nothing.
            try
            {
                int begin, end, tempvar;
                // Page -1 means the whole list, from 0 to the real item count.
                if (page == -1)
                {
                    begin = 0;
                    end = this.ugSearchHtmlControl1.RealItemCount;
                }
                else
                {
                    begin = page * UGSearchHtmlControl.PageSize;
                    end = begin + UGSearchHtmlControl.PageSize;
                    if (end >= this.ugSearchHtmlControl1.RealItemCount)
                    {
                        end = this.ugSearchHtmlControl1.RealItemCount;
                    }
                }

                // Same end-relative mirroring as RequestItems for descending order.
                if (!this.ugSearchHtmlControl1.SortingADType)
                {
                    begin = this.ugSearchHtmlControl1.RealItemCount - begin;
                    end = this.ugSearchHtmlControl1.RealItemCount - end;
                    tempvar = end;
                    end = begin;
                    begin = tempvar;
                }

                IdParentId objKey = new IdParentId();
                Hashtable hash = new Hashtable();

                // Builds a position index: each loaded item is keyed by IdParentId, each null slot
                // by a running integer (0, 1, 2, ...), and every entry records its current index
                // in Counter.
                int nullNumber = 0;
                SearchInfoStruct infoStruct;
                for (int i = 0; i < this.ugSearchHtmlControl1._items.Count; i++)
                {
                    if (this.ugSearchHtmlControl1._items[i] == null)
                    {
                        infoStruct = new SearchInfoStruct();
                        infoStruct.Counter = i;
                        infoStruct.Info = null;
                        hash.Add(nullNumber++, infoStruct);
                        continue;
                    }

                    objKey.Id = this.ugSearchHtmlControl1._items[i].ItemInfo.Description.obj_id.Id;
                    objKey.SubId = this.ugSearchHtmlControl1._items[i].ItemInfo.Description.obj_id.SubId;
                    objKey.ParentId = this.ugSearchHtmlControl1._items[i].ItemInfo.Description.obj_id.Parent.Id;
                    infoStruct = new SearchInfoStruct();
                    infoStruct.Counter = i;
                    infoStruct.Info = this.ugSearchHtmlControl1._items[i];
                    hash.Add(objKey, infoStruct);
                }

                IdParentId searchKey = new IdParentId();
                // For each target position, the wanted item is taken from the ID list for the
                // chosen order; items that are not loaded yet are skipped.
                for (int i = begin; i < end; i++)
                {
                    SearchItemID item = new SearchItemID();
                    if (type == (int)SortType.ByMatch)
                    {
                        item = this.ugSearchHtmlControl1._searchIDs[i];
                    }
                    else if (type == (int)SortType.ByDate)
                    {
                        item = this.ugSearchHtmlControl1._searchIDsDate[i];
                    }

                    objKey.Id = item.ObjInfo.obj_id.Id;
                    objKey.SubId = item.ObjInfo.obj_id.SubId;
                    objKey.ParentId = item.ObjInfo.obj_id.Parent.Id;
                    if (!hash.ContainsKey(objKey))
                    {
                        continue;
                    }

                    // Grows _items with nulls until index i exists, and records each new slot in
                    // the index. With Count 3 and i 5, nulls are added at positions 3, 4 and 5.
                    for (int j = this.ugSearchHtmlControl1._items.Count - 1; j < i; j++)
                    {
                        this.ugSearchHtmlControl1._items.Add(null);
                        this.ugSearchHtmlControl1._itemsHaveNull = true;
                        infoStruct = new SearchInfoStruct();
                        infoStruct.Counter = j + 1;
                        infoStruct.Info = null;
                        hash.Add(nullNumber++, infoStruct);
                    }

                    // If the target slot holds another item, the two items swap places and both
                    // Counters are updated.
                    if (this.ugSearchHtmlControl1._items[i] != null)
                    {
                        searchKey.Id = this.ugSearchHtmlControl1._items[i].ItemInfo.Description.obj_id.Id;
                        searchKey.SubId = this.ugSearchHtmlControl1._items[i].ItemInfo.Description.obj_id.SubId;
                        searchKey.ParentId = this.ugSearchHtmlControl1._items[i].ItemInfo.Description.obj_id.Parent.Id;
                        this.ugSearchHtmlControl1._items[i] = ((SearchInfoStruct)hash[objKey]).Info;
                        SearchInfoStruct tempStruct = (SearchInfoStruct)hash[searchKey];
                        int indexOld = ((SearchInfoStruct)hash[objKey]).Counter;
                        this.ugSearchHtmlControl1._items[indexOld] = tempStruct.Info;

                        tempStruct = (SearchInfoStruct)hash[objKey];
                        tempStruct.Counter = i;
                        hash[objKey] = tempStruct;
                        tempStruct = (SearchInfoStruct)hash[searchKey];
                        tempStruct.Counter = indexOld;
                        hash[searchKey] = tempStruct;
                    }
                    else
                    {
                        // If the target slot is null, the item moves in, its old slot becomes
                        // null, and the null-slot entry whose Counter was i is given the old
                        // position.
                        this.ugSearchHtmlControl1._items[i] = ((SearchInfoStruct)hash[objKey]).Info;
                        int indexOld = ((SearchInfoStruct)hash[objKey]).Counter;
                        this.ugSearchHtmlControl1._items[indexOld] = null;
                        SearchInfoStruct tempStruct = (SearchInfoStruct)hash[objKey];
                        tempStruct.Counter = i;
                        hash[objKey] = tempStruct;

                        // If no null-slot entry has Counter i, key 0 is used.
                        int nullKey = 0;
                        foreach (object key in hash.Keys)
                        {
                            if (key is int)
                            {
                                tempStruct = (SearchInfoStruct)hash[key];
                                if (tempStruct.Counter == i)
                                {
                                    nullKey = (int)key;
                                }
                            }
                        }

                        tempStruct = (SearchInfoStruct)hash[nullKey];
                        tempStruct.Counter = indexOld;
                        hash[nullKey] = tempStruct;
                    }
                }
            }
            catch (Exception e)
            {
                this.mPublisher.Log(LogType.error, "Sorting error: " + e.Message + "  " + e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Show all functions.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void cbShowAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] ShowAll");

                // Checking it disables the controls, hides the view, marks Show all mode and
                // fetches every item on a background thread.
                if (this.cbShowAll.Checked)
                {
                    this.bStartSearch.Enabled = false;
                    this.cbMarkAll.Enabled = false;
                    this.cbSort.Enabled = false;
                    this.bSort.Enabled = false;

                    this.ChangedwebbrowserVisible(false);

                    this.ugSearchHtmlControl1._isAllShown = true;
                    Thread th = new Thread(this.RequestAllItemsThread);
                    th.Start();
                }
                else
                {
                    // Unchecking goes back to page mode at once, with no fetching.
                    this.ugSearchHtmlControl1.ShowPages();
                    this.ChangedwebbrowserVisible(true);
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_cbShowAll_CheckedChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void RequestAllItemsThread()
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] RequestAllItemsThread Start");

                // If nothing had to be fetched, every item is shown right away. Otherwise
                // AllItemGot shows them once the requested items arrive.
                if (!this.RequestAllItems())
                {
                    MethodInvoker m = () =>
                    {
                        this.ugSearchHtmlControl1.ShowAllItems();

                        this.ChangedwebbrowserVisible(true);
                        this.bStartSearch.Enabled =
                        this.cbMarkAll.Enabled =
                        this.cbSort.Enabled =
                        this.bSort.Enabled = true;
                    };

                    if (this.InvokeRequired)
                    {
                        this.Invoke(m);
                    }
                    else
                    {
                        m.Invoke();
                    }
                }

                // In Show all mode the page links are hidden and the label shows only the total
                // count.
                MethodInvoker m2 = () =>
                {
                    this.linkNext.Visible = this.linkPrevoius.Visible = false;
                    this.lCurrentItems.Text = string.Format(UGStrings.FoundMatchesMask, this.ugSearchHtmlControl1.RealItemCount);
                    this.lCurrentItemsNotAll = false;
                };

                if (this.InvokeRequired)
                {
                    this.Invoke(m2);
                }
                else
                {
                    m2.Invoke();
                }

                this.Log(LogType.info, "[UGSearchControl] RequestAllItemsThread End");
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_RequestAllItemsThread Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Changing ShowAll checkbox.
        /// </summary>
        public void cbShowAll_Change()
        {
            // Acts like a click, and only when the box is visible and enabled.
            if (this.cbShowAll.Visible && this.cbShowAll.Enabled)
            {
                this.cbShowAll.Checked = !this.cbShowAll.Checked;
            }
        }

        /// <summary>
        /// Get current search query.
        /// </summary>
        /// <returns>Search query - String</returns>
        private string GetSearchQuery()
        {
            // Builds a text summary for the no-results page from the localized labels, with the &
            // mnemonic markers removed. For example, "Has words: foo; \n" for Has words = foo. Raw
            // texts are used, including a lone asterisk.
            string query = "";
            if (!string.IsNullOrEmpty(this.tHasWords.Text))
            {
                query += string.Format(this.lHasWords.Text.Replace("&", "") + " {0}; \n", this.tHasWords.Text);
            }

            if (!string.IsNullOrEmpty(this.tDoesntHave.Text))
            {
                query += string.Format(this.lDoesntHave.Text.Replace("&", "") + " {0}; \n", this.tDoesntHave.Text);
            }

            if (this.cbHasAttach.Checked)
            {
                query += string.Format(this.cbHasAttach.Text.Replace("&", "") + "; \n");
            }

            if (!string.IsNullOrEmpty(this.tFrom.Text))
            {
                query += string.Format(this.lFrom.Text.Replace("&", "") + " {0}; \n", this.tFrom.Text);
            }

            if (!string.IsNullOrEmpty(this.tTo.Text))
            {
                query += string.Format(this.lTo.Text.Replace("&", "") + " {0}; \n", this.tTo.Text);
            }

            if (!string.IsNullOrEmpty(this.tSubject.Text))
            {
                query += string.Format(this.lSubject.Text.Replace("&", "") + " {0}; \n", this.tSubject.Text);
            }

            // The date range is included only when both dates are set, and it is formatted in the
            // current culture's short date format.
            if (this.dtFrom.DateTimeValue != DateTime.MinValue && this.dtTo.DateTimeValue != DateTime.MinValue)
            {
                string DateRange = this.mPublisher.Inst.Resource("App/UG/SearchStrings/DateRangeStr", "Date range:").Replace("&", "");
                query += string.Format(DateRange + " {0} - {1}; \n", this.dtFrom.DateTimeValue.ToShortDateString(), this.dtTo.DateTimeValue.ToShortDateString());
            }

            return query;
        }

        #region Clear
        /// <summary>
        /// Clear button functions.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void bClearAll_Click(object sender, EventArgs e)
        {
            this.ClearSearchFields();
        }

        /// <summary>
        /// Clear search fileds and search index functions.
        /// </summary>
        private void ClearSearchFields()
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] ClearSearchFields");

                // Puts every field back to its default and empties the query's scope and fields;
                // results already shown are left alone.
                this._searchQuery.FindIn.Clear();
                this.tSearchIn.Text = UGStrings.EntireDbText;
                this._searchQuery.FindFields.Clear();
                this.tHasWords.Text = string.Empty;
                this.tDoesntHave.Text = string.Empty;
                this.tFrom.Text = string.Empty;
                this.tTo.Text = string.Empty;
                this.tSubject.Text = string.Empty;
                this.cbHasAttach.Checked = false;
                this.dtFrom.DateTimeValue = DateTime.MinValue;
                this.dtTo.DateTimeValue = DateTime.MinValue;
                // Disabled outright, since every field is now at its default.
                this.bClearAll.Enabled = false;

                // The tree is told to clear its selected nodes as well, so the scope shown and the
                // scope selected stay in line.
                this.mPublisher.Notify(UGCommand.ClearSelectedNodes, null);
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_ClearSearchFields Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Check whether CC state is clear.
        /// </summary>
        private void CheckClearAllState()
        {
            try
            {
                // Clear is disabled only when the scope text equals EntireDbText (ignoring case)
                // and every other field is at its default. A lone asterisk counts as a value here.
                if (string.Equals(this.tSearchIn.Text, UGStrings.EntireDbText, StringComparison.OrdinalIgnoreCase) &&
                    this.tHasWords.Text == string.Empty &&
                    this.tDoesntHave.Text == string.Empty &&
                    this.tFrom.Text == string.Empty &&
                    this.tTo.Text == string.Empty &&
                    this.tSubject.Text == string.Empty &&
                    this.cbHasAttach.Checked == false &&
                    this.dtFrom.DateTimeValue == DateTime.MinValue &&
                    this.dtTo.DateTimeValue == DateTime.MinValue)
                {
                    this.bClearAll.Enabled = false;
                    return;
                }

                this.bClearAll.Enabled = true;
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_CheckClearAllState Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Changed cbSort ComboBox.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void cbSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.Log(LogType.info, "[UGSearchControl] Sort");

                // Same flow as bSort_Click without flipping the direction: in Show all mode it
                // re-sorts the whole list, otherwise it re-sorts the current page or fetches its
                // missing items first.
                this.ChangedwebbrowserVisible(false);
                if (this.ugSearchHtmlControl1.CurrentPageNum >= 0 && this.ugSearchHtmlControl1.CurrentPageNum < this.ugSearchHtmlControl1.PageCount)
                {
                    this.ugSearchHtmlControl1.SortingType = this.cbSort.SelectedIndex;
                    if (this.ugSearchHtmlControl1._isAllShown)
                    {
                        if (this.ugSearchHtmlControl1.SortingType == (int)SortType.ByDate)
                        {
                            this.SortingFunc(-1, (int)SortType.ByDate);
                        }
                        else
                        {
                            this.SortingFunc(-1, (int)SortType.ByMatch);
                        }

                        this.ugSearchHtmlControl1.ShowAllItems();
                        this.ChangedwebbrowserVisible(true);
                    }
                    else if (!this.RequestItems(this.ugSearchHtmlControl1.CurrentPageNum))
                    {
                        if (this.cbSort.SelectedIndex == (int)SortType.ByDate)
                        {
                            this.SortingFunc(this.ugSearchHtmlControl1.CurrentPageNum, (int)SortType.ByDate);
                        }
                        else
                        {
                            this.SortingFunc(this.ugSearchHtmlControl1.CurrentPageNum, (int)SortType.ByMatch);
                        }

                        this.ugSearchHtmlControl1.NavigateToPage(this.ugSearchHtmlControl1.CurrentPageNum);
                        this.ChangedwebbrowserVisible(true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log(LogType.error, "SearchControl_cbSort_SelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Redraw controls.
        /// </summary>
        private void RedrawButtons()
        {
            // Classic rendering uses ButtonFace; with visual styles the buttons switch back to the
            // styled background.
            if (!Application.RenderWithVisualStyles)
            {
                this.bStartSearch.BackColor =
                this.bSearchIn.BackColor =
                this.bSort.BackColor =
                this.cbShowAll.BackColor =
                this.bClearAll.BackColor = SystemColors.ButtonFace;
            }
            else
            {
                this.bStartSearch.UseVisualStyleBackColor =
                this.bSearchIn.UseVisualStyleBackColor =
                this.bSort.UseVisualStyleBackColor =
                this.cbShowAll.UseVisualStyleBackColor =
                this.bClearAll.UseVisualStyleBackColor = true;
            }
        }

        /// <summary>
        /// Proccess message.
        /// </summary>
        /// <param name="m">Message</param>
        protected override void WndProc(ref Message m)
        {
            // WM_THEMECHANGED re-applies the button backgrounds, and the message then goes on to
            // default processing.
            if (m.Msg == 0x031A /*WM_THEMECHANGED*/)
            {
                this.RedrawButtons();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Dispose procedures.
        /// </summary>
        /// <param name="disposing">Boolean - disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components before the base control is disposed.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize components.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated procedure")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", Justification = "Generated procedure")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UGSearchControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bClearAll = new System.Windows.Forms.Button();
            this.dtTo = new UGDateTimePickerControl();
            this.dtFrom = new UGDateTimePickerControl();
            this.bSearchIn = new System.Windows.Forms.Button();
            this.lTo = new System.Windows.Forms.Label();
            this.tSearchIn = new System.Windows.Forms.TextBox();
            this.lDateTo = new System.Windows.Forms.Label();
            this.tDoesntHave = new System.Windows.Forms.TextBox();
            this.lDateRange = new System.Windows.Forms.Label();
            this.tFrom = new System.Windows.Forms.TextBox();
            this.lSubject = new System.Windows.Forms.Label();
            this.tTo = new System.Windows.Forms.TextBox();
            this.lFrom = new System.Windows.Forms.Label();
            this.tSubject = new System.Windows.Forms.TextBox();
            this.lDoesntHave = new System.Windows.Forms.Label();
            this.lHasWords = new System.Windows.Forms.Label();
            this.bStartSearch = new System.Windows.Forms.Button();
            this.tHasWords = new System.Windows.Forms.TextBox();
            this.cbHasAttach = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pTopControls = new System.Windows.Forms.Panel();
            this.linkNext = new System.Windows.Forms.LinkLabel();
            this.linkPrevoius = new System.Windows.Forms.LinkLabel();
            this.lCurrentItems = new System.Windows.Forms.Label();
            this.bSort = new System.Windows.Forms.Button();
            this.ilSort = new System.Windows.Forms.ImageList(this.components);
            this.cbMarkAll = new System.Windows.Forms.CheckBox();
            this.cbShowAll = new System.Windows.Forms.CheckBox();
            this.cbSort = new System.Windows.Forms.ComboBox();
            this.ugSearchHtmlControl1 = new UGSearchHtmlControl();
            this.bSortToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pTopControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.splitContainer1.Panel1MinSize = 300;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Panel2.Controls.Add(this.ugSearchHtmlControl1);
            this.splitContainer1.Size = new System.Drawing.Size(882, 452);
            this.splitContainer1.SplitterDistance = 300;
            this.splitContainer1.SplitterWidth = 3;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.bClearAll);
            this.panel1.Controls.Add(this.dtTo);
            this.panel1.Controls.Add(this.dtFrom);
            this.panel1.Controls.Add(this.bSearchIn);
            this.panel1.Controls.Add(this.lTo);
            this.panel1.Controls.Add(this.tSearchIn);
            this.panel1.Controls.Add(this.lDateTo);
            this.panel1.Controls.Add(this.tDoesntHave);
            this.panel1.Controls.Add(this.lDateRange);
            this.panel1.Controls.Add(this.tFrom);
            this.panel1.Controls.Add(this.lSubject);
            this.panel1.Controls.Add(this.tTo);
            this.panel1.Controls.Add(this.lFrom);
            this.panel1.Controls.Add(this.tSubject);
            this.panel1.Controls.Add(this.lDoesntHave);
            this.panel1.Controls.Add(this.lHasWords);
            this.panel1.Controls.Add(this.bStartSearch);
            this.panel1.Controls.Add(this.tHasWords);
            this.panel1.Controls.Add(this.cbHasAttach);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.AutoScroll = true;
            this.panel1.Size = new System.Drawing.Size(300, 450);
            this.panel1.TabIndex = 4;
            // 
            // bClearAll
            // 
            this.bClearAll.Location = new System.Drawing.Point(229, 231);
            this.bClearAll.Name = "bClearAll";
            this.bClearAll.Size = new System.Drawing.Size(62, 23);
            this.bClearAll.TabIndex = 18;
            this.bClearAll.Text = "Clear";
            this.bClearAll.UseVisualStyleBackColor = true;
            this.bClearAll.Click += this.bClearAll_Click;
            // 
            // dtTo
            // 
            this.dtTo.BackColor = System.Drawing.Color.Transparent;
            this.dtTo.DateTimeValue = new System.DateTime(0L);
            this.dtTo.Location = new System.Drawing.Point(196, 191);
            this.dtTo.Name = "dtTo";
            this.dtTo.Size = new System.Drawing.Size(95, 20);
            this.dtTo.TabIndex = 16;
            // 
            // dtFrom
            // 
            this.dtFrom.BackColor = System.Drawing.Color.Transparent;
            this.dtFrom.DateTimeValue = new System.DateTime(0L);
            this.dtFrom.Location = new System.Drawing.Point(84, 191);
            this.dtFrom.Name = "dtFrom";
            this.dtFrom.Size = new System.Drawing.Size(95, 20);
            this.dtFrom.TabIndex = 14;
            // 
            // bSearchIn
            // 
            this.bSearchIn.Location = new System.Drawing.Point(3, 7);
            this.bSearchIn.Name = "bSearchIn";
            this.bSearchIn.Size = new System.Drawing.Size(75, 23);
            this.bSearchIn.TabIndex = 0;
            this.bSearchIn.Text = "Search &in...";
            this.bSearchIn.UseVisualStyleBackColor = true;
            this.bSearchIn.Click += this.bSearchIn_Click;
            // 
            // lTo
            // 
            this.lTo.AutoSize = true;
            this.lTo.Location = new System.Drawing.Point(55, 139);
            this.lTo.Name = "lTo";
            this.lTo.Size = new System.Drawing.Size(23, 13);
            this.lTo.TabIndex = 9;
            this.lTo.Text = "T&o:";
            // 
            // tSearchIn
            // 
            this.tSearchIn.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            this.tSearchIn.Location = new System.Drawing.Point(84, 9);
            this.tSearchIn.Name = "tSearchIn";
            this.tSearchIn.ReadOnly = true;
            this.tSearchIn.Size = new System.Drawing.Size(197, 20);
            this.tSearchIn.TabIndex = 1;
            this.tSearchIn.Text = "Entire database";
            // 
            // lDateTo
            // 
            this.lDateTo.AutoSize = true;
            this.lDateTo.Location = new System.Drawing.Point(179, 195);
            this.lDateTo.Name = "lDateTo";
            this.lDateTo.Size = new System.Drawing.Size(19, 13);
            this.lDateTo.TabIndex = 15;
            this.lDateTo.Text = "to&:";
            // 
            // tDoesntHave
            // 
            this.tDoesntHave.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            this.tDoesntHave.Location = new System.Drawing.Point(84, 61);
            this.tDoesntHave.Name = "tDoesntHave";
            this.tDoesntHave.Size = new System.Drawing.Size(197, 20);
            this.tDoesntHave.TabIndex = 5;
            // 
            // lDateRange
            // 
            this.lDateRange.AutoSize = true;
            this.lDateRange.Location = new System.Drawing.Point(18, 195);
            this.lDateRange.Name = "lDateRange";
            this.lDateRange.Size = new System.Drawing.Size(63, 13);
            this.lDateRange.TabIndex = 13;
            this.lDateRange.Text = "Date ran&ge:";
            // 
            // tFrom
            // 
            this.tFrom.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            this.tFrom.Location = new System.Drawing.Point(84, 110);
            this.tFrom.Name = "tFrom";
            this.tFrom.Size = new System.Drawing.Size(197, 20);
            this.tFrom.TabIndex = 8;
            // 
            // lSubject
            // 
            this.lSubject.AutoSize = true;
            this.lSubject.Location = new System.Drawing.Point(34, 165);
            this.lSubject.Name = "lSubject";
            this.lSubject.Size = new System.Drawing.Size(46, 13);
            this.lSubject.TabIndex = 11;
            this.lSubject.Text = "Sub&ject:";
            // 
            // tTo
            // 
            this.tTo.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            this.tTo.Location = new System.Drawing.Point(84, 136);
            this.tTo.Name = "tTo";
            this.tTo.Size = new System.Drawing.Size(197, 20);
            this.tTo.TabIndex = 10;
            // 
            // lFrom
            // 
            this.lFrom.AutoSize = true;
            this.lFrom.Location = new System.Drawing.Point(45, 113);
            this.lFrom.Name = "lFrom";
            this.lFrom.Size = new System.Drawing.Size(33, 13);
            this.lFrom.TabIndex = 7;
            this.lFrom.Text = "Fro&m:";
            // 
            // tSubject
            // 
            this.tSubject.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            this.tSubject.Location = new System.Drawing.Point(84, 162);
            this.tSubject.Name = "tSubject";
            this.tSubject.Size = new System.Drawing.Size(197, 20);
            this.tSubject.TabIndex = 12;
            // 
            // lDoesntHave
            // 
            this.lDoesntHave.AutoSize = true;
            this.lDoesntHave.Location = new System.Drawing.Point(5, 64);
            this.lDoesntHave.Name = "lDoesntHave";
            this.lDoesntHave.Size = new System.Drawing.Size(73, 13);
            this.lDoesntHave.TabIndex = 4;
            this.lDoesntHave.Text = "&Doesn't have:";
            // 
            // lHasWords
            // 
            this.lHasWords.AutoSize = true;
            this.lHasWords.Location = new System.Drawing.Point(18, 38);
            this.lHasWords.Name = "lHasWords";
            this.lHasWords.Size = new System.Drawing.Size(60, 13);
            this.lHasWords.TabIndex = 2;
            this.lHasWords.Text = "Has &words:";
            // 
            // bStartSearch
            // 
            this.bStartSearch.Location = new System.Drawing.Point(84, 231);
            this.bStartSearch.Name = "bStartSearch";
            this.bStartSearch.Size = new System.Drawing.Size(139, 23);
            this.bStartSearch.TabIndex = 17;
            this.bStartSearch.Text = "S&earch";
            this.bStartSearch.UseVisualStyleBackColor = true;
            this.bStartSearch.Click += this.bStartSearch_Click;
            // 
            // tHasWords
            // 
            this.tHasWords.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tHasWords.Location = new System.Drawing.Point(84, 35);
            this.tHasWords.Name = "tHasWords";
            this.tHasWords.Size = new System.Drawing.Size(197, 20);
            this.tHasWords.TabIndex = 3;
            // 
            // cbHasAttach
            // 
            this.cbHasAttach.AutoSize = true;
            this.cbHasAttach.Location = new System.Drawing.Point(84, 87);
            this.cbHasAttach.Name = "cbHasAttach";
            this.cbHasAttach.Size = new System.Drawing.Size(106, 17);
            this.cbHasAttach.TabIndex = 6;
            this.cbHasAttach.Text = "Has &attachments";
            this.cbHasAttach.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.pTopControls);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(577, 56);
            this.panel2.TabIndex = 5;
            // 
            // pTopControls
            // 
            this.pTopControls.AutoScroll = true;
            this.pTopControls.AutoScrollMinSize = new System.Drawing.Size(577, 53);
            this.pTopControls.AutoSize = true;
            this.pTopControls.BackColor = System.Drawing.SystemColors.Window;
            this.pTopControls.Controls.Add(this.linkNext);
            this.pTopControls.Controls.Add(this.linkPrevoius);
            this.pTopControls.Controls.Add(this.lCurrentItems);
            this.pTopControls.Controls.Add(this.bSort);
            this.pTopControls.Controls.Add(this.cbMarkAll);
            this.pTopControls.Controls.Add(this.cbShowAll);
            this.pTopControls.Controls.Add(this.cbSort);
            this.pTopControls.Location = new System.Drawing.Point(0, 1);
            this.pTopControls.MinimumSize = new System.Drawing.Size(577, 53);
            this.pTopControls.Name = "pTopControls";
            this.pTopControls.Size = new System.Drawing.Size(577, 53);
            this.pTopControls.TabIndex = 6;
            // 
            // linkNext
            // 
            this.linkNext.AutoSize = true;
            this.linkNext.Location = new System.Drawing.Point(523, 17);
            this.linkNext.Name = "linkNext";
            this.linkNext.Size = new System.Drawing.Size(38, 13);
            this.linkNext.TabIndex = 26;
            this.linkNext.TabStop = true;
            this.linkNext.Text = "Next >";
            this.linkNext.Visible = false;
            this.linkNext.LinkClicked += this.linkNext_LinkClicked;
            this.linkNext.DoubleClick += this.linkNext_DoubleClick;
            // 
            // linkPrevoius
            // 
            this.linkPrevoius.AutoSize = true;
            this.linkPrevoius.Location = new System.Drawing.Point(320, 16);
            this.linkPrevoius.Name = "linkPrevoius";
            this.linkPrevoius.Size = new System.Drawing.Size(57, 13);
            this.linkPrevoius.TabIndex = 24;
            this.linkPrevoius.TabStop = true;
            this.linkPrevoius.Text = "< Previous";
            this.linkPrevoius.Visible = false;
            this.linkPrevoius.LinkClicked += this.linkPrevoius_LinkClicked;
            this.linkPrevoius.DoubleClick += this.linkPrevoius_DoubleClick;
            // 
            // lCurrentItems
            // 
            this.lCurrentItems.AutoSize = true;
            this.lCurrentItems.Location = new System.Drawing.Point(386, 17);
            this.lCurrentItems.Name = "lCurrentItems";
            this.lCurrentItems.Size = new System.Drawing.Size(123, 13);
            this.lCurrentItems.TabIndex = 25;
            this.lCurrentItems.Text = "Matches {0} to {1} of {2}";
            this.lCurrentItems.Visible = false;
            // 
            // bSort
            // 
            this.bSort.ImageIndex = 1;
            this.bSort.ImageList = this.ilSort;
            this.bSort.Location = new System.Drawing.Point(207, 11);
            this.bSort.Name = "bSort";
            this.bSort.Size = new System.Drawing.Size(34, 24);
            this.bSort.TabIndex = 22;
            this.bSort.UseVisualStyleBackColor = true;
            this.bSort.Visible = false;
            this.bSort.Click += this.bSort_Click;
            // 
            // ilSort
            // 
            // The sort arrows are blank placeholders: their images are not in the sources.
            this.ilSort.Images.AddRange(new Image[] { new Bitmap(16, 16), new Bitmap(16, 16) });
            this.ilSort.TransparentColor = System.Drawing.Color.Transparent;
            this.ilSort.Images.SetKeyName(0, "Down.ico");
            this.ilSort.Images.SetKeyName(1, "Up.ico");
            // 
            // cbMarkAll
            // 
            this.cbMarkAll.AutoSize = true;
            this.cbMarkAll.Location = new System.Drawing.Point(29, 15);
            this.cbMarkAll.Name = "cbMarkAll";
            this.cbMarkAll.Size = new System.Drawing.Size(63, 17);
            this.cbMarkAll.TabIndex = 20;
            this.cbMarkAll.Text = "Mar&k all";
            this.cbMarkAll.UseVisualStyleBackColor = true;
            this.cbMarkAll.Visible = false;
            this.cbMarkAll.CheckedChanged += this.cbMarkAll_CheckedChanged;
            // 
            // cbShowAll
            // 
            this.cbShowAll.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbShowAll.Location = new System.Drawing.Point(247, 11);
            this.cbShowAll.Name = "cbShowAll";
            this.cbShowAll.Size = new System.Drawing.Size(71, 24);
            this.cbShowAll.TabIndex = 23;
            this.cbShowAll.Text = "Show a&ll";
            this.cbShowAll.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbShowAll.UseVisualStyleBackColor = true;
            this.cbShowAll.Visible = false;
            this.cbShowAll.CheckedChanged += this.cbShowAll_CheckedChanged;
            // 
            // cbSort
            // 
            this.cbSort.FormattingEnabled = true;
            this.cbSort.Location = new System.Drawing.Point(94, 13);
            this.cbSort.Name = "cbSort";
            this.cbSort.Size = new System.Drawing.Size(107, 21);
            this.cbSort.TabIndex = 21;
            this.cbSort.Visible = false;
            this.cbSort.SelectedIndexChanged += this.cbSort_SelectedIndexChanged;
            // 
            // ugSearchHtmlControl1
            // 
            this.ugSearchHtmlControl1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            this.ugSearchHtmlControl1.Location = new System.Drawing.Point(2, 52);
            this.ugSearchHtmlControl1.Name = "ugSearchHtmlControl1";
            this.ugSearchHtmlControl1.Size = new System.Drawing.Size(573, 397);
            this.ugSearchHtmlControl1.TabIndex = 4;
            // 
            // UGSearchControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Location = new System.Drawing.Point(-1, -1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UGSearchControl";
            this.Size = new System.Drawing.Size(882, 452);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pTopControls.ResumeLayout(false);
            this.pTopControls.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region enums

        #region SortType enum

        /// <summary>
        /// The values match the item order in cbSort, so SelectedIndex and SortingType are compared
        /// with and cast to these values directly.
        /// </summary>
        private enum SortType
        {
            ByMatch = 0,
            ByDate = 1
        }
        #endregion
        #endregion

        #region Structs

        #region SearchInfoStruct struct

        /// <summary>
        /// Structure to store search info data.
        /// </summary>
        public struct SearchInfoStruct
        {
            /// <summary>
            /// Counter.
            /// </summary>
            public int Counter;

            /// <summary>
            /// SearchItem - ful info.
            /// </summary>
            public SearchItemFullInfo Info;
        }
        #endregion
        #endregion
    }
}
