/*
 * Sits between the windows and the recovery engine client. Engine callbacks come in through the On
 * methods. While StopActions is set, each one answers with a stub. Otherwise it raises the
 * matching event with the name GetControlOwned gives, so a subscriber can tell whether the object
 * is meant for it. Windows and controls join through AddContainer. They are reached by Notify,
 * which sends to all of them, or by Request, which stops at the first answer that is not null.
 * Initialize must run before OpenFile or any Get or Start call, because those go through Client,
 * and only ReInitClient creates it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;
using AsyncClient.SearchSystem;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls.SearchEngine;
using injector.sharedwrapper;
using WELVATOR;
using belrara;
using Control = AsyncClient.DataTypes.Full.Control;

namespace LordaRio.UI
{
    /// <summary>
    /// Handlers that return a QueryState hand the subscriber's answer back to the engine through
    /// the matching On callback; the count handlers return nothing, so their callbacks answer
    /// GQST_STUB themselves.
    /// </summary>
    public delegate QueryState NotifyGotHandler(Notify data);
    public delegate QueryState NodeGotHandler(NodeInfo node, string toElement);
    public delegate void NodesGotHandler(List<NodeInfo> nodes, string toElement);
    public delegate void CountGotHandler(ObjId id, int count, string toElement);
    public delegate QueryState ItemGotHandler(ItemInfo item, string toElement);
    public delegate QueryState ReadedItemsHandler(ObjId id);
    public delegate QueryState DataPreviewGotHandler(ObjId id, DataInfo data, bool isNode, string toElement);
    public delegate QueryState StartedSearchHandler(Searcher searcher);
    public delegate QueryState ChangedIndexHandler(int indexLeft, ulong total, ulong indexed, string text, bool isFull);
    public delegate QueryState RealtimeIndexEndedHandler(IndexTask task);
    public delegate QueryState ParamsGotHandler(ParamList paramList);
    public delegate QueryState InjectionDataGotHandler(InjectionData injectionInfo);
    public delegate QueryState CreationScriptGotHandler(ObjId id, string script);
    public delegate QueryState SqlSearchResultGotHandler(SqlSearchRequest request, NodeInfo result);

    /// <summary>
    /// The publisher between the windows and the recovery engine: it owns the engine client and the state of the
    /// opened file, sends Notify to every container on its bus and answers their Requests.
    /// </summary>
    public partial class UGController
    {
        #region Nested types

        /// <summary>
        /// The engines the program can load; the lower-cased name is the product handle.
        /// </summary>
        public enum ProductsNames
        {
            /// <summary>
            /// Initialize tries these in this order: Pelnerix when UsePelnerixDlls is set, else Olr
            /// when UseOlrDlls is set, else DrSql with no test of its own.
            /// </summary>
            Pelnerix,
            Olr,
            DrSql
        }

        public enum PstEncodings
        {
            Ansi,
            Unicode
        }

        #endregion

        #region Fields

        /// <summary>
        /// Each container appears at most once, and the list is guarded by locking the list itself;
        /// Notify and Request walk a copy, so a container may join or leave while a broadcast is
        /// running.
        /// </summary>
        private readonly List<IContainer> _containers = new List<IContainer>();
        private readonly object _syncObj = new object();
        private string _dllName;
        private ImageList _imageList;
        private Init _init;
        /// <summary>
        /// Written through CurrentState so that every change is broadcast; the start value ST_NONE
        /// is one of the states in which the Open button can be enabled.
        /// </summary>
        private State _currentState = State.ST_NONE;
        private iInjector _esInjector;
        private iInjector _sqlInjector;
        private SqlInjectionController _sqlInjectionController;
        private readonly List<ConnectInfo> _connectedServers = new List<ConnectInfo>();
        private string _rootGuids;

        private NotifyGotHandler _notifyGot;
        private RealtimeIndexEndedHandler _realtimeIndexEnded;
        private ParamsGotHandler _paramsGot;
        private InjectionDataGotHandler _injectionDataGot;
        private CreationScriptGotHandler _creationScriptGot;

        #endregion

        public UGController()
        {
            // SqlController is created first and given this controller; the injector settings and
            // additional products are loaded next, and demo mode is Green only when ProductManager
            // reports a demo build.
            SqlController = new SqlSearchController(this);
            LoadInjectorSettings();
            CheckAdditionalProducts();
            DemoMode = ProductManager.IsDemo ? DemoModes.Green : DemoModes.None;
        }

        #region Events

        public event NotifyGotHandler NotifyGot
        {
            add { _notifyGot += value; }
            remove { _notifyGot -= value; }
        }

        public event RealtimeIndexEndedHandler RealtimeIndexEnded
        {
            add { _realtimeIndexEnded += value; }
            remove { _realtimeIndexEnded -= value; }
        }

        public event ParamsGotHandler ParamsGot
        {
            add { _paramsGot += value; }
            remove { _paramsGot -= value; }
        }

        public event InjectionDataGotHandler InjectionDataGot
        {
            add { _injectionDataGot += value; }
            remove { _injectionDataGot -= value; }
        }

        public event CreationScriptGotHandler CreationScriptGot
        {
            add { _creationScriptGot += value; }
            remove { _creationScriptGot -= value; }
        }

        /// <summary>
        /// Raised from the engine callbacks below; when one of these has no subscriber, its
        /// callback answers GQST_STUB, just as it does while StopActions is set.
        /// </summary>
        public event NodeGotHandler TreeRootGot;
        public event NodeGotHandler NodeGot;
        public event NodesGotHandler NodesGot;
        public event CountGotHandler SubCntGot;
        public event CountGotHandler ItemsCntGot;
        public event ItemGotHandler ItemGot;
        public event ItemGotHandler SearchItemGot;
        public event ReadedItemsHandler ReadedItems;
        public event DataPreviewGotHandler DataPreviewGot;
        public event StartedSearchHandler StartedSearch;
        public event ChangedIndexHandler ChangedIndex;
        public event SqlSearchResultGotHandler SqlSearchResultGot;
        public event EmptyDelegate RecoverFinished;

        /// <summary>
        /// Raised once the controller has its engine client and image list.
        /// </summary>
        public event EmptyDelegate Initted;

        #endregion

        #region State

        public UGClient Client { get; private set; }

        public Form MainForm { get; set; }

        public SqlSearchController SqlController { get; private set; }

        public bool Initialized { get; private set; }

        public string FileName { get; set; }
        public string LastOpenedFile { get; set; }
        public string PstPassword { get; set; }
        public string LastRequestedPasswordFileName { get; set; }
        public bool ReopenPasswordProtectionPstAfterClose { get; set; }
        public bool RemoveLogsAndReopenAfterClose { get; set; }
        public bool FileOpenedWithLogs { get; set; }
        public string LastLogsFolderName { get; set; }
        public bool ShowDeletedItems { get; set; }
        public TimeZones TimeZone { get; set; }
        public bool StopActions { get; set; }
        public bool StopSaving { get; set; }
        public bool CancelOpening { get; set; }
        public bool ConsoleRecoverer { get; set; }
        public bool DatabaseOpened { get; set; }
        public bool IsInjection { get; set; }
        public string ExchangeVersion { get; set; }
        public bool ReceivedLogsNotFountNotify { get; set; }
        public bool UseOpenCache { get; set; }
        public DemoModes DemoMode { get; set; }
        /// <summary>
        /// The start value comes from the boolean resource Options/EnablePstSearch, read when the
        /// controller is created; setting the property later changes only this instance.
        /// </summary>
        public bool EnablePstSearch { get; set; } = ProductManager.CheckBooleanResource("Options/EnablePstSearch");
        public bool StandardExportMode { get; set; }
        public ObjId CopyItemPreviewToClipboard { get; set; }
        public LiveServerMode LiveServerMode { get; private set; }
        public bool EsLogInited { get; private set; }
        public bool SqlLogInited { get; private set; }
        public List<string> OlrExtensionsList { get; private set; }
        public List<string> DrSqlExtensionsList { get; private set; }
        /// <summary>
        /// Cleared by every successful OpenFile, so entries found in an earlier file are dropped
        /// when the next one opens.
        /// </summary>
        public Dictionary<IdSubId, UGTreeNode> SqlSearchList { get; } = new Dictionary<IdSubId, UGTreeNode>();
        public Dictionary<ObjId, List<ObjId>> CreatedObjectsIdsList { get; } = new Dictionary<ObjId, List<ObjId>>();
        public int TotalMsgCount { get; set; }

        public static string PelnerixDllName { get; private set; }
        public static string OlrDllName { get; private set; }
        public static string DrSqlDllName { get; private set; }
        /// <summary>
        /// Static, so it is shared by every controller in the process; Initialize sets it after the
        /// new client exists.
        /// </summary>
        public static ProductsNames InitedDll { get; private set; }
        public static bool ShowPreview { get; set; } = true;

        /// <summary>
        /// The state of the file's operation; every change is told to the containers.
        /// </summary>
        public State CurrentState
        {
            get { return _currentState; }
            set
            {
                // The field is written before Notify, so a container that reads CurrentState
                // inside its handler sees the new value; setting the same value again still
                // broadcasts it.
                _currentState = value;
                Notify(UGCommand.CurrentStateChanged, value);
            }
        }

        #endregion

        #region Export state

        public readonly List<InjectionNodeStruct> InjectionNodes = new List<InjectionNodeStruct>();
        public readonly List<InjectionNodeStruct> WaitInjectionNodes = new List<InjectionNodeStruct>();
        public readonly List<DaDItemsStruct> DaDItems = new List<DaDItemsStruct>();
        public readonly List<UGTreeNode> RequestMailboxes = new List<UGTreeNode>();
        public readonly List<UGTreeNode> WaitGuidMailboxesList = new List<UGTreeNode>();
        public readonly List<StandardInjectionStruct> FoundMailboxes = new List<StandardInjectionStruct>();
        public readonly List<ObjId> FailedIdList = new List<ObjId>();
        public readonly List<ObjId> UnselectItemsList = new List<ObjId>();
        public readonly List<UGTreeNode> UnselectNodesList = new List<UGTreeNode>();
        public readonly List<string> ExceptionMessagesList = new List<string>();
        public int DaDItemCount;
        public int CreateItemErrors;
        public int CreateFolderErrors;
        public int CreatedItemsCount;
        public int CreatedFoldersCount;
        public int UnknownErrorCount;
        public int PerformedNodesInjectionCount;
        public bool CreateItemIsProcessing;
        public bool CreateFolderIsProcessing;
        public bool CancelInjectionFlag;
        public bool StandartInjectionFlag;
        public string StandartInjectionHost;
        public bool SelectedInjectionMode;
        public bool BadItemException;
        public bool BadDestinationException;
        public bool ExportToMailboxRootException;
        public bool MailboxMismatchAnswer;
        public bool UnselectSuccessfullyExportedItems;
        public ControlOwned InjectionControlOwned;

        #endregion

        #region Bus

        /// <summary>
        /// Puts a window or control on the bus and hands it the publisher.
        /// </summary>
        public void AddContainer(IContainer container)
        {
            lock (_containers)
            {
                // The Contains test keeps a container from being added twice, so a repeated call
                // does not make it receive each Notify twice.
                if (!_containers.Contains(container))
                {
                    _containers.Add(container);
                }
            }
            // SetPublisher is sent outside the lock and even when the container was already on the
            // bus, so a repeated call hands it the publisher again without holding up other
            // threads.
            container.Notification(UGCommand.SetPublisher, this, "");
        }

        public void RemoveContainer(IContainer container)
        {
            lock (_containers)
            {
                // Removing a container that is not on the bus does nothing; a broadcast already
                // walking its copy may still reach the removed container once.
                _containers.Remove(container);
            }
        }

        /// <summary>
        /// Sends the command to every container; each one decides by toElement whether it is meant.
        /// </summary>
        public void Notify(UGCommand command, object obj = null, string toElement = "")
        {
            // Walks a snapshot, so handlers run without the lock and may add or remove containers;
            // each container is called on the caller's thread, and an exception from one stops the
            // rest from being told.
            foreach (IContainer container in GetContainers())
            {
                container.Notification(command, obj, toElement);
            }
        }

        /// <summary>
        /// Asks the containers in turn; the first answer that is not null is the result.
        /// </summary>
        public object Request(UGCommand command, object obj = null, string toElement = "")
        {
            // Containers are asked in the order they joined, so when two can answer, the earlier
            // one wins; null means no container answered the command.
            foreach (IContainer container in GetContainers())
            {
                object result = container.Query(command, obj, toElement);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private IContainer[] GetContainers()
        {
            lock (_containers)
            {
                // ToArray under the lock gives a copy that no other thread changes while it is
                // walked.
                return _containers.ToArray();
            }
        }

        public void Log(LogType type, string text)
        {
            Logger.Log(type, text);
        }

        public void SetStatus(StatusMessagePriority priority, string text, int value = -1, int range = -1, bool saveToEs = false, ControlOwned controlOwned = ControlOwned.Main)
        {
            // The owner travels in the info's ControlOwned, not in toElement, so every container
            // receives the status and picks out its own.
            Notify(UGCommand.SetStatus, new UGStatusInfo(priority, value, range, text, saveToEs) { ControlOwned = controlOwned });
        }

        public void SetStatusEx(StatusMessagePriority priority, string text, int value, int range, int readSpeed, List<ReportRow> report, bool saveToEs, int controlOwned)
        {
            // controlOwned arrives as an int and is cast to ControlOwned; a number with no named
            // member is passed on unchanged, as an unnamed enum value.
            Notify(UGCommand.SetStatusEx, new UGStatusInfoEx(priority, text, value, range, readSpeed, report, saveToEs) { ControlOwned = (ControlOwned)controlOwned });
        }

        public void ShowMessageBox(string text)
        {
            // With no main form, or in console run mode, the text goes to standard output and no
            // dialog is shown.
            if (MainForm == null || UGStartup.RunMode == MainMode.Console)
            {
                Console.WriteLine(text);
                return;
            }
            MethodInvoker show = () => MessageBox.Show(MainForm, text, ProductManager.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // The dialog has to be shown on the form's thread; Invoke runs it there, and the
            // caller waits until the user closes the box.
            if (MainForm.InvokeRequired)
            {
                MainForm.Invoke(show);
            }
            else
            {
                show();
            }
        }

        #endregion

        #region Engine

        /// <summary>
        /// Loads the engines the licence and the product XML allow, and starts the client of the first one.
        /// </summary>
        public void Initialize()
        {
            // Example: with UsePelnerixDlls false and UseOlrDlls true, first is Olr and
            // ReInitClient receives olr.
            ProductsNames first = UsePelnerixDlls ? ProductsNames.Pelnerix : UseOlrDlls ? ProductsNames.Olr : ProductsNames.DrSql;
            ReInitClient(first.ToString().ToLower());
            // InitedDll and Initialized are set only after the client exists, and the two notices
            // go out after that, so containers that react to them can already use Client; Initted
            // is raised last of all.
            InitedDll = first;
            Initialized = true;
            Notify(UGCommand.ControllerInitialized);
            Notify(UGCommand.CurrentDllChanged);
            if (Initted != null)
            {
                Initted();
            }
        }

        /// <summary>
        /// Closes the current client and starts the client of the product's engine, with its icons.
        /// </summary>
        public void ReInitClient(string product)
        {
            // Any earlier client is closed first, so the old engine is shut down before the new
            // one is loaded.
            if (Client != null)
            {
                Client.Close();
            }
            // The engine DLL is looked up by product handle in the folder of the running assembly.
            _dllName = ProductManager.GetDllName(product, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            Log(LogType.Information, "[UGController]ReInitClient " + _dllName);
            Client = new UGClient(this, _dllName);
            // The icon list is rebuilt after the new client exists.
            GetIconList();
        }

        /// <summary>
        /// Opens the file with the engine its extension picks; false when no engine can open it.
        /// </summary>
        public bool OpenFile(OpenFileParams parameters)
        {
            // When no engine fits the file name, nothing is reset and the caller gets false.
            if (!InitNecessaryDlls(parameters.FileName))
            {
                return false;
            }
            // Per-file flags are reset before the open starts, so a stop request or a
            // logs-not-found notice from the previous file does not carry over.
            StopActions = false;
            StopSaving = false;
            DatabaseOpened = false;
            ReceivedLogsNotFountNotify = false;
            FileName = parameters.FileName;
            LastOpenedFile = parameters.FileName;
            ExchangeVersion = null;
            // A null or empty LogsPath means no logs; in that case LastLogsFolderName keeps the
            // previous folder instead of being cleared.
            FileOpenedWithLogs = !string.IsNullOrEmpty(parameters.LogsPath);
            if (FileOpenedWithLogs)
            {
                LastLogsFolderName = parameters.LogsPath;
            }
            // The caller's password, time zone and deleted-items setting are overwritten with the
            // controller's own values, so these always come from controller state.
            parameters.Password = PstPassword;
            parameters.TimeZone = TimeZone;
            parameters.ShowDeletedItemsMode = ShowDeletedItems;
            SqlSearchList.Clear();
            // The parsing state is broadcast before the request goes to the engine.
            CurrentState = State.ST_PARSING;
            Client.OpenFile(parameters);
            return true;
        }

        /// <summary>
        /// The engine's form for a file with nothing to recover: its text, the paid review link and OK.
        /// </summary>
        public UserForm ConstructNdrUserForm(NotifyCode code)
        {
            // Three controls, in order: the text label, the link label, and an OK button that is
            // the default and closes the form.
            var form = new UserForm { FormRole = 1 };
            form.Controls.Add(new Control { Type = ControlType.Label, Text = ProductManager.ReadResource("App/Strings/DialogForms/NoDataToRecoverText") });
            form.Controls.Add(new Control { Type = ControlType.Label, Text = ProductManager.ReadResource("App/Strings/DialogForms/NoDataToRecoverUrl") });
            form.Controls.Add(new Control { Type = ControlType.Button, Text = Resources.Dialogs.Ok, DefaultButton = true, CmdGui = GuiCommand.gui_CLOSE_FORM });
            return form;
        }

        /// <summary>
        /// The low-level pass: the file is read again without the engine's cache.
        /// </summary>
        public void RunLowLevel()
        {
            // Nothing is opened here directly: the cache is switched off and OpenFileByName is
            // broadcast, so whichever container handles that command starts the open, with no logs
            // path and with the network check on.
            UseOpenCache = false;
            Notify(UGCommand.OpenFileByName, new OpenFileParams { FileName = FileName, UseCache = false, CheckNetwork = true, LogsPath = string.Empty });
        }

        public void GetItemsCnt(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.Main)
        {
            // StopActions blocks only Main requests; a DrSqlSearch count still runs.
            if (StopActions && source == ObjectSourcesTypes.Main)
                return;
            if (source == ObjectSourcesTypes.Main)
            {
                Client.GetItemsCnt(obj);
            }
            else if (source == ObjectSourcesTypes.DrSqlSearch && ItemsCntGot != null)
            {
                // A SQL Server node shows its count beside its name: a table its rows, a schema or database its tables.
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        // The count is read on its own thread, so the caller is not held up; the
                        // result always goes to Destination, and ItemsCntGot is raised on that
                        // worker thread, so subscribers that touch controls must marshal to the UI
                        // thread.
                        ItemsCntGot(obj, SqlWrapper.GetItemsCnt(obj), ControlOwned.Destination.ToString());
                    }
                    catch (Exception ex)
                    {
                        // On failure the message and stack trace are logged, and no count is sent.
                        Log(LogType.FileError, "GetItemsCntSql Error: " + ex.Message + " " + ex.StackTrace);
                    }
                }) { Name = "GetItemsCntConnection" }.Start();
            }
        }

        /// <summary>
        /// The items of a live folder are not listed: a destination shows its folders only.
        /// </summary>
        public void GetItemsConnection(object obj)
        {
            // obj must be a ConnectionThreadParams, or the cast throws; the folder is reported as
            // read straight away, with no items fetched.
            var parameters = (ConnectionThreadParams)obj;
            if (ReadedItems != null)
            {
                ReadedItems(parameters.ObjId);
            }
        }

        public void GetDataItem(ObjId id, bool isNode = false)
        {
            // While StopActions is set, the request is dropped and no preview event follows.
            if (!StopActions)
            {
                Client.GetDataItem(id);
            }
        }

        public void StartSqlSearch(SqlSearchRequest request)
        {
            // The same rule as GetDataItem: while StopActions is set, the search is not started.
            if (!StopActions)
            {
                Client.StartSqlSearch(request);
            }
        }

        #endregion

        #region Engine callbacks

        public QueryState OnGotTreeRoot(NodeInfo node)
        {
            // The root always goes to Main, whatever GetControlOwned would say.
            if (StopActions || TreeRootGot == null)
                return QueryState.GQST_STUB;
            return TreeRootGot(node, ControlOwned.Main.ToString());
        }

        public QueryState OnGotNode(NodeInfo node)
        {
            if (StopActions || NodeGot == null)
                return QueryState.GQST_STUB;
            // A node goes to the control that owns its parent, so a child appears in the same tree
            // as the folder it was read under.
            return NodeGot(node, GetControlOwned(node.Description.Parent).ToString());
        }

        public QueryState OnGotSubCnt(ObjId id, int count)
        {
            if (!StopActions && SubCntGot != null)
            {
                // Counts are routed by the object's own id, unlike nodes and items, which are
                // routed by their parent.
                SubCntGot(id, count, GetControlOwned(id).ToString());
            }
            return QueryState.GQST_STUB;
        }

        public QueryState OnGotItemsCnt(ObjId id, int count)
        {
            if (!StopActions && ItemsCntGot != null)
            {
                ItemsCntGot(id, count, GetControlOwned(id).ToString());
            }
            return QueryState.GQST_STUB;
        }

        public QueryState OnGotItem(ItemInfo item)
        {
            if (StopActions || ItemGot == null)
                return QueryState.GQST_STUB;
            // An item is routed by its parent folder's owner.
            return ItemGot(item, GetControlOwned(item.Description.Parent).ToString());
        }

        public QueryState OnReadItems(ObjId id)
        {
            if (StopActions || ReadedItems == null)
                return QueryState.GQST_STUB;
            return ReadedItems(id);
        }

        public QueryState OnGotDataPreview(ObjId id, DataInfo data, bool isNode)
        {
            // Short-circuit order: while StopActions is set, CheckForCopyToClipboard is not called
            // at all; when it returns true, DataPreviewGot is not raised.
            if (StopActions || CheckForCopyToClipboard(id, data) || DataPreviewGot == null)
                return QueryState.GQST_STUB;
            // A node's preview goes to the node's own owner, and an item's preview goes to the
            // owner of its parent folder.
            return DataPreviewGot(id, data, isNode, GetControlOwned(isNode ? id : id.Parent).ToString());
        }

        public QueryState OnGotSearchItem(ItemInfo item)
        {
            if (StopActions || SearchItemGot == null)
                return QueryState.GQST_STUB;
            // Search hits are sent with an empty target rather than an owner name.
            return SearchItemGot(item, string.Empty);
        }

        public QueryState OnStartedSearch(Searcher searcher)
        {
            if (StopActions || StartedSearch == null)
                return QueryState.GQST_STUB;
            return StartedSearch(searcher);
        }

        public QueryState OnChangedIndex(int indexLeft, ulong total, ulong indexed, string text, bool isFull)
        {
            // Updated even while stopped. Example: 500 indexed of 500 total gives true and 499
            // gives false; a total of 0 always gives true, because indexed is unsigned.
            FileIndexCompleted = indexed >= total;
            if (StopActions || ChangedIndex == null)
                return QueryState.GQST_STUB;
            return ChangedIndex(indexLeft, total, indexed, text, isFull);
        }

        public QueryState OnGotSqlSearchResult(SqlSearchRequest request, NodeInfo result)
        {
            if (StopActions || SqlSearchResultGot == null)
                return QueryState.GQST_STUB;
            return SqlSearchResultGot(request, result);
        }

        public QueryState OnRecoverFinished()
        {
            // EndRecover runs whatever StopActions says, and before subscribers hear
            // RecoverFinished.
            EndRecover();
            if (RecoverFinished != null)
            {
                RecoverFinished();
            }
            return QueryState.GQST_STUB;
        }

        #endregion
    }
}
