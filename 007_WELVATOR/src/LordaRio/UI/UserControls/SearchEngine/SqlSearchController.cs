using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using TinyPG.Controls;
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

        #endregion

        #region Fields

        private readonly UGController _controller;
        private XElement _tables = new XElement("Tables");
        private NodeInfo _searchNode;

        #endregion

        public SqlSearchController(UGController controller)
        {
            _controller = controller;
            _controller.ParamsGot += OnParamsGot;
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

        public List<SqlSearchCriterion> CreateSqlSearchСriterionsList(ParseTree tree)
        {
            return SqlQuery.Criterions(tree);
        }

        /// <summary>
        /// The criteria; unknownColumn is set when the condition names a column the searched table does not have.
        /// </summary>
        public List<SqlSearchCriterion> CreateSqlSearchСriterionsList(ParseTree tree, ref bool unknownColumn)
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
        /// There is no debug form of the condition's tree in this build.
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

        /// <summary>
        /// The columns of each table that reference other tables.
        /// </summary>
        public List<RefKeyField> GetRefKeyFields(ulong tableId)
        {
            return (from table in _tables.Elements("Table")
                    where (ulong)table.Attribute("id") == tableId
                    from column in table.Elements("Column")
                    let reference = (string)column.Attribute("references")
                    where reference != null && reference.LastIndexOf('.') > 0
                    select new RefKeyField
                    {
                        Column = (string)column.Attribute("name"),
                        RefTable = reference.Substring(0, reference.LastIndexOf('.')),
                        RefColumn = reference.Substring(reference.LastIndexOf('.') + 1)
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
