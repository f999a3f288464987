// Stand-in for the maker's native recovery engines (pelnerix: EDB, olr: PST/OST, drsql: MDF), which cannot be had.
// One managed engine, built once and copied under the demo edition names pelnerixdd.dll, olrdd.dll and drsqldd.dll;
// the name it is loaded under tells it which engine it is. It reads the opened file as a plain XML description of the
// file's content and computes every answer from it:
//   <Pst [password="..."]>  (olr; also .ost)   <Edb [version="Exchange Server 2013"]>  (pelnerix)   <Mdf>  (drsql)
//     <Mailbox name="..." guid="...">  (EDB only; holds folders; guid: the mailbox's GUID, MailboxGUID of its items)
//     <Folder name="..." [type="Calendar|Contact|Journal|StickyNote|Task"]>  (nested folders and items)
//       <Item subject="..." from="..." to="..." date="2021-03-05T10:15:00Z" [deleted="true"]>
//         <Body>text, or HTML when it starts with '&lt;'</Body> <Attachment name="a.txt">content</Attachment>
//     <Table name="dbo.Customers"> <Column name="Id" type="int" [index="true"] [references="dbo.Other.Id"]/> ...
//       <Row><V>1</V>...<V null="true"/></Row> ...   (index: the column is indexed; references: a foreign key to
//       the column of another table, named table.column; null: the value is NULL)
// The parameters of an MDF (GetParams) carry its tables' columns as "tables":
//   <Tables><Table id="<engine id of the table>" name="dbo.Customers"><Column .../>...</Table>...</Tables>
// For an export into a live server (GetItemXml) each item, folder and mailbox is given in the injector's XML format
// (tests/data/injector): a message as <Item><ItemType>Message</ItemType>... with MailboxGUID, ItemPath (its folder's
// path below the mailbox), CommonProps (subject, body, dates, attachments) and Message (from, to); a folder or mailbox
// as <Item> with MailboxGUID, ItemPath and FolderClass; the root of an EDB as the list
// <Mailbox><MailboxID>hex id</MailboxID><MailboxGUID>...</MailboxGUID></Mailbox>... of its mailboxes.
// SQL search takes the criteria in postfix order (see SqlSearchRequest) and evaluates them with SQL's NULL logic.
// A file that is not well-formed XML, or whose root element is not the engine's, has no data to recover
// (NTFY_BUILDING_TREE / NdrReason). Saving writes each message as an .eml file (attachments beside it, named
// "<message>_<attachment>") in its folder path, and each table as a .csv file; its report is a form with the text, a
// table of the counts and OK (a dialog), or the error text and OK when writing failed.
// An EDB opened with a logs folder replays its transaction logs, the "*.log" files of the folder:
//   <Log database="<file name of the EDB>"> <Mailbox name="..."> <Folder name="..."> <Item .../> ...
// (mailboxes and folders are matched by name, the rest is added). The replayed database is kept as the temporary
// database <Temp>/<engine>/<file name>, which a later opening of the file with its cache reads instead of the file.
// A folder without logs gives NTFY_NEED_LOGS, a log of another database NTFY_LOGS_NOT_MATCHED; the opening goes on.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Exceptions;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces;
using AsyncClient.Interfaces.DataTypes;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;

namespace RecoveryEngine
{
    public class Engine : IRecoveryEngine
    {
        #region Fields

        private const string NoData = "No data to recover detected in ";
        private static readonly Dictionary<string, string> RootElements = new Dictionary<string, string>
        {
            { "olr", "Pst" }, { "pelnerix", "Edb" }, { "drsql", "Mdf" }
        };

        private string _product;
        private OpenFileParams _parameters;
        private EngineObject _root;
        private Dictionary<ulong, EngineObject> _objects;
        private ulong _lastId;
        private readonly List<Notify> _notifications = new List<Notify>();

        #endregion

        #region Engine

        public void Init(string enginePath)
        {
            string name = Path.GetFileNameWithoutExtension(enginePath).ToLowerInvariant();
            string suffix = new[] { "demo", "dd", "df", "dll" }.FirstOrDefault(name.EndsWith);
            _product = suffix == null ? name : name.Substring(0, name.Length - suffix.Length);
            if (!RootElements.ContainsKey(_product))
            {
                throw new EngineException(NotifyCode.NTFY_TEST_CONNECT_FAILED, "Unknown engine " + enginePath);
            }
        }

        public List<string> GetFileExtensions()
        {
            return _product == "olr" ? new List<string> { "pst", "ost" } : new List<string> { _product == "drsql" ? "mdf" : "edb" };
        }

        public ProductFeatures GetProductFeature()
        {
            return _product == "drsql" ? ProductFeatures.SqlSearch : ProductFeatures.Search;
        }

        public List<int> GetIconList()
        {
            return Enumerable.Range(0, (int)IconID.Table + 1).ToList();
        }

        /// <summary>
        /// A plain file has no partitions.
        /// </summary>
        public void GetPartitions(TableEx table)
        {
            table.Rows.Clear();
        }

        public NodeInfo Open(OpenFileParams parameters)
        {
            Close();
            XElement file;
            try
            {
                file = XElement.Load(parameters.FileName);
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new EngineException(NotifyCode.NdrReason, NoData + parameters.FileName + ": " + ex.Message);
            }
            if (file.Name.LocalName != RootElements[_product])
            {
                throw new EngineException(NotifyCode.NdrReason, NoData + parameters.FileName);
            }
            _notifications.Clear();
            if (_product == "pelnerix")
            {
                file = Replay(file, parameters);
            }
            string password = (string)file.Attribute("password");
            if (!string.IsNullOrEmpty(password) && password != parameters.Password)
            {
                throw new EngineException(NotifyCode.NTFY_FILE_OPENED_SAVED, parameters.FileName);
            }
            _parameters = parameters;
            _objects = new Dictionary<ulong, EngineObject>();
            _lastId = 0;
            _root = Add(null, "Root", file);
            _root.Name = Path.GetFileName(parameters.FileName);
            return ToNode(_root);
        }

        public ParamList GetParams()
        {
            var list = new ParamList();
            string version = _root.Xml.Name == "Edb" ? (string)_root.Xml.Attribute("version") : null;
            if (version != null)
            {
                list.Params.Add(new InitParam { Key = "version", Value = version });
            }
            if (_product == "drsql")
            {
                var tables = _root.Nodes.Select(t => new XElement("Table", new XAttribute("id", t.Id.Id), t.Xml.Attribute("name"), t.Xml.Elements("Column")));
                list.Params.Add(new InitParam { Key = "tables", Value = new XElement("Tables", tables).ToString(SaveOptions.DisableFormatting) });
            }
            return list;
        }

        public List<Notify> GetNotifications()
        {
            return _notifications;
        }

        public void Close()
        {
            _root = null;
            _objects = null;
        }

        /// <summary>
        /// The database with its logs replayed, kept as the temporary database; without logs, the temporary database
        /// when the cache may be used and there is one.
        /// </summary>
        private XElement Replay(XElement database, OpenFileParams parameters)
        {
            string name = Path.GetFileName(parameters.FileName);
            string temp = Path.Combine(Path.GetTempPath(), _product, name);
            if (string.IsNullOrEmpty(parameters.LogsPath))
            {
                return parameters.UseCache && File.Exists(temp) ? XElement.Load(temp) : database;
            }
            string[] logs = Directory.Exists(parameters.LogsPath) ? Directory.GetFiles(parameters.LogsPath, "*.log") : new string[0];
            if (logs.Length == 0)
            {
                _notifications.Add(new Notify { Code = NotifyCode.NTFY_NEED_LOGS, Description = parameters.LogsPath });
                return database;
            }
            foreach (string log in logs.OrderBy(l => l, StringComparer.Ordinal))
            {
                XElement entries = XElement.Load(log);
                if (!string.Equals((string)entries.Attribute("database"), name, StringComparison.OrdinalIgnoreCase))
                {
                    _notifications.Add(new Notify { Code = NotifyCode.NTFY_LOGS_NOT_MATCHED, Description = log });
                    continue;
                }
                Merge(database, entries);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(temp));
            database.Save(temp);
            return database;
        }

        private static void Merge(XElement target, XElement log)
        {
            foreach (XElement entry in log.Elements())
            {
                XElement same = entry.Name.LocalName == "Item" ? null
                    : target.Elements(entry.Name).FirstOrDefault(e => (string)e.Attribute("name") == (string)entry.Attribute("name"));
                if (same == null)
                {
                    target.Add(entry);
                }
                else
                {
                    Merge(same, entry);
                }
            }
        }

        #endregion

        #region Tree and items

        public List<NodeInfo> GetSubLayer(ObjId id)
        {
            EngineObject obj = Find(id);
            return obj == null ? new List<NodeInfo>() : obj.Nodes.Select(ToNode).ToList();
        }

        public int GetSubCnt(ObjId id)
        {
            EngineObject obj = Find(id);
            return obj == null ? 0 : obj.Nodes.Count;
        }

        public int GetItemsCnt(ObjId id)
        {
            EngineObject obj = Find(id);
            return obj == null ? 0 : obj.Items.Count;
        }

        public List<ItemInfo> GetItems(ObjId id)
        {
            EngineObject obj = Find(id);
            return obj == null ? new List<ItemInfo>() : obj.Items.Select(ToItem).ToList();
        }

        public ItemInfo GetItem(ObjId id)
        {
            EngineObject obj = Find(id);
            return obj != null && obj.IsItem ? ToItem(obj) : null;
        }

        /// <summary>
        /// A message gives one message view (HTML and attachments); a node or row gives an HTML summary.
        /// </summary>
        public DataInfo GetDataItem(ObjId id, out bool isNode)
        {
            var data = new DataInfo();
            EngineObject obj = Find(id);
            isNode = obj != null && !obj.IsItem;
            if (obj == null)
            {
                return data;
            }
            var rows = new List<KeyValuePair<string, string>>();
            string body = string.Empty;
            if (obj.Kind == "Item")
            {
                var view = new Data { Type = ViewMode._Message, Caption = obj.Name };
                foreach (XElement attachment in obj.Xml.Elements("Attachment"))
                {
                    view.Files.Add(new FileInfo { Name = (string)attachment.Attribute("name"), Body = Encoding.UTF8.GetBytes(attachment.Value) });
                }
                rows.Add(Row("From", Attr(obj, "from")));
                rows.Add(Row("To", Attr(obj, "to")));
                rows.Add(Row("Subject", obj.Name));
                rows.Add(Row("Date", Date(obj).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)));
                rows.Add(Row("Attachments", string.Join(", ", view.Files.Select(f => f.Name))));
                body = "<hr/>" + BodyHtml(obj);
                view.StringValue = Html(obj.Name, rows, body);
                data.Views.Add(view);
                return data;
            }
            List<string> columns = Columns(obj.Kind == "Row" ? obj.Parent : obj);
            if (obj.Kind == "Row")
            {
                rows.AddRange(columns.Zip(Values(obj), Row));
            }
            else
            {
                rows.Add(Row("Folders", obj.Nodes.Count.ToString(CultureInfo.InvariantCulture)));
                rows.Add(Row("Items", obj.Items.Count.ToString(CultureInfo.InvariantCulture)));
                rows.AddRange(obj.Xml.Elements("Column").Select(c => Row((string)c.Attribute("name"), (string)c.Attribute("type"))));
            }
            data.Views.Add(new Data { Type = ViewMode.HTM, Caption = obj.Name, StringValue = Html(obj.Name, rows, body) });
            return data;
        }

        #endregion

        #region Search

        public ulong Index(byte mode)
        {
            return _objects == null ? 0 : (ulong)_objects.Values.Count(o => o.IsItem);
        }

        public List<ObjectInfo> Search(FindQuery query)
        {
            if (_root == null)
            {
                return new List<ObjectInfo>();
            }
            IEnumerable<EngineObject> scope = query.FindIn.Count == 0 ? new[] { _root } : query.FindIn.Select(Find).Where(o => o != null);
            IEnumerable<EngineObject> hits = scope.SelectMany(Messages).Distinct()
                .Where(m => query.FindFields.All(f => Matches(m, f.FieldName, f.FindString ?? string.Empty)));
            if (query.DateOrder)
            {
                hits = hits.OrderByDescending(Date);
            }
            return hits.Select(Describe).ToList();
        }

        public NodeInfo SqlSearch(SqlSearchRequest request)
        {
            EngineObject table = Find(request.Table);
            if (table == null || table.Kind != "Table")
            {
                throw new EngineException(NotifyCode.AsyncOperationCancelled, "No table to search");
            }
            List<string> columns = Columns(table);
            var indexes = request.Criterions.Select(c => c.Column == null ? 0 : columns.FindIndex(n => string.Equals(n, c.Column, StringComparison.OrdinalIgnoreCase))).ToList();
            int unknown = indexes.IndexOf(-1);
            if (unknown >= 0)
            {
                throw new EngineException(NotifyCode.AsyncOperationCancelled, "Unknown column " + request.Criterions[unknown].Column);
            }
            var result = new EngineObject { Kind = "Search", Name = table.Name + ": " + request.Query, Icon = IconID.Table, Xml = table.Xml, Parent = table };
            Register(result);
            foreach (EngineObject row in table.Items)
            {
                if (Holds(request.Criterions, indexes, row.Xml.Elements("V").ToList()))
                {
                    var id = new ObjId { Id = row.Id.Id, RootId = row.Id.RootId, Type = row.Id.Type, Parent = result.Id };
                    result.Items.Add(new EngineObject { Kind = "Row", Name = row.Name, Xml = row.Xml, Parent = result, Id = id });
                }
            }
            return ToNode(result);
        }

        /// <summary>
        /// Evaluates the criteria in postfix order (AND, OR and NOT entries combine the results before them) with SQL's
        /// three-valued logic: a comparison with a NULL value is unknown (null). What is left at the end is ANDed.
        /// </summary>
        private static bool Holds(List<SqlSearchCriterion> criterions, List<int> indexes, List<XElement> values)
        {
            var results = new Stack<bool?>();
            for (int i = 0; i < criterions.Count; i++)
            {
                SqlSearchCriterion c = criterions[i];
                XElement value = values.ElementAtOrDefault(indexes[i]);
                bool isNull = value != null && (bool?)value.Attribute("null") == true;
                switch (c.Operator.ToUpperInvariant())
                {
                    case "NOT": results.Push(!results.Pop()); break;
                    case "AND": results.Push(results.Pop() & results.Pop()); break;
                    case "OR": results.Push(results.Pop() | results.Pop()); break;
                    case "IS NULL": results.Push(isNull); break;
                    default: results.Push(isNull ? null : (bool?)Compare(value == null ? string.Empty : value.Value, c.Operator, c.Value)); break;
                }
            }
            return results.All(r => r == true);
        }

        private bool Matches(EngineObject message, string field, string text)
        {
            switch (field)
            {
                case "HaveWords":
                    return Words(text).All(w => Contains(AllText(message), w));
                case "Exclude":
                    return !Words(text).Any(w => Contains(AllText(message), w));
                case "From":
                case "To":
                    return Contains(Attr(message, field.ToLowerInvariant()), text);
                case "Subject":
                    return Contains(message.Name, text);
                case "DateFrom":
                    return string.CompareOrdinal(Date(message).ToString("yyyyMMdd", CultureInfo.InvariantCulture), text) >= 0;
                case "DateTo":
                    return string.CompareOrdinal(Date(message).ToString("yyyyMMdd", CultureInfo.InvariantCulture), text) <= 0;
                case "HaveAtt":
                    return message.Xml.Elements("Attachment").Any() == (text == "1");
            }
            return true;
        }

        private static bool Compare(string value, string op, string target)
        {
            target = target.Trim();
            if (target.Length >= 2 && target[0] == '\'' && target[target.Length - 1] == '\'')
            {
                target = target.Substring(1, target.Length - 2).Replace("''", "'");
            }
            if (string.Equals(op, "LIKE", StringComparison.OrdinalIgnoreCase))
            {
                return Regex.IsMatch(value, "^" + Regex.Escape(target).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            double a, b;
            int cmp = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out a) && double.TryParse(target, NumberStyles.Float, CultureInfo.InvariantCulture, out b)
                ? a.CompareTo(b)
                : string.Compare(value, target, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return cmp == 0;
                case "<>":
                case "!=": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                case ">=": return cmp >= 0;
            }
            throw new EngineException(NotifyCode.AsyncOperationCancelled, "Unknown operator " + op);
        }

        #endregion

        #region Recover

        /// <summary>
        /// Saves messages as .eml files in their folder path below recover.Fname (attachments beside them) and tables,
        /// or chosen rows of them, as .csv files. The report form is a warning when some objects were not found and an
        /// error when writing failed.
        /// </summary>
        public UserForm Recover(Recover recover)
        {
            var saving = new Saving { Encoding = recover.Unicode ? new UTF8Encoding(false) : Encoding.GetEncoding(1252) };
            int missing = 0;
            try
            {
                foreach (ObjId id in recover.Items)
                {
                    EngineObject obj = Find(id);
                    if (obj == null)
                    {
                        missing++;
                    }
                    else if (obj.Kind == "Row")
                    {
                        saving.AddRows(obj.Parent, new[] { obj });
                    }
                    else if (obj.Kind == "Item")
                    {
                        SaveMessage(saving, obj, Path.Combine(recover.Fname, FolderPath(obj.Parent)));
                    }
                    else
                    {
                        SaveNode(saving, obj, Path.Combine(recover.Fname, FolderPath(obj)));
                    }
                }
                foreach (KeyValuePair<EngineObject, List<EngineObject>> table in saving.Tables)
                {
                    Directory.CreateDirectory(recover.Fname);
                    var lines = new List<string> { string.Join(",", Columns(table.Key).Select(Csv)) };
                    lines.AddRange(table.Value.Select(r => string.Join(",", Values(r).Select(Csv))));
                    File.WriteAllLines(Path.Combine(recover.Fname, Unique(recover.Fname, Safe(table.Key.Name), ".csv") + ".csv"), lines, saving.Encoding);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return Form(1, "Saving to " + recover.Fname + " failed: " + ex.Message);
            }
            string text = string.Format(CultureInfo.InvariantCulture, "{0} item(s), {1} attachment(s) and {2} table(s) saved to {3}.",
                saving.Messages, saving.Attachments, saving.Tables.Count, recover.Fname);
            UserForm report = missing == 0 ? Form(0, text) : Form(2, text + " " + missing + " object(s) not found.");
            var counts = new TableEx();
            counts.Rows.Add(new List<SimpleField> { new SimpleField { Text = "Messages" }, new SimpleField { Text = saving.Messages.ToString(CultureInfo.InvariantCulture) } });
            counts.Rows.Add(new List<SimpleField> { new SimpleField { Text = "Attachments" }, new SimpleField { Text = saving.Attachments.ToString(CultureInfo.InvariantCulture) } });
            counts.Rows.Add(new List<SimpleField> { new SimpleField { Text = "Tables" }, new SimpleField { Text = saving.Tables.Count.ToString(CultureInfo.InvariantCulture) } });
            report.Controls.Insert(1, new Control { Type = ControlType.Table, Table = counts, Text = string.Join("\r\n", counts.Rows.Select(r => r[0].Text + ": " + r[1].Text)) });
            return report;
        }

        private void SaveNode(Saving saving, EngineObject node, string folder)
        {
            if (node.Kind == "Table" || node.Kind == "Search")
            {
                saving.AddRows(node, node.Items);
                return;
            }
            foreach (EngineObject item in node.Items)
            {
                SaveMessage(saving, item, folder);
            }
            foreach (EngineObject sub in node.Nodes)
            {
                SaveNode(saving, sub, Path.Combine(folder, Safe(sub.Name)));
            }
        }

        private void SaveMessage(Saving saving, EngineObject message, string folder)
        {
            if (!saving.Saved.Add(message))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            string body = message.Xml.Element("Body") == null ? string.Empty : message.Xml.Element("Body").Value;
            string name = Unique(folder, Safe(message.Name), ".eml");
            var eml = new StringBuilder();
            eml.Append("From: ").Append(Attr(message, "from")).Append("\r\n");
            eml.Append("To: ").Append(Attr(message, "to")).Append("\r\n");
            eml.Append("Subject: ").Append(message.Name).Append("\r\n");
            eml.Append("Date: ").Append(Date(message).ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            eml.Append("MIME-Version: 1.0\r\nContent-Type: text/").Append(IsHtml(body) ? "html" : "plain");
            eml.Append("; charset=").Append(saving.Encoding.WebName).Append("\r\n\r\n").Append(body);
            File.WriteAllText(Path.Combine(folder, name + ".eml"), eml.ToString(), saving.Encoding);
            saving.Messages++;
            foreach (XElement attachment in message.Xml.Elements("Attachment"))
            {
                File.WriteAllBytes(Path.Combine(folder, name + "_" + Safe((string)attachment.Attribute("name"))), Encoding.UTF8.GetBytes(attachment.Value));
                saving.Attachments++;
            }
        }

        private static UserForm Form(int role, string text)
        {
            var form = new UserForm { FormRole = role };
            form.Controls.Add(new Control { Type = ControlType.Label, Text = text });
            form.Controls.Add(new Control { Type = ControlType.Button, Text = "OK", DefaultButton = true });
            return form;
        }

        private static string Safe(string name)
        {
            name = (name ?? string.Empty).Trim().TrimEnd('.');
            foreach (char c in Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|"))
            {
                name = name.Replace(c, '_');
            }
            return name.Length == 0 ? "(no subject)" : name;
        }

        private static string Unique(string folder, string name, string extension)
        {
            string unique = name;
            for (int n = 2; File.Exists(Path.Combine(folder, unique + extension)); n++)
            {
                unique = name + " (" + n + ")";
            }
            return unique;
        }

        private static string Csv(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private string FolderPath(EngineObject node)
        {
            var names = new List<string>();
            for (EngineObject o = node; o != null && o.Kind != "Root"; o = o.Parent)
            {
                names.Insert(0, Safe(o.Name));
            }
            return names.Count == 0 ? string.Empty : Path.Combine(names.ToArray());
        }

        #endregion

        #region Export

        /// <summary>
        /// CREATE TABLE [schema].[name] with the table's columns and their types; a name without a schema is in dbo.
        /// </summary>
        public string GetCreationScript(ObjId id)
        {
            EngineObject table = Table(id);
            int dot = table.Name.IndexOf('.');
            string name = dot > 0 ? Bracket(table.Name.Substring(0, dot)) + "." + Bracket(table.Name.Substring(dot + 1)) : "[dbo]." + Bracket(table.Name);
            return "CREATE TABLE " + name + " (" + string.Join(", ", Columns(table).Zip(Types(table), (c, t) => Bracket(c) + " " + t)) + ")";
        }

        public InjectionData GetInjectionData(ObjId id, int first, int count)
        {
            EngineObject table = Table(id);
            EngineObject rows = Find(id);
            var data = new InjectionData { Id = id, TableName = table.Name, FirstRow = first, TotalRows = rows.Items.Count };
            data.ColumnNames.AddRange(Columns(table));
            data.ColumnTypes.AddRange(Types(table));
            data.Rows.AddRange(rows.Items.Skip(first).Take(count).Select(r => r.Xml.Elements("V").Select(v => (bool?)v.Attribute("null") == true ? null : v.Value).ToList()));
            return data;
        }

        public List<KeyValuePair<ObjId, string>> GetItemXml(ObjId id, bool subtree)
        {
            EngineObject obj = Find(id);
            if (obj == null)
            {
                return new List<KeyValuePair<ObjId, string>>();
            }
            return (subtree ? Below(obj) : new[] { obj }).Select(o => new KeyValuePair<ObjId, string>(o.Id, ItemXml(o))).ToList();
        }

        /// <summary>
        /// The items of the node, then each sub-folder followed by what is below it.
        /// </summary>
        private static IEnumerable<EngineObject> Below(EngineObject node)
        {
            return node.Items.Concat(node.Nodes.SelectMany(n => new[] { n }.Concat(Below(n))));
        }

        private string ItemXml(EngineObject obj)
        {
            if (obj.Kind == "Root")
            {
                return string.Concat(obj.Nodes.Where(m => m.Kind == "Mailbox").Select(m => new XElement("Mailbox",
                    new XElement("MailboxID", m.Id.Id.ToString("X")), new XElement("MailboxGUID", Attr(m, "guid"))).ToString()));
            }
            EngineObject mailbox = obj;
            while (mailbox.Kind != "Mailbox" && mailbox.Kind != "Root")
            {
                mailbox = mailbox.Parent;
            }
            var xml = new XElement("Item", mailbox.Kind == "Mailbox" ? new XElement("MailboxGUID", Attr(mailbox, "guid")) : null);
            if (!obj.IsItem)
            {
                IconID icon = obj.Icon;
                string folderClass = icon == IconID.Calendar ? "IPF.Appointment" : icon == IconID.Contact || icon == IconID.Journal
                    || icon == IconID.StickyNote || icon == IconID.Task ? "IPF." + icon : "IPF.Note";
                xml.Add(new XElement("ItemPath", ItemPath(obj)), new XElement("FolderClass", folderClass));
                return xml.ToString();
            }
            string body = obj.Xml.Element("Body") == null ? string.Empty : obj.Xml.Element("Body").Value;
            string date = Date(obj).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            xml.AddFirst(new XElement("ItemType", "Message"), new XElement("ItemClassType", "IPM.Note"));
            xml.Add(new XElement("ItemPath", ItemPath(obj.Parent)),
                new XElement("CommonProps",
                    new XElement("Subject", obj.Name),
                    new XElement("Body", new XElement(IsHtml(body) ? "HtmlBody" : "PlainBody", body)),
                    new XElement("DateTimeSent", date),
                    new XElement("DateTimeReceived", date),
                    new XElement("Attachments", obj.Xml.Elements("Attachment").Select(a => new XElement("Attachment",
                        new XElement("Name", (string)a.Attribute("name")),
                        new XElement("ContentType", "application/octet-stream"),
                        new XElement("Content", Convert.ToBase64String(Encoding.UTF8.GetBytes(a.Value))))))),
                new XElement("Message",
                    new XElement("From", Address(Attr(obj, "from"))),
                    new XElement("ToRecipients", Address(Attr(obj, "to")))));
            return xml.ToString();
        }

        /// <summary>
        /// The names of the folders from below the mailbox (or the file) down to the node, joined by "/".
        /// </summary>
        private static string ItemPath(EngineObject node)
        {
            var names = new List<string>();
            for (EngineObject o = node; o.Kind == "Folder"; o = o.Parent)
            {
                names.Insert(0, o.Name);
            }
            return string.Join("/", names);
        }

        private static XElement Address(string address)
        {
            return new XElement("EmailAddress", new XElement("Address", address), new XElement("RoutingType", "SMTP"));
        }

        /// <summary>
        /// The table of a table or SQL search result node.
        /// </summary>
        private EngineObject Table(ObjId id)
        {
            EngineObject obj = Find(id);
            obj = obj != null && obj.Kind == "Search" ? obj.Parent : obj;
            if (obj == null || obj.Kind != "Table")
            {
                throw new EngineException(NotifyCode.AsyncOperationCancelled, "No table to export");
            }
            return obj;
        }

        private static List<string> Types(EngineObject table)
        {
            return table.Xml.Elements("Column").Select(c => (string)c.Attribute("type") ?? "nvarchar(max)").ToList();
        }

        private static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        #endregion

        #region File content

        private EngineObject Add(EngineObject parent, string kind, XElement xml)
        {
            var obj = new EngineObject { Kind = kind, Xml = xml, Parent = parent, Name = (string)xml.Attribute(kind == "Item" ? "subject" : "name") };
            IconID icon;
            obj.Icon = kind == "Root" ? IconID.Database : kind == "Mailbox" ? IconID.Mailbox : kind == "Table" ? IconID.Table
                : Enum.TryParse((string)xml.Attribute("type"), out icon) ? icon : IconID.Folder;
            Register(obj);
            if (parent != null)
            {
                (obj.IsItem ? parent.Items : parent.Nodes).Add(obj);
            }
            foreach (XElement child in xml.Elements())
            {
                string name = child.Name.LocalName;
                if (name == "Mailbox" || name == "Folder" || name == "Table" || name == "Row"
                    || (name == "Item" && ((string)child.Attribute("deleted") != "true" || _parameters.ShowDeletedItemsMode)))
                {
                    Add(obj, name, child);
                }
            }
            if (kind == "Row")
            {
                obj.Name = Values(obj).FirstOrDefault();
            }
            return obj;
        }

        private void Register(EngineObject obj)
        {
            obj.Id = new ObjId { Id = ++_lastId, RootId = 1, Type = obj.IsItem ? 1u : 0u, Parent = obj.Parent == null ? new ObjId() : obj.Parent.Id };
            _objects[obj.Id.Id] = obj;
        }

        private EngineObject Find(ObjId id)
        {
            EngineObject obj = null;
            if (id != null && _objects != null)
            {
                _objects.TryGetValue(id.Id, out obj);
            }
            return obj;
        }

        private static ObjectInfo Describe(EngineObject obj)
        {
            return new ObjectInfo { obj_id = obj.Id };
        }

        private static NodeInfo ToNode(EngineObject obj)
        {
            return new NodeInfo
            {
                Description = Describe(obj),
                Name = obj.Name,
                IconId = (int)obj.Icon,
                CountType = obj.Kind == "Root" ? SubView.NoSubs : obj.Kind == "Mailbox" ? SubView.Recursively : SubView.OnlyCounts
            };
        }

        private ItemInfo ToItem(EngineObject obj)
        {
            var item = new ItemInfo { Description = Describe(obj), Name = obj.Name };
            IEnumerable<string> fields = obj.Kind == "Row" ? Values(obj)
                : new[] { Attr(obj, "from"), obj.Name, Attr(obj, "to"), Date(obj).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) };
            item.Data.AddRange(fields.Select(f => new SimpleField { Text = f }));
            return item;
        }

        private static IEnumerable<EngineObject> Messages(EngineObject obj)
        {
            return obj.Kind == "Item" ? new[] { obj } : obj.Items.Where(i => i.Kind == "Item").Concat(obj.Nodes.SelectMany(Messages));
        }

        private static List<string> Columns(EngineObject table)
        {
            return table.Xml.Elements("Column").Select(c => (string)c.Attribute("name")).ToList();
        }

        private static List<string> Values(EngineObject row)
        {
            return row.Xml.Elements("V").Select(v => v.Value).ToList();
        }

        private static string Attr(EngineObject obj, string name)
        {
            return (string)obj.Xml.Attribute(name) ?? string.Empty;
        }

        private DateTime Date(EngineObject message)
        {
            DateTime date;
            DateTime.TryParse(Attr(message, "date"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
            return _parameters.TimeZone == TimeZones.Local ? date.ToLocalTime() : date;
        }

        private static string AllText(EngineObject message)
        {
            return string.Join(" ", new[] { message.Name, Attr(message, "from"), Attr(message, "to"), message.Xml.Value }
                .Concat(message.Xml.Elements("Attachment").Select(a => (string)a.Attribute("name"))));
        }

        private static IEnumerable<string> Words(string text)
        {
            return text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool Contains(string text, string part)
        {
            return (text ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsHtml(string body)
        {
            return body.TrimStart().StartsWith("<", StringComparison.Ordinal);
        }

        private static string BodyHtml(EngineObject message)
        {
            string body = message.Xml.Element("Body") == null ? string.Empty : message.Xml.Element("Body").Value;
            return IsHtml(body) ? body : WebUtility.HtmlEncode(body).Replace("\n", "<br/>");
        }

        private static KeyValuePair<string, string> Row(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private static string Html(string title, IEnumerable<KeyValuePair<string, string>> rows, string body)
        {
            var html = new StringBuilder("<html><body><h3>").Append(WebUtility.HtmlEncode(title)).Append("</h3><table>");
            foreach (KeyValuePair<string, string> row in rows)
            {
                html.Append("<tr><td><b>").Append(WebUtility.HtmlEncode(row.Key)).Append(":</b></td><td>").Append(WebUtility.HtmlEncode(row.Value)).Append("</td></tr>");
            }
            return html.Append("</table>").Append(body).Append("</body></html>").ToString();
        }

        #endregion
    }

    /// <summary>
    /// A node (Root, Mailbox, Folder, Table, Search) or item (Item, Row) of the opened file.
    /// </summary>
    internal class EngineObject
    {
        public ObjId Id;
        public string Kind;
        public string Name;
        public IconID Icon;
        public XElement Xml;
        public EngineObject Parent;
        public List<EngineObject> Nodes = new List<EngineObject>();
        public List<EngineObject> Items = new List<EngineObject>();

        public bool IsItem
        {
            get { return Kind == "Item" || Kind == "Row"; }
        }
    }

    /// <summary>
    /// State of one save: what was written, and the rows gathered per table (written as .csv at the end).
    /// </summary>
    internal class Saving
    {
        public Encoding Encoding;
        public int Messages;
        public int Attachments;
        public HashSet<EngineObject> Saved = new HashSet<EngineObject>();
        public Dictionary<EngineObject, List<EngineObject>> Tables = new Dictionary<EngineObject, List<EngineObject>>();

        public void AddRows(EngineObject table, IEnumerable<EngineObject> rows)
        {
            List<EngineObject> list;
            if (!Tables.TryGetValue(table, out list))
            {
                Tables[table] = list = new List<EngineObject>();
            }
            list.AddRange(rows.Where(Saved.Add));
        }
    }
}
