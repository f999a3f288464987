// Part of the SQL Server stand-in (see SqlServer.cs): a database of the data folder, run by SQLite.

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// The database a session logged into: the SQLite file &lt;folder&gt;/&lt;name&gt;.db (master: an empty one in
    /// memory), with the catalog views in the attached in-memory database "sys".
    /// </summary>
    internal class Database : IDisposable
    {
        private static readonly Regex TwoPartName = new Regex(@"\[((?:[^\]]|\]\])*)\]\s*\.\s*\[((?:[^\]]|\]\])*)\]");
        private static readonly Regex Name = new Regex(@"\[((?:[^\]]|\]\])*)\]");
        private readonly string _folder;
        private readonly SqliteConnection _connection;

        public Database(string folder, string name)
        {
            _folder = folder;
            // master is opened as an empty in-memory SQLite database here, with none of the system
            // objects SQL Server keeps in master, and anything written to it is lost when the
            // connection closes.
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = name == "master" ? ":memory:" : PathOf(folder, name), Pooling = false }.ToString());
            _connection.Open();
            Run("ATTACH DATABASE ':memory:' AS sys;"
                + "CREATE TABLE sys.databases (database_id int, name nvarchar(128));"
                + "CREATE TABLE sys.schemas (schema_id int, name nvarchar(128));"
                + "CREATE TABLE sys.tables (object_id int, schema_id int, name nvarchar(128));"
                + "CREATE TABLE sys.partitions (object_id int, index_id int, rows bigint)");
        }

        public static bool Exists(string folder, string name)
        {
            return name == "master" || File.Exists(PathOf(folder, name));
        }

        /// <summary>
        /// Runs the T-SQL, writing each result with a DONE token (done: DONE or DONEINPROC); returns the rows changed.
        /// </summary>
        public int Execute(string sql, List<KeyValuePair<string, object>> parameters, Tokens answer, byte done)
        {
            // Only bracketed names are rewritten (into double-quoted identifiers) before the text
            // goes to SQLite; any other T-SQL that SQLite does not accept fails or runs with
            // SQLite's meaning, unlike SQL Server.
            sql = TwoPartName.Replace(sql, m => Quote(Unescape(m.Groups[1].Value) + "." + Unescape(m.Groups[2].Value)));
            sql = Name.Replace(sql, m => Quote(Unescape(m.Groups[1].Value)));
            // The sys views are refilled only when the text contains "sys.", and there are just
            // four of them with the few columns the constructor creates, far fewer than SQL
            // Server's catalog.
            if (sql.IndexOf("sys.", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Catalog();
            }
            using (SqliteCommand command = _connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (KeyValuePair<string, object> parameter in parameters ?? new List<KeyValuePair<string, object>>())
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                        {
                            continue;
                        }
                        Column[] columns = Columns(reader);
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            rows.Add(values);
                        }
                        answer.Columns(columns);
                        rows.ForEach(r => answer.Row(columns, r));
                        answer.Done(done, 0x11, rows.Count, 0xC1);
                    }
                    while (reader.NextResult());
                    return reader.RecordsAffected;
                }
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        /// <summary>
        /// The result's columns: a table column by its declared type, an expression by its SQLite type.
        /// </summary>
        private Column[] Columns(SqliteDataReader reader)
        {
            DataTable schema = reader.GetSchemaTable();
            return schema.Rows.Cast<DataRow>().Select(row =>
            {
                string type = (string)row["DataTypeName"];
                if (row["BaseTableName"] is string && row["BaseCatalogName"] is string)
                {
                    type = Scalar("SELECT type FROM pragma_table_info($0, $1) WHERE name = $2", row["BaseTableName"], row["BaseCatalogName"], row["BaseColumnName"]) as string ?? type;
                }
                return Column.Of((string)row["ColumnName"], type);
            }).ToArray();
        }

        /// <summary>
        /// Fills the sys views: the databases of the folder (master is 1, the others from 5 on), the schemas (dbo is 1,
        /// the others from 5 on, named by the part of a table name before its first dot), the tables and their row counts.
        /// </summary>
        private void Catalog()
        {
            Run("DELETE FROM sys.databases; DELETE FROM sys.schemas; DELETE FROM sys.tables; DELETE FROM sys.partitions");
            // Only master is listed among the system databases; SQL Server also lists tempdb,
            // model and msdb with ids 2 to 4.
            Run("INSERT INTO sys.databases VALUES (1, 'master')");
            int id = 5;
            foreach (string file in Directory.GetFiles(_folder, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Run("INSERT INTO sys.databases VALUES ($0, $1)", id++, Path.GetFileNameWithoutExtension(file));
            }
            var schemas = new Dictionary<string, int> { { "dbo", 1 } };
            var tables = new List<string>();
            using (SqliteCommand command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name";
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.GetString(0));
                    }
                }
            }
            for (int i = 0; i < tables.Count; i++)
            {
                int dot = tables[i].IndexOf('.');
                string schema = dot > 0 ? tables[i].Substring(0, dot) : "dbo";
                if (!schemas.ContainsKey(schema))
                {
                    schemas[schema] = schemas.Count + 4;
                }
                Run("INSERT INTO sys.tables VALUES ($0, $1, $2)", i + 1, schemas[schema], tables[i].Substring(dot + 1));
                Run("INSERT INTO sys.partitions VALUES ($0, 0, $1)", i + 1, Scalar("SELECT COUNT(*) FROM main." + Quote(tables[i])));
            }
            foreach (KeyValuePair<string, int> schema in schemas)
            {
                Run("INSERT INTO sys.schemas VALUES ($0, $1)", schema.Value, schema.Key);
            }
        }

        private void Run(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        private SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$" + i, values[i]);
            }
            return command;
        }

        private static string PathOf(string folder, string name)
        {
            return Path.Combine(folder, name + ".db");
        }

        private static string Unescape(string name)
        {
            return name.Replace("]]", "]");
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
