using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Exceptions;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces;
using AsyncClient.Interfaces.DataTypes;
using AsyncClient.SearchSystem;

namespace AsyncClient
{
    /// <summary>
    /// Asynchronous client of a recovery engine dll. The requests that read the opened file run one after another on the
    /// client's worker thread, and their answers come back through the On... callbacks, which the program overrides
    /// (UGClient). A callback answering GQST_CANCEL stops the rest of a list. Requests still queued when the file is
    /// closed are dropped.
    /// </summary>
    public class EngineClient
    {
        #region Fields

        /// <summary>
        /// Rows sent in one OnGotInjectionData.
        /// </summary>
        public const int InjectionPortion = 1000;

        private readonly IRecoveryEngine _engine;
        private readonly object _engineLock = new object();
        private readonly BlockingCollection<Action> _requests = new BlockingCollection<Action>();
        private Thread _worker;
        private int _session;
        private bool _connected;

        #endregion

        /// <summary>
        /// Loads the engine from dllName (a path, as ProductManager.GetDllName gives it).
        /// </summary>
        public EngineClient(string dllName)
        {
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(dllName));
            Type type = assembly.GetExportedTypes().FirstOrDefault(t => typeof(IRecoveryEngine).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                throw new EngineException(NotifyCode.NTFY_TEST_CONNECT_FAILED, "No recovery engine in " + dllName);
            }
            _engine = (IRecoveryEngine)Activator.CreateInstance(type);
            _engine.Init(Path.GetFullPath(dllName));
        }

        #region Properties

        /// <summary>
        /// True while a file is open.
        /// </summary>
        public bool IsConnected
        {
            get { return _connected; }
        }

        #endregion

        #region Answered at once

        public List<string> GetFileExtensions()
        {
            return _engine.GetFileExtensions();
        }

        public ProductFeatures GetProductFeature()
        {
            return _engine.GetProductFeature();
        }

        public List<int> GetIconList()
        {
            return _engine.GetIconList();
        }

        public void GetPartitions(ref TableEx table)
        {
            if (table == null)
            {
                table = new TableEx();
            }
            _engine.GetPartitions(table);
        }

        /// <summary>
        /// The engine lists every item, so no filter needs to be set.
        /// </summary>
        public void SetFilter(ulong filter)
        {
        }

        /// <summary>
        /// The engine's dialogs have no commands of their own, so a pressed button needs no answer.
        /// </summary>
        public void SendFormCommand(int cmd, UserForm form)
        {
        }

        /// <summary>
        /// Closes the file at once and drops the requests not yet run.
        /// </summary>
        public void Close()
        {
            lock (_engineLock)
            {
                _session++;
                _connected = false;
                _engine.Close();
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Opens the file: NTFY_STARTED, then either the engine's error notification (NTFY_BUILDING_TREE for a damaged or
        /// unknown file, NTFY_FILE_OPENED_SAVED when a password is needed), or the file's parameters, the tree root (known
        /// before the file is said to be opened, so that its id can be asked for at once), NTFY_FILE_OPENED, the engine's
        /// warnings of the opening and NTFY_INIT_INFO.
        /// </summary>
        public void OpenFile(OpenFileParams parameters)
        {
            Enqueue(() =>
            {
                OnGotNotify(new Notify { Code = NotifyCode.NTFY_STARTED, Description = parameters.FileName });
                NodeInfo root;
                ParamList info;
                lock (_engineLock)
                {
                    root = _engine.Open(parameters);
                    info = _engine.GetParams();
                    _connected = true;
                }
                if (info.Params.Count > 0)
                {
                    OnGotParams(info);
                }
                OnGotTreeRoot(root);
                OnGotNotify(new Notify { Code = NotifyCode.NTFY_FILE_OPENED, Description = parameters.FileName });
                foreach (Notify notify in _engine.GetNotifications())
                {
                    OnGotNotify(notify);
                }
                OnGotNotify(new Notify { Code = NotifyCode.NTFY_INIT_INFO });
            }, false);
        }

        public void GetSubLayer(ObjId id)
        {
            Enqueue(() =>
            {
                foreach (NodeInfo node in Call(() => _engine.GetSubLayer(id)))
                {
                    if (OnGotNode(node) == QueryState.GQST_CANCEL)
                    {
                        break;
                    }
                }
            });
        }

        public void GetSubCnt(ObjId id)
        {
            Enqueue(() => OnGotSubCnt(id, Call(() => _engine.GetSubCnt(id))));
        }

        public void GetItemsCnt(ObjId id)
        {
            Enqueue(() => OnGotItemsCnt(id, Call(() => _engine.GetItemsCnt(id))));
        }

        /// <summary>
        /// Sends the node's items one by one, then OnReadItems.
        /// </summary>
        public void GetItems(ObjId id)
        {
            Enqueue(() =>
            {
                foreach (ItemInfo item in Call(() => _engine.GetItems(id)))
                {
                    if (OnGotItem(item) == QueryState.GQST_CANCEL)
                    {
                        break;
                    }
                }
                OnReadItems(id);
            });
        }

        /// <summary>
        /// Preview of a node or item; an unknown id gives a DataInfo without views.
        /// </summary>
        public void GetDataItem(ObjId id)
        {
            Enqueue(() =>
            {
                bool isNode = false;
                DataInfo data = Call(() => _engine.GetDataItem(id, out isNode));
                OnGotDataPreview(id, data, isNode);
            });
        }

        /// <summary>
        /// The list entry of a search hit.
        /// </summary>
        public void GetSearchItem(ObjId id)
        {
            Enqueue(() =>
            {
                ItemInfo item = Call(() => _engine.GetItem(id));
                if (item != null)
                {
                    OnGotSearchItem(item);
                }
            });
        }

        /// <summary>
        /// Indexes the file (mode 0 light, 1 full): OnChangedIndex with the totals, then the IndexComplete notification.
        /// </summary>
        public void RestartIndex(byte mode)
        {
            Enqueue(() =>
            {
                ulong total = Call(() => _engine.Index(mode));
                OnChangedIndex(0, total, total, string.Empty, mode == 1);
                OnGotNotify(new Notify { Code = NotifyCode.IndexComplete });
            });
        }

        /// <summary>
        /// Hands a Searcher to OnStartedSearch; the hits are read through it.
        /// </summary>
        public void StartSearch()
        {
            Enqueue(() => OnStartedSearch(new Searcher(this)));
        }

        /// <summary>
        /// Searches the rows of a table; the result is a node whose items are the matching rows.
        /// </summary>
        public void StartSqlSearch(SqlSearchRequest request)
        {
            Enqueue(() => OnGotSqlSearchResult(request, Call(() => _engine.SqlSearch(request))));
        }

        /// <summary>
        /// Saves the objects as files; the engine's report comes as a form, then OnRecoverFinished.
        /// </summary>
        public void Recover(Recover recover)
        {
            Enqueue(() =>
            {
                UserForm report = Call(() => _engine.Recover(recover));
                OnShowFormGot(report);
                OnRecoverFinished();
            });
        }

        /// <summary>
        /// The CREATE TABLE script of a table or SQL search result, through OnGotCreationScript.
        /// </summary>
        public void GetCreationScript(ObjId id)
        {
            Enqueue(() => OnGotCreationScript(id, Call(() => _engine.GetCreationScript(id))));
        }

        /// <summary>
        /// The rows of a table or SQL search result for an export, in portions of InjectionPortion rows through
        /// OnGotInjectionData; the last portion has IsLast.
        /// </summary>
        public void GetInjectionData(ObjId id)
        {
            Enqueue(() =>
            {
                for (int first = 0; ; first += InjectionPortion)
                {
                    InjectionData data = Call(() => _engine.GetInjectionData(id, first, InjectionPortion));
                    if (OnGotInjectionData(data) == QueryState.GQST_CANCEL || data.IsLast)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// The injector's XML of the object, or with subtree of every folder and item below the node (IRecoveryEngine.GetItemXml),
        /// one OnGotItemXmlData each with the XML as UTF-8 in Views[0].Files[0].Body.
        /// </summary>
        public void GetItemXmlData(ObjId id, bool subtree = false)
        {
            Enqueue(() =>
            {
                foreach (KeyValuePair<ObjId, string> xml in Call(() => _engine.GetItemXml(id, subtree)))
                {
                    var data = new DataInfo();
                    data.Views.Add(new Data { Files = { new DataTypes.Full.FileInfo { Name = "item.xml", Body = Encoding.UTF8.GetBytes(xml.Value) } } });
                    if (OnGotItemXmlData(xml.Key, data) == QueryState.GQST_CANCEL)
                    {
                        break;
                    }
                }
            });
        }

        internal List<ObjectInfo> Search(FindQuery query)
        {
            return Call(() => _engine.Search(query));
        }

        #endregion

        #region Callbacks

        protected virtual QueryState OnGotNotify(Notify data)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnShowFormGot(UserForm form)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotParams(ParamList paramList)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotTreeRoot(NodeInfo node)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotNode(NodeInfo node)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotSubCnt(ObjId id, int count)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotItemsCnt(ObjId id, int count)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotItem(ItemInfo item)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnReadItems(ObjId id)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotDataPreview(ObjId id, DataInfo data, bool isNode)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotSearchItem(ItemInfo item)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnStartedSearch(Searcher searcher)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnChangedIndex(int indexLeft, ulong total, ulong indexed, string text, bool isFull)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotSqlSearchResult(SqlSearchRequest request, NodeInfo result)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnRecoverFinished()
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotCreationScript(ObjId id, string script)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotInjectionData(InjectionData injectionInfo)
        {
            return QueryState.GQST_STUB;
        }

        protected virtual QueryState OnGotItemXmlData(ObjId id, DataInfo data)
        {
            return QueryState.GQST_STUB;
        }

        #endregion

        #region Worker

        /// <summary>
        /// Queues a request for the worker thread. It runs only if the file it was made for is still open (needsFile),
        /// and an engine error becomes a notification: its own code, or OperationAborted. Errors of a request whose file
        /// was closed meanwhile are not reported.
        /// </summary>
        private void Enqueue(Action request, bool needsFile = true)
        {
            lock (_requests)
            {
                if (_worker == null)
                {
                    _worker = new Thread(Work) { Name = "EngineClientWorker", IsBackground = true };
                    _worker.Start();
                }
            }
            int session = _session;
            _requests.Add(() =>
            {
                if (session != _session || (needsFile && !_connected))
                {
                    return;
                }
                try
                {
                    request();
                }
                catch (EngineException ex) when (session == _session)
                {
                    OnGotNotify(new Notify { Code = ex.Code, Description = ex.Message });
                }
                // The abort of the worker at the program's end is not reported: under Mono a filter that takes it
                // keeps the thread alive, and the program never ends.
                catch (Exception ex) when (session == _session && !(ex is ThreadAbortException))
                {
                    OnGotNotify(new Notify { Code = NotifyCode.OperationAborted, Description = ex.Message });
                }
            });
        }

        private void Work()
        {
            foreach (Action request in _requests.GetConsumingEnumerable())
            {
                try
                {
                    request();
                }
                catch (Exception)
                {
                    // A callback that fails while reporting an error must not end the worker.
                }
            }
        }

        /// <summary>
        /// Calls the engine while no Close runs. The callbacks are made outside this lock, so a callback that waits for
        /// the UI thread never holds up a Close called there.
        /// </summary>
        private T Call<T>(Func<T> call)
        {
            lock (_engineLock)
            {
                return call();
            }
        }

        #endregion
    }
}
