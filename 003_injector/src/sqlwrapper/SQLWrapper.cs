using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;
using injector.sharedwrapper;

namespace injector.sqlwrapper
{
    /// <summary>
    /// The SQL Server destination: servers (one per connection, logged in with a SQL login), their databases, schemas
    /// and tables with row counts as NodeInfo nodes, and the export of a recovered table (create it from the engine's
    /// creation script, then insert its rows). Every call opens a pooled connection; a call whose connection is lost is
    /// retried ReconnectAttempts times, reported through OnReconnectionAttempt and OnEndReconnecting. Errors come as
    /// exceptions (SqlException with the server's text).
    /// </summary>
    public class SQLWrapper : iInjector
    {
        #region Fields

        public const int ReconnectAttempts = 3;
        public const int ReconnectDelay = 1000;

        private static readonly Regex CreateTableName = new Regex(@"^\s*CREATE\s+TABLE\s+(\[(?:[^\]]|\]\])*\]\.\[(?:[^\]]|\]\])*\])", RegexOptions.IgnoreCase);

        private readonly List<InitParam> _initParams;
        private readonly Dictionary<ulong, ObjInfo> _objects = new Dictionary<ulong, ObjInfo>();
        private readonly Dictionary<ulong, string> _connectionStrings = new Dictionary<ulong, string>();
        private ulong _lastId;
        private bool _localTimeZone;
        private string _logFile;

        #endregion

        public SQLWrapper(List<InitParam> initParams)
        {
            _initParams = initParams;
        }

        #region iInjector

        public event GetItemHandler OnGetItem;
        public event FolderCreateHandler OnFolderCreate;
        public event ReconnectionAttemptHandler OnReconnectionAttempt;
        public event EndReconnectingHandler OnEndReconnecting;

        public bool InitLog(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                _logFile = Path.Combine(folder, "sqlwrapper.log");
                File.AppendAllText(_logFile, string.Empty);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                _logFile = null;
                return false;
            }
        }

        /// <summary>
        /// Values go into SQL Server as the engine gives them, so the time zone changes nothing here.
        /// </summary>
        public void SetLocalTimeZone(bool value)
        {
            _localTimeZone = value;
        }

        /// <summary>
        /// Logs in to the server (domain: the address as typed, e.g. "host,1433" or "host\instance") with the SQL login of
        /// the parameters; returns the server node, or null when the server refuses the login.
        /// </summary>
        public ConnectionNodes Connect(ConnectionParameters parameters)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = parameters.domain,
                UserID = parameters.username ?? string.Empty,
                Password = parameters.password ?? string.Empty
            };
            try
            {
                using (var connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                }
            }
            catch (SqlException ex) when (ex.Class < 20)
            {
                Log("Connect to " + parameters.domain + ": " + ex.Message);
                return null;
            }
            ObjInfo server;
            lock (_objects)
            {
                server = Child(null, ObjectTypes.Server, parameters.domain, null, parameters.domain);
                _connectionStrings[server.Id] = builder.ConnectionString;
            }
            var nodes = new ConnectionNodes();
            nodes.RootNodes.Add(ToNode(server));
            return nodes;
        }

        public void Disconnect(ObjId serverId)
        {
            lock (_objects)
            {
                string connectionString;
                if (_connectionStrings.TryGetValue(serverId.RootId, out connectionString))
                {
                    SqlConnection.ClearPool(new SqlConnection(connectionString));
                    _connectionStrings.Remove(serverId.RootId);
                }
                foreach (ulong id in _objects.Values.Where(o => Server(o).Id == serverId.RootId).Select(o => o.Id).ToList())
                {
                    _objects.Remove(id);
                }
            }
        }

        /// <summary>
        /// The databases of a server, the schemas of a database (dbo and the user schemas), the tables of a schema with
        /// their row counts; a table has no sub-nodes.
        /// </summary>
        public List<NodeInfo> GetSubLayer(ObjId id)
        {
            ObjInfo parent = Find(id);
            List<ObjInfo> children;
            switch (parent.Type)
            {
                case ObjectTypes.Server:
                    children = Query(parent, "master", "SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name", null,
                        r => Child(parent, ObjectTypes.Database, r.GetString(0), null, parent.Address));
                    break;
                case ObjectTypes.Database:
                    children = Query(parent, parent.Name, "SELECT name FROM sys.schemas WHERE schema_id = 1 OR schema_id BETWEEN 5 AND 16383 ORDER BY name", null,
                        r => Child(parent, ObjectTypes.Schema, r.GetString(0), r.GetString(0), parent.Address));
                    break;
                case ObjectTypes.Schema:
                    children = Query(parent, Database(parent).Name,
                        "SELECT t.name, SUM(p.rows) FROM sys.tables t JOIN sys.schemas s ON s.schema_id = t.schema_id"
                        + " JOIN sys.partitions p ON p.object_id = t.object_id AND p.index_id IN (0, 1)"
                        + " WHERE s.name = @schema GROUP BY t.name ORDER BY t.name",
                        c => c.Parameters.AddWithValue("@schema", parent.Schema),
                        r =>
                        {
                            ObjInfo table = Child(parent, ObjectTypes.Table, r.GetString(0), parent.Schema, parent.Address);
                            table.LoadInfo.TotalCnt = Convert.ToInt32(r.GetValue(1));
                            return table;
                        });
                    break;
                default:
                    children = new List<ObjInfo>();
                    break;
            }
            return children.Select(ToNode).ToList();
        }

        /// <summary>
        /// The number of sub-nodes; a table has none.
        /// </summary>
        public int GetSubCnt(ObjId id)
        {
            return GetSubLayer(id).Count;
        }

        /// <summary>
        /// The count the destination tree shows beside a node: the rows of a table, the tables of a schema or database,
        /// the databases of a server.
        /// </summary>
        public int GetItemsCnt(ObjId id)
        {
            ObjInfo obj = Find(id);
            switch (obj.Type)
            {
                case ObjectTypes.Table:
                    GetSubLayer(obj.ParentUIObj);
                    return obj.LoadInfo.TotalCnt;
                case ObjectTypes.Database:
                    return GetSubLayer(id).Sum(schema => GetSubCnt(schema.Description.obj_id));
                default:
                    return GetSubCnt(id);
            }
        }

        /// <summary>
        /// The server node a node belongs to; null for an unknown node.
        /// </summary>
        public ServerInfo GetServerInfo(ObjId id)
        {
            ObjInfo obj;
            lock (_objects)
            {
                if (!_objects.TryGetValue(id.Id, out obj))
                {
                    return null;
                }
            }
            ObjInfo server = Server(obj);
            return new ServerInfo
            {
                Id = server.Id,
                Name = server.Name,
                Schema = obj.Schema,
                Type = ObjectTypes.Server,
                IconId = IconID.Database,
                CountType = SubView.OnlyCounts
            };
        }

        /// <summary>
        /// SQL Server has no folders: only tables are exported into it (CreateTable, InsertRows).
        /// </summary>
        public void CreateFolderOriginal(ObjId destinationId, string xml)
        {
            throw new NotSupportedException("SQL Server has no folders to create.");
        }

        public void RenameFolder(ObjId folderId, string name)
        {
            throw new NotSupportedException("SQL Server has no folders to rename.");
        }

        public void RemoveFolder(ObjId folderId)
        {
            throw new NotSupportedException("SQL Server has no folders to remove.");
        }

        public void CheckMailbox(ObjId destinationId, string xml)
        {
            throw new NotSupportedException("SQL Server has no mailboxes.");
        }

        /// <summary>
        /// SQL Server has no items: only tables are exported into it (CreateTable, InsertRows).
        /// </summary>
        public ItemInfo CreateItemInFolder(ObjId destinationId, string xml, bool checkMailbox, bool originalFolder)
        {
            throw new NotSupportedException("SQL Server has no folders to create items in.");
        }

        #endregion

        #region Export

        /// <summary>
        /// Runs the engine's creation script ("CREATE TABLE [schema].[name] (...)") in the database of the destination
        /// node; a schema node puts the table into that schema. Returns the new table's node.
        /// </summary>
        public NodeInfo CreateTable(ObjId destinationId, string script)
        {
            ObjInfo destination = Find(destinationId);
            Match match = CreateTableName.Match(script);
            if (!match.Success || (destination.Type != ObjectTypes.Database && destination.Type != ObjectTypes.Schema))
            {
                throw new ArgumentException("A CREATE TABLE script goes into a database or schema.");
            }
            var name = new ObjectName(match.Groups[1].Value);
            if (destination.Type == ObjectTypes.Schema)
            {
                name = new ObjectName(destination.Schema, name.Name);
            }
            script = script.Substring(0, match.Groups[1].Index) + name.FullNameSQL + script.Substring(match.Groups[1].Index + match.Groups[1].Length);
            ObjInfo database = Database(destination);
            Run(destination, database.Name, c =>
            {
                using (var command = new SqlCommand(script, c))
                {
                    return command.ExecuteNonQuery();
                }
            });
            lock (_objects)
            {
                ObjInfo schema = destination.Type == ObjectTypes.Schema ? destination : Child(database, ObjectTypes.Schema, name.Schema, name.Schema, database.Address);
                return ToNode(Child(schema, ObjectTypes.Table, name.Name, name.Schema, database.Address));
            }
        }

        /// <summary>
        /// The columns of a table node as the server describes them.
        /// </summary>
        public List<ColumnItemInfo> GetColumns(ObjId tableId)
        {
            ObjInfo table = Find(tableId);
            string sql = "SELECT * FROM " + new ObjectName(table.Schema, table.Name).FullNameSQL + " WHERE 1 = 0";
            return Run(table, Database(table).Name, c =>
            {
                using (var command = new SqlCommand(sql, c))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    return reader.GetSchemaTable().Rows.Cast<DataRow>().Select(r => new ColumnItemInfo
                    {
                        Name = (string)r["ColumnName"],
                        Type = (string)r["DataTypeName"],
                        IsReadOnly = true.Equals(r["IsReadOnly"]),
                        IsAutoIncrement = true.Equals(r["IsAutoIncrement"]),
                        NumericPrecision = Convert.IsDBNull(r["NumericPrecision"]) ? 0 : Convert.ToInt32(r["NumericPrecision"]),
                        NumericScale = Convert.IsDBNull(r["NumericScale"]) ? 0 : Convert.ToInt32(r["NumericScale"])
                    }).ToList();
                }
            });
        }

        /// <summary>
        /// Inserts the rows into the table node, one INSERT with parameters per row, into the columns of the same name
        /// that the table lets be written (not read-only, not identity). Returns the number of rows inserted.
        /// </summary>
        public int InsertRows(ObjId tableId, TableInfo rows)
        {
            ObjInfo table = Find(tableId);
            List<ColumnItemInfo> writable = GetColumns(tableId).Where(c => !c.IsReadOnly && !c.IsAutoIncrement).ToList();
            List<int> fields = Enumerable.Range(0, rows.Columns.Count)
                .Where(i => writable.Any(c => string.Equals(c.Name, rows.Columns[i].Name, StringComparison.OrdinalIgnoreCase))).ToList();
            string sql = "INSERT INTO " + new ObjectName(table.Schema, table.Name).FullNameSQL
                + " (" + string.Join(", ", fields.Select(i => "[" + rows.Columns[i].Name.Replace("]", "]]") + "]")) + ")"
                + " VALUES (" + string.Join(", ", fields.Select(i => "@p" + i)) + ")";
            int inserted = 0;
            foreach (RowItemInfo row in rows.Rows)
            {
                inserted += Run(table, Database(table).Name, c =>
                {
                    using (var command = new SqlCommand(sql, c))
                    {
                        foreach (int i in fields)
                        {
                            command.Parameters.AddWithValue("@p" + i, row.Fields[i].Value ?? DBNull.Value);
                        }
                        return command.ExecuteNonQuery();
                    }
                });
            }
            return inserted;
        }

        /// <summary>
        /// The engine's injection data of a table (or a portion of its rows) as a TableInfo: its name, its columns with
        /// their declared types, and its rows numbered from 1 (null for NULL).
        /// </summary>
        public static TableInfo ToTableInfo(InjectionData data)
        {
            int dot = data.TableName.IndexOf('.');
            var table = new TableInfo(dot > 0 ? new ObjectName(data.TableName.Substring(0, dot), data.TableName.Substring(dot + 1)) : new ObjectName("dbo", data.TableName));
            table.Columns.AddRange(data.ColumnNames.Select((n, i) => new ColumnItemInfo { Name = n, Type = data.ColumnTypes[i] }));
            for (int i = 0; i < data.Rows.Count; i++)
            {
                var row = new RowItemInfo { Id = (ulong)(data.FirstRow + i + 1) };
                row.Fields.AddRange(data.Rows[i].Select(v => new FieldItemInfo { Value = v }));
                table.Rows.Add(row);
            }
            return table;
        }

        #endregion

        #region Nodes

        private ObjInfo Find(ObjId id)
        {
            lock (_objects)
            {
                ObjInfo obj;
                if (id == null || !_objects.TryGetValue(id.Id, out obj))
                {
                    throw new ArgumentException("Unknown SQL Server node " + (id == null ? "null" : id.Id.ToString()));
                }
                return obj;
            }
        }

        /// <summary>
        /// The sub-node of the kind and name; one already listed keeps its id.
        /// </summary>
        private ObjInfo Child(ObjInfo parent, ObjectTypes type, string name, string schema, string address)
        {
            lock (_objects)
            {
                ObjId parentId = parent == null ? new ObjId() : Id(parent);
                ObjInfo obj = _objects.Values.FirstOrDefault(o => o.ParentUIObj == parentId && o.Type == type && o.Name == name);
                if (obj == null)
                {
                    obj = new ObjInfo { Id = ++_lastId, ParentUIObj = parentId, Type = type, Name = name, Schema = schema, Address = address, LoadInfo = new ItemLoadInfo() };
                    _objects[obj.Id] = obj;
                }
                return obj;
            }
        }

        private ObjId Id(ObjInfo obj)
        {
            return new ObjId { Id = obj.Id, RootId = Server(obj).Id, Type = (uint)obj.Type, Parent = obj.ParentUIObj };
        }

        private ObjInfo Server(ObjInfo obj)
        {
            lock (_objects)
            {
                return obj.Type == ObjectTypes.Server ? obj : Server(_objects[obj.ParentUIObj.Id]);
            }
        }

        private ObjInfo Database(ObjInfo obj)
        {
            lock (_objects)
            {
                return obj.Type == ObjectTypes.Database ? obj : Database(_objects[obj.ParentUIObj.Id]);
            }
        }

        /// <summary>
        /// A destination node: the UI routes the requests of DrSqlSearch nodes to the SQL Server injector.
        /// </summary>
        private NodeInfo ToNode(ObjInfo obj)
        {
            var node = new NodeInfo
            {
                Name = obj.Name,
                IconId = (int)(obj.Type == ObjectTypes.Table ? IconID.Table : obj.Type == ObjectTypes.Schema ? IconID.Folder : IconID.Database),
                CountType = SubView.OnlyCounts,
                ObjectSource = ObjectSourcesTypes.DrSqlSearch
            };
            node.Description.obj_id = Id(obj);
            return node;
        }

        #endregion

        #region Connection

        /// <summary>
        /// Reads the rows of a query in a database of the node's server, one node per row.
        /// </summary>
        private List<ObjInfo> Query(ObjInfo node, string database, string sql, Action<SqlCommand> parameters, Func<SqlDataReader, ObjInfo> read)
        {
            return Run(node, database, c =>
            {
                var list = new List<ObjInfo>();
                using (var command = new SqlCommand(sql, c))
                {
                    if (parameters != null)
                    {
                        parameters(command);
                    }
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(read(reader));
                        }
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// Runs the work on a connection to the database of the node's server. A lost connection (an error of severity
        /// 20 or more) is retried up to ReconnectAttempts times, each attempt reported by OnReconnectionAttempt and the
        /// end by OnEndReconnecting; the last error is thrown.
        /// </summary>
        private T Run<T>(ObjInfo node, string database, Func<SqlConnection, T> work)
        {
            ObjInfo server = Server(node);
            string connectionString;
            lock (_objects)
            {
                if (!_connectionStrings.TryGetValue(server.Id, out connectionString))
                {
                    throw new InvalidOperationException("Not connected to " + server.Name);
                }
            }
            var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = database };
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    T result;
                    using (var connection = new SqlConnection(builder.ConnectionString))
                    {
                        connection.Open();
                        result = work(connection);
                    }
                    if (attempt > 0 && OnEndReconnecting != null)
                    {
                        OnEndReconnecting(true);
                    }
                    return result;
                }
                catch (SqlException ex) when (ex.Class >= 20)
                {
                    Log(server.Name + ": connection lost: " + ex.Message);
                    SqlConnection.ClearPool(new SqlConnection(builder.ConnectionString));
                    if (attempt == ReconnectAttempts)
                    {
                        if (OnEndReconnecting != null)
                        {
                            OnEndReconnecting(false);
                        }
                        throw;
                    }
                    if (OnReconnectionAttempt != null)
                    {
                        OnReconnectionAttempt(Id(server), attempt + 1, ReconnectAttempts, true);
                    }
                    Thread.Sleep(ReconnectDelay);
                }
                catch (SqlException ex)
                {
                    Log(server.Name + ": " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// The SQL injector's own log, sqlwrapper.log in InitLog's folder.
        /// </summary>
        private void Log(string text)
        {
            try
            {
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
        }

        #endregion
    }
}
