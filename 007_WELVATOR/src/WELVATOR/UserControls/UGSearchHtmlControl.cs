namespace WELVATOR.UserControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using AsyncClient.DataTypes.Full;
    using belrara;
    using Control = System.Windows.Forms.Control;
    using LogType = belrara.Installation.LogType;
    using UGController = LordaRio.UI.UGController;

    /// <summary>
    /// The result view of the keyword search: the found items in pages of 30 as HTML, and the marks the user gives
    /// them. Every found item it gets also goes to the list of the search tab (GotSearchItem), which shows the
    /// results where the browser renders nothing. Once the hits are all known, the items after the first page are
    /// fetched too, so the tab lists every hit.
    /// </summary>
    public class UGSearchHtmlControl : UserControl
    {
        public const int PageSize = 30;

        #region Nested types

        public struct ItemCheckStruct
        {
            public ObjectInfo item;
            public bool ckeck;
        }

        public delegate void PageChangedHandler(int currentPage);

        #endregion

        #region Fields

        public bool _isAllShown;
        public bool MarkAll;
        public bool _IsRunning;
        public bool SortingADType = true;
        public bool CanFinish;
        public bool SearchInHash;
        public bool _itemsHaveNull;
        public int SortingType;
        public int CurrentPageNum;
        public int NumberRequested;
        public int NumberReceived;

        /// <summary>
        /// The marks of the found items, by id, sub-id and parent: NodeInfoStruct values.
        /// </summary>
        public Hashtable _itemsEmul = new Hashtable();

        public readonly Dictionary<IdParentId, SearchItemFullInfo> _itemsHash = new Dictionary<IdParentId, SearchItemFullInfo>();
        public readonly List<SearchItemID> _searchIDs = new List<SearchItemID>();
        public readonly List<SearchItemID> _searchIDsDate = new List<SearchItemID>();
        public readonly List<SearchItemID> _itemsChecked = new List<SearchItemID>();
        public readonly List<SearchItemFullInfo> _items = new List<SearchItemFullInfo>();

        private readonly WebBrowser _browser = new WebBrowser();
        private readonly HashSet<IdParentId> _requested = new HashSet<IdParentId>();
        private UGController _publisher;
        private bool _indexing;
        private bool _searchEnded;
        private bool _finished;

        #endregion

        public UGSearchHtmlControl()
        {
            _browser.Dock = DockStyle.Fill;
            _browser.IsWebBrowserContextMenuEnabled = false;
            Controls.Add(_browser);
        }

        #region Events

        public event PageChangedHandler PageChanged;

        /// <summary>
        /// Raised when the items a page or "show all" asked for have all come.
        /// </summary>
        public event EventHandler AllItemGot;

        #endregion

        #region Properties

        public bool IsRunning { get; set; }

        /// <summary>
        /// The marks of every item found since the file was opened, by its full id: the controller keeps them for
        /// the lists and the tree.
        /// </summary>
        public Dictionary<IdParentId, bool> SearchingItemsEmulList
        {
            get { return _publisher.SearchItemsEmulList; }
        }

        public int RealItemCount
        {
            get { return _searchIDs.Count; }
        }

        public int PageCount
        {
            get { return (RealItemCount + PageSize - 1) / PageSize; }
        }

        #endregion

        #region Search

        public void ClearPages()
        {
            lock (_items)
            {
                _searchIDs.Clear();
                _searchIDsDate.Clear();
                _items.Clear();
                _itemsHash.Clear();
                _requested.Clear();
            }
            CurrentPageNum = 0;
            NumberRequested = NumberReceived = 0;
            _isAllShown = CanFinish = SearchInHash = _itemsHaveNull = _searchEnded = _finished = false;
            ShowPage(string.Empty);
        }

        public void SetRunning()
        {
            IsRunning = true;
        }

        public void SetNotRunning()
        {
            IsRunning = false;
        }

        public void SetIndexing(bool indexing)
        {
            _indexing = indexing;
        }

        public void AddSearchItemId(SearchItemID id)
        {
            lock (_items)
            {
                _searchIDs.Add(id);
            }
        }

        public void AddSearchItemIdDate(SearchItemID id)
        {
            lock (_items)
            {
                _searchIDsDate.Add(id);
            }
        }

        public int GetSearchItemCount()
        {
            return RealItemCount;
        }

        /// <summary>
        /// The found items that have not come yet.
        /// </summary>
        public int GetWaitingItemsCount()
        {
            lock (_items)
            {
                return RealItemCount - _itemsHash.Count;
            }
        }

        /// <summary>
        /// A found item from the engine: kept with its mark, added to the search tab's list, and counted for the page
        /// or "show all" that asked for it.
        /// </summary>
        private QueryState OnSearchItemGot(ItemInfo item, string toElement)
        {
            try
            {
                IdParentId key = Key(item.Description, false);
                lock (_items)
                {
                    if (_itemsHash.ContainsKey(key) || !_searchIDs.Any(id => Key(id.ObjInfo, false).Equals(key)))
                    {
                        return QueryState.Complete;
                    }
                    object mark = _itemsEmul[key];
                    if (mark != null)
                    {
                        item.Checked = ((NodeInfoStruct)mark).Checked;
                    }
                    var info = new SearchItemFullInfo { ItemInfo = item, Range = _items.Count + 1 };
                    _items.Add(info);
                    _itemsHash[key] = info;
                }
                InvokeIfRequired(() => _publisher.Notify(UGCommand.GotSearchItem, item, _publisher.SearchWorkspaceId.ToString()));
                if (NumberRequested > 0 && ++NumberReceived >= NumberRequested)
                {
                    NumberRequested = 0;
                    SearchInHash = false;
                    if (AllItemGot != null)
                    {
                        AllItemGot(this, EventArgs.Empty);
                    }
                }
                if (_searchEnded && !_finished && GetWaitingItemsCount() == 0)
                {
                    _publisher.Notify(UGCommand.SearchFinished, null);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.error, "UGSearchHtmlControl OnSearchItemGot Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.Complete;
        }

        /// <summary>
        /// The search has collected its hits: the ones not asked for yet are fetched; once all have come the first
        /// page is shown and the search tab gets its found count.
        /// </summary>
        private void OnSearchFinished()
        {
            _searchEnded = true;
            var missing = new List<ObjectInfo>();
            lock (_items)
            {
                foreach (SearchItemID id in _searchIDs.Skip(PageSize))
                {
                    if (_requested.Add(Key(id.ObjInfo, false)))
                    {
                        missing.Add(id.ObjInfo);
                    }
                }
            }
            missing.ForEach(_publisher.GetSearchItem);
            CanFinish = GetWaitingItemsCount() == 0;
            if (CanFinish && !_finished)
            {
                _finished = true;
                if (RealItemCount > 0)
                {
                    NavigateToPage(0);
                }
                _publisher.Notify(UGCommand.UpdateSearchTabFoundCount, RealItemCount, _publisher.SearchWorkspaceId.ToString());
                _publisher.Notify(RealItemCount > 0 ? UGCommand.GotItemsForPreview : UGCommand.NoItemsForPreview, RealItemCount, _publisher.SearchWorkspaceId.ToString());
            }
        }

        #endregion

        #region Pages

        public void NavigateToPage(int page)
        {
            CurrentPageNum = Math.Max(0, Math.Min(page, PageCount - 1));
            _isAllShown = false;
            IsRunning = false;
            int begin = CurrentPageNum * PageSize;
            int end = Math.Min(begin + PageSize, RealItemCount);
            if (!SortingADType)
            {
                // Descending: the window is mirrored from the end of the list and read backwards.
                int mirrored = RealItemCount - end;
                end = RealItemCount - begin;
                begin = mirrored;
            }
            ShowItems(begin, end);
            InvokeIfRequired(() =>
            {
                if (PageChanged != null)
                {
                    PageChanged(CurrentPageNum);
                }
            });
        }

        public void GoNext()
        {
            NavigateToPage(CurrentPageNum + 1);
        }

        public void GoPrevious()
        {
            NavigateToPage(CurrentPageNum - 1);
        }

        public void ShowAllItems()
        {
            _isAllShown = true;
            IsRunning = false;
            ShowItems(0, RealItemCount);
        }

        public void ShowPages()
        {
            NavigateToPage(CurrentPageNum);
        }

        /// <summary>
        /// Shows the page; a page without results also goes to the notification panel, as the browser may render
        /// nothing.
        /// </summary>
        public void ShowPage(string html)
        {
            InvokeIfRequired(() => _browser.DocumentText = html);
            if (RealItemCount == 0 && _searchEnded && _publisher != null)
            {
                _publisher.Notify(UGCommand.AddMessage, new WizardMessage(WizardMessage.MessageTypes.Info, html));
            }
        }

        public string GetEmptyBody(string query)
        {
            string text = WebUtility.HtmlEncode(string.Format(SelteraResources.UG.NoSearchResults, query.Trim())).Replace("\n", "<br/>");
            return "<html><body><p>" + text + "</p></body></html>";
        }

        private void ShowItems(int begin, int end)
        {
            var html = new StringBuilder("<html><body>");
            if (_indexing)
            {
                html.Append("<p>").Append(WebUtility.HtmlEncode(SelteraResources.UG.SearchIndexing)).Append("</p>");
            }
            html.Append("<table>");
            lock (_items)
            {
                IEnumerable<SearchItemFullInfo> page = _items.Skip(begin).Take(end - begin).Where(i => i != null);
                foreach (SearchItemFullInfo info in SortingADType ? page : page.Reverse())
                {
                    html.Append("<tr><td>").Append(info.ItemInfo.Checked ? "&#9745;" : "&#9744;").Append("</td>");
                    foreach (SimpleField field in info.ItemInfo.Data)
                    {
                        html.Append("<td>").Append(WebUtility.HtmlEncode(field.Text)).Append("</td>");
                    }
                    html.Append("</tr>");
                }
            }
            ShowPage(html.Append("</table></body></html>").ToString());
        }

        #endregion

        #region Marks

        /// <summary>
        /// Keeps the marks of the last search for the items found again.
        /// </summary>
        public void RefreshSearchingItemsEmulList()
        {
            lock (_itemsEmul.SyncRoot)
            {
                foreach (NodeInfoStruct item in _itemsEmul.Values)
                {
                    UpdateEmulListItem(item, item.Checked);
                }
            }
        }

        /// <summary>
        /// Keeps the item's mark for the lists, and by its folder for the tree.
        /// </summary>
        public void UpdateEmulListItem(NodeInfoStruct item, bool check)
        {
            IdParentId key = Key(item.Description, true);
            lock (SearchingItemsEmulList)
            {
                SearchingItemsEmulList[key] = check;
            }
            var folder = new IdSubIdRootId(key.ParentId, key.SubId, key.ParentRootId);
            Dictionary<IdSubIdRootId, Dictionary<IdParentId, bool>> folders = _publisher.SearchItemsEmulNodeList;
            lock (folders)
            {
                if (!folders.ContainsKey(folder))
                {
                    folders[folder] = new Dictionary<IdParentId, bool>();
                }
                folders[folder][key] = check;
            }
        }

        /// <summary>
        /// "Mark all" follows the marks: checked when every found item is marked.
        /// </summary>
        public void UpdateMarkAll()
        {
            lock (_itemsEmul.SyncRoot)
            {
                MarkAll = _itemsEmul.Count > 0 && _itemsEmul.Values.Cast<NodeInfoStruct>().All(i => i.Checked);
            }
            _publisher.Notify(UGCommand.UpdateMarkAll, MarkAll);
        }

        public void UpdatePageChecks(bool check)
        {
            List<SearchItemFullInfo> page;
            lock (_items)
            {
                page = _isAllShown ? _items.ToList() : _items.Skip(CurrentPageNum * PageSize).Take(PageSize).ToList();
            }
            foreach (SearchItemFullInfo info in page.Where(i => i != null))
            {
                SetCheck(info.ItemInfo.Description, check);
            }
            ShowPages();
        }

        public void MarkAllItems(bool check, bool showAll, List<SearchItemFullInfo> items)
        {
            foreach (SearchItemFullInfo info in items)
            {
                SetCheck(info.ItemInfo.Description, check);
            }
            if (showAll)
            {
                ShowAllItems();
            }
            else
            {
                ShowPages();
            }
        }

        /// <summary>
        /// Marks one found item; the search tab's list is told unless the mark comes from it, the folder in the file's
        /// tree always (it keeps the checked items a save takes).
        /// </summary>
        private void SetCheck(ObjectInfo description, bool check, bool fromList = false)
        {
            IdParentId key = Key(description, false);
            lock (_itemsEmul.SyncRoot)
            {
                if (_itemsEmul.ContainsKey(key))
                {
                    var mark = (NodeInfoStruct)_itemsEmul[key];
                    mark.Checked = check;
                    _itemsEmul[key] = mark;
                }
            }
            UpdateEmulListItem(new NodeInfoStruct { Description = description, Checked = check }, check);
            SearchItemFullInfo info;
            lock (_items)
            {
                _itemsHash.TryGetValue(key, out info);
            }
            ItemInfo item = info == null ? new ItemInfo { Description = description } : info.ItemInfo;
            bool changed = item.Checked != check;
            item.Checked = check;
            InvokeIfRequired(() =>
            {
                if (changed && !fromList && info != null)
                {
                    _publisher.Notify(UGCommand.SearchItemChecked, item, _publisher.SearchWorkspaceId.ToString());
                }
                _publisher.Notify(UGCommand.SetNodeItemCheck, item, ControlOwned.Main.ToString());
            });
        }

        #endregion

        #region Bus

        /// <summary>
        /// The search control passes every command of the bus here first.
        /// </summary>
        public void Notification(UGCommand command, object obj)
        {
            switch (command)
            {
                case UGCommand.SetPublisher:
                    _publisher = (UGController)obj;
                    _publisher.SearchItemGot -= OnSearchItemGot;
                    _publisher.SearchItemGot += OnSearchItemGot;
                    break;
                case UGCommand.SearchFinished:
                    OnSearchFinished();
                    break;
                case UGCommand.SetHtmlCheck:
                    var check = (ItemCheckStruct)obj;
                    SetCheck(check.item, check.ckeck, true);
                    UpdateMarkAll();
                    break;
                case UGCommand.OpenFile:
                    lock (SearchingItemsEmulList)
                    {
                        SearchingItemsEmulList.Clear();
                    }
                    lock (_publisher.SearchItemsEmulNodeList)
                    {
                        _publisher.SearchItemsEmulNodeList.Clear();
                    }
                    lock (_itemsEmul.SyncRoot)
                    {
                        _itemsEmul.Clear();
                    }
                    break;
            }
        }

        /// <summary>
        /// Nothing: the main window answers for the marks, which the controller keeps.
        /// </summary>
        public object Query(UGCommand command, object obj)
        {
            return null;
        }

        public void InitializeStrings(Installation inst)
        {
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The key of an item: id, sub-id and parent, with the root ids too when full.
        /// </summary>
        private static IdParentId Key(ObjId id, bool full)
        {
            return new IdParentId
            {
                Id = id.Id,
                SubId = id.SubId,
                RootId = full ? id.RootId : 0,
                ParentId = id.Parent.Id,
                ParentRootId = full ? id.Parent.RootId : 0
            };
        }

        /// <summary>
        /// Runs the method on the window thread: this control has no window while it is hidden, the main window has.
        /// </summary>
        private void InvokeIfRequired(MethodInvoker method)
        {
            Control ui = IsHandleCreated || _publisher == null || _publisher.MainForm == null ? this : (Control)_publisher.MainForm;
            if (ui.InvokeRequired)
            {
                ui.Invoke(method);
            }
            else
            {
                method();
            }
        }

        private void Log(LogType type, string text)
        {
            if (_publisher != null)
            {
                _publisher.Log(type, text);
            }
        }

        #endregion
    }
}
