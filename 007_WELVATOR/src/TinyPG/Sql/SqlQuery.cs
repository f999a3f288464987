using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AsyncClient.DataTypes.Full;

namespace TinyPG.Sql
{
    /// <summary>
    /// What the SQL search does with the typed WHERE condition: parse and validate it, turn it into the engine's
    /// criteria, tell whether it is simple (only indexed columns) and offer the words that may follow the text.
    /// </summary>
    public static class SqlQuery
    {
        public static ParseTree Parse(string condition)
        {
            return new Parser(new Scanner()).Parse(condition);
        }

        /// <summary>
        /// Whether the text is a whole condition; an empty text is not.
        /// </summary>
        public static bool IsValid(string condition)
        {
            return Parse(condition).Errors.Count == 0;
        }

        /// <summary>
        /// The names of the columns the condition compares (brackets removed), each once.
        /// </summary>
        public static List<string> Columns(ParseTree tree)
        {
            return All(tree).Where(n => n.Token.Type == TokenType.Column).Select(n => ColumnName(n.Nodes[0].Text))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// A condition is simple when every column it compares is indexed; otherwise the search can be slow.
        /// </summary>
        public static bool IsSimple(ParseTree tree, IEnumerable<string> indexedColumns)
        {
            return !Columns(tree).Except(indexedColumns, StringComparer.OrdinalIgnoreCase).Any();
        }

        /// <summary>
        /// The criteria of SqlSearchRequest: the condition in postfix order. A comparison is Column Operator Value
        /// (Value the literal as typed: 'text' or a number; Operator "IS NULL" has no Value); an entry with Operator
        /// AND or OR combines the two results before it, NOT turns the one before it. IN (a, b) is sent as
        /// = a, = b, OR; BETWEEN a AND b as &gt;= a, &lt;= b, AND. Empty when the tree has errors.
        /// </summary>
        public static List<SqlSearchCriterion> Criterions(ParseTree tree)
        {
            var list = new List<SqlSearchCriterion>();
            if (tree.Errors.Count == 0)
            {
                AddCriterions(tree.Nodes[0], list);
            }
            return list;
        }

        /// <summary>
        /// The words the auto-complete offers at the caret: the columns where a column may stand, else the keywords
        /// that may follow. textBeforeCaret is the text left of the caret; its last, partly typed, word is left out.
        /// </summary>
        public static List<string> AutoCompleteWords(string textBeforeCaret, IEnumerable<string> columns)
        {
            string text = Regex.Replace(textBeforeCaret ?? string.Empty, @"(\[[^\]]*|[\w@#$]+)$", string.Empty);
            var words = new List<string>();
            foreach (TokenType type in Parse(text).Expected.Distinct())
            {
                if (type == TokenType.IDENTIFIER)
                {
                    words.AddRange(columns.Select(Quote));
                }
                else if (type >= TokenType.AND && type <= TokenType.BETWEEN)
                {
                    words.Add(type.ToString());
                }
            }
            return words;
        }

        #region Tree

        private static IEnumerable<ParseNode> All(ParseNode node)
        {
            return new[] { node }.Concat(node.Nodes.SelectMany(All));
        }

        private static string ColumnName(string text)
        {
            return text.StartsWith("[", StringComparison.Ordinal) ? text.Substring(1, text.Length - 2).Replace("]]", "]") : text;
        }

        /// <summary>
        /// The column name as it is typed: in brackets unless it is a plain identifier.
        /// </summary>
        private static string Quote(string column)
        {
            var scanner = new Scanner();
            scanner.Init(column);
            Token token = scanner.LookAhead();
            return token.Type == TokenType.IDENTIFIER && token.Length == column.Length ? column : "[" + column.Replace("]", "]]") + "]";
        }

        private static void AddCriterions(ParseNode node, List<SqlSearchCriterion> list)
        {
            List<ParseNode> rules = node.Nodes.Where(n => n.Token.Type < TokenType.EOF).ToList();
            switch (node.Token.Type)
            {
                case TokenType.OrExpr:
                case TokenType.AndExpr:
                    for (int i = 0; i < rules.Count; i++)
                    {
                        AddCriterions(rules[i], list);
                        if (i > 0)
                        {
                            list.Add(new SqlSearchCriterion { Operator = node.Token.Type == TokenType.OrExpr ? "OR" : "AND" });
                        }
                    }
                    break;
                case TokenType.NotExpr:
                    AddCriterions(rules[0], list);
                    if (node.Nodes[0].Token.Type == TokenType.NOT)
                    {
                        list.Add(new SqlSearchCriterion { Operator = "NOT" });
                    }
                    break;
                case TokenType.Predicate:
                    AddPredicate(node, list);
                    break;
            }
        }

        private static void AddPredicate(ParseNode node, List<SqlSearchCriterion> list)
        {
            string column = ColumnName(node.Nodes[0].Nodes[0].Text);
            List<string> values = node.Nodes.Where(n => n.Token.Type == TokenType.Literal).Select(n => n.Nodes[0].Text).ToList();
            Func<string, string, SqlSearchCriterion> criterion = (op, value) => new SqlSearchCriterion { Column = column, Operator = op, Value = value };
            ParseNode op = node.Nodes[1].Token.Type == TokenType.NOT ? node.Nodes[2] : node.Nodes[1];
            switch (op.Token.Type)
            {
                case TokenType.COMPARE:
                    list.Add(criterion(op.Text, values[0]));
                    break;
                case TokenType.LIKE:
                    list.Add(criterion("LIKE", values[0]));
                    break;
                case TokenType.IS:
                    list.Add(criterion("IS NULL", null));
                    break;
                case TokenType.IN:
                    for (int i = 0; i < values.Count; i++)
                    {
                        list.Add(criterion("=", values[i]));
                        if (i > 0)
                        {
                            list.Add(new SqlSearchCriterion { Operator = "OR" });
                        }
                    }
                    break;
                case TokenType.BETWEEN:
                    list.Add(criterion(">=", values[0]));
                    list.Add(criterion("<=", values[1]));
                    list.Add(new SqlSearchCriterion { Operator = "AND" });
                    break;
            }
            if (node.Nodes.Any(n => n.Token.Type == TokenType.NOT))
            {
                list.Add(new SqlSearchCriterion { Operator = "NOT" });
            }
        }

        #endregion
    }
}
