using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using belrara;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using UGController = LordaRio.UI.UGController;

namespace WELVATOR.UGControls
{
    /// <summary>
    /// The item list of the chosen folder: one row per item, the engine's fields as its columns, and a check box.
    /// It keeps the items each folder has given, so a folder chosen again is listed at once; the engine is asked for
    /// a folder's items the first time it is chosen. Choosing an item asks the engine for its preview.
    /// </summary>
    public class UGList : ListView
    {
        public class UGItemCheckedEventArgs : EventArgs
        {
            public ItemInfo Item;
            public bool NeedSyncSearchHtml;
        }

        public delegate void ListFillCompletedHandler();
        public delegate void LogCallbackHandler(Installation.LogType type, string text);

        #region Fields

        /// <summary>
        /// The items got so far, by the key of their folder, in the engine's order.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ItemInfo>> _nodesItems = new Dictionary<string, Dictionary<string, ItemInfo>>();
        private readonly HashSet<string> _askedNodes = new HashSet<string>();
        private readonly HashSet<string> _readNodes = new HashSet<string>();
        // The columns of the file's tables, for every list (a search tab's list comes after the file's parameters).
        private static readonly Dictionary<ulong, List<string>> _tableColumns = new Dictionary<ulong, List<string>>();
        private UGController _controller;
        private NodeInfo _currentNode;
        // Check changes made by the program itself are not the user's: they raise no UGItemChecked.
        private bool _fillingChecks;

        #endregion

        public UGList()
        {
            ListViewItemSorter = new ItemComparer(this);
            DrawColumnHeader += (sender, e) =>
            {
                e.DrawBackground();
                e.DrawText();
            };
            DrawItem += (sender, e) => e.DrawDefault = true;
            DrawSubItem += (sender, e) => e.DrawDefault = true;
        }

        public event EventHandler<UGItemCheckedEventArgs> UGItemChecked;
        public event ListFillCompletedHandler ListFillCompleted;
        public event LogCallbackHandler LogCallback;

        #region Properties

        public int ActiveSortColumn { get; set; }
        public int PreviousSortColumn { get; set; }
        public bool NeedRefreshPreview { get; set; }
        public bool NeedEnsureVisible { get; set; }
        public ObjId CurrentNodeId { get; set; }
        public int CurrentNodeStateIndex { get; set; }
        public int LastSelectedIndex { get; set; }

        /// <summary>
        /// The rows now shown.
        /// </summary>
        public List<UGListItem> ListItems { get; } = new List<UGListItem>();

        /// <summary>
        /// The folder whose items are listed; its columns are those of its items.
        /// </summary>
        public NodeInfo CurrentNode
        {
            get { return _currentNode; }
            set
            {
                _currentNode = value;
                CurrentNodeId = value == null ? null : value.Description.obj_id;
            }
        }

        private ControlOwned Owner
        {
            get { return Parent is UGContainer ? ((UGContainer)Parent).ControlOwned : ControlOwned.Main; }
        }

        #endregion

        public void SetController(UGController controller)
        {
            _controller = controller;
            controller.ReadedItems += OnReadItems;
            controller.ParamsGot += OnParamsGot;
        }

        #region Items

        public string GetNodeKey(ObjId id)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", id.Id, id.SubId, id.RootId);
        }

        /// <summary>
        /// Keeps the item under its folder and shows it when its folder is listed (a search hit, without a folder,
        /// always). An item new to the list takes the check of its folder: checked when all of its items are.
        /// </summary>
        public QueryState AddElement(ItemInfo item, ref bool added, UGTreeNode parent, bool isEmulated)
        {
            string nodeKey = GetNodeKey(item.Description.Parent);
            Dictionary<string, ItemInfo> items;
            if (!_nodesItems.TryGetValue(nodeKey, out items))
            {
                _nodesItems[nodeKey] = items = new Dictionary<string, ItemInfo>();
            }
            string itemKey = GetNodeKey(item.Description);
            if (items.ContainsKey(itemKey))
            {
                return QueryState.Complete;
            }
            if (parent != null)
            {
                if (!isEmulated)
                {
                    item.Checked = parent.TotalItemsCount > 0 && parent.CheckedItemsCount >= parent.TotalItemsCount;
                }
                parent.AddItemInfo(item);
            }
            items.Add(itemKey, item);
            if (parent == null || (CurrentNodeId != null && nodeKey == GetNodeKey(CurrentNodeId)))
            {
                AddListItem(item);
            }
            added = true;
            return QueryState.Complete;
        }

        private void AddListItem(ItemInfo item)
        {
            var listItem = new UGListItem(item) { Position = ListItems.Count };
            while (Columns.Count < item.Data.Count)
            {
                Columns.Add(string.Empty, 150);
            }
            _fillingChecks = true;
            ListItems.Add(listItem);
            Items.Add(listItem);
            _fillingChecks = false;
        }

        /// <summary>
        /// Lists the items the chosen folder has given; the first time it is chosen, asks the engine for them.
        /// </summary>
        public void FillListWithGetted()
        {
            if (CurrentNode == null)
            {
                return;
            }
            SetColumns();
            string key = GetNodeKey(CurrentNodeId);
            Dictionary<string, ItemInfo> items;
            if (_nodesItems.TryGetValue(key, out items))
            {
                BeginUpdate();
                foreach (ItemInfo item in items.Values)
                {
                    AddListItem(item);
                }
                EndUpdate();
            }
            if (_readNodes.Contains(key))
            {
                if (ListFillCompleted != null)
                {
                    ListFillCompleted();
                }
            }
            else if (_controller != null && _askedNodes.Add(key))
            {
                _controller.GetItems(CurrentNodeId, CurrentNode.ObjectSource);
            }
        }

        /// <summary>
        /// The engine has given all the items of a folder: the list of that folder is complete.
        /// </summary>
        private QueryState OnReadItems(ObjId id)
        {
            string key = GetNodeKey(id);
            MethodInvoker read = () =>
            {
                _readNodes.Add(key);
                if (CurrentNodeId != null && key == GetNodeKey(CurrentNodeId) && ListFillCompleted != null)
                {
                    ListFillCompleted();
                }
            };
            if (IsHandleCreated)
            {
                BeginInvoke(read);
            }
            else
            {
                read();
            }
            return QueryState.Complete;
        }

        /// <summary>
        /// Empties the list; with all, forgets every folder's items too (another file).
        /// </summary>
        public void ClearList(bool all = false)
        {
            _fillingChecks = true;
            Items.Clear();
            ListItems.Clear();
            _fillingChecks = false;
            if (all)
            {
                _nodesItems.Clear();
                _askedNodes.Clear();
                _readNodes.Clear();
            }
        }

        public Dictionary<string, ItemInfo> GetSortedList(string key, IComparer sort)
        {
            Dictionary<string, ItemInfo> items;
            return _nodesItems.TryGetValue(key, out items) ? items : null;
        }

        public int GetItemCount()
        {
            return Items.Count;
        }

        #endregion

        #region Columns

        /// <summary>
        /// The columns of a table are its own (the file's parameters give them), those of mail items are fixed.
        /// </summary>
        private void SetColumns()
        {
            List<string> names;
            // Tables are an MDF's (ids of an earlier file's tables don't apply); the rows of an SQL search result have
            // the columns of its table.
            if (!UGController.IsDrsqlOpened ||
                (!_tableColumns.TryGetValue(CurrentNode.Description.Id, out names) && !_tableColumns.TryGetValue(CurrentNode.Description.Parent.Id, out names)))
            {
                names = ProductManager.ReadResource("App/Strings/UGList/ItemColumns").Split(';').ToList();
            }
            if (Columns.Cast<ColumnHeader>().Select(c => c.Text).SequenceEqual(names))
            {
                return;
            }
            Columns.Clear();
            foreach (string name in names)
            {
                Columns.Add(name, 150);
            }
        }

        private QueryState OnParamsGot(ParamList paramList)
        {
            InitParam tables = paramList.Params.FirstOrDefault(p => p.Key == "tables");
            if (tables != null)
            {
                foreach (XElement table in XElement.Parse(tables.Value).Elements("Table"))
                {
                    _tableColumns[(ulong)table.Attribute("id")] = table.Elements("Column").Select(c => (string)c.Attribute("name")).ToList();
                }
            }
            return QueryState.Complete;
        }

        /// <summary>
        /// Lays the columns out again when the list shows: Mono shows no header for columns changed while hidden.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                BeginUpdate();
                EndUpdate();
            }
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (ActiveSortColumn == e.Column)
            {
                Sorting = Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                PreviousSortColumn = ActiveSortColumn;
                ActiveSortColumn = e.Column;
                Sorting = SortOrder.Ascending;
            }
            Sort();
        }

        /// <summary>
        /// Back to the engine's order.
        /// </summary>
        public void ClearSort()
        {
            PreviousSortColumn = -1;
            ActiveSortColumn = -1;
        }

        public void LoadSettings(Installation inst)
        {
            var settings = XmlManager.GetUserNode("UGList/ColumnsSettings");
            if (settings == null)
            {
                return;
            }
            foreach (System.Xml.XmlNode column in settings.SelectNodes("Node/Column"))
            {
                ColumnHeader header = Columns.Cast<ColumnHeader>().FirstOrDefault(c => c.Text == column.Attributes["Text"].Value);
                if (header != null)
                {
                    header.Width = int.Parse(column["Width"].InnerText, CultureInfo.InvariantCulture);
                    header.DisplayIndex = int.Parse(column["DisplayIndex"].InnerText, CultureInfo.InvariantCulture);
                }
            }
        }

        public void SaveSettings(Installation inst)
        {
            var settings = new NodeSettings();
            foreach (ColumnHeader header in Columns)
            {
                settings.ColumnsSettings.Add(new NodeSettings.ColumnSettings { ColumnName = header.Text, DisplayIndex = header.DisplayIndex, Width = header.Width, Visible = true });
            }
            XmlManager.SaveListSettings(new[] { settings });
        }

        #endregion

        #region Checks

        /// <summary>
        /// The user's check of an item: its folder learns it through UGItemChecked.
        /// </summary>
        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            var listItem = e.Item as UGListItem;
            if (_fillingChecks || listItem == null || listItem.item_info.Checked == listItem.Checked)
            {
                return;
            }
            listItem.item_info.Checked = listItem.Checked;
            Log(Installation.LogType.info, "[UGList] item checked " + listItem.item_info.Name);
            if (UGItemChecked != null)
            {
                UGItemChecked(this, new UGItemCheckedEventArgs { Item = listItem.item_info, NeedSyncSearchHtml = true });
            }
        }

        /// <summary>
        /// Shows the check the item's folder gave it.
        /// </summary>
        public void SetHashTableCheck(ObjectInfo info, bool check)
        {
            string key = GetNodeKey(info);
            foreach (UGListItem listItem in ListItems.Where(i => GetNodeKey(i.item_info.Description) == key))
            {
                _fillingChecks = true;
                listItem.Checked = check;
                _fillingChecks = false;
            }
        }

        /// <summary>
        /// A check made in the search results: the listed item and its folder take it.
        /// </summary>
        public void SetItemCheck(ItemInfo item)
        {
            SetHashTableCheck(item.Description, item.Checked);
            if (UGItemChecked != null)
            {
                UGItemChecked(this, new UGItemCheckedEventArgs { Item = item, NeedSyncSearchHtml = false });
            }
        }

        #endregion

        #region Selection and preview

        public void SelectItem(ObjId id)
        {
            string key = GetNodeKey(id);
            UGListItem listItem = ListItems.FirstOrDefault(i => GetNodeKey(i.item_info.Description) == key);
            if (listItem != null)
            {
                SelectItem(listItem.Index, null);
            }
        }

        public void SelectItem(int index, object sender)
        {
            if (index < 0 || index >= Items.Count)
            {
                return;
            }
            SelectedIndices.Clear();
            Items[index].Selected = true;
            Items[index].Focused = true;
            Items[index].EnsureVisible();
        }

        public void SelectFirstItem()
        {
            SelectItem(0, null);
        }

        /// <summary>
        /// The chosen item is shown in the preview of the list's workspace.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndices.Count == 0 || _controller == null || CurrentNode == null)
            {
                return;
            }
            LastSelectedIndex = SelectedIndices[0];
            ObjId id = ((UGListItem)Items[LastSelectedIndex]).item_info.Description.obj_id;
            if (UGController.ShowItemPreview(CurrentNode.ObjectSource, (int)Owner))
            {
                _controller.Notify(UGCommand.GettingPreviewItem, id, Owner.ToString());
                _controller.GetDataItem(id);
            }
        }

        /// <summary>
        /// Ctrl+C copies the preview of the chosen item.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyData == (Keys.Control | Keys.C) && SelectedIndices.Count > 0 && _controller != null)
            {
                ObjId id = ((UGListItem)Items[SelectedIndices[0]]).item_info.Description.obj_id;
                _controller.CopyItemPreviewToClipboard = id;
                _controller.GetDataItem(id);
                e.Handled = true;
            }
        }

        #endregion

        private void Log(Installation.LogType type, string text)
        {
            if (LogCallback != null)
            {
                LogCallback(type, text);
            }
        }

        /// <summary>
        /// Rows in the engine's order, or by the text of the sort column.
        /// </summary>
        private class ItemComparer : IComparer
        {
            private readonly UGList _list;

            public ItemComparer(UGList list)
            {
                _list = list;
            }

            public int Compare(object x, object y)
            {
                var a = (UGListItem)x;
                var b = (UGListItem)y;
                int column = _list.ActiveSortColumn;
                if (column < 0 || column >= a.SubItems.Count || column >= b.SubItems.Count)
                {
                    return a.Position.CompareTo(b.Position);
                }
                int result = string.Compare(a.SubItems[column].Text, b.SubItems[column].Text, StringComparison.CurrentCultureIgnoreCase);
                return _list.Sorting == SortOrder.Descending ? -result : result;
            }
        }
    }

    /// <summary>
    /// A row of the item list: the item's fields and its check.
    /// </summary>
    public class UGListItem : ListViewItem
    {
        public ItemInfo item_info;

        /// <summary>
        /// The place the engine gave the item.
        /// </summary>
        public int Position;

        public UGListItem(ItemInfo item)
            : base(item.Data.Select(f => f.Text).DefaultIfEmpty(item.Name).ToArray())
        {
            item_info = item;
            Checked = item.Checked;
        }
    }
}
