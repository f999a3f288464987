using System.Collections.Generic;
using AsyncClient.SearchSystem;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Save request: the objects to save (nodes are saved with everything under them) and the output folder.
    /// Unicode selects the text encoding of the saved files: UTF-8, or Latin-1 (ANSI) when false.
    /// </summary>
    public class Recover
    {
        public string Fname;
        public List<ObjId> Items = new List<ObjId>();
        public bool Unicode = true;
    }

    /// <summary>
    /// Keyword search: every field must match (field names "HaveWords", "Exclude", "From", "To", "Subject",
    /// "DateFrom"/"DateTo" as yyyyMMdd, "HaveAtt" "1"/"0"); FindIn limits it to these nodes (empty: the whole file);
    /// DateOrder gives the hits newest first instead of in file order.
    /// </summary>
    public class FindQuery
    {
        public List<FindField> FindFields = new List<FindField>();
        public List<ObjId> FindIn = new List<ObjId>();
        public bool DateOrder;
    }

    /// <summary>
    /// Search in one table: the rows for which the criteria hold. The criteria are the condition in postfix order: an entry
    /// with Operator AND or OR combines the two results before it, NOT turns the one before it; what is left is ANDed
    /// (so a list without them means every criterion holds). Query is the text the user typed.
    /// </summary>
    public class SqlSearchRequest
    {
        public ObjectInfo Table;
        public List<SqlSearchCriterion> Criterions;
        public string Query;

        public SqlSearchRequest(ObjectInfo table, List<SqlSearchCriterion> criterions, string query)
        {
            Table = table;
            Criterions = criterions;
            Query = query;
        }

        public bool IsNull()
        {
            return Table == null || Criterions == null || Criterions.Count == 0;
        }
    }

    /// <summary>
    /// Column Operator Value, with Operator one of =, &lt;&gt;, !=, &lt;, &gt;, &lt;=, &gt;=, LIKE (% and _ wildcards),
    /// IS NULL (no Value); Value is the literal as typed ('text' with '' for a quote, or a number). Operator AND, OR or NOT
    /// (no Column) combines the results before it.
    /// </summary>
    public class SqlSearchCriterion
    {
        public string Column;
        public string Operator;
        public string Value;
    }

    /// <summary>
    /// Constants of the engine protocol (none are read by the program).
    /// </summary>
    public static class Consts
    {
    }
}
