/*
 * Runs a console mode that opens one database file through a UGController and then, for the single
 * action switch given, lists folders or messages, reports folder details, exports items, extracts
 * attachments, runs a batched and timed export, or searches. CheckCmdParams and
 * CheckPelnerixParametrs turn the switches into fields, and StartRecover attaches the event
 * handlers, connects and blocks in a polling loop. Controller callbacks build a TreeNodeStruct
 * tree under NodeList, link the requested IDs in PelnerixItems to tree nodes and collect items.
 * They then test the active mode's completion rule, which sets PelnerixResult and
 * OperationComplete. Output goes to the console and to an optional file, and lines written before
 * that file is known are held in MessagesList.
 */
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LordaRio.UI;
using LordaRio.UI.Controls;
using WELVATOR;
using WELVATOR.UGControls;
using WELVATOR.UserControls;

namespace belrara
{
    /// <summary>
    /// Overrides CheckCmdParams and StartRecover. When the auto switch selects this mode the
    /// PELNERIX path runs, and otherwise both calls fall through to the base class.
    /// </summary>
    class ConsoleRecovererPelnerix : ConsoleRecoverer
    {
        #region Variables

        private const int RootId = 1;

        /// <summary>
        /// Target folder for the _E, _Ea and _Pm actions. RecoverPELNERIX refuses those actions
        /// when it is empty or does not exist.
        /// </summary>
        private string PelnerixOutDir;
        /// <summary>
        /// Set only when the output file switch names a file that already exists or was just
        /// created. While it is null, WriteFile keeps text in MessagesList.
        /// </summary>
        private string PelnerixOutFile;
        /// <summary>
        /// The one action switch chosen. ParametrIsSet turns a second action into BadArgsCount, and
        /// a parse with no action at all also gives BadArgsCount.
        /// </summary>
        private PelnerixParametrs PelnerixParameter;
        private bool ParametrIsSet;
        private UGController Controller;
        /// <summary>
        /// IDs requested through the items switch, plus the root when "1" is given. Entries are
        /// structs, so each change is made on a copy and written back by index, and the list itself
        /// serves as the lock for those updates.
        /// </summary>
        private List<ItemStruct> PelnerixItems = new List<ItemStruct>();
        /// <summary>
        /// After the first node callback this holds only the root. Every other node hangs below it
        /// in SubNodes, so lookups go through the recursive FindNode.
        /// </summary>
        private List<TreeNodeStruct> NodeList = new List<TreeNodeStruct>();
        private bool Recursive;
        /// <summary>
        /// The only exit condition of the polling loop in RecoverPELNERIX. Parsing errors, handlers
        /// and completion checks all set it.
        /// </summary>
        private bool OperationComplete;
        private System.Diagnostics.Stopwatch stopWatch;
        /// <summary>
        /// Serializes result printing in CheckEndOperation, so that two callbacks reaching
        /// completion together print the listing once.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// IDs to export in _Pm mode: emails confirmed by OnGotDataInfo and each item that ItemGot
        /// delivers for a requested folder. StartPmSaving copies leading runs of this list.
        /// </summary>
        private List<ObjId> PmItems = new List<ObjId>();
        /// <summary>
        /// 0 for light and 1 for full indexing, as mapped from the index mode switch, and passed to
        /// RestartIndex. It stays 0 when the switch is missing or its value is not recognised.
        /// </summary>
        private byte Indexing;
        private FindQuery _searchQuery = new FindQuery();
        /// <summary>
        /// Set by the IndexComplete notification. The _Pm export may start only after this, even if
        /// every folder's items have already arrived.
        /// </summary>
        private bool IndexComplete;
        /// <summary>
        /// ItemsCount is the total number of item exports the _Pm run performs. RemainingItemsCount
        /// starts equal to it and counts down batch by batch in StartPmSaving.
        /// </summary>
        private int ItemsCount;
        private int RemainingItemsCount;
        private QueryStruct SearchFields;
        /// <summary>
        /// Hits enumerated by OnStartedSearch and hit replies received by SearchItemGot. The search
        /// ends when both counts match after enumeration is over.
        /// </summary>
        private int SearchItemsFound;
        private int SearchItemsGot;
        private bool SeachComplite;
        /// <summary>
        /// Exit code returned by RecoverPELNERIX. Soft problems raise it to 1 while the run
        /// continues.
        /// </summary>
        private int PelnerixResult;
        /// <summary>
        /// Set when "1" appears in the items list. OnGetNode then adds the root folder as a
        /// requested entry.
        /// </summary>
        private bool AddRootItem;
        /// <summary>
        /// One-shot flags. Each keeps its warning from printing more than once per run.
        /// IncorrectItemMsg and CannotUseEmailMsg also silence the empty-list message in
        /// RecoverPELNERIX.
        /// </summary>
        private bool IncorrectItemMsg;
        private bool CannotUseEmailMsg;
        private bool InvalidSearchQueryParamMsg;
        private bool DateFromSet;
        private bool DateToSet;
        private bool ItemsNotFountMsg;
        /// <summary>
        /// Email IDs whose first data reply is still awaited. OnGotDataInfo treats a reply for an
        /// ID in this list as an existence check rather than as content.
        /// </summary>
        private List<ObjId> CheckEmailItemsStruct = new List<ObjId>();
        /// <summary>
        /// Makes the save start time print once, although StartPmSaving runs again for every batch.
        /// </summary>
        private bool FirstSaving = true;
        /// <summary>
        /// Cleared whenever a line of listing output is written. If it is still true once results
        /// are shown, "No results." is printed.
        /// </summary>
        private bool NoResults = true;
        /// <summary>
        /// Holds every line written before the output file is set. The output file switch replays
        /// it into the file once that file is usable.
        /// </summary>
        private List<string> MessagesList = new List<string>();

        #endregion

        public ConsoleRecovererPelnerix(string[] args) : base(args) { }

        /// <summary>
        /// Every handler is attached before ConnectConsoleRecoverer at the end, so notifications
        /// raised while the file opens reach this class.
        /// </summary>
        private void InitPelnerixController()
        {
            Controller.ConsoleRecoverer = true;
            Controller.TreeRootGot += OnGetNode;
            Controller.NodeGot += OnGetNode;
            Controller.SubCntGot += (id, count, toElement) => OnSubCntGot(id, count, toElement);
            Controller.ItemsCntGot += (id, count, toElement) => OnItemsCntGot(id, count, toElement);
            Controller.ItemGot += ItemGot;
            Controller.NotifyGot += OnGotNotify;
            Controller.RecoverFinished += () => OnRecoverFinished();
            Controller.DataPreviewGot += OnGotDataInfo;
            Controller.StartedSearch += OnStartedSearch;
            Controller.SearchItemGot += SearchItemGot;
            Controller.ChangedIndex += OnChangedIndex;
            Controller.UseOpenCache = true;

            // In _Pm mode the stopwatch starts before connecting, so the first WriteTime in the
            // Attached notification reports how long opening took.
            if (PelnerixParameter == PelnerixParametrs._Pm)
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/StartOpenEDBMsg", "Starting opening EDB: ") + DateTime.Now);
                stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
            }

            // Only the first entry of _FilePaths is opened.
            Controller.ConnectConsoleRecoverer(_FilePaths[0]);
            Controller.SetFilter(0);
        }

        private int RecoverPELNERIX()
        {
            // Search needs no IDs. Any other action with an empty list and no root request is
            // refused with code 3. The empty-list text is skipped when ParseItem has already
            // reported bad input.
            if (PelnerixItems.Count == 0 && PelnerixParameter != PelnerixParametrs._S && (!AddRootItem))
            {
                if (!IncorrectItemMsg && !CannotUseEmailMsg)
                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ItemListNotSetMsg", "Empty /items parameter."));
                OperationComplete = true;
                PelnerixResult = 3;
            }
            // The modes that write files need an existing output folder. The out-dir switch tried
            // to create it during parsing, so reaching this means the path was never given or
            // could not be made.
            if ((PelnerixParameter == PelnerixParametrs._E || PelnerixParameter == PelnerixParametrs._Ea || PelnerixParameter == PelnerixParametrs._Pm) && (String.IsNullOrEmpty(PelnerixOutDir) || !ZetaLongPaths.ZlpIOHelper.DirectoryExists(PelnerixOutDir)))
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SetOutputPathMsg", "Enter output path and try again."));
                OperationComplete = true;
                PelnerixResult = 3;
            }
            // All work happens in controller callbacks. This thread polls every 100 ms until one
            // of them sets OperationComplete, then returns PelnerixResult as the exit code: 0 means OK,
            // 1 partial, 2 the NDR case, 3 bad input.
            while (!OperationComplete)
            {
                System.Threading.Thread.Sleep(100);
            }
            return PelnerixResult;
        }

        /// <summary>
        /// Turns controller notifications into the next step of each mode. An exception is logged
        /// and dropped, and QueryState.Breaked is returned in every case.
        /// </summary>
        private QueryState OnGotNotify(Notify data)
        {
            try
            {
                // Attached runs first. Email IDs are validated before any mode starts, so that a
                // missing email is dropped from PelnerixItems by OnGotDataInfo.
                if (data.Code == AsyncClient.DataTypes.Enums.NotifyCode.Attached)
                {
                    // The saving switches keep the demo limit: its text is printed and nothing is exported.
                    if ((PelnerixParameter == PelnerixParametrs._E || PelnerixParameter == PelnerixParametrs._Ea || PelnerixParameter == PelnerixParametrs._Pm)
                        && Controller.CheckDemoLimitations())
                    {
                        Controller.StopActions = true;
                        PelnerixResult = 1;
                        OperationComplete = true;
                        return QueryState.Breaked;
                    }
                    CheckEmailItems();
                    if (PelnerixParameter == PelnerixParametrs._Pm)
                    {
                        // WriteTime stops the stopwatch started in InitPelnerixController. A new
                        // one then times indexing until IndexComplete.
                        WriteTime(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/OpenEDBTimeMsg", "EDB open time: "));
                        WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/StartIndexingMsg", "Starting indexing: ") + DateTime.Now);
                        Controller.m_client.RestartIndex(Indexing);
                        stopWatch = new System.Diagnostics.Stopwatch();
                        stopWatch.Start();
                    }
                    else if (PelnerixParameter == PelnerixParametrs._E)
                    {
                        // _E sends the whole requested list in a single Recover, copied under the
                        // list lock by GetItemsIdList. OnRecoverFinished then ends the run.
                        Recover recoverData = new Recover() { Fname = PelnerixOutDir, Items = GetItemsIdList() };
                        UGController.SetEncoding(ref recoverData, Controller);
                        Controller.m_client.Recover(recoverData);
                    }
                    else if (PelnerixParameter == PelnerixParametrs._S)
                    {
                        Controller.m_client.RestartIndex(Indexing);
                    }
                    else if (PelnerixParameter == PelnerixParametrs._Ea)
                    {
                        // Only emails are requested here. Items inside requested folders are
                        // requested one by one from ItemGot as the tree walk reaches them. Each
                        // email was already requested by CheckEmailItems, and OnGotDataInfo
                        // consumes that first reply as a check, so this second reply carries the
                        // attachments.
                        lock (PelnerixItems)
                        {
                            foreach (ItemStruct item in PelnerixItems)
                            {
                                if (item.Type == ItemType.Email)
                                    Controller.GetDataItem(item.Id);
                            }
                        }
                    }
                }
                // Search and timed export cannot proceed until indexing ends. IndexComplete also
                // gates CheckPmEndCollection.
                if (data.Code == AsyncClient.DataTypes.Enums.NotifyCode.IndexComplete)
                {
                    IndexComplete = true;
                    if (PelnerixParameter == PelnerixParametrs._Pm)
                    {
                        WriteTime(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/IndexingTimeMsg", "Indexing time: "));
                        CheckPmEndCollection();
                    }
                    else if (PelnerixParameter == PelnerixParametrs._S)
                    {
                        StartSearch();
                    }
                }
                if (data.Code == AsyncClient.DataTypes.Enums.NotifyCode.NdrReason)
                {
                    // Both Replace calls use verbatim strings, so they act on literal backslash-n
                    // sequences in the resource text, not on line breaks. A doubled pair becomes a
                    // space and a single one is dropped.
                    WriteText(UGStrings.NdrFormText.Replace(@"\n\n", " ").Replace(@"\n", ""));
                    WriteText(UGStrings.SiteUrl);
                    // Code 2 ends the run whatever mode is active.
                    PelnerixResult = 2;
                    OperationComplete = true;
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnGotNotify error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Stops the current stopwatch and prints its time as hours, minutes, seconds and
        /// hundredths. For example, 1 h 2 min 3 s 456 ms prints as 01:02:03.45, since 456 / 10 =
        /// 45. Whole days are not shown. The stopwatch must already exist, so the _Pm order of
        /// creating it and then calling this matters.
        /// </summary>
        private void WriteTime(string action)
        {
            stopWatch.Stop();

            TimeSpan ts = stopWatch.Elapsed;
            string time = string.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            WriteText(action + time);
        }

        /// <summary>
        /// Returns a new list holding only the IDs, built under the list lock, so the Recover
        /// request does not share PelnerixItems.
        /// </summary>
        private List<ObjId> GetItemsIdList()
        {
            lock (PelnerixItems)
            {
                List<ObjId> idList = new List<ObjId>();
                foreach (ItemStruct item in PelnerixItems)
                {
                    idList.Add(item.Id);
                }
                return idList;
            }
        }

        /// <summary>
        /// _E finishes with its single Recover. In _Pm each finished batch starts the next until
        /// RemainingItemsCount reaches 0 (see StartPmSaving for a trace), and then the save time is
        /// printed. Other modes do nothing here.
        /// </summary>
        private QueryState OnRecoverFinished()
        {
            try
            {
                if (PelnerixParameter == PelnerixParametrs._E)
                {
                    OperationComplete = true;
                }
                else if (PelnerixParameter == PelnerixParametrs._Pm)
                {
                    if (RemainingItemsCount == 0)
                    {
                        WriteTime(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SaveTimeConsoleMsg", "Save time: "));
                        OperationComplete = true;
                    }
                    else
                    {
                        StartPmSaving();
                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnRecoverFinished error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Handles both the root and the later node replies. The first node that arrives while
        /// NodeList is empty is taken as the root, and every later node is placed under its parent.
        /// </summary>
        private QueryState OnGetNode(NodeInfo node, string toElement)
        {
            try
            {
                if (NodeList.Count == 0)
                {
                    // The root was requested with "1". Its ID is known only now, so the entry is
                    // created here rather than in ParseItem.
                    if (AddRootItem)
                    {
                        ItemStruct item = new ItemStruct();
                        item.Id = node.Description.obj_id;
                        item.Type = ItemType.Folder;
                        PelnerixItems.Add(item);
                    }

                    TreeNodeStruct TreeNode = new TreeNodeStruct();
                    TreeNode.Node = new UGTreeNode(node.Name, node);
                    // The root is marked as counted with zero items, and only its subnode count is
                    // requested, never its items. In _Fd mode a requested root therefore shows 0
                    // items.
                    TreeNode.Node.ItemsCountGot = true;
                    TreeNode.Node.TotalItemsCount = 0;

                    NodeList.Add(TreeNode);
                    // Links any requested entry that matches this node, so completion checks can
                    // follow ItemStruct.Item into the tree.
                    CheckNodeIsItem(TreeNode);
                    Controller.GetSubCnt(node.Description.obj_id);                
                }
                else
                {
                    // A node whose parent is not in the tree yet is dropped without further
                    // requests.
                    TreeNodeStruct parentNode = FindNode(node.Description.obj_id.Parent, NodeList);
                    if (parentNode != null)
                    {
                        lock (parentNode.SubNodes)
                        {
                            // A node seen twice under the same parent is added only once. Each new
                            // node then gets both its subnode count and its item count requested,
                            // which drives the walk further down.
                            if (!ContainNode(parentNode.SubNodes, node.Description.obj_id))
                            {
                                TreeNodeStruct TreeNode = new TreeNodeStruct();
                                TreeNode.Node = new UGTreeNode(node.Name, node);
                                parentNode.SubNodes.Add(TreeNode);
                                CheckNodeIsItem(TreeNode);
                                Controller.GetSubCnt(node.Description.obj_id);
                                Controller.GetItemsCnt(node.Description.obj_id);
                            }  
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnGetNode error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Compares only Id, RootId and SubId of obj_id. Type and Parent are not part of the match.
        /// </summary>
        private bool ContainNode(List<TreeNodeStruct> Nodes, ObjId id)
        {
            foreach (var sNode in Nodes)
            {
                if (sNode.Node.node_info.Description.obj_id.Id == id.Id && sNode.Node.node_info.Description.obj_id.RootId == id.RootId && sNode.Node.node_info.Description.obj_id.SubId == id.SubId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Links every matching entry, not only the first, because an ID may appear more than once.
        /// Each match is a struct copy, so it must be stored back by index for the link to stick.
        /// Returns whether any entry matched.
        /// </summary>
        private bool CheckNodeIsItem(TreeNodeStruct node)
        {
            lock (PelnerixItems)
            {
                bool isItems = false;
                for (int i = 0; i < PelnerixItems.Count; i++)
                {
                    ItemStruct item = PelnerixItems[i];
                    if (item.Id.Id == node.Node.node_info.Description.Id && item.Id.SubId == node.Node.node_info.Description.SubId && item.Id.RootId == node.Node.node_info.Description.RootId)
                    {
                        item.Item = node;
                        PelnerixItems[i] = item;
                        isItems = true;
                    }
                }
                return isItems;
            }
        }

        /// <summary>
        /// True when the parent of the given ID is one of the requested entries, compared on Id,
        /// RootId and SubId.
        /// </summary>
        private bool ContainsId(ObjId id)
        {
            lock (PelnerixItems)
            {
                foreach (ItemStruct item in PelnerixItems)
                {
                    if (item.Id.Id == id.Parent.Id && item.Id.RootId == id.Parent.RootId && item.Id.SubId == id.Parent.SubId)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Receives item content. A reply may be the existence check for a requested email, or, in
        /// _Ea mode, content whose attachments are saved. In _Pm mode confirmed emails join
        /// PmItems. Each reply except a not-found removal ends with a completion check.
        /// </summary>
        private QueryState OnGotDataInfo(ObjId obj, DataInfo data, bool is_node, string toElement)
        {
            try
            {
                bool isCheck = true;
                lock (CheckEmailItemsStruct)
                {
                    // The first reply to a pending email ID is removed from the pending list and
                    // only tells whether the email exists. isCheck stays false, so this reply is
                    // never used for attachments.
                    if (CheckEmailItemsStruct.Contains(obj))
                    {
                        isCheck = false;
                        CheckEmailItemsStruct.Remove(obj);
                        // No views means the email does not exist. The entry is removed, the
                        // result becomes 1, and the handler returns at once without a completion
                        // check.
                        if (data.Views.Count == 0)
                        {
                            lock (PelnerixItems)
                            {
                                for (int i = 0; i < PelnerixItems.Count; i++)
                                {
                                    if (PelnerixItems[i].Id == obj)
                                    {
                                        if (!ItemsNotFountMsg)
                                            WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SomeItemNoteFoundMsg", "Item(s) not found."));
                                        ItemsNotFountMsg = true;
                                        PelnerixResult = 1;
                                        PelnerixItems.RemoveAt(i);
                                        return QueryState.Breaked;
                                    }
                                }
                            }
                        }
                        else if (PelnerixParameter == PelnerixParametrs._Pm)
                        {
                            PmItems.Add(obj);
                        }
                    }
                }

                // Reached for the second reply to an email and for every reply about an item that
                // ItemGot requested inside a folder.
                if (isCheck && PelnerixParameter == PelnerixParametrs._Ea)
                {
                    foreach (Data d in data.Views)
                    {
                        // Only message views carry files here. Each file is saved under a name
                        // made valid by Installation.GetValidateFileName inside PelnerixOutDir.
                        if (d.Type == AsyncClient.DataTypes.Enums.ViewMode._Message)
                        {
                            foreach (AsyncClient.DataTypes.Full.FileInfo file in d.Files)
                            {
                                string fileName = file.Name;
                                fileName = Installation.GetValidateFileName(fileName);
                                string outFileName = Path.Combine(PelnerixOutDir, fileName);
                                UGController.SaveAttachFile(file, outFileName, Controller);
                            }
                        }
                    }

                    // A reply that matches a requested email marks that entry complete. The match
                    // is on Id, RootId and SubId.
                    bool isEmail = false;
                    lock (PelnerixItems)
                    {
                        for (int i = 0; i < PelnerixItems.Count; i++)
                        {
                            ItemStruct item = PelnerixItems[i];
                            if (item.Type == ItemType.Email && item.Id.Id == obj.Id && item.Id.RootId == obj.RootId && item.Id.SubId == obj.SubId)
                            {
                                item.IsCompleted = true;
                                PelnerixItems[i] = item;
                                isEmail = true;
                                break;
                            }
                        }
                    }
                    // Otherwise the reply belongs to an item of some folder, and the parent's
                    // ItemsAttachExtract counts it. CheckParams in _Ea compares that count with
                    // TotalItemsCount, so a folder of 3 items is done after its third reply.
                    if (!isEmail)
                    {
                        TreeNodeStruct node = FindNode(obj.Parent, NodeList);
                        if (node != null)
                        {
                            node.ItemsAttachExtract++;
                        }
                    }
                }
                CheckEndOperation();
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnGotDataInfo error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// A positive count makes the walk go one layer deeper for every node, so the whole tree is
        /// loaded, not only the requested folders. Search mode never goes past the root.
        /// </summary>
        private QueryState OnSubCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                TreeNodeStruct node = FindNode(obj, NodeList);
                if (node != null)
                {
                    node.Node.SubnodesCountGot = true;
                    node.Node.TotalNodesCount = count;
                    if (count > 0 && PelnerixParameter != PelnerixParametrs._S)
                    {
                        node.Node.NodesAsked = true;
                        Controller.GetSubLayer(obj);
                    }
                    else
                    {
                        // At a node without children, or in search mode, the whole tree may now be
                        // known. Once it is, requested folders that were never linked are marked
                        // not found.
                        if (CheckAllNodesGot(NodeList))
                            CheckExistsItems();
                    }
                    CheckEndOperation();
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnSubCntGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// True only when every node at every depth has its subnode count and has received exactly
        /// that many child nodes. Each level's list is locked while it is scanned.
        /// </summary>
        private bool CheckAllNodesGot(List<TreeNodeStruct> nodeList)
        {
            lock (nodeList)
            {
                foreach (var item in nodeList)
                {
                    if (!item.Node.SubnodesCountGot || item.SubNodes.Count != item.Node.TotalNodesCount)
                        return false;
                    if (!CheckAllNodesGot(item.SubNodes))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Runs once the full tree is known. A folder entry still without a node was not in the
        /// file, so it is marked ItemNotFind and the result becomes 1. Emails are skipped because
        /// OnGotDataInfo checks them.
        /// </summary>
        private void CheckExistsItems()
        {
            lock (PelnerixItems)
            {
                bool notFound = false;
                for (int i = 0; i < PelnerixItems.Count; i++)
                {
                    ItemStruct item = PelnerixItems[i];
                    if (item.Type != ItemType.Email && item.Item == null)
                    {
                        item.ItemNotFind = true;
                        PelnerixItems[i] = item;
                        notFound = true;
                        if (!ItemsNotFountMsg)
                            WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SomeItemNoteFoundMsg", "Item(s) not found."));
                        ItemsNotFountMsg = true;
                        PelnerixResult = 1;
                    }
                }
                // The timed export may have got every item before the missing folders were known.
                if (notFound && PelnerixParameter == PelnerixParametrs._Pm)
                    CheckPmEndCollection();
            }
        }

        /// <summary>
        /// Stores the item count reported for a node and requests the items only where they are
        /// needed.
        /// </summary>
        private QueryState OnItemsCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                TreeNodeStruct node = FindNode(obj, NodeList);
                if (node != null)
                {
                    node.Node.ItemsCountGot = true;
                    node.Node.TotalItemsCount = count;
                    // Items are fetched only for a requested folder, or for a folder below one
                    // when Recursive is set outside _Pm (see ItemInList). Search mode never
                    // fetches items this way.
                    if (count > 0 && ItemInItemsList(obj)
                        && PelnerixParameter != PelnerixParametrs._S)
                    {
                        Controller.GetItems(obj);
                    }
                    CheckEndOperation();
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnItemsCntGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Each delivered item is stored under its parent node, which lets _Lm print it and lets
        /// the completion checks compare Items.Count with TotalItemsCount.
        /// </summary>
        private QueryState ItemGot(ItemInfo item, string toElement)
        {
            try
            {
                TreeNodeStruct parent = FindNode(item.Description.obj_id.Parent, NodeList);
                if (parent != null)
                {
                    parent.Items.Add(item);
                    if (PelnerixParameter == PelnerixParametrs._Ea)
                    {
                        Controller.GetDataItem(item.Description.obj_id);
                    }
                    if (PelnerixParameter == PelnerixParametrs._Pm)
                    {
                        PmItems.Add(item.Description.obj_id);
                        // Each new item may complete collection, so the check runs again here.
                        CheckPmEndCollection();
                    }
                }
                CheckEndOperation();
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] ItemGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Called from IndexComplete, from each ItemGot in _Pm and from CheckExistsItems. Saving
        /// starts only when indexing is done and every linked folder has all its items, whichever
        /// of the two happens last.
        /// </summary>
        private void CheckPmEndCollection()
        {
            lock (PelnerixItems)
            {
                bool isEndPm = true;
                foreach (ItemStruct item in PelnerixItems)
                {
                    // Collection is done when every requested folder is linked and has received
                    // all of its items. Email entries and folders not found never hold it back.
                    if (item.Item == null || item.Item.Items.Count != item.Item.Node.TotalItemsCount)
                    {
                        if (item.Type != ItemType.Email && !item.ItemNotFind)
                        {
                            isEndPm = false;
                            break;
                        }
                    }
                }
                if (isEndPm && IndexComplete)
                {
                    // The new stopwatch times saving. OnRecoverFinished prints it once the last
                    // batch ends.
                    stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();
                    StartPmSaving();
                }
            }
        }

        /// <summary>
        /// Decides the size of the next batch from RemainingItemsCount and the number of collected
        /// IDs. With ItemsCount 5 and 2 collected IDs: the first call saves 2 and leaves 3, the
        /// next saves 2 and leaves 1, the next saves 1 and leaves 0, and the following finish ends
        /// the run. That is 5 exports over the first IDs of the list.
        /// </summary>
        private void StartPmSaving()
        {
            // No collected IDs, or an items count of zero or below (including one that failed to
            // parse and stayed 0), ends the run with code 1.
            if (PmItems.Count == 0 || ItemsCount <= 0)
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/NoItemForSavingMsg", "No items for exporting."));
                PelnerixResult = 1;
                OperationComplete = true;
                return;
            }
            if (FirstSaving)
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/StartSavingMsg", "Starting saving: ") + DateTime.Now);
                FirstSaving = false;
            }
            // At least ItemsCount IDs were collected, so one batch of the first ItemsCount IDs
            // covers the whole run.
            if (PmItems.Count >= ItemsCount)
            {
                RemainingItemsCount = 0;
                StartPmSaving(ItemsCount);
            }
            else
            {
                if (RemainingItemsCount >= PmItems.Count)
                {
                    StartPmSaving(PmItems.Count);
                    RemainingItemsCount -= PmItems.Count;
                }
                else
                {
                    StartPmSaving(RemainingItemsCount);
                    RemainingItemsCount = 0;
                }
            }
        }

        /// <summary>
        /// Exports the first itemsCount IDs of PmItems into PelnerixOutDir. Every caller passes a
        /// count no larger than PmItems.Count, as Array.Copy requires.
        /// </summary>
        private void StartPmSaving(int itemsCount)
        {
            ObjId[] idList = new ObjId[itemsCount];
            Array.Copy(PmItems.ToArray(), idList, itemsCount);
            Recover recoverData = new Recover() { Fname = PelnerixOutDir, Items = new List<ObjId>(idList) };
            UGController.SetEncoding(ref recoverData, Controller);
            Controller.m_client.Recover(recoverData);
        }

        /// <summary>
        /// Depth-first search for the node whose base_id matches on Id, RootId and SubId. Each
        /// level's list is locked while scanned. Returns null when the ID is nowhere in the tree.
        /// </summary>
        private TreeNodeStruct FindNode(AsyncClient.DataTypes.Full.BaseId nodeId, List<TreeNodeStruct> nodes)
        {
            lock (nodes)
            {
                foreach (var node in nodes)
                {
                    if (node.Node.node_info.Description.base_id.Id == nodeId.Id && node.Node.node_info.Description.base_id.RootId == nodeId.RootId && node.Node.node_info.Description.base_id.SubId == nodeId.SubId)
                    {
                        return node;
                    }
                    else
                    {
                        TreeNodeStruct found = FindNode(nodeId, node.SubNodes);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds the text ID printed in listings, in the form
        /// id-root-sub-type-kind:parentid-parentroot-parentsub-parenttype, with every number in
        /// hexadecimal except kind, which is 1 for messages and 0 otherwise. For example, Id 26,
        /// RootId 2, SubId 0, Type 3 under parent 1-1-0-7 gives "1A-2-0-3-0:1-1-0-7". ParseItem
        /// reads this same form back.
        /// </summary>
        private string ConstructID(ObjId objId, bool message = false)
        {
            int type = 0;
            if (message)
                type = 1;

            return string.Format("{0:X}-{1:X}-{2:X}-{3:X}-{8}:{4:X}-{5:X}-{6:X}-{7:X}", objId.Id, objId.RootId, objId.SubId, objId.Type, objId.Parent.Id, objId.Parent.RootId, objId.Parent.SubId, objId.Parent.Type, type);
        }

        public override ConsoleResult CheckCmdParams(bool initConsole)
        {
            // PrepareParams takes the array by ref, so it works on a copy and _Arguments stays as
            // given.
            string[] args = new string[_Arguments.Length];
            Array.Copy(_Arguments, args, _Arguments.Length);

            int offset = 0;
            // offset returns the index of the first argument after the common parameters.
            ConsoleResult res = PrepareParams(ref args, initConsole, ref offset);
            if (res != ConsoleResult.OK)
            {
                return res;
            }

            // The PELNERIX switch set is used only when the auto switch comes first after the common
            // parameters and the current product is "pelnerix". Everything after it is joined back into
            // one string so ParsePelnerixParametrs can re-split it on "/".
            if (args.Length > offset && args[offset].StartsWith(_Auto) && Inst.CurrentProduct.ToLower() == "pelnerix")
            {
                string pelnerixArgs = "";
                for (int i = offset + 1; i < args.Length; i++)
                {
                    pelnerixArgs += args[i] + " ";
                }
                return CheckPelnerixParametrs(pelnerixArgs);
            }

            // Any other command line goes through the base ProcessParams path.
            return ProcessParams(ref args, ref offset);
        }

        /// <summary>
        /// Applies each switch in turn. It returns BadArgsCount for a second action switch or for
        /// none at all, BadParametr for an unknown switch or for any exception, and OK otherwise.
        /// Soft errors found while parsing only raise PelnerixResult.
        /// </summary>
        private ConsoleResult CheckPelnerixParametrs(string parametrs)
        {
            try
            {
                // The controller is created here, before the loop, because the encoding switch
                // writes to Controller.PSTEncoding while parsing. PelnerixRecoverer makes
                // StartRecover take this path.
                Controller = new UGController(Inst, License);
                PelnerixRecoverer = true;
                var pelnerixParametrs = ParsePelnerixParametrs(parametrs);
                // The item switches go last, so ParseItem knows the action whatever the order given.
                pelnerixParametrs = pelnerixParametrs.OrderBy(p => p.ToLower().StartsWith(_Items) && !p.ToLower().StartsWith(_ItemsCount)).ToArray();
                // OrderBy is stable, so switches other than the item lists keep their given order.
                if (pelnerixParametrs.Length == 0)
                    return ConsoleResult.BadArgsCount;
                for (int i = 0; i < pelnerixParametrs.Length; i++)
                {
                    // Each switch is lowercased and tested by prefix in this order, so a switch
                    // that starts like an earlier one is taken by that earlier test. The item
                    // switch explicitly excludes the items-count switch for this reason.
                    if (pelnerixParametrs[i].ToLower().StartsWith(_Lh))
                    {
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._Lh;
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_Lm))
                    {
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._Lm;
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_Fd))
                    {
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._Fd;
                    }
                    else if (pelnerixParametrs[i].ToLower() == _E)
                    {
                        // Unlike the other actions, _E is matched by equality, so a longer switch
                        // that only begins with it falls through to the later tests.
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._E;
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_Ea))
                    {
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._Ea;
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_Pm))
                    {
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._Pm;
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_S))
                    {
                        if (ParametrIsSet)
                            return ConsoleResult.BadArgsCount;
                        ParametrIsSet = true;
                        PelnerixParameter = PelnerixParametrs._S;
                        // This check runs when the search switch is met. It works only because
                        // ParsePelnerixParametrs already filled SearchFields before this loop began.
                        if (SearchFieldsIsNull())
                        {
                            string msg = Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalitQueryParametr", "{0} parameter is not provided or incorrect. The search will now start ignoring this parameter.");
                            msg = String.Format(msg, _Query);
                            WriteText(msg);
                        }
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_Items) && !pelnerixParametrs[i].ToLower().StartsWith(_ItemsCount))
                    {
                        // Drops the switch name and the one character after it, strips braces, and
                        // splits on commas, trimming spaces after each comma. "{A, B}" calls
                        // ParseItem with "A" and then with "B". An empty "{}" passes an empty
                        // string, which ParseItem rejects.
                        string idList = pelnerixParametrs[i].Substring(_Items.Length + 1);
                        idList = idList.TrimStart('{');
                        idList = idList.TrimEnd('}');
                        while (true)
                        {
                            int index = idList.IndexOf(",");
                            if (index == -1)
                            {
                                ParseItem(idList);
                                break;
                            }
                            else
                            {
                                ParseItem(idList.Substring(0, index));
                                idList = idList.Substring(index + 1).TrimStart(' ');
                            }
                        }
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_R))
                    {
                        // Makes listings, completion checks and item fetching descend into
                        // subfolders.
                        Recursive = true;
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_ItemsCount))
                    {
                        try
                        {
                            // A value that does not parse is only logged, so ItemsCount stays 0
                            // and a later _Pm save reports no items.
                            string itemsCount = pelnerixParametrs[i].Substring(_ItemsCount.Length + 1);
                            ItemsCount = Convert.ToInt32(itemsCount);
                            RemainingItemsCount = ItemsCount;
                        }
                        catch (Exception ex)
                        {
                            Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] _ItemsCount error. " + ex.StackTrace + "  " + ex.Message);
                        }
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_IndexMode))
                    {
                        try
                        {
                            // The value is compared case-insensitively with the PelnerixIndexing
                            // names. An unknown value is only logged and Indexing keeps its value.
                            string mode = pelnerixParametrs[i].Substring(_IndexMode.Length + 1);
                            if (mode.ToLower() == PelnerixIndexing.Light.ToString().ToLower())
                            {
                                Indexing = 0;
                            }
                            else if (mode.ToLower() == PelnerixIndexing.Full.ToString().ToLower())
                            {
                                Indexing = 1;
                            }
                            else
                            {
                                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] _IndexMode error.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] _IndexMode error. " + ex.StackTrace + "  " + ex.Message);
                        }
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_Query))
                    {
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_PstEncoding))
                    {
                        try
                        {
                            // Ansi maps to 1 and Unicode to 2. Any other value is logged and the
                            // encoding is left unchanged.
                            string encoding = pelnerixParametrs[i].Substring(_PstEncoding.Length + 1);
                            if (encoding.ToLower() == PelnerixEncoding.Ansi.ToString().ToLower())
                            {
                                Controller.PSTEncoding = 1;
                            }
                            else if (encoding.ToLower() == PelnerixEncoding.Unicode.ToString().ToLower())
                            {
                                Controller.PSTEncoding = 2;
                            }
                            else
                            {
                                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] _PstEncoding error.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] _PstEncoding error. " + ex.StackTrace + "  " + ex.Message);
                        }
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_OutDir))
                    {
                        // A bare switch with no value leaves PelnerixOutDir as it was. The existence
                        // check below then runs on that value.
                        if (pelnerixParametrs[i].Length > _OutDir.Length + 1)
                        {
                            PelnerixOutDir = pelnerixParametrs[i].Substring(_OutDir.Length + 1);
                        }
                        if (!ZetaLongPaths.ZlpIOHelper.DirectoryExists(PelnerixOutDir))
                        {
                            try
                            {
                                ZetaLongPaths.ZlpIOHelper.CreateDirectory(PelnerixOutDir);
                            }
                            catch (Exception ex)
                            {
                                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalitOutDirParametr", "Invalid value in the {0} parameter. The path to specified directory is incorrect or directory does not exist."));
                                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] CreateOutDir error. " + ex.StackTrace + "  " + ex.Message);
                                // A directory that cannot be created ends the run before it
                                // starts. RecoverPELNERIX returns 3 without waiting.
                                PelnerixResult = 3;
                                OperationComplete = true;
                            }
                        }
                    }
                    else if (pelnerixParametrs[i].ToLower().StartsWith(_OutputFile))
                    {
                        // A bare switch or an empty value leaves PelnerixOutFile unset, so output
                        // keeps going to the buffer only.
                        string outputFile = "";
                        if (pelnerixParametrs[i].Length > _OutputFile.Length + 1)
                        {
                            outputFile = pelnerixParametrs[i].Substring(_OutputFile.Length + 1);
                        }
                        if (!String.IsNullOrEmpty(outputFile))
                        {
                            if (!ZetaLongPaths.ZlpIOHelper.FileExists(outputFile))
                            {
                                try
                                {
                                    // Creates an empty file. PelnerixOutFile is set only if
                                    // creation succeeds, so a failure leaves output buffered and
                                    // logs the error.
                                    using (var fs = File.Create(outputFile))
                                    { PelnerixOutFile = outputFile; }

                                }
                                catch (Exception ex)
                                {
                                    Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] _OutputFile error. " + ex.StackTrace + "  " + ex.Message);
                                }
                            }
                            else
                                PelnerixOutFile = outputFile;
                            // Replays every line buffered so far into the file. From here on
                            // WriteFile appends directly.
                            foreach (var item in MessagesList)
                            {
                                WriteFile(item);
                            }
                        }
                    }
                    else
                    {
                        // The unrecognised switch is stored in Program.ErrorParametr and parsing
                        // stops at once.
                        Program.ErrorParametr = pelnerixParametrs[i];
                        return ConsoleResult.BadParametr;
                    }
                }
                if (!ParametrIsSet)
                    return ConsoleResult.BadArgsCount;
                return ConsoleResult.OK;
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] CheckPelnerixParametrs error. " + ex.StackTrace + "  " + ex.Message);
                return ConsoleResult.BadParametr;
            }
        }

        /// <summary>
        /// For the PELNERIX mode the handlers are attached and the file is connected, and then the
        /// call blocks until OperationComplete. Its return value is the exit code.
        /// </summary>
        public override int StartRecover()
        {
            if (PelnerixRecoverer)
            {
                InitPelnerixController();
                return RecoverPELNERIX();
            }
            else
                return base.StartRecover();
        }

        /// <summary>
        /// A class, so the same instance is shared by the tree and by ItemStruct.Item, and counts
        /// updated through the tree show up in the completion checks.
        /// </summary>
        private class TreeNodeStruct
        {
            public UGTreeNode Node;
            public List<ItemInfo> Items;
            public List<TreeNodeStruct> SubNodes;
            /// <summary>
            /// In _Ea mode, the number of this folder's items whose data reply has been handled.
            /// </summary>
            public int ItemsAttachExtract;

            public TreeNodeStruct()
            {
                SubNodes = new List<TreeNodeStruct>();
                Items = new List<AsyncClient.DataTypes.Full.ItemInfo>();
            }
        }

        /// <summary>
        /// One requested ID. Item is null until CheckNodeIsItem links a tree node. IsCompleted is
        /// set for an email once its attachments are handled, and ItemNotFind marks an ID found
        /// missing.
        /// </summary>
        private struct ItemStruct
        {
            public ObjId Id;
            public ItemType Type;
            public TreeNodeStruct Item;
            public bool IsCompleted;
            public bool ItemNotFind;
        }

        /// <summary>
        /// Search fields parsed from the query switch. HasAttach holds "1" or "0". The dates count
        /// only when DateFromSet or DateToSet is true.
        /// </summary>
        private struct QueryStruct
        {
            public string HasWords;
            public string NoWords;
            public string HasAttach;
            public string From;
            public string To;
            public string Subject;
            public DateTime DateFrom;
            public DateTime DateTo;
        }

        /// <summary>
        /// Used only to print a node's IconId by name in the _Fd listing. An IconId that is not
        /// listed prints as its number.
        /// </summary>
        private enum FolderType
        {
            Calendar = 2,
            Contact = 5,
            Database = 6,
            Folder = 7,
            Journal = 8,
            Mailbox = 9,
            StickyNote = 11,
            Task = 13
        }

        private enum PelnerixEncoding
        {
            Unicode,
            Ansi
        }
        private enum PelnerixIndexing
        {
            Light,
            Full
        }
        /// <summary>
        /// CheckPelnerixParametrs assigns only the action members (_Lh, _Lm, _Fd, _E, _Ea, _Pm, _S)
        /// to PelnerixParameter.
        /// </summary>
        private enum PelnerixParametrs
        {
            _Lh,
            _Lm,
            _Fd,
            _E,
            _Ea,
            _Pm,
            _S,
            _Items,
            _R,
            _ItemsCount,
            _IndexMode,
            _Query,
            _PstEncoding,
            _OutDir
        }

        /// <summary>
        /// Email comes from an ID whose kind field is 1 (see ParseItem), and Folder from any other
        /// kind.
        /// </summary>
        private enum ItemType
        {
            Folder,
            Email
        }

        /// <summary>
        /// True when no search field text was given and neither date was set. A field given as "*"
        /// counts as given here, although GetSearchFieldText later drops it.
        /// </summary>
        private bool SearchFieldsIsNull()
        {
            if (String.IsNullOrEmpty(SearchFields.HasWords) && String.IsNullOrEmpty(SearchFields.NoWords) && String.IsNullOrEmpty(SearchFields.HasAttach) && String.IsNullOrEmpty(SearchFields.From) && String.IsNullOrEmpty(SearchFields.To) && String.IsNullOrEmpty(SearchFields.Subject) && !DateFromSet && !DateToSet)
                return true;
            return false;
        }

        /// <summary>
        /// Splits the joined switch text into one string per switch. The first query switch is
        /// taken out whole first, so its value may hold spaces and slashes. For example, "/a x /b
        /// y" gives "/a x" and "/b y". Any text before the first "/" becomes its own entry and is
        /// later rejected as an unknown switch. At least one entry is always returned.
        /// </summary>
        private string[] ParsePelnerixParametrs(string parametrs)
        {
            bool isSearchFieldSet = false;
            List<string> list = new List<string>();
            parametrs = parametrs.TrimEnd(' ');
            parametrs = parametrs.TrimStart(' ');
            while (true)
            {
                int index = parametrs.IndexOf("/");
                if (index != -1 && parametrs.Substring(index).ToLower().StartsWith(_Query) && !isSearchFieldSet)
                {
                    // Skips the switch name and the two characters after it, the separator and the
                    // opening brace. The value runs up to the first "}". Without a closing brace
                    // the switch is left as it is.
                    string query = parametrs.Substring(index + _Query.Length + 2);
                    int closeIndex = query.IndexOf("}");
                    if (closeIndex != -1)
                    {
                        query = query.Substring(0, closeIndex);
                        ParseQueryParam(query);
                        isSearchFieldSet = true;
                        // Removes "={...}" and keeps only the switch name. The later loop in
                        // CheckPelnerixParametrs sees the bare switch and ignores it.
                        parametrs = parametrs.Substring(0, index + _Query.Length) + parametrs.Substring(index + _Query.Length + 3 + query.Length);
                    }
                }
                // A "/" at position 0 is the start of the current switch. The cut point is the
                // next "/" after it that starts an argument, so a value may hold paths of a
                // platform whose separator is "/".
                if (index == 0)
                {
                    index = parametrs.Substring(1).IndexOf(" /");
                    if (index != -1)
                        index += 2;
                }
                // No further switch start was found, so the rest of the text is the last entry.
                if (index == -1)
                {
                    list.Add(parametrs);
                    break;
                }
                // A value containing " /" is still cut there, because that pair is taken as the
                // start of the next switch.
                list.Add(parametrs.Substring(0, index).TrimStart(' ').TrimEnd(' '));
                parametrs = parametrs.Substring(index);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads "name=value" pairs separated by "|". Spaces and semicolons around each pair are
        /// trimmed and empty pairs are skipped. Names are matched without regard to case.
        /// "from=a|subject=b" sets From and Subject.
        /// </summary>
        private void ParseQueryParam(string str)
        {
            var strs = str.Split('|');
            string item;
            foreach (var s in strs)
            {
                item = s;
                item = item.Trim(' ');
                item = item.Trim(';');
                if (!String.IsNullOrEmpty(item))
                {
                    string[] p = item.Split(new char[] { '=' });
                    // Each pair must hold exactly one "=", so a value that itself contains "=" is
                    // rejected. Every rejection sets the result to 1 and parsing goes on with the
                    // next pair.
                    if (p.Length != 2)
                    {
                        if (!InvalidSearchQueryParamMsg)
                            WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                        InvalidSearchQueryParamMsg = true;
                        PelnerixResult = 1;
                        continue;
                    }
                    switch (p[0].ToLower())
                    {
                        case "has_words":
                            SearchFields.HasWords = p[1];
                            break;
                        case "no_words":
                            SearchFields.NoWords = p[1];
                            break;
                        case "has_attach":
                            // Only values that start with "true" or "false", in any case, are
                            // accepted, stored as "1" or "0".
                            if (p[1].ToLower().StartsWith("true"))
                            {
                                SearchFields.HasAttach = "1";
                            }
                            else if (p[1].ToLower().StartsWith("false"))
                            {
                                SearchFields.HasAttach = "0";
                            }
                            else
                            {
                                if (!InvalidSearchQueryParamMsg)
                                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                InvalidSearchQueryParamMsg = true;
                                PelnerixResult = 1;
                            }
                            break;
                        case "from":
                            SearchFields.From = p[1];
                            break;
                        case "to":
                            SearchFields.To = p[1];
                            break;
                        case "subject":
                            SearchFields.Subject = p[1];
                            break;
                        case "datefrom":
                            try
                            {
                                // Parsed with the current culture. A failure stores MinValue and
                                // leaves the date flag unset, so the date is treated as not given.
                                SearchFields.DateFrom = DateTime.Parse(p[1]);
                                DateFromSet = true;
                            }
                            catch
                            {
                                SearchFields.DateFrom = DateTime.MinValue;
                                if (!InvalidSearchQueryParamMsg)
                                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                InvalidSearchQueryParamMsg = true;
                                PelnerixResult = 1;
                            }
                            break;
                        case "dateto":
                            try
                            {
                                SearchFields.DateTo = DateTime.Parse(p[1]);
                                DateToSet = true;
                            }
                            catch
                            {
                                SearchFields.DateTo = DateTime.MinValue;
                                if (!InvalidSearchQueryParamMsg)
                                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                InvalidSearchQueryParamMsg = true;
                                PelnerixResult = 1;
                            }
                            break;
                        default:
                            if (!InvalidSearchQueryParamMsg)
                                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                            InvalidSearchQueryParamMsg = true;
                            PelnerixResult = 1;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts either an ID in the ConstructID form or the single number 1 for the root. The
        /// first ID part needs five dash-separated fields, the last being the kind, and the parent
        /// part needs four, all hexadecimal except the kind. Anything else throws into the catch
        /// below, which reports "Incorrect item ID." and sets the result to 1.
        /// </summary>
        private void ParseItem(string item)
        {
            try
            {
                int index = item.IndexOf(":");
                if (index > 0)
                {
                    ObjId id = new ObjId();
                    string[] idSplit = item.Substring(0, index).Split('-');
                    string[] parentIdSplit = item.Substring(index + 1).Split('-');
                    if (idSplit.Length < 5 || parentIdSplit.Length < 4)
                    {
                        throw new Exception();
                    }
                    id.Id = UInt64.Parse(idSplit[0], NumberStyles.HexNumber);
                    id.RootId = UInt64.Parse(idSplit[1], NumberStyles.HexNumber);
                    id.SubId = UInt64.Parse(idSplit[2], NumberStyles.HexNumber);
                    id.Type = UInt32.Parse(idSplit[3], NumberStyles.HexNumber);

                    id.Parent.Id = UInt64.Parse(parentIdSplit[0], NumberStyles.HexNumber);
                    id.Parent.RootId = UInt64.Parse(parentIdSplit[1], NumberStyles.HexNumber);
                    id.Parent.SubId = UInt64.Parse(parentIdSplit[2], NumberStyles.HexNumber);
                    id.Parent.Type = UInt32.Parse(parentIdSplit[3], NumberStyles.HexNumber);
                    ItemStruct Item = new ItemStruct();
                    Item.Id = id;
                    // The kind field is parsed as decimal. Only 1 marks an email, and every other
                    // value is treated as a folder.
                    int itemType = int.Parse(idSplit[4]);
                    if (itemType == 1)
                    {// id item is message
                        // The listing actions work on folders only. An email ID there is skipped
                        // with a one-time warning and result 1, which relies on the item switches
                        // being parsed after the action.
                        if (PelnerixParameter == PelnerixParametrs._Lm || PelnerixParameter == PelnerixParametrs._Fd || PelnerixParameter == PelnerixParametrs._Lh)
                        {
                            if (!CannotUseEmailMsg)
                                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/BadItemMsg", "Cannot use email IDs in this parameter."));
                            CannotUseEmailMsg = true;
                            PelnerixResult = 1;
                            return;
                        }
                        Item.Type = ItemType.Email;
                    }
                    else
                    {
                        Item.Type = ItemType.Folder;
                    }
                    // An entry equal to one already in the list is not added again.
                    if (!PelnerixItems.Contains(Item))
                    {
                        PelnerixItems.Add(Item);
                    }
                }
                else if (int.Parse(item) == 1)
                {
                    // The root is linked later in OnGetNode, because its ID is not known before
                    // the tree arrives.
                    AddRootItem = true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // Every bad entry prints the message again, but IncorrectItemMsg stops RecoverPELNERIX
                // from also printing the empty-list message.
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] Creating xml report error. " + item + "  " + ex.StackTrace + "  " + ex.Message);
                IncorrectItemMsg = true;
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ParseItemError", "Incorrect item ID."));
                PelnerixResult = 1;
            }
        }

        /// <summary>
        /// Applies the completion rule of the listing actions and of _Ea. The other actions finish
        /// elsewhere, and for them this always returns false.
        /// </summary>
        private bool CheckEndOperation()
        {
            try
            {
                if (PelnerixParameter == PelnerixParametrs._Lh || PelnerixParameter == PelnerixParametrs._Lm || PelnerixParameter == PelnerixParametrs._Fd)
                {
                    lock (PelnerixItems)
                    {
                        foreach (var item in PelnerixItems)
                        {
                            // A listing waits for every entry that is neither done nor missing to
                            // satisfy CheckParams. An entry with no node yet fails CheckParams, so
                            // it holds the listing back until CheckExistsItems marks it missing.
                            if (!item.IsCompleted && !item.ItemNotFind && !CheckParams(item.Item))
                            {
                                return false;
                            }
                        }
                        // The lock and the OperationComplete checks here and in DisplayResults let
                        // only the first caller print. A later caller finds OperationComplete set
                        // and prints nothing.
                        lock (lockObj)
                        {
                            foreach (var item in PelnerixItems)
                            {
                                if (!item.ItemNotFind)
                                {
                                    DisplayResults(item.Item);
                                }
                            }
                            if (NoResults && !OperationComplete)
                            {
                                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ItemsNotFound", "No results."));
                            }
                            OperationComplete = true;
                        }
                    }
                    return true;
                }
                // In _Ea, an email entry waits until its attachment reply has marked it complete,
                // and a folder entry waits until CheckParams is satisfied.
                if (PelnerixParameter == PelnerixParametrs._Ea)
                {
                    lock (PelnerixItems)
                    {
                        foreach (var item in PelnerixItems)
                        {
                            // Attachment export is done when every email is completed and every
                            // folder has all of its items processed or was not found.
                            if (!item.IsCompleted && !item.ItemNotFind
                                && (item.Type != ItemType.Folder || !CheckParams(item.Item)))
                            {
                                return false;
                            }
                        }
                        OperationComplete = true;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] CheckEndOperation error. " + ex.StackTrace + "  " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Tells whether one node has everything the active mode needs. _Lh needs all child nodes,
        /// _Lm all items, _Fd only the item count and _Ea a handled reply for every item. With
        /// Recursive set, every subnode must pass too. A null node always fails.
        /// </summary>
        private bool CheckParams(TreeNodeStruct item)
        {
            try
            {
                if (item == null)
                    return false;
                bool isEnd = false;
                if (PelnerixParameter == PelnerixParametrs._Lh)
                {
                    isEnd = (item.SubNodes.Count == item.Node.TotalNodesCount && item.Node.SubnodesCountGot);
                }
                else if (PelnerixParameter == PelnerixParametrs._Lm)
                {
                    isEnd = (item.Items.Count == item.Node.TotalItemsCount && item.Node.ItemsCountGot);
                }
                else if (PelnerixParameter == PelnerixParametrs._Fd)
                {
                    // _Fd returns as soon as the count is known and never descends, even with
                    // Recursive set.
                    if (item.Node.ItemsCountGot)
                        return true;
                }
                else if (PelnerixParameter == PelnerixParametrs._Ea)
                {
                    isEnd = (item.ItemsAttachExtract == item.Node.TotalItemsCount && item.Node.ItemsCountGot);
                }

                if (isEnd)
                {
                    if (!Recursive)
                        return true;
                    // For _Lm the item check says nothing about children, so the child list must
                    // be complete before the recursion below can be trusted.
                    if (PelnerixParameter == PelnerixParametrs._Lm)
                    {
                        if (item.SubNodes.Count != item.Node.TotalNodesCount || !item.Node.SubnodesCountGot)
                            return false;
                    }
                    lock (item.SubNodes)
                    {
                        foreach (var node in item.SubNodes)
                        {
                            if (!CheckParams(node))
                                return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] CheckParams error. " + ex.StackTrace + "  " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Prints one node's results for the active listing. _Lh prints a line per child node, with
        /// the child's ID, its name and the parent's ID separated by tabs. _Lm prints each stored
        /// item. _Fd prints the node's own line. _Lh and _Lm descend when Recursive is set. It does
        /// nothing once OperationComplete is set.
        /// </summary>
        private void DisplayResults(TreeNodeStruct item)
        {
            try
            {
                if (OperationComplete)
                    return;

                if (PelnerixParameter == PelnerixParametrs._Lh)
                {
                    lock (item.SubNodes)
                    {
                        foreach (var node in item.SubNodes)
                        {
                            NoResults = false;
                            WriteText(string.Format("{0}\t{1}\t{2}", ConstructID(node.Node.node_info.Description.obj_id), node.Node.node_info.Name, ConstructID(item.Node.node_info.Description.obj_id)));
                            if (Recursive)
                            {
                                DisplayResults(node);
                            }
                        }
                    }
                }
                else if (PelnerixParameter == PelnerixParametrs._Lm)
                {
                    foreach (var message in item.Items)
                    {
                        WriteMessage(message);
                    }

                    if (Recursive)
                    {
                        lock (item.SubNodes)
                        {
                            foreach (var node in item.SubNodes)
                            {
                                DisplayResults(node);
                            }
                        }
                    }
                }
                else if (PelnerixParameter == PelnerixParametrs._Fd)
                {
                    NoResults = false;
                    // Prints the ID, name, item count and IconId shown through FolderType,
                    // separated by tabs. A folder with no items still counts as a result.
                    string itemMsg = string.Format("{0}\t{1}\t{2}\t{3}", ConstructID(item.Node.node_info.Description.obj_id), item.Node.node_info.Name, item.Node.TotalItemsCount, (FolderType)item.Node.node_info.IconId);
                    WriteText(itemMsg);
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] DisplayResults error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Prints the message ID with kind 1, which ParseItem reads back as an email, followed by
        /// the text of Data[1] cast to SimpleField.
        /// </summary>
        private void WriteMessage(ItemInfo itemInfo)
        {
            NoResults = false;
            string itemMsg = string.Format("{0}\t{1}", ConstructID(itemInfo.Description.obj_id, true), ((SimpleField)itemInfo.Data[1]).Text);
            WriteText(itemMsg);
        }

        /// <summary>
        /// True when objId is a requested folder's own node, or a node below it as ItemInList
        /// allows. Entries not yet linked to a node never match.
        /// </summary>
        private bool ItemInItemsList(ObjId objId)
        {
            try
            {
                lock (PelnerixItems)
                {
                    foreach (var item in PelnerixItems)
                    {
                        if (item.Type == ItemType.Folder && ItemInList(item.Item, objId))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] ItemInItemsList error. " + ex.StackTrace + "  " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Matches the node itself on Id, RootId and SubId. It searches below that node only when
        /// Recursive is set and the action is not _Pm, so _Pm collects items only from the folders
        /// named directly.
        /// </summary>
        private bool ItemInList(TreeNodeStruct item, ObjId objId)
        {
            if (item == null)
                return false;
            if (item.Node.node_info.Description.Id == objId.Id && item.Node.node_info.Description.RootId == objId.RootId && item.Node.node_info.Description.SubId == objId.SubId)
            {
                return true;
            }
            
            if (Recursive && PelnerixParameter != PelnerixParametrs._Pm)
            {
                lock (item.SubNodes)
                {
                    foreach (var node in item.SubNodes)
                    {
                        if (ItemInList(node, objId))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Marks each requested email as pending and asks for its data. OnGotDataInfo later removes
        /// an email whose reply has no views.
        /// </summary>
        private void CheckEmailItems()
        {
            lock (PelnerixItems)
            {
                foreach (ItemStruct item in PelnerixItems)
                {
                    if (item.Type == ItemType.Email)
                    {
                        lock (CheckEmailItemsStruct)
                        {
                            CheckEmailItemsStruct.Add(item.Id);
                        }
                        Controller.GetDataItem(item.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _searchQuery.FindFields from SearchFields and then starts the search.
        /// OnStartedSearch later hands that query to the searcher.
        /// </summary>
        private void StartSearch()
        {
            _searchQuery.FindFields.Clear();
            AddSearchField(ref _searchQuery.FindFields, SearchField.HasWords);
            AddSearchField(ref _searchQuery.FindFields, SearchField.DoesntHaveWords);
            AddSearchField(ref _searchQuery.FindFields, SearchField.From);
            AddSearchField(ref _searchQuery.FindFields, SearchField.To);
            AddSearchField(ref _searchQuery.FindFields, SearchField.Subject);
            AddSearchField(ref _searchQuery.FindFields, SearchField.HasAttach);
            bool isDateOk = true;
            int dateItems = 0;
            // dateItems counts the dates not given. If only one of the two dates is given, the
            // range is dropped with a warning, and so is a range that ends before it starts. Both
            // dates must be set for either to be used.
            if (!DateToSet) dateItems++;
            if (!DateFromSet) dateItems++;
            if (dateItems == 1)
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidDateFormatConsoleMsg", "Invalid date range submitted. Parameter will be ignored."));
                PelnerixResult = 1;
                isDateOk = false;
            }
            else if (dateItems == 0 && (SearchFields.DateTo < SearchFields.DateFrom))
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidDateRangeConsoleMsg", "The date range provided is not valid. Parameter will be ignored."));
                PelnerixResult = 1;
                isDateOk = false;
            }
            // A date pair that is valid adds both ends. GetSearchFieldText also returns empty for
            // a date whose partner is MinValue.
            if (isDateOk)
            {
                AddSearchDateField(ref _searchQuery.FindFields, SearchField.DateFrom);
                AddSearchDateField(ref _searchQuery.FindFields, SearchField.DateTo);
            }
            Controller.m_client.StartSearch();
        }

        /// <summary>
        /// Adds a field only when the search control knows its name and the query text is not
        /// empty. It returns Error, NotAdded or Added accordingly.
        /// </summary>
        private AsfResult AddSearchField(ref List<FindField> fieldList, SearchField field)
        {
            string fieldName = UGSearchControl.GetSearchFieldName(field);
            string queryText = GetSearchFieldText(field);
            if (!String.IsNullOrEmpty(fieldName))
            {
                if (!String.IsNullOrEmpty(queryText))
                {
                    FindField findField = new FindField();
                    findField.FieldName = fieldName;
                    findField.FindString = queryText;
                    fieldList.Add(findField);

                    return AsfResult.Added;
                }

                return AsfResult.NotAdded;
            }

            return AsfResult.Error;
        }

        /// <summary>
        /// Returns the text to search for, or empty when the field should be skipped. "*" or null
        /// counts as not given. A date is written as dd.MM.yyyy only when it was set and the other
        /// date is not MinValue.
        /// </summary>
        private string GetSearchFieldText(SearchField field)
        {
            switch (field)
            {
                case SearchField.HasWords:
                    if (SearchFields.HasWords == null || SearchFields.HasWords == "*")
                        return string.Empty;
                    return SearchFields.HasWords;

                case SearchField.DoesntHaveWords:
                    if (SearchFields.NoWords == null || SearchFields.NoWords == "*")
                        return string.Empty;
                    return SearchFields.NoWords;

                case SearchField.From:
                    if (SearchFields.From == null || SearchFields.From == "*")
                        return string.Empty;
                    return SearchFields.From;

                case SearchField.To:
                    if (SearchFields.To == null || SearchFields.To == "*")
                        return string.Empty;
                    return SearchFields.To;

                case SearchField.Subject:
                    if (SearchFields.Subject == null || SearchFields.Subject == "*")
                        return string.Empty;
                    return SearchFields.Subject;

                case SearchField.DateFrom:
                    if (!DateFromSet)
                        return string.Empty;
                    if (SearchFields.DateTo != DateTime.MinValue)
                        return SearchFields.DateFrom.ToString("dd.MM.yyyy");
                    else return string.Empty;

                case SearchField.DateTo:
                    if (!DateToSet)
                        return string.Empty;
                    if (SearchFields.DateFrom != DateTime.MinValue)
                        return SearchFields.DateTo.ToString("dd.MM.yyyy");
                    else return string.Empty;
                case SearchField.HasAttach:

                    if (SearchFields.HasAttach == null)
                        return string.Empty;
                    return SearchFields.HasAttach;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Turns the dd.MM.yyyy text back into a date and stores it as the four-digit year,
        /// two-digit month and two-digit day with no separators. For example, day 5 of month 3 of
        /// year 2000 becomes "20000305". Text that does not parse is not added.
        /// </summary>
        private AsfResult AddSearchDateField(ref List<FindField> fieldList, SearchField field)
        {
            string fieldName = UGSearchControl.GetSearchFieldName(field);
            string queryText = GetSearchFieldText(field);

            if (String.IsNullOrEmpty(fieldName))
            {
                return AsfResult.Error;
            }
            if (String.IsNullOrEmpty(queryText))
            {
                return AsfResult.NotAdded;
            }

            DateTime queryTextDt;

            if (DateTime.TryParseExact(queryText, "dd.MM.yyyy",
                new DateTimeFormatInfo(), DateTimeStyles.None, out queryTextDt))
            {
                FindField findField = new FindField() { FieldName = fieldName, FindString = queryTextDt.Year.ToString("0000") + queryTextDt.Month.ToString("00") + queryTextDt.Day.ToString("00") };
                fieldList.Add(findField);
                return AsfResult.Added;
            }

            return AsfResult.NotAdded;
        }

        /// <summary>
        /// Runs the prepared query and requests every hit. When there are no hits, "No results." is
        /// printed and the run ends with code 1. With 3 hits, SearchItemsFound reaches 3 and the
        /// run ends at the third SearchItemGot, or here if all 3 replies arrived during the loop.
        /// </summary>
        private QueryState OnStartedSearch(Searcher searcher)
        {
            try
            {
                _searchQuery.DateOrder = false;
                searcher.DoSearch(_searchQuery);
                ObjectInfo info = null;
                // Each hit is requested separately. The run ends in SearchItemGot when every
                // request has been answered, or here if there were no hits or all were answered
                // during the loop.
                while (searcher.GetNextSearchValue(ref info))
                {
                    SearchItemsFound++;
                    Controller.m_client.GetSearchItem(info);
                }
                SeachComplite = true;
                if (SearchItemsFound == 0)
                {
                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ItemsNotFound", "No results."));
                    PelnerixResult = 1;
                    OperationComplete = true;
                }
                else if (SearchItemsGot == SearchItemsFound)
                    OperationComplete = true;
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnStartedSearch error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Counts and prints each hit. It can end the run only after OnStartedSearch has finished
        /// enumerating, since SearchItemsFound is final only then.
        /// </summary>
        private QueryState SearchItemGot(ItemInfo item, string toElement)
        {
            try
            {
                SearchItemsGot++;
                WriteMessage(item);
                if (SeachComplite && SearchItemsFound == SearchItemsGot)
                {
                    OperationComplete = true;
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] OnStartedSearch error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Breaked;
        }

        /// <summary>
        /// Indexing progress is accepted and not shown.
        /// </summary>
        private QueryState OnChangedIndex(int indexLeft, ulong total, ulong indexed, string text, bool isFull)
        {
            return QueryState.Breaked;
        }

        /// <summary>
        /// Every line goes to the console and through WriteFile.
        /// </summary>
        private void WriteText(string text)
        {
            Console.WriteLine(text);
            WriteFile(text);
        }

        /// <summary>
        /// Appends to the output file when one is set, and otherwise keeps the line for the replay
        /// in CheckPelnerixParametrs. A write error is only logged.
        /// </summary>
        private void WriteFile(string text)
        {
            try
            {
                if (!String.IsNullOrEmpty(PelnerixOutFile))
                {
                    System.IO.File.AppendAllText(PelnerixOutFile, text + "\n");
                }
                else
                    MessagesList.Add(text);
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererPelnerix] WriteFile error. " + ex.StackTrace + "  " + ex.Message);
            }
        }
    }
}
