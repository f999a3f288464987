using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace AsyncClient.Interfaces.DataTypes
{
    /// <summary>
    /// Parameters of the realtime-index callback (the program reads none of its members).
    /// </summary>
    public class IndexTask
    {
    }

    /// <summary>
    /// A portion of the rows of a table (or of a SQL search result) for an export into SQL Server: the table's name
    /// ("schema.name"), its columns with their declared SQL types, and the rows FirstRow on (values as text, null for
    /// NULL). The last portion ends at TotalRows.
    /// </summary>
    public class InjectionData
    {
        public ObjId Id;
        public string TableName;
        public List<string> ColumnNames = new List<string>();
        public List<string> ColumnTypes = new List<string>();
        public List<List<string>> Rows = new List<List<string>>();
        public int FirstRow;
        public int TotalRows;

        public bool IsLast
        {
            get { return FirstRow + Rows.Count >= TotalRows; }
        }
    }
}
