using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using TinyPG.Controls;
using WELVATOR;
using TinyPG.Sql;

namespace LordaRio.UI.UserControls.SearchEngine
{
    /// <summary>
    /// The SQL search of an MDF: the table searched (SearchNode) with its columns from the file's "tables" parameter,
    /// the check and criteria of the typed WHERE condition, the words the auto-complete offers, and the tables related
    /// to it by foreign keys.
    /// </summary>
    public class SqlSearchController
    {
        #region Nested types

        /// <summary>
        /// A column of a table that references a column of another table (a foreign key).
        /// </summary>
        public class RefKeyField
        {
            public string Column;
            public string RefTable;
            public string RefColumn;
        }

        /// <summary>
        /// A table related to the searched one: TableId's column Column references the searched table's RefColumn.
        /// </summary>
        public class ForeignKey
        {
            public ulong TableId;
            public string TableName;
            public string Column;
            public string RefColumn;
        }

        /// <summary>
        /// A result whose rows are read for the related tables: its columns, the keys to follow and the rows got.
        /// </summary>
        private class RelatedSearch
        {
            public int WorkspaceId;
            public List<XElement> Columns;
            public List<ForeignKey> Keys;
            public readonly List<List<SimpleField>> Rows = new List<List<SimpleField>>();
        }

        #endregion

        #region Fields

        private readonly UGController _controller;
        private XElement _tables = new XElement("Tables");
        private NodeInfo _searchNode;

        /// <summary>
        /// The searches of related tables that run, with the search tab of their rows.
        /// </summary>
        private readonly Dictionary<SqlSearchRequest, int> _relatedRequests = new Dictionary<SqlSearchRequest, int>();

        /// <summary>
        /// The results whose rows give the values for the search of related tables, by the result's id.
        /// </summary>
        private readonly Dictionary<ulong, RelatedSearch> _pendingRelated = new Dictionary<ulong, RelatedSearch>();

        #endregion

        public SqlSearchController(UGController controller)
        {
            _controller = controller;
            _controller.ParamsGot += OnParamsGot;
            _controller.SqlSearchResultGot += OnSqlSearchResultGot;
            _controller.ItemGot += OnItemGot;
            _controller.ReadedItems += OnReadItems;
        }

        /// <summary>
        /// Raised when the table searched or its columns change.
        /// </summary>
        public event EventHandler FieldsChanged;

        #region Properties

        /// <summary>
        /// The table the search runs in.
        /// </summary>
        public NodeInfo SearchNode
        {
            get
            {
                return _searchNode;
            }
            set
            {
                _searchNode = value;
                OnFieldsChanged();
            }
        }

        /// <summary>
        /// The number of SQL searches made in the open file.
        /// </summary>
        public int SearchCounter { get; set; }

        /// <summary>
        /// The related tables the user has ticked to be searched with the table.
        /// </summary>
        public SqlTableFieldsPanel RelatedTablesPanel { get; set; }

        #endregion

        #region Condition

        /// <summary>
        /// Whether the text is a whole WHERE condition.
        /// </summary>
        public bool IsValidQuery(string query)
        {
            return SqlQuery.IsValid(query);
        }

        public ParseTree CreateTreeForBackEnd(string query)
        {
            return SqlQuery.Parse(query);
        }

        public List<SqlSearchCriterion> CreateSqlSearchCriterionsList(ParseTree tree)
        {
            return SqlQuery.Criterions(tree);
        }

        /// <summary>
        /// The criteria; unknownColumn is set when the condition names a column the searched table does not have.
        /// </summary>
        public List<SqlSearchCriterion> CreateSqlSearchCriterionsList(ParseTree tree, ref bool unknownColumn)
        {
            List<string> columns = Columns(SearchNode).Select(c => (string)c.Attribute("name")).ToList();
            unknownColumn = SqlQuery.Columns(tree).Except(columns, StringComparer.OrdinalIgnoreCase).Any();
            return SqlQuery.Criterions(tree);
        }

        /// <summary>
        /// False when the condition compares a column that is not indexed: the search can be slow.
        /// </summary>
        public bool QueryIsSimple(ParseTree tree)
        {
            return SqlQuery.IsSimple(tree, Columns(SearchNode).Where(c => (bool?)c.Attribute("index") == true).Select(c => (string)c.Attribute("name")));
        }

        /// <summary>
        /// Offers the columns of the searched table, or the keywords, that may follow the text left of the caret.
        /// </summary>
        public void UpdateSqlAutoComplete(SqlAutoComplete autoComplete, string textBeforeCaret)
        {
            List<string> words = SqlQuery.AutoCompleteWords(textBeforeCaret, Columns(SearchNode).Select(c => (string)c.Attribute("name")));
            autoComplete.WordList.Items.Clear();
            autoComplete.WordList.Items.AddRange(words.ToArray());
        }

        /// <summary>
        /// The condition's tree has no debug form to update.
        /// </summary>
        public void UpdateDebugForm(string query)
        {
        }

        #endregion

        #region Related tables

        /// <summary>
        /// The tables with a foreign key to the searched table.
        /// </summary>
        public List<ForeignKey> GetForeignKeys()
        {
            string name = SearchNode == null ? null : SearchNode.Name;
            return (from table in _tables.Elements("Table")
                    from column in table.Elements("Column")
                    let reference = (string)column.Attribute("references") ?? string.Empty
                    let dot = reference.LastIndexOf('.')
                    where dot > 0 && reference.Substring(0, dot) == name
                    select new ForeignKey
                    {
                        TableId = (ulong)table.Attribute("id"),
                        TableName = (string)table.Attribute("name"),
                        Column = (string)column.Attribute("name"),
                        RefColumn = reference.Substring(dot + 1)
                    }).ToList();
        }

        #endregion

        #region Search

        /// <summary>
        /// A new file: its searches are counted from one again.
        /// </summary>
        public void RefreshSearchCounter()
        {
            SearchCounter = 0;
        }

        /// <summary>
        /// A search's rows go to a new search tab, a related table's rows to the tab of the search they follow. The
        /// rows of a search with related tables ticked are read (as its tab lists them) for the related searches.
        /// </summary>
        private QueryState OnSqlSearchResultGot(SqlSearchRequest request, NodeInfo result)
        {
            int workspaceId;
            lock (_relatedRequests)
            {
                if (!_relatedRequests.TryGetValue(request, out workspaceId))
                {
                    SearchCounter++;
                    workspaceId = _controller.NewSearchWorkspaceId();
                    List<ForeignKey> keys = RelatedTablesPanel == null ? new List<ForeignKey>() : GetForeignKeys().Where(RelatedTablesPanel.TableIsChecked).ToList();
                    if (keys.Count > 0)
                    {
                        _pendingRelated[result.Description.Id] = new RelatedSearch { WorkspaceId = workspaceId, Columns = Columns(SearchNode).ToList(), Keys = keys };
                    }
                }
                _relatedRequests.Remove(request);
            }
            _controller.Notify(UGCommand.AddSqlSearchTab, new NotifyArgs { WorkspaceId = workspaceId, Data = result });
            return QueryState.GQST_STUB;
        }

        private QueryState OnItemGot(ItemInfo item, string toElement)
        {
            RelatedSearch related;
            lock (_relatedRequests)
            {
                if (_pendingRelated.TryGetValue(item.Description.Parent.Id, out related))
                {
                    related.Rows.Add(item.Data);
                }
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// All rows of the result are read: each ticked table is searched for the rows whose key holds a value of
        /// the referenced column in these rows ("Key IN (...)").
        /// </summary>
        private QueryState OnReadItems(ObjId id)
        {
            RelatedSearch related;
            lock (_relatedRequests)
            {
                if (!_pendingRelated.TryGetValue(id.Id, out related))
                {
                    return QueryState.GQST_STUB;
                }
                _pendingRelated.Remove(id.Id);
            }
            var root = _controller.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode;
            foreach (ForeignKey key in related.Keys)
            {
                int column = related.Columns.FindIndex(c => string.Equals((string)c.Attribute("name"), key.RefColumn, StringComparison.OrdinalIgnoreCase));
                bool number = Regex.IsMatch((string)related.Columns[column].Attribute("type") ?? string.Empty, "int|decimal|numeric|float|real|money|bit", RegexOptions.IgnoreCase);
                List<string> values = related.Rows.Where(r => r.Count > column && !string.IsNullOrEmpty(r[column].Text))
                    .Select(r => number ? r[column].Text : "'" + r[column].Text.Replace("'", "''") + "'").Distinct().ToList();
                UGTreeNode table = root == null ? null : root.Nodes.Cast<UGTreeNode>().FirstOrDefault(n => n.NodeInfo.Description.Id == key.TableId);
                if (values.Count == 0 || table == null)
                {
                    continue;
                }
                string query = "[" + key.Column.Replace("]", "]]") + "] IN (" + string.Join(", ", values) + ")";
                var request = new SqlSearchRequest(table.NodeInfo.Description, SqlQuery.Criterions(SqlQuery.Parse(query)), query);
                lock (_relatedRequests)
                {
                    _relatedRequests[request] = related.WorkspaceId;
                }
                _controller.StartSqlSearch(request);
            }
            return QueryState.GQST_STUB;
        }

        private QueryState OnParamsGot(ParamList paramList)
        {
            InitParam tables = paramList.Params.FirstOrDefault(p => p.Key == "tables");
            if (tables != null)
            {
                try
                {
                    _tables = XElement.Parse(tables.Value);
                }
                catch (Exception ex)
                {
                    Logger.Log(LogType.Error, "[SqlSearchController]Tables Error: " + ex.Message);
                    _tables = new XElement("Tables");
                }
                SearchNode = null;
            }
            return QueryState.GQST_STUB;
        }

        private IEnumerable<XElement> Columns(NodeInfo table)
        {
            XElement found = table == null ? null : _tables.Elements("Table").FirstOrDefault(t => (ulong)t.Attribute("id") == table.Description.Id);
            return found == null ? Enumerable.Empty<XElement>() : found.Elements("Column");
        }

        private void OnFieldsChanged()
        {
            if (FieldsChanged != null)
            {
                FieldsChanged(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
