namespace WELVATOR.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using AsyncClient.DataTypes.Full;
    using AsyncClient.SearchSystem;
    using LordaRio.UI.Controls;
    using LordaRio.UI.UserControls;
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// The members the search box of the main window (UGComboBox) uses: the query typed in the box, the advanced
    /// search form this control is shown in, and the modes of the SQL search.
    /// </summary>
    public partial class UGSearchControl
    {
        public enum SqlSearchMods
        {
            Simplified,
            Advanced,
            Query
        }

        #region Fields

        /// <summary>
        /// A word of the box: an optional "-" (the item must not have it), an optional "keyword:" and the text, in
        /// quotes when it has spaces.
        /// </summary>
        private static readonly Regex QueryWord = new Regex(@"(-)?(?:([A-Za-z]+):)?(""[^""]*""?|\S+)");

        private Form _searchForm;
        private UGSqlQuerySearchControl _sqlQueryControl;
        private bool _fieldsToBox;
        private bool _sqlTextFromBox;

        #endregion

        #region Properties

        public static SqlSearchMods SqlSearchMode { get; set; }

        public bool PreventCloseOnLoseFocus
        {
            get { return UGCommonSearchControl.PreventCloseOnLoseFocus; }
            set { UGCommonSearchControl.PreventCloseOnLoseFocus = value; }
        }

        /// <summary>
        /// The advanced search form that shows this control's fields; the results go to the search tabs.
        /// </summary>
        public Form SearchForm
        {
            get
            {
                return _searchForm;
            }
            set
            {
                _searchForm = value;
                splitContainer1.Panel2Collapsed = true;
                foreach (Control box in new Control[] { tHasWords, tDoesntHave, tFrom, tTo, tSubject })
                {
                    box.TextChanged += OnFormFieldChanged;
                }
                cbHasAttach.CheckedChanged += OnFormFieldChanged;
                dtFrom.ValueChanged += OnFormFieldChanged;
                dtTo.ValueChanged += OnFormFieldChanged;
            }
        }

        public bool SearchFormVisible
        {
            get { return _searchForm != null && _searchForm.Visible; }
        }

        public bool IsQueryInQueryString { get; set; }

        /// <summary>
        /// The query as the search box shows it; setting it fills the fields ("from:", "to:", "subject:",
        /// "has:attachment", "after:"/"newer:" and "before:"/"older:" dd.MM.yyyy, "-word"; the other words and "body:"
        /// go to "Has words"). The search scope stays.
        /// </summary>
        public string QueryStringPelnerix
        {
            get
            {
                return CreateStringFromQuery(GetFieldsQuery());
            }
            set
            {
                if (!_fieldsToBox)
                {
                    SetFields(ParseQueryString(value));
                }
            }
        }

        /// <summary>
        /// A copy of the query of the last search start: its fields and its scope.
        /// </summary>
        public FindQuery CurrentQuery
        {
            get { return new FindQuery { FindFields = _searchQuery.FindFields.ToList(), FindIn = _searchQuery.FindIn.ToList() }; }
        }

        #endregion

        public void LoadSearchFields(FindQuery query)
        {
            SetFields(query);
            _searchQuery.FindIn.Clear();
            _searchQuery.FindIn.AddRange(query.FindIn);
        }

        /// <summary>
        /// The search box's text of the query's fields.
        /// </summary>
        public string CreateStringFromQuery(FindQuery query)
        {
            var words = new List<string>();
            words.AddRange(Words(Value(query, SearchField.HasWords)));
            words.AddRange(Words(Value(query, SearchField.DoesntHaveWords)).Select(w => "-" + w));
            foreach (SearchField field in new[] { SearchField.From, SearchField.To, SearchField.Subject })
            {
                string text = Value(query, field);
                if (text.Length > 0)
                {
                    words.Add(field.ToString().ToLowerInvariant() + ":" + (text.Contains(" ") ? "\"" + text + "\"" : text));
                }
            }
            if (Value(query, SearchField.HasAttach) == "1")
            {
                words.Add("has:attachment");
            }
            foreach (SearchField field in new[] { SearchField.DateFrom, SearchField.DateTo })
            {
                DateTime date = ParseDate(Value(query, field), "yyyyMMdd");
                if (date != DateTime.MinValue)
                {
                    words.Add((field == SearchField.DateFrom ? "after:" : "before:") + date.ToString(DateFormat, CultureInfo.InvariantCulture));
                }
            }
            return string.Join(" ", words);
        }

        /// <summary>
        /// Empties the fields; with the scope, also the folders to search in.
        /// </summary>
        public void ClearSearchFields(bool withScope)
        {
            if (withScope)
            {
                ClearSearchFields();
                return;
            }
            SetFields(new FindQuery());
        }

        /// <summary>
        /// The condition part of the SQL search form; it also holds the condition typed in the box.
        /// </summary>
        public UGSqlQuerySearchControl SqlQueryControl
        {
            get
            {
                return _sqlQueryControl;
            }
            set
            {
                _sqlQueryControl = value;
                _sqlQueryControl.AvailabilityClearEstablished += (sender, e) =>
                {
                    // The condition typed in the form shows in the box too.
                    if (!_sqlTextFromBox)
                    {
                        mPublisher.Notify(UGCommand.SearchFormTextChanged, _sqlQueryControl.QueryText);
                    }
                };
            }
        }

        /// <summary>
        /// The condition typed in the search box.
        /// </summary>
        public void OnSqlTextChanged(string text)
        {
            _sqlTextFromBox = true;
            _sqlQueryControl.QueryText = text;
            _sqlTextFromBox = false;
        }

        /// <summary>
        /// In an MDF the search runs the SQL condition of the search form; false for a keyword search.
        /// </summary>
        private bool StartSqlSearch()
        {
            if (!LordaRio.UI.UGController.IsDrsqlOpened)
            {
                return false;
            }
            _sqlQueryControl.StartSearch();
            return true;
        }

        #region Scope

        /// <summary>
        /// The names of the nodes to search in, each ended by "; " (the path without the root when fullPath; the
        /// root stands for the whole database or file).
        /// </summary>
        public static string GetSelectedNodesNames(List<UGTreeNode> selectedNodes, bool fullPath, bool isEdb, UGTreeNode rootNode)
        {
            string entire = isEdb ? LordaRio.Resources.UGComboBox.SearchCueEntireDb : LordaRio.Resources.UGComboBox.SearchCueEntireFile;
            return string.Concat(selectedNodes.Select(n => (n == rootNode || n.Parent == null ? entire : fullPath ? n.FullPathNoRoot : n.NodeInfo.Name) + "; "));
        }

        public static bool IsEntireFileSelected(List<UGTreeNode> selectedNodes, UGTreeNode rootNode)
        {
            return rootNode != null && selectedNodes.Any(n => n == rootNode || n.Parent == null);
        }

        #endregion

        #region Query text

        private void OnFormFieldChanged(object sender, EventArgs e)
        {
            if (mPublisher == null || _fieldsToBox)
            {
                return;
            }
            _fieldsToBox = true;
            mPublisher.Notify(UGCommand.SearchFormTextChanged, QueryStringPelnerix);
            _fieldsToBox = false;
        }

        private FindQuery GetFieldsQuery()
        {
            var query = new FindQuery();
            foreach (SearchField field in new[] { SearchField.HasWords, SearchField.DoesntHaveWords, SearchField.From, SearchField.To, SearchField.Subject, SearchField.HasAttach })
            {
                AddSearchField(ref query.FindFields, field);
            }
            AddSearchDateField(ref query.FindFields, SearchField.DateFrom);
            AddSearchDateField(ref query.FindFields, SearchField.DateTo);
            return query;
        }

        /// <summary>
        /// Fills the fields from the query; the box is not told, as the query comes from it.
        /// </summary>
        private void SetFields(FindQuery query)
        {
            bool toBox = _fieldsToBox;
            _fieldsToBox = true;
            tHasWords.Text = Value(query, SearchField.HasWords);
            tDoesntHave.Text = Value(query, SearchField.DoesntHaveWords);
            tFrom.Text = Value(query, SearchField.From);
            tTo.Text = Value(query, SearchField.To);
            tSubject.Text = Value(query, SearchField.Subject);
            cbHasAttach.Checked = Value(query, SearchField.HasAttach) == "1";
            dtFrom.DateTimeValue = ParseDate(Value(query, SearchField.DateFrom), "yyyyMMdd");
            dtTo.DateTimeValue = ParseDate(Value(query, SearchField.DateTo), "yyyyMMdd");
            _fieldsToBox = toBox;
        }

        private static FindQuery ParseQueryString(string text)
        {
            var query = new FindQuery();
            foreach (Match word in QueryWord.Matches(text ?? string.Empty))
            {
                string key = word.Groups[2].Value.ToLowerInvariant();
                string value = word.Groups[3].Value.Trim('"');
                SearchField field;
                if (word.Groups[1].Success)
                {
                    field = SearchField.DoesntHaveWords;
                    value = word.Value.Substring(1).Trim('"');
                }
                else if (key == "from" || key == "to" || key == "subject")
                {
                    field = (SearchField)Enum.Parse(typeof(SearchField), key, true);
                }
                else if (key == "has" && value.Equals("attachment", StringComparison.OrdinalIgnoreCase))
                {
                    field = SearchField.HasAttach;
                    value = "1";
                }
                else if (key == "after" || key == "newer" || key == "before" || key == "older")
                {
                    field = key == "after" || key == "newer" ? SearchField.DateFrom : SearchField.DateTo;
                    DateTime date = ParseDate(value, DateFormat);
                    value = date == DateTime.MinValue ? string.Empty : date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                }
                else
                {
                    field = SearchField.HasWords;
                    value = key == "body" ? value : word.Value.Trim('"');
                }
                FindField found = query.FindFields.FirstOrDefault(f => f.FieldName == GetSearchFieldName(field));
                if (found == null)
                {
                    query.FindFields.Add(new FindField { FieldName = GetSearchFieldName(field), FindString = value });
                }
                else if (field == SearchField.HasWords || field == SearchField.DoesntHaveWords)
                {
                    found.FindString += " " + value;
                }
                else
                {
                    found.FindString = value;
                }
            }
            return query;
        }

        private static string Value(FindQuery query, SearchField field)
        {
            FindField found = query.FindFields.FirstOrDefault(f => f.FieldName == GetSearchFieldName(field));
            return found == null ? string.Empty : found.FindString ?? string.Empty;
        }

        private static IEnumerable<string> Words(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static DateTime ParseDate(string text, string format)
        {
            DateTime date;
            return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        #endregion
    }
}
