/*
 * Finishes the work of an export run that writes tree items and folders into mailboxes.
 * OnGotItemXmlData receives each item's XML and routes it to one of several targets: a DaDItems
 * entry, a pending mailbox-info request, a mailbox waiting for its GUID, a standard-injection node
 * or a regular injection node. Each branch creates the folder or item and updates shared counters,
 * error flags and id lists. CollectNodesForStandardInjection and StartStandardInjectionThread
 * register one injection node per connected mailbox and then hand the work to background STA
 * threads. Every path that finishes work calls CheckInjectionEnd, which starts EndInjection once
 * nothing is pending; EndInjection reports the results and resets all the shared state to zero for
 * the next run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserForms;
using LordaRio.UI.UserControls;
using injector;
using injector.eswrapper;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    public partial class UGController
    {
        #region Methodes for export

        /// <summary>
        /// Takes a boxed bool because it is also started as a thread entry point. When cancel is
        /// true and an item or folder is still being created, it returns without reporting or
        /// resetting anything, so a later call has to finish the run.
        /// </summary>
        public void EndInjection(object objCancel)
        {
            try
            {
                // A null or non-bool argument throws here, and the catch at the bottom only logs
                // it, so none of the reset steps below run.
                var cancel = (bool)objCancel;
                if (cancel)
                {
                    if (CreateItemIsProcessing || CreateFolderIsProcessing)
                    {
                        return;
                    }
                }

                UnselectExportedItems();

                // Only root nodes and nodes flagged RequestSubLayerCountAfterInjection get their
                // subnode-count flag reset and a fresh subnode count requested. This lets the tree
                // show counts that include the newly created folders.
                foreach (InjectionNodeStruct node in InjectionNodes)
                {
                    if (node.RootNode || node.RequestSubLayerCountAfterInjection)
                    {
                        // If the created node has a parent, its own base_id, obj_id and
                        // ObjectSource are used. Otherwise the destination node's values are used
                        // instead.
                        if (node.CreatedNode.Parent != null)
                        {
                            Notify(UGCommand.ResetSubnodesCountGotFlag,
                                   node.CreatedNode.NodeInfo.Description.base_id,
                                   ControlOwned.Destination.ToString());
                            GetSubCnt(node.CreatedNode.NodeInfo.Description.obj_id, node.CreatedNode.NodeInfo.ObjectSource);
                        }
                        else
                        {
                            Notify(UGCommand.ResetSubnodesCountGotFlag,
                               node.DestinationNode.NodeInfo.Description.base_id,
                               ControlOwned.Destination.ToString());
                            GetSubCnt(node.DestinationNode.NodeInfo.Description.obj_id, node.DestinationNode.NodeInfo.ObjectSource);
                        }
                    }
                }

                // When nothing was created, a failure to save to the mailbox root shows its own
                // message box. A bad destination shows the general box only if the mailbox-root
                // box was not already shown, but it always adds the HTML notice. For example, with
                // both flags set the user sees one box and two notices.
                if (CreatedItemsCount == 0)
                {
                    if (ExportToMailboxRootException)
                    {
                        String text = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSelectedItemsToMailboxRoot");
                        ShowMessageBox(text);
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, text, ""), "");
                    }
                    if (BadDestinationException)
                    {
                        if (!ExportToMailboxRootException)
                        {
                            String text = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSelectedItems");
                            ShowMessageBox(text);
                        }
                        String htmlText = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSelectedItemsHtml");
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, htmlText, ""), "");
                    }
                }
                else
                {
                    // When at least one item was created, destination problems are only added as
                    // notifications and no message box interrupts the user.
                    if (BadDestinationException)
                    {
                        String text = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSomeItems");
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, text, ""), "");
                    }
                    if (ExportToMailboxRootException)
                    {
                        String text = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSomeItemsToMailboxRoot");
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, text, ""), "");
                    }
                }

                String mes;
                if (CreateFolderErrors > 0)
                {
                    mes = ProductManager.ReadResource("App/Strings/ESStrings/ExportFolderError");
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, mes, ""), "");
                }
                // A bad item always produces the generic export error. Unknown errors produce it
                // only when neither destination flag has already explained the failure. The extra
                // message box appears only if, in addition, no item at all was created.
                if (BadItemException ||
                    !BadDestinationException && !ExportToMailboxRootException && UnknownErrorCount > 0)
                {
                    mes = ProductManager.ReadResource("App/Strings/ESStrings/ExportErrorHtml");
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, mes, ""), "");
                    if (!BadDestinationException && !ExportToMailboxRootException && CreatedItemsCount == 0)
                    {
                        mes = ProductManager.ReadResource("App/Strings/ESStrings/ExportError");
                        ShowMessageBox(mes);
                    }
                }

                // A single notification built from Messages.InjectionFailedListMessage covers all
                // the ids gathered in FailedIdList during the run, instead of one notice per id.
                if (FailedIdList.Count > 0)
                {
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.NfFailedExportFoldersInfo, NotificationMessage.MessageTypes.M_ERROR, Messages.InjectionFailedListMessage, "", true, true), "");
                }

                String message = ProductManager.ReadResource("App/Strings/ESStrings/InjectionResultsMessageMask");
                // CreatedFoldersCount fills placeholder {0} and CreatedItemsCount fills {1}. For
                // example, 3 folders and 120 items fill the mask in that order.
                message = String.Format(message, CreatedFoldersCount, CreatedItemsCount);
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_INFO, message, ""), "");

                // The reset starts only after every message above has read the counters and flags.
                // From here on the next run starts its totals from zero.
                UnselectItemsList.Clear();
                UnselectNodesList.Clear();
                WaitInjectionNodes.Clear();
                InjectionNodes.Clear();
                DaDItems.Clear();

                CreateItemErrors = 0;
                CreateFolderErrors = 0;
                CreatedItemsCount = 0;
                CreatedFoldersCount = 0;
                UnknownErrorCount = 0;

                StandartInjectionFlag = false;
                BadItemException = false;
                BadDestinationException = false;
                ExportToMailboxRootException = false;
                MailboxMismatchAnswer = false;

                ExceptionMessagesList.Clear();
                StopTimer();

                SetStatus(StatusMessagePriority.MP_RECOVER, UGStatusBar.ReadyText, -1, -1, true, InjectionControlOwned);
                CurrentState = State.ST_NONE;

                Notify(UGCommand.CheckStateInform, null, "");

                // IsInjection is cleared and export mode is switched off last, after all lists,
                // counters and the state have been reset.
                IsInjection = false;
                Notify(UGCommand.EnableExportMode, false, "");
            }
            catch (Exception e)
            {
                Logger.Log(LogType.L_ERROR, "CancelInjection error: " + e.Message + "  " + e.StackTrace);
            }
        }

        /// <summary>
        /// The tree stores image indexes shifted by UGTree.ImageOffset, so subtracting it gives
        /// back the IconID. For example, ImageIndex 12 with an offset of 10 would give IconID value
        /// 2. Ids missing from IconListEs map to _NO_ICON.
        /// </summary>
        public static IconID GetInjectionIcon(UGTreeNode node)
        {
            var id = (IconID)(node.ImageIndex - UGTree.ImageOffset);
            if (UserControls.UGTreeControl.IconListEs.Contains(id))
            {
                return id;
            }
            return IconID._NO_ICON;
        }

        /// <summary>
        /// Called after every processed item and after node registration, and decides whether the
        /// run is over. The processing flags are read once at the start, so the cancel test below
        /// uses that snapshot.
        /// </summary>
        public void CheckInjectionEnd()
        {
            try
            {
                bool createItemIsProcessing = (CreateItemIsProcessing || CreateFolderIsProcessing);

                // The run is not over while mailboxes are still being registered, while nodes wait
                // in WaitInjectionNodes or while DaDItems entries remain. A requested cancel
                // overrides all three.
                if ((PerformedNodesInjectionCount != 0) || (WaitInjectionNodes.Count != 0) || (DaDItems.Count != 0))
                {
                    if (!CancelInjectionFlag)
                    {
                        return;
                    }
                }

                // endFlag stays true when InjectionNodes is empty, or when every node has
                // InjectionEnd set.
                bool endFlag = true;

                foreach (InjectionNodeStruct node in InjectionNodes)
                {
                    if (!node.InjectionEnd)
                    {
                        endFlag = false;
                        break;
                    }
                }

                // On cancel the run ends even if some nodes are unfinished, but not while a
                // creation is in progress. In that case this call does nothing, and a later call
                // made after the creation has finished ends the run.
                if (endFlag || (CancelInjectionFlag && !createItemIsProcessing))
                {
                    // EndInjection runs on a new STA thread and receives false, so its early
                    // return for creations in progress never applies on this path.
                    var thread = new Thread(EndInjection) { Name = "EndInjection" };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start(false);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.L_ERROR, "CheckInjectionEnd error: " + e.Message + "  " + e.StackTrace);
            }
        }

        /// <summary>
        /// Builds four report rows: folders created, messages created, errors (folder and item
        /// errors summed) and total messages.
        /// </summary>
        private void ConstructStatus(ControlOwned controlOwned)
        {
            var report = new List<ReportRow>();

            var row = new ReportRow
                          {
                              Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/Folders"),
                              Number = (uint)CreatedFoldersCount
                          };

            report.Add(row);

            row = new ReportRow
                      {
                          Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/Messages"),
                          Number = (uint)CreatedItemsCount
                      };
            report.Add(row);

            row = new ReportRow
                      {
                          Description = ProductManager.ReadResource("App/Strings/ESStrings/Errors"),
                          Number = (uint)(CreateFolderErrors + CreateItemErrors)
                      };
            report.Add(row);

            row = new ReportRow
                      {
                          Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/TotalMessages"),
                          Number = (uint)TotalMsgCount
                      };
            report.Add(row);

            // StandartInjectionFlag only chooses which of the two headings the status shows.
            String injectionString = StandartInjectionFlag
                                         ? ProductManager.ReadResource("App/Strings/ESStrings/ExportingIntoOriginalExchange")
                                         : ProductManager.ReadResource("App/Strings/ESStrings/ExportingIntoLiveExchange");

            // The progress value is created items plus failed items, measured against
            // DaDItemCount. For example, 40 created and 2 failed shows 42 of DaDItemCount.
            SetStatusEx(StatusMessagePriority.MP_RECOVER, injectionString, CreatedItemsCount + CreateItemErrors, DaDItemCount, 0, report, true, (int)controlOwned);
        }

        /// <summary>
        /// The text arrives as sibling elements with no single root, so it is wrapped in
        /// &lt;root&gt; to make it parse as one document. Each child element is expected to hold a
        /// MailboxID and a MailboxGUID.
        /// </summary>
        private void ParseMailboxesGuids(String xmlString)
        {
            if (String.IsNullOrEmpty(xmlString))
            {
                return;
            }

            // The raw fragment is kept in _rootGuids before parsing, so it is stored even if
            // parsing then fails.
            _rootGuids = xmlString;

            var document = new XmlDocument();
            document.LoadXml(String.Format("<root>{0}</root>", xmlString));

            XmlNode root = document.ChildNodes[0];
            // These two values are declared outside the loop. A child element that lacks one of
            // the subelements therefore reuses the value left by the previous child.
            ulong mailboxId = 0;
            String item = "";
            foreach (XmlNode node in root.ChildNodes)
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    switch (subNode.Name)
                    {
                        case "MailboxID":
                            // The id is read as hexadecimal, so "1A" gives 26. Text that is not
                            // hex throws FormatException. That exception leaves this method, and
                            // also OnGotItemXmlData, because the call there sits before its try
                            // block.
                            mailboxId = Convert.ToUInt64(subNode.InnerText, 16);
                            break;
                        case "MailboxGUID":
                            // The GUID is rewrapped as a one-item XML fragment. That fragment
                            // becomes the GuidXml of the matching waiting mailbox.
                            item = String.Format("<Item><MailboxGUID>{0}</MailboxGUID></Item>", subNode.InnerText);
                            break;
                    }
                }
                CheckWaitGuidMailboxes(mailboxId, item);
            }
        }

        /// <summary>
        /// Called once for each item whose data has arrived, and always returns QueryState.TRUE.
        /// Only the first file of the first view is used: it is decoded as UTF-8 and trailing NUL
        /// characters are trimmed.
        /// </summary>
        public QueryState OnGotItemXmlData(ObjId obj, AsyncClient.DataTypes.Full.DataInfo data)
        {
            string xmlText;
            if ((data.Views.Count > 0) && (data.Views[0].Files.Count > 0))
            {
                xmlText = Encoding.UTF8.GetString(data.Views[0].Files[0].Body).TrimEnd(new[] { '\0' });
            }
            else
            {
                // An item with no view or no file is skipped without being counted against any
                // node.
                return QueryState.TRUE;
            }

            // An object whose Id is 1 carries the mailboxes' GUID XML rather than an item, so it
            // is parsed and nothing is injected.
            if (obj.Id == 1)
            {
                ParseMailboxesGuids(xmlText);
                return QueryState.TRUE;
            }

            try
            {
                // если item принадлежит папке, которую нужно создавать, не запуская InjectionThread ( DaD ), то просто создаем ее и продолжаем
                bool itemInDaD = false;
                if (DaDItems.Count > 0)
                {
                    lock (DaDItems)
                    {
                        if (CancelInjectionFlag)
                        {
                            return QueryState.TRUE;
                        }

                        // An entry matches only when Id, RootId and SubId are all equal. The
                        // search stops at the first entry that contains the item.
                        for (int i = 0; i < DaDItems.Count; i++)
                        {
                            var dad = DaDItems[i];
                            foreach (ObjId tempId in dad.Items)
                            {
                                if (tempId.Id == obj.Id &&
                                    tempId.RootId == obj.RootId &&
                                    tempId.SubId == obj.SubId)
                                {
                                    itemInDaD = true;
                                    // The count goes up before creation is attempted, so a failed
                                    // item still counts toward the entry's Items.Count.
                                    dad.InjectItemCount++;
                                    if (CancelInjectionFlag)
                                    {
                                        return QueryState.TRUE;
                                    }

                                    // CreateItemIsProcessing stays true around the creation. While
                                    // it is set, a cancelled run cannot be ended by
                                    // CheckInjectionEnd or EndInjection.
                                    CreateItemIsProcessing = true;
                                    if (!CreateItemInFolder(dad.DaDNode, xmlText))
                                    {
                                        FailedIdList.Add(obj);
                                        CreateItemIsProcessing = false;
                                    }
                                    else
                                    {
                                        // Successful items are queued for unselection only when
                                        // that option is on and the entry is not flagged
                                        // DragAndDrop.
                                        if (UnselectSuccessfullyExportedItems && !dad.DragAndDrop)
                                        {
                                            UnselectItemsList.Add(obj);
                                        }
                                    }
                                    ConstructStatus(dad.ControlOwned);
                                    CreateItemIsProcessing = false;
                                    break;
                                }
                            }
                            if (itemInDaD)
                            {
                                // The updated entry is stored back into the list, so the removal
                                // check below reads the new InjectItemCount.
                                DaDItems[i] = dad;
                                break;
                            }
                        }
                    }
                    if (itemInDaD)
                    {
                        lock (DaDItems)
                        {
                            // The first entry whose InjectItemCount equals its Items.Count is
                            // removed. Once DaDItems is empty, CheckInjectionEnd can end the run.
                            for (int i = 0; i < DaDItems.Count; i++)
                            {
                                var dad = DaDItems[i];
                                if (dad.InjectItemCount == dad.Items.Count)
                                {
                                    DaDItems.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        CheckInjectionEnd();
                    }
                }

                if (!itemInDaD)
                {

                    // если item принадлежит папке, информация о которой была запрошена после закрытия диалога (mailboxes), то просто показываем ее и продолжаем
                    lock (RequestMailboxes)
                    {
                        for (int i = 0; i < RequestMailboxes.Count; i++)
                        {
                            if (RequestMailboxes[i].NodeInfo.Description.Id == obj.Id &&
                                RequestMailboxes[i].NodeInfo.Description.RootId == obj.RootId &&
                                RequestMailboxes[i].NodeInfo.Description.SubId == obj.SubId)
                            {
                                var xmlStruct = new MailboxXmlStruct
                                                   {
                                                       	Mailbox = RequestMailboxes[i],
                                                       	XmlText = xmlText
                                                   };
                                // Each request is answered once: it is removed before the notice
                                // is sent, and the item is not injected.
                                RequestMailboxes.RemoveAt(i);
                                Notify(UGCommand.AddMailboxInfo, xmlStruct, "");
                                return QueryState.TRUE;
                            }
                        }
                    }

                    lock (InjectionNodes)
                    {
                        if (CancelInjectionFlag)
                        {
                            return QueryState.TRUE;
                        }

                        CreateItemIsProcessing = true;

                        // Main is only a default. CheckStandardInjection overwrites it with the
                        // owning node's control when a node contains the item.
                        var standardInjectionControlOwned = ControlOwned.Main; 

                        // A true result means standard injection consumed the item, whether
                        // creation succeeded or failed. Status and the end check then follow, and
                        // the other paths are skipped.
                        if (CheckStandardInjection(obj, xmlText, ref standardInjectionControlOwned))
                        {
                            ConstructStatus(standardInjectionControlOwned);
                            CreateItemIsProcessing = false;
                            CheckInjectionEnd();
                            return QueryState.TRUE;
                        }
                        
                        CreateItemIsProcessing = false;

                        bool find = false;

                        // CheckWaitGuidMailboxes
                        if (CheckWaitGuidMailboxes(obj, xmlText))
                        {
                            // The item was a waiting mailbox's GUID data. It has been stored on
                            // that mailbox and is not injected.
                            return QueryState.TRUE;
                        }

                        // Regular injection matches the item's parent id against a node's source
                        // id. Nodes that already reached their total are skipped. For example, a
                        // node with total 3 and count 3 lets a fourth item with the same parent
                        // fall through to the not-found log.
                        for (int i = 0; i < InjectionNodes.Count; i++)
                        {
                            InjectionNodeStruct node = InjectionNodes[i];
                            if (node.SourceNode.NodeInfo.Description.obj_id.Id == obj.Parent.Id &&
                                node.SourceNode.NodeInfo.Description.obj_id.RootId == obj.Parent.RootId &&
                                node.SourceNode.NodeInfo.Description.obj_id.SubId == obj.Parent.SubId &&
                                node.InjectItemCount != node.TotalInjectItemsCount)
                            {
                                node.InjectItemCount++;
                                if (CancelInjectionFlag)
                                {
                                    return QueryState.TRUE;
                                }

                                CreateItemIsProcessing = true;

                                // For Main nodes that are not DragAndDrop, the item is recorded on
                                // the source node's InjectionItemsList. The Contains check keeps
                                // repeated deliveries of the same item from adding it twice.
                                if (node.ControlOwned == ControlOwned.Main && UnselectSuccessfullyExportedItems && !node.DragAndDrop)
                                {
                                    if (!node.SourceNode.NodeInfo.InjectionItemsList.Contains(obj))
                                        node.SourceNode.NodeInfo.InjectionItemsList.Add(obj);
                                }

                                if (!CreateItemInFolder(node.CreatedNode, xmlText))
                                {
                                    FailedIdList.Add(obj);
                                    CreateItemIsProcessing = false;
                                }
                                else
                                {
                                    if (UnselectSuccessfullyExportedItems && !node.DragAndDrop)
                                    {
                                        UnselectItemsList.Add(obj);
                                    }
                                }
                                ConstructStatus(node.ControlOwned);
                                CreateItemIsProcessing = false;
                                // When the last expected item arrives, an item count is requested
                                // for the created folder and the node is marked ended.
                                if (node.TotalInjectItemsCount == node.InjectItemCount)
                                {
                                    GetItemsCnt(node.CreatedNode.NodeInfo.Description.obj_id, node.CreatedNode.NodeInfo.ObjectSource);
                                    node.InjectionEnd = true;
                                }

                                // InjectionNodeStruct is a value copy, so the raised count and the
                                // end flag reach the list only through this write-back.
                                InjectionNodes[i] = node;

                                find = true;

                                // The end check runs after the write-back so that it sees this
                                // node's updated InjectionEnd.
                                CheckInjectionEnd();
                                break;
                            }
                        }
                        if (!find)
                        {
                            Logger.Log(LogType.L_ERROR, string.Format("OnGotItemXMLData ItemNotFind: ID={0:X}; ParentId={1:X}", obj.Id, obj.Parent.Id));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception marks every node ended so the run can still finish. The processing
                // flag is cleared first, so a cancelled run is not held back by it.
                CreateItemIsProcessing = false;

                for (int i = 0; i < InjectionNodes.Count; i++)
                {
                    // The struct copy is written back, so CheckInjectionEnd sees every node ended.
                    InjectionNodeStruct node = InjectionNodes[i];
                    node.InjectionEnd = true;
                    InjectionNodes[i] = node;
                }
                CheckInjectionEnd();

                Logger.Log(LogType.L_ERROR, "OnGotItemXMLData Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.TRUE;
        }

        /// <summary>
        /// Matches a waiting mailbox on all three ids, stores the XML in its GuidXml and removes it
        /// from the wait list. Returns false when no mailbox is waiting for this id.
        /// </summary>
        private bool CheckWaitGuidMailboxes(ObjId id, String xmlText)
        {
            lock (WaitGuidMailboxesList)
            {
                for (int i = 0; i < WaitGuidMailboxesList.Count; i++)
                {
                    var node = WaitGuidMailboxesList[i];
                    if (id.Id == node.NodeInfo.Description.obj_id.Id &&
                        id.SubId == node.NodeInfo.Description.obj_id.SubId &&
                        id.RootId == node.NodeInfo.Description.obj_id.RootId)
                    {
                        node.GuidXml = xmlText;

                        WaitGuidMailboxesList.RemoveAt(i);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used by ParseMailboxesGuids, which knows only the MailboxID, so only obj_id.Id is
        /// compared. Each call answers only the first waiting mailbox with that id.
        /// </summary>
        private bool CheckWaitGuidMailboxes(ulong id, String xmlText)
        {
            lock (WaitGuidMailboxesList)
            {
                for (int i = 0; i < WaitGuidMailboxesList.Count; i++)
                {
                    var node = WaitGuidMailboxesList[i];
                    if (id == node.NodeInfo.Description.obj_id.Id)
                    {
                        node.GuidXml = xmlText;
                        WaitGuidMailboxesList.RemoveAt(i);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only active when SelectedInjectionMode is set. The owning node is the first one whose
        /// source subtree contains the item. The method returns true once the item is handled,
        /// success or failure. It returns false when no node owns the item or the owning node has
        /// already ended.
        /// </summary>
        private bool CheckStandardInjection(ObjId obj, String xmlText, ref ControlOwned standardInjectionControlOwned)
        {
            if (!SelectedInjectionMode)
            {
                return false;
            }

            for (int i = 0; i < InjectionNodes.Count; i++)
            {
                InjectionNodeStruct node = InjectionNodes[i];
                UGTreeNode found = ItemInUGTreeNode(node.SourceNode, obj);
                if (found != null)
                {
                    // The owning control is passed back even when the method then returns false
                    // for an ended node.
                    standardInjectionControlOwned = node.ControlOwned;
                    if (node.InjectionEnd)
                    {
                        return false;
                    }
                    node.InjectItemCount++;

                    // For example, with TotalInjectItemsCount 5, the fifth item sets InjectionEnd.
                    // The item counts even if its creation below fails.
                    if (node.InjectItemCount == node.TotalInjectItemsCount)
                    {
                        node.InjectionEnd = true;
                    }
                    // The changed copy is written back at once, so the count and the end flag
                    // persist whichever way the item ends below.
                    InjectionNodes[i] = node;

                    // An item that is itself a tree folder is created as a folder under the node's
                    // StandardInjectionId, using its XML.
                    UGTreeNode dir = ItemIsNode(found, obj);
                    if (dir != null)
                    {
                        try
                        {
                            EsInjector.CreateFolderOriginal(node.StandardInjectionId, xmlText);
                        }
                        catch (EswCreateFolderException ex)
                        {
                            // A folder-creation exception counts only as a folder error. Any other
                            // exception also raises UnknownErrorCount and may produce a connection
                            // notice.
                            FailedIdList.Add(obj);
                            CreateFolderErrors++;
                            Logger.Log(LogType.L_ERROR,
                                       "CheckStandardInjection_1 Error: " + ex.Message + " " + ex.StackTrace);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            FailedIdList.Add(obj);
                            CreateFolderErrors++;
                            UnknownErrorCount++;

                            CheckWebException(ex);
                            Logger.Log(LogType.L_ERROR,
                                       "CheckStandardInjection_2 Error: " + ex.Message + " " + ex.StackTrace);
                            return true;
                        }
                        // After the folder is created, it is queued for unselection only if it has
                        // no items and no subnodes, and only outside DragAndDrop with the unselect
                        // option on.
                        if (!node.DragAndDrop && UnselectSuccessfullyExportedItems &&
                            dir.TotalItemsCount <= 0 && dir.TotalNodesCount <= 0)
                        {
                            UnselectNodesList.Add(dir);
                        }
                        return true;
                    }

                    if (node.ControlOwned == ControlOwned.Main && UnselectSuccessfullyExportedItems)
                    {
                        if (!node.SourceNode.NodeInfo.InjectionItemsList.Contains(obj))
                            node.SourceNode.NodeInfo.InjectionItemsList.Add(obj);
                    }
                    ItemInfo item;
                    try
                    {
                        item = EsInjector.CreateItemInFolder(node.StandardInjectionId, xmlText, false, true);
                    }
                    catch (EswBadItemException ex)
                    {
                        FailedIdList.Add(obj);
                        CreateItemErrors++;
                        BadItemException = true;

                        Logger.Log(LogType.L_ERROR,
                                   "CheckStandardInjection_3 Error: " + ex.Message + " " + ex.StackTrace);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        FailedIdList.Add(obj);
                        CreateItemErrors++;
                        UnknownErrorCount++;

                        CheckWebException(ex);
                        Logger.Log(LogType.L_ERROR,
                                   "CheckStandardInjection_4 Error: " + ex.Message + " " + ex.StackTrace);
                        return true;
                    }
                    // A null result with no exception counts as a failed item but sets none of the
                    // exception flags.
                    if (item != null)
                    {
                        if (UnselectSuccessfullyExportedItems)
                        {
                            UnselectItemsList.Add(obj);
                        }
                        CreatedItemsCount++;
                    }
                    else
                    {
                        CreateItemErrors++;
                        FailedIdList.Add(obj);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a WebException produces a notice. A ProtocolError means the server answered with an
        /// error status, so the server-response text is used with the exception message filled in.
        /// Any other status uses the connection-error text. The result says whether a WebException
        /// was seen.
        /// </summary>
        public bool CheckWebException(Exception ex)
        {
            var webEx = ex as WebException;
            if (webEx != null)
            {
                String mes = ProductManager.ReadResource("App/Strings/ESStrings/ConnectionError");
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    mes = ProductManager.ReadResource("App/Strings/ESStrings/ExchangeServerResponse");
                    mes = String.Format(mes, ex.Message);
                }

                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.NfFailedExportFoldersInfo, NotificationMessage.MessageTypes.M_ERROR, mes, "", false, false), "");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only top-level nodes whose state image is Checked or Indeterminate are exported. The
        /// mode flag is set before any node is started, so item callbacks already take the
        /// standard-injection path.
        /// </summary>
        public void CollectNodesForStandardInjection(TreeNodeCollection nodes, ControlOwned controlOwned)
        {
            try
            {
                ClearInjectionStatus(controlOwned);
                SelectedInjectionMode = true;
                // The run is not over while mailboxes are still to be registered: the first one's items may all be
                // created before the next one has its injection node.
                Interlocked.Increment(ref PerformedNodesInjectionCount);
                foreach (UGTreeNode node in nodes)
                {
                    if (node.StateImageIndex == (int)CheckState.Checked ||
                        node.StateImageIndex == (int)CheckState.Indeterminate)
                    {
                        // For Main, a node starts at once only when AllNodesGot reports its whole
                        // subtree loaded. Otherwise it waits in WaitInjectionNodes with only
                        // SourceNode set. Nodes from any other control always start at once.
                        if (AllNodesGot(node, true) || controlOwned != ControlOwned.Main)
                        {
                            StartStandardInjectionThread(node, controlOwned);
                        }
                        else
                        {
                            lock (WaitInjectionNodes)
                            {
                                var ins = new InjectionNodeStruct
                                              {
                                                  	SourceNode = node
                                              };
                                WaitInjectionNodes.Add(ins);
                            }
                        }
                    }
                }
                // Once registration is done, the counter is released and the end check runs. This
                // is where a run with nothing to export can finish.
                Interlocked.Decrement(ref PerformedNodesInjectionCount);
                CheckInjectionEnd();
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.L_ERROR, "CollectNodesForStandartInjection Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the injection node with zero counts, finds the node's mailbox among
        /// FoundMailboxes and connects to it. It then starts a worker thread. If any step fails, no
        /// node is registered.
        /// </summary>
        private void StartStandardInjectionThread(UGTreeNode node, ControlOwned controlOwned)
        {
            try
            {
                var ins = new InjectionNodeStruct
                              {
                                  ControlOwned = controlOwned,
                                  SourceNode = node,
                                  TotalInjectItemsCount = 0,
                                  InjectItemCount = 0
                              };

                StandardInjectionStruct found = FindMailbox(node.NodeInfo.Description.obj_id);
                // A mailbox that is missing, not found or without connection parameters is only
                // logged, and the user gets no notice.
                if (found == null || !found.Found || found.ConnectParameters == null)
                {
                    Logger.Log(LogType.L_ERROR, "Mailbox not found error: " + node.NodeInfo.Name);
                    return;
                }

                ConnectionNodes rootNodes;

                try
                {
                    // The stored parameters are changed in place so the connection goes to
                    // StandartInjectionHost. The first root node of that connection becomes the
                    // destination for all of this mailbox's folders and items.
                    found.ConnectParameters.domain = StandartInjectionHost;
                    rootNodes = EsInjector.Connect(found.ConnectParameters);
                    found.DestinationId = rootNodes.RootNodes[0].Description.obj_id;
                }
                catch
                {
                    // Any connection failure tells the user which mailbox failed and how many
                    // checked entries it held, then returns before the node is added.
                    String count = StandardInjectionForm.CalculateCheckedCount(found.Mailbox, true);
                    String mes = ProductManager.ReadResource("App/Strings/StandardInjectionForm/MailboxNotFound");
                    mes = String.Format(mes, found.Mailbox.NodeInfo.Name, count);
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.M_ERROR, mes, ""), "");
                    Logger.Log(LogType.L_ERROR, "Cannot connect to mailbox " + found.ConnectParameters.sourceName + "  " + StandartInjectionHost);
                    return;
                }

                ins.StandardInjectionId = found.DestinationId;

                // The node is added only after the destination id is known, so
                // CheckStandardInjection never sees a node without a StandardInjectionId.
                lock (InjectionNodes)
                {
                    InjectionNodes.Add(ins);
                }

                var sid = new StandardInjection
                              {
                                  	Ins = ins,
                                  	Node = node,
                                  	CheckEnd = true,
                              };

                // Non-Main controls go through the search variant, and Main uses the plain one.
                // Both get the same StandardInjection on their own STA thread.
                if (controlOwned != ControlOwned.Main)
                {
                    Thread thread = new Thread(StartSearchStandardInjection) { Name = "StartSearchStandardInjection" };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start(sid);
                }
                else
                {
                    Thread thread = new Thread(StartStandardInjection) { Name = "StartStandardInjection" };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start(sid);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.L_ERROR, "StartStandartInjectionThread error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A linear search that returns the first mailbox whose Id, SubId and RootId all match. It
        /// returns null when none match, which the caller treats like a mailbox that was not found.
        /// </summary>
        private StandardInjectionStruct FindMailbox(ObjId id)
        {
            foreach (StandardInjectionStruct mailbox in FoundMailboxes)
            {
                if (id.Id == mailbox.Mailbox.NodeInfo.Description.Id &&
                   id.SubId == mailbox.Mailbox.NodeInfo.Description.SubId &&
                   id.RootId == mailbox.Mailbox.NodeInfo.Description.RootId)
                {
                    return mailbox;
                }
            }
            return null;
        }

        #endregion
    }
}
