/*
 * Plain data holders describing one table: its name, column definitions and rows of field values,
 * plus separate descriptions of indexes and constraints. The constructors create empty lists, so
 * callers can add columns, rows, fields or index columns right away without null checks.
 */
using System;
using System.Collections.Generic;

namespace injector.sqlwrapper
{
    public class TableInfo
    {
        public TableInfo(ObjectName tableName)
        {
            TableName = tableName;
            Columns = new List<ColumnItemInfo>();
            Rows = new List<RowItemInfo>();
        }

        public ObjectName TableName { get; set; }
        public List<ColumnItemInfo> Columns { get; set; }
        public List<RowItemInfo> Rows { get; set; }
    }

    public class RowItemInfo
    {
        public RowItemInfo()
        {
            Fields = new List<FieldItemInfo>();
        }

        public UInt64 Id { get; set; }
        public List<FieldItemInfo> Fields { get; set; }
    }

    public class FieldItemInfo
    {
        /// <summary>
        /// Holds a raw value of any type; nothing here converts it or checks it against a column's
        /// Type.
        /// </summary>
        public object Value { get; set; }
    
    }

    public class ColumnItemInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsAutoIncrement { get; set; }
        public int NumericPrecision { get; set; }
        public int NumericScale { get; set; }
    
    }

    public class IndexInfo
    {
        public IndexInfo()
        {
            ColumnsList = new List<string>();
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public bool IsUnique { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsUniqueConstraint { get; set; }
        /// <summary>
        /// Names of the index's columns, as plain strings.
        /// </summary>
        public List<string> ColumnsList { get; set; }
    }

    public class ConstraintInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Definition { get; set; }
        public string ColumnName { get; set; }

    }

}
