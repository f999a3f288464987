/*
 * Drives an engine library through a recording EngineClient subclass and checks what its callbacks
 * report for sample files: the tree, counts, items and previews, field and SQL searches, recovery
 * to disk, and failure notifications. Each override pushes a (name, value, more) tuple onto one
 * queue per client. A test sends a request and then blocks in Wait or Until, which take events
 * strictly in arrival order and drop the ones they pass over. An event consumed or dropped by an
 * earlier wait is gone, so tests must wait in the order the engine answers, and a missing event
 * fails after ten seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;
using AsyncClient.SearchSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine client (part 001) driving the recovery engine stand-in over the sample files in data/engine.
    /// </summary>
    public class AsyncClientTests
    {
        #region Client under test

        /// <summary>
        /// The test output folder; the engine DLL copies, the Client's DLL paths and the sample
        /// files under data/engine all resolve against it.
        /// </summary>
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs once before the first test in the class, overwriting earlier copies; if
        /// RecoveryEngine.dll is not beside the test assembly, File.Copy throws, the type
        /// initializer fails and every test here fails with it.
        /// </summary>
        static AsyncClientTests()
        {
            // The stand-in is found under the demo names ProductManager.GetDllName looks for.
            foreach (string name in new[] { "pelnerixdd.dll", "olrdd.dll", "drsqldd.dll" })
            {
                File.Copy(Path.Combine(BinDir, "RecoveryEngine.dll"), Path.Combine(BinDir, name), true);
            }
        }

        /// <summary>
        /// Records every callback as (name, value, more) and lets the test wait for the next callback of a name.
        /// </summary>
        internal class Client : EngineClient
        {
            /// <summary>
            /// Filled only by the callback overrides and drained only through Next, so Wait and
            /// Until share one ordered stream of events.
            /// </summary>
            private readonly BlockingCollection<Tuple<string, object, object>> _events = new BlockingCollection<Tuple<string, object, object>>();
            /// <summary>
            /// Must be set before StartSearch: OnStartedSearch invokes it directly, so an unset
            /// handler throws, and the state it returns goes back to the engine instead of being
            /// recorded as an event.
            /// </summary>
            public Func<Searcher, QueryState> SearchStarted;

            /// <summary>
            /// An engine name such as "olr" loads olrdd.dll from BinDir, one of the copies the
            /// static constructor makes.
            /// </summary>
            public Client(string engine) : base(Path.Combine(BinDir, engine + "dd.dll"))
            {
            }

            /// <summary>
            /// Discards every event of another name until one named name arrives; for example,
            /// Wait("ItemsCnt") passes over any Node or Notify events still queued. Each Next can
            /// time out, so a name that never comes throws TimeoutException.
            /// </summary>
            public Tuple<string, object, object> Wait(string name)
            {
                Tuple<string, object, object> e = Next();
                while (e.Item1 != name)
                {
                    e = Next();
                }
                return e;
            }

            /// <summary>
            /// The cast of Item2 is unchecked, so T must be the type the override stored: int for
            /// ItemsCnt and SubCnt, NotifyCode for Notify.
            /// </summary>
            public T Wait<T>(string name)
            {
                return (T)Wait(name).Item2;
            }

            /// <summary>
            /// The values of the callbacks named name up to the next callback named end.
            /// </summary>
            public List<T> Until<T>(string name, string end)
            {
                // The end event is consumed but its value is not returned, and events of other
                // names in between are dropped; SubLayer, for instance, collects Node values and
                // stops at the SubCnt event.
                var list = new List<T>();
                for (Tuple<string, object, object> e = Next(); e.Item1 != end; e = Next())
                {
                    if (e.Item1 == name)
                    {
                        list.Add((T)e.Item2);
                    }
                }
                return list;
            }

            /// <summary>
            /// Sample maps the bare name into data/engine. Open expects success: for a file that
            /// fails to open no Root arrives, and the wait times out instead of returning.
            /// </summary>
            public NodeInfo Open(string file, string password = null)
            {
                OpenFile(new OpenFileParams { FileName = Sample(file), Password = password });
                return Wait<NodeInfo>("Root");
            }

            /// <summary>
            /// The 10000 ms limit applies to each single event, not to a whole Wait or Until, so a
            /// long run of other events keeps a wait going.
            /// </summary>
            private Tuple<string, object, object> Next()
            {
                Tuple<string, object, object> e;
                if (!_events.TryTake(out e, 10000))
                {
                    throw new TimeoutException();
                }
                return e;
            }

            /// <summary>
            /// Every recorded callback returns GQST_STUB to the engine; only OnStartedSearch
            /// returns something else, whatever SearchStarted gives.
            /// </summary>
            private QueryState Add(string name, object value, object more = null)
            {
                _events.Add(Tuple.Create(name, value, more));
                return QueryState.GQST_STUB;
            }

            /// <summary>
            /// Notify keeps the code as value and the description as more; the count callbacks keep
            /// the count as value and the node id as more, and the preview keeps isNode as more.
            /// </summary>
            protected override QueryState OnGotNotify(Notify data) { return Add("Notify", data.Code, data.Description); }
            protected override QueryState OnShowFormGot(UserForm form) { return Add("Form", form); }
            protected override QueryState OnGotParams(ParamList paramList) { return Add("Params", paramList); }
            protected override QueryState OnGotTreeRoot(NodeInfo node) { return Add("Root", node); }
            protected override QueryState OnGotNode(NodeInfo node) { return Add("Node", node); }
            protected override QueryState OnGotSubCnt(ObjId id, int count) { return Add("SubCnt", count, id); }
            protected override QueryState OnGotItemsCnt(ObjId id, int count) { return Add("ItemsCnt", count, id); }
            protected override QueryState OnGotItem(ItemInfo item) { return Add("Item", item); }
            protected override QueryState OnReadItems(ObjId id) { return Add("ItemsEnd", id); }
            protected override QueryState OnGotDataPreview(ObjId id, DataInfo data, bool isNode) { return Add("Preview", data, isNode); }
            protected override QueryState OnGotSearchItem(ItemInfo item) { return Add("SearchItem", item); }
            protected override QueryState OnStartedSearch(Searcher searcher) { return SearchStarted(searcher); }
            protected override QueryState OnGotSqlSearchResult(SqlSearchRequest request, NodeInfo result) { return Add("SqlResult", result); }
            protected override QueryState OnRecoverFinished() { return Add("Recovered", null); }
            protected override QueryState OnGotCreationScript(ObjId id, string script) { return Add("Script", script, id); }
            protected override QueryState OnGotInjectionData(InjectionData injectionInfo) { return Add("Injection", injectionInfo); }
        }

        private static string Sample(string file)
        {
            return Path.Combine(BinDir, "data", "engine", file);
        }

        /// <summary>
        /// Asks for the children and then for their count. The Node events are collected until the
        /// SubCnt event, so the list holds only the children the engine sends before the count.
        /// </summary>
        internal static List<NodeInfo> SubLayer(Client client, ObjId id)
        {
            client.GetSubLayer(id);
            client.GetSubCnt(id);
            return client.Until<NodeInfo>("Node", "SubCnt");
        }

        /// <summary>
        /// Collects Item values until the ItemsEnd event that OnReadItems records once the engine
        /// has sent the folder's items.
        /// </summary>
        private static List<ItemInfo> Items(Client client, ObjId id)
        {
            client.GetItems(id);
            return client.Until<ItemInfo>("Item", "ItemsEnd");
        }

        #endregion

        /// <summary>
        /// One sample per engine name is opened: olr for the pst, pelnerix for the edb and drsql
        /// for the mdf. The root, sub-layer, counts, items and previews of each are then read.
        /// </summary>
        [Fact]
        public void OpensEachSampleAndReadsTreeCountsItemsAndPreview()
        {
            var pst = new Client("olr");
            Assert.Equal(new List<string> { "pst", "ost" }, pst.GetFileExtensions());
            NodeInfo root = pst.Open("sample.pst");
            Assert.True(pst.IsConnected);
            Assert.Equal("sample.pst", root.Name);
            Assert.True(root.Description.Parent == new ObjId());
            Assert.Equal(new[] { "Inbox", "Sent Items", "Calendar" }, SubLayer(pst, root.Description).Select(n => n.Name));
            // SubLayer is called again because the list from the first call went only to the
            // assertion; each call sends new requests and reads new events.
            NodeInfo inbox = SubLayer(pst, root.Description)[0];
            pst.GetItemsCnt(inbox.Description);
            Assert.Equal(2, pst.Wait<int>("ItemsCnt"));
            List<ItemInfo> items = Items(pst, inbox.Description);
            Assert.Equal(new[] { "Quarterly report", "Lunch" }, items.Select(i => i.Name));
            Assert.Equal(new[] { "anna@example.com", "Quarterly report", "bob@example.com", "2021-03-05 10:15" }, items[0].Data.Select(f => f.Text));
            Assert.True(items[0].Description.Parent == inbox.Description);

            pst.GetDataItem(items[0].Description);
            Data view = pst.Wait<DataInfo>("Preview").Views.Single();
            Assert.Equal(ViewMode._Message, view.Type);
            Assert.Contains("the quarterly report is attached.", view.StringValue);
            Assert.Equal("report.txt", view.Files.Single().Name);
            Assert.Equal("Revenue: 120\nCosts: 80", Encoding.UTF8.GetString(view.Files[0].Body).Replace("\r", ""));
            // An id the engine does not know still gets a Preview, with an empty view list, rather
            // than a notification.
            pst.GetDataItem(new ObjId { Id = 999 });
            Assert.Empty(pst.Wait<DataInfo>("Preview").Views);

            var edb = new Client("pelnerix");
            // Opened without Open because a Params event comes before Root, and Wait("Root") would
            // drop it.
            edb.OpenFile(new OpenFileParams { FileName = Sample("sample.edb") });
            Assert.Equal("Exchange Server 2013", edb.Wait<ParamList>("Params").Params.Single(p => p.Key == "version").Value);
            NodeInfo database = edb.Wait<NodeInfo>("Root");
            List<NodeInfo> mailboxes = SubLayer(edb, database.Description);
            Assert.Equal(new[] { "Anna Adams", "Bob Brown" }, mailboxes.Select(m => m.Name));
            Assert.Equal((int)IconID.Mailbox, mailboxes[0].IconId);
            Assert.Equal(new[] { "Budget", "Welcome" }, Items(edb, SubLayer(edb, mailboxes[0].Description)[0].Description).Select(i => i.Name));

            var mdf = new Client("drsql");
            List<NodeInfo> tables = SubLayer(mdf, mdf.Open("sample.mdf").Description);
            Assert.Equal(new[] { "dbo.Customers", "dbo.Orders" }, tables.Select(t => t.Name));
            Assert.Equal(new[] { "2", "Bruno, Jr.", "Rome" }, Items(mdf, tables[0].Description)[1].Data.Select(f => f.Text));
            mdf.GetDataItem(tables[0].Description);
            // Item3 of a Preview is isNode, true here because the id is a table node; its view
            // text includes the declared type of a column.
            Tuple<string, object, object> preview = mdf.Wait("Preview");
            Assert.True((bool)preview.Item3);
            Assert.Contains("nvarchar(50)", ((DataInfo)preview.Item2).Views[0].StringValue);
        }

        [Fact]
        public void SearchFindsHitsByFieldsScopeAndDate()
        {
            var pst = new Client("olr");
            NodeInfo root = pst.Open("sample.pst");
            ObjId sent = SubLayer(pst, root.Description)[1].Description;
            var query = new FindQuery();
            var hits = new List<ObjectInfo>();
            // Runs inside the engine's OnStartedSearch callback. It drains the searcher to its
            // end, keeps the hits in order, asks for the first one as a SearchItem and returns
            // Running. hits[0] needs at least one hit, or the handler throws.
            pst.SearchStarted = searcher =>
            {
                hits.Clear();
                searcher.DoSearch(query);
                ObjectInfo hit = null;
                while (searcher.GetNextSearchValue(ref hit))
                {
                    hits.Add(hit);
                }
                pst.GetSearchItem(hits[0]);
                return QueryState.Running;
            };
            // Fields come as name/value pairs, so a six-element array gives three FindFields. The
            // returned ids read the shared hits list lazily, so they must be enumerated before the
            // next search clears it.
            Func<string[], IEnumerable<ulong>> search = fields =>
            {
                query.FindFields = Enumerable.Range(0, fields.Length / 2).Select(i => new FindField { FieldName = fields[2 * i], FindString = fields[2 * i + 1] }).ToList();
                pst.StartSearch();
                ItemInfo first = pst.Wait<ItemInfo>("SearchItem");
                Assert.Equal(hits[0].Id, first.Description.Id);
                return hits.Select(h => h.Id);
            };

            // Ids in file order: 3 "Quarterly report", 4 "Lunch", 6 "Project plan", 8 "Re: Quarterly report".
            Assert.Equal(new ulong[] { 3, 8 }, search(new[] { "HaveWords", "quarterly" }));
            Assert.Equal(new ulong[] { 3 }, search(new[] { "HaveWords", "quarterly", "Exclude", "thanks" }));
            Assert.Equal(new ulong[] { 3 }, search(new[] { "HaveAtt", "1" }));
            Assert.Equal(new ulong[] { 4, 8 }, search(new[] { "From", "example.com", "DateFrom", "20210306", "DateTo", "20210308" }));
            // DateOrder stays set for the rest of the test and changes only the order: the four
            // messages come back 6, 4, 8, 3 instead of file order.
            query.DateOrder = true;
            Assert.Equal(new ulong[] { 6, 4, 8, 3 }, search(new[] { "To", "@" }));
            // FindIn also stays set, limiting the last search to the second top folder, where only
            // id 8 has "report" in its subject.
            query.FindIn.Add(sent);
            Assert.Equal(new ulong[] { 8 }, search(new[] { "Subject", "report" }));
        }

        [Fact]
        public void SqlSearchGivesANodeOfMatchingRowsAndRejectsUnknownColumns()
        {
            var mdf = new Client("drsql");
            NodeInfo customers = SubLayer(mdf, mdf.Open("sample.mdf").Description)[0];
            // Builds a request with one criterion on the first table node; the text is the three
            // parts joined, e.g. "City='paris'", and the value keeps its SQL quotes.
            Func<string, string, string, SqlSearchRequest> request = (column, op, value) => new SqlSearchRequest(customers.Description,
                new List<SqlSearchCriterion> { new SqlSearchCriterion { Column = column, Operator = op, Value = value } }, column + op + value);

            // The lower-case 'paris' matches rows 1 and 3, whose City is Paris, so the comparison
            // ignores case.
            mdf.StartSqlSearch(request("City", "=", "'paris'"));
            NodeInfo result = mdf.Wait<NodeInfo>("SqlResult");
            List<ItemInfo> rows = Items(mdf, result.Description);
            Assert.Equal(new[] { "1", "3" }, rows.Select(r => r.Name));
            Assert.True(rows[0].Description.Parent == result.Description);
            mdf.StartSqlSearch(request("Name", "LIKE", "'B%'"));
            Assert.Equal(new[] { "2" }, Items(mdf, mdf.Wait<NodeInfo>("SqlResult").Description).Select(r => r.Name));
            mdf.StartSqlSearch(request("Id", ">=", "2"));
            Assert.Equal(new[] { "2", "3" }, Items(mdf, mdf.Wait<NodeInfo>("SqlResult").Description).Select(r => r.Name));

            // An empty criterion list makes the request null.
            Assert.True(new SqlSearchRequest(customers.Description, new List<SqlSearchCriterion>(), "").IsNull());
            // A column the table does not have is answered with an AsyncOperationCancelled
            // notification instead of a SqlResult.
            mdf.StartSqlSearch(request("Country", "=", "'FR'"));
            Assert.Equal(NotifyCode.AsyncOperationCancelled, mdf.Wait<NotifyCode>("Notify"));
        }

        [Fact]
        public void SqlSearchEvaluatesTheParsedConditionAndGivesTheSchema()
        {
            var mdf = new Client("drsql");
            // Opened by hand so the Params event is read first; its tables value holds the schema
            // as XML, one Column element per column with its type, index flag and reference.
            mdf.OpenFile(new OpenFileParams { FileName = Sample("sample.mdf") });
            Assert.Contains("<Column name=\"CustomerId\" type=\"int\" index=\"true\" references=\"dbo.Customers.Id\" />",
                mdf.Wait<ParamList>("Params").Params.Single(p => p.Key == "tables").Value);
            List<NodeInfo> tables = SubLayer(mdf, mdf.Wait<NodeInfo>("Root").Description);
            Func<NodeInfo, string, IEnumerable<string>> search = (table, query) =>
            {
                // The query text is parsed with TinyPG.Sql.SqlQuery, and its criterions are sent
                // together with the raw text.
                mdf.StartSqlSearch(new SqlSearchRequest(table.Description, TinyPG.Sql.SqlQuery.Criterions(TinyPG.Sql.SqlQuery.Parse(query)), query));
                return Items(mdf, mdf.Wait<NodeInfo>("SqlResult").Description).Select(r => r.Name);
            };

            // AND binds tighter than OR: City = 'Rome' matches id 2, and Name LIKE 'c%' AND NOT Id
            // BETWEEN 1 AND 2 matches id 3. If OR bound first, only 3 would remain.
            Assert.Equal(new[] { "2", "3" }, search(tables[0], "City = 'Rome' OR Name LIKE 'c%' AND NOT Id BETWEEN 1 AND 2"));
            // Order 12, whose CustomerId is NULL, is left out of NOT ... IN (1) as well, as SQL's
            // three-valued logic requires.
            Assert.Equal(new[] { "11" }, search(tables[1], "NOT CustomerId IN (1)"));
            Assert.Equal(new[] { "12" }, search(tables[1], "CustomerId IS NULL"));
        }

        [Fact]
        public void RecoverWritesMessagesAttachmentsAndTables()
        {
            // A new folder under the temp path for each run; the finally block removes it even
            // when an assertion fails.
            string output = Path.Combine(Path.GetTempPath(), "AsyncClientTests" + Guid.NewGuid().ToString("N"));
            try
            {
                var pst = new Client("olr");
                NodeInfo root = pst.Open("sample.pst");
                List<NodeInfo> folders = SubLayer(pst, root.Description);
                ItemInfo reply = Items(pst, folders[1].Description)[0];
                // Recovers the whole first folder, one message of the second and the unknown id
                // 999. The report counts 4 items because the folder brings its subfolder Projects
                // along, and it counts 999 as not found.
                pst.Recover(new Recover { Fname = output, Items = { folders[0].Description, reply.Description, new ObjId { Id = 999 } } });
                UserForm report = pst.Wait<UserForm>("Form");
                pst.Wait("Recovered");
                Assert.Equal(2, report.FormRole);
                Assert.Equal("4 item(s), 1 attachment(s) and 0 table(s) saved to " + output + ". 1 object(s) not found.", report.Controls[0].Text);
                // A ':' in a subject becomes '_' in the file name, and an attachment is saved
                // beside its message as <message>_<attachment>. Paths are turned to '/' and sorted
                // ordinally so the comparison holds on any platform.
                Assert.Equal(new[] { "Inbox/Lunch.eml", "Inbox/Projects/Project plan.eml", "Inbox/Quarterly report.eml", "Inbox/Quarterly report_report.txt", "Sent Items/Re_ Quarterly report.eml" },
                    Directory.GetFiles(output, "*", SearchOption.AllDirectories).Select(f => f.Substring(output.Length + 1).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal));
                string eml = File.ReadAllText(Path.Combine(output, "Inbox", "Lunch.eml"));
                Assert.StartsWith("From: carl@example.com\r\nTo: bob@example.com\r\nSubject: Lunch\r\nDate: Mon, 08 Mar 2021 12:00:00 GMT\r\n", eml);
                Assert.EndsWith("Content-Type: text/html; charset=utf-8\r\n\r\n<p>Lunch at <b>noon</b>?</p>", eml);

                var mdf = new Client("drsql");
                List<NodeInfo> tables = SubLayer(mdf, mdf.Open("sample.mdf").Description);
                ItemInfo order = Items(mdf, tables[1].Description)[1];
                // A table node writes all its rows and a row item writes just that row, each into
                // <table>.csv under a header line; a value containing a comma is written in
                // quotes.
                mdf.Recover(new Recover { Fname = output, Items = { tables[0].Description, order.Description }, Unicode = false });
                Assert.Equal(0, mdf.Wait<UserForm>("Form").FormRole);
                Assert.Equal(new[] { "Id,Name,City", "1,Alice,Paris", "2,\"Bruno, Jr.\",Rome", "3,Chen,Paris" }, File.ReadAllLines(Path.Combine(output, "dbo.Customers.csv")));
                Assert.Equal(new[] { "Id,CustomerId,Total", "11,3,12.00" }, File.ReadAllLines(Path.Combine(output, "dbo.Orders.csv")));
            }
            finally
            {
                if (Directory.Exists(output))
                {
                    Directory.Delete(output, true);
                }
            }
        }

        [Fact]
        public void DamagedForeignOrLockedFilesGiveTheirNotifications()
        {
            var pst = new Client("olr");
            pst.OpenFile(new OpenFileParams { FileName = Sample("damaged.pst") });
            // The damaged file gives NTFY_STARTED and then NTFY_BUILDING_TREE, and it leaves the
            // client disconnected.
            Assert.Equal(NotifyCode.NTFY_STARTED, pst.Wait<NotifyCode>("Notify"));
            Assert.Equal(NotifyCode.NTFY_BUILDING_TREE, pst.Wait<NotifyCode>("Notify"));
            Assert.False(pst.IsConnected);
            // Opening an edb with the pst engine: the first Notify is skipped and the second one
            // carries NdrReason.
            pst.OpenFile(new OpenFileParams { FileName = Sample("sample.edb") });
            pst.Wait("Notify");
            Assert.Equal(NotifyCode.NdrReason, pst.Wait<NotifyCode>("Notify"));

            string locked = Path.Combine(Path.GetTempPath(), "locked" + Guid.NewGuid().ToString("N") + ".pst");
            // The sample is read as text and its root tag gains a password attribute, giving a
            // locked copy of the same content.
            File.WriteAllText(locked, File.ReadAllText(Sample("sample.pst")).Replace("<Pst>", "<Pst password=\"secret\">"));
            try
            {
                pst.OpenFile(new OpenFileParams { FileName = locked, Password = "wrong" });
                pst.Wait("Notify");
                Assert.Equal(NotifyCode.NTFY_FILE_OPENED_SAVED, pst.Wait<NotifyCode>("Notify"));
                NodeInfo root = pst.Open(locked, "secret");
                pst.Close();
                Assert.False(pst.IsConnected);
                // After Close, the file is reopened and the root id from the earlier open still
                // works. With ShowDeletedItemsMode, the first folder counts 3 items instead of 2.
                pst.OpenFile(new OpenFileParams { FileName = locked, Password = "secret", ShowDeletedItemsMode = true });
                pst.Wait("Root");
                pst.GetItemsCnt(SubLayer(pst, root.Description)[0].Description);
                Assert.Equal(3, pst.Wait<int>("ItemsCnt"));
            }
            finally
            {
                File.Delete(locked);
            }
        }
    }
}
