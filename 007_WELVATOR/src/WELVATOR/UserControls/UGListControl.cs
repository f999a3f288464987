/*
 * Shows the items of one tree node as a checkbox list, with a "no items" panel and a "getting
 * items" panel filling the same area; z-order and visibility decide which of the three is seen.
 * Commands come in through Notification and Query and are filtered by the ControlOwned name, while
 * items arrive through OnGetItem, which runs each step on the UI thread with a blocking Invoke.
 * _itemCounter and _needShowList are shared between OnGetItem and the clear commands; they decide
 * when the list replaces the placeholder panels. Check changes go out to the publisher, and to the
 * search HTML view when asked, while node check changes come back in as NodeCheckChanged.
 * ModifyTreeBox recomputes a tree node's check box from its items and its children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using WELVATOR.UGControls;
using WELVATOR.ServiceClasses;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using UGController = LordaRio.UI.UGController;
using UGStartup = LordaRio.ServiceClasses.UGStartup;

namespace WELVATOR.UserControls
{
    public class UGListControl : UGContainer
    {
        /// <summary>
        /// Owns the sort ImageList created in InitializeComponent and is disposed with the control
        /// in Dispose.
        /// </summary>
        private IContainer components;
        public UGList ItemList;
        private ImageList UGListSortIm;
        private Label lNoItemsForPreview;
        private Panel pNoItems;
        private Panel pGettingItems;
        private Label lGettingNodeItems;
        /// <summary>
        /// Set and cleared by the list's GotFocus and LostFocus handlers; Query returns it for
        /// GetItemListFocus.
        /// </summary>
        private bool focused;
        /// <summary>
        /// Counts the items OnGetItem has received since the last ClearCtrl, ClearList or
        /// SetListCurNode; it is only changed inside an Invoke, so only on the UI thread.
        /// </summary>
        private int _itemCounter;
        /// <summary>
        /// Gates dragging rows out in ItemList_ItemDrag. ItemList_DragEnter also reads it, and
        /// offers a Move effect only when it is false.
        /// </summary>
        public bool CanDrag = true;
        /// <summary>
        /// True until the 100-item threshold has shown the list once for the current node; reset
        /// together with _itemCounter.
        /// </summary>
        private bool _needShowList = true;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All three children are docked Fill over the same rectangle. pGettingItems is added
        /// first, so in WinForms z-order it starts in front of ItemList and pNoItems.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UGListControl));
            UGListSortIm = new ImageList(components);
            ItemList = new UGList();
            lNoItemsForPreview = new Label();
            pNoItems = new Panel();
            pGettingItems = new Panel();
            lGettingNodeItems = new Label();
            pNoItems.SuspendLayout();
            pGettingItems.SuspendLayout();
            SuspendLayout();
            // 
            // UGListSortIm
            // 
            // The sort arrows are blank placeholders: their images are not in the sources.
            UGListSortIm.Images.AddRange(new Image[] { new Bitmap(16, 16), new Bitmap(16, 16) });
            UGListSortIm.TransparentColor = Color.Transparent;
            UGListSortIm.Images.SetKeyName(0, "Down.ico");
            UGListSortIm.Images.SetKeyName(1, "Up.ico");
            // 
            // ItemList
            // 
            ItemList.ActiveSortColumn = -1;
            ItemList.AutoArrange = false;
            ItemList.CheckBoxes = true;
            ItemList.Dock = DockStyle.Fill;
            ItemList.FullRowSelect = true;
            ItemList.GridLines = true;
            ItemList.HideSelection = false;
            ItemList.Location = new Point(0, 0);
            ItemList.Name = "ItemList";
            ItemList.NeedRefreshPreview = false;
            ItemList.OwnerDraw = true;
            ItemList.PreviousSortColumn = -1;
            ItemList.Size = new Size(313, 263);
            ItemList.Sorting = SortOrder.Ascending;
            ItemList.TabIndex = 0;
            ItemList.UseCompatibleStateImageBehavior = false;
            ItemList.View = View.Details;
            // 
            // lNoItemsForPreview
            // 
            lNoItemsForPreview.AutoSize = true;
            lNoItemsForPreview.Location = new Point(75, 116);
            lNoItemsForPreview.Name = "lNoItemsForPreview";
            lNoItemsForPreview.Size = new Size(161, 13);
            lNoItemsForPreview.TabIndex = 1;
            lNoItemsForPreview.Text = "There are no items for this object";
            // 
            // pNoItems
            // 
            pNoItems.Controls.Add(lNoItemsForPreview);
            pNoItems.Dock = DockStyle.Fill;
            pNoItems.Location = new Point(0, 0);
            pNoItems.Name = "pNoItems";
            pNoItems.Size = new Size(313, 263);
            pNoItems.TabIndex = 2;
            // 
            // pGettingItems
            // 
            pGettingItems.Controls.Add(lGettingNodeItems);
            pGettingItems.Dock = DockStyle.Fill;
            pGettingItems.Location = new Point(0, 0);
            pGettingItems.Name = "pGettingItems";
            pGettingItems.Size = new Size(313, 263);
            pGettingItems.TabIndex = 3;
            // 
            // lGettingNodeItems
            // 
            lGettingNodeItems.AutoSize = true;
            lGettingNodeItems.Location = new Point(126, 116);
            lGettingNodeItems.Name = "lGettingNodeItems";
            lGettingNodeItems.Size = new Size(95, 13);
            lGettingNodeItems.TabIndex = 1;
            lGettingNodeItems.Text = "Getting node items";
            // 
            // UGListControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pGettingItems);
            Controls.Add(ItemList);
            Controls.Add(pNoItems);
            Name = "UGListControl";
            Size = new Size(313, 263);
            pNoItems.ResumeLayout(false);
            pNoItems.PerformLayout();
            pGettingItems.ResumeLayout(false);
            pGettingItems.PerformLayout();
            ResumeLayout(false);
        }

        public UGListControl()
        {
            InitializeComponent();
            // Size changes re-center both placeholder labels.
            SizeChanged += UGListControl_SizeChanged;
            ItemList.UGItemChecked += ItemList_UGItemChecked;
            ItemList.ListFillCompleted += ItemList_ListFillCompleted;
            ControlFiller();
            mContainerName = "UGListControl";

            // In silent mode the container starts hidden; otherwise it starts shown.
            if (UGStartup.IsSilentMode)
                HideAll();
            else
                ShowAll();

            Enter += OnEnter;
            Leave += OnLeave;
            // The container itself is left out of the tab order; focus tracking is done on
            // ItemList through the handlers below.
            TabStop = false;
            ItemList.GotFocus += _GotFocus;
            ItemList.LostFocus += _LostFocus;
            ItemList.SizeChanged += ListSizeChanged;
            // AllowDrop is required for DragEnter and DragDrop to be raised on the list.
            ItemList.AllowDrop = true;
            ItemList.DragDrop += ItemList_DragDrop;
            ItemList.DragEnter += ItemList_DragEnter;
            ItemList.ItemDrag += ItemList_ItemDrag;
        }

        public void ItemList_ItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                // Dragging out is offered only in the "pelnerix" product, outside standard export mode,
                // and while a second tree exists to drop into. The selected item ids are what get
                // carried.
                if (CanDrag &&
                    mPublisher.Inst.CurrentProduct.ToLower() == "pelnerix" &&
                    !mPublisher.StandardExportMode &&
                    (UGTreeNode)mPublisher.Request(UGCommand.GetRootNode, null, WELVATOR.ControlOwned.second.ToString()) != null)
                {
                    // Each selected row contributes its obj_id, so the payload follows the
                    // selection order of SelectedIndices, not the drag start row.
                    List<ObjId> ids = new List<ObjId>();
                    foreach (int index in ItemList.SelectedIndices)
                        ids.Add(((UGListItem)ItemList.Items[index]).item_info.Description.obj_id);
                    // The payload pairs the selected ids with this control's selected tree node as
                    // Mailbox. DoDragDrop blocks until the drop is finished or cancelled.
                    DoDragDrop(new LordaRio.UI.DataTypes.DragDropItemsStruct { Mailbox = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString()), ItemsList = ids }, DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "ItemList_ItemDrag Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void ItemList_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // With CanDrag true, Effect is left at its default, so this list is no drop
                // target. Only a list with CanDrag false takes drops, as Move.
                if (CanDrag)
                    return;
                e.Effect = DragDropEffects.Move;
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "ItemList_DragEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void ItemList_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // A list of item ids is injected into this control's selected node. This branch
                // comes before the saving check below, so it does not depend on current_state.
                if (e.Data.GetDataPresent(typeof(List<ObjId>)))
                {
                    List<ObjId> ids = (List<ObjId>)e.Data.GetData(typeof(List<ObjId>));
                    UGTreeNode targetNode = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());
                    mPublisher.StartItemsInjection(targetNode, ids);
                }

                // While saving is in progress (current_state not ST_NONE) and not into ES, node drops
                // are refused with a message instead of being started.
                if (mPublisher.current_state != State.ST_NONE && !mPublisher.SaveToES)
                {
                    string message = mPublisher.Inst.Resource("App/UG/OperationIsNotAvailableText", "Operation is not available, as saving process is in progress. Wait until saving process finishes and try again.");
                    mPublisher.Notify(UGCommand.AddMessage, new belrara.WizardMessage(belrara.WizardMessage.MessageTypes.Error, message, ""), "");
                    return;
                }
                // A dragged tree node is copied into the selected node on a new thread. The struct
                // travels through Thread.Start(object), so StartInjection receives it as an
                // object. The thread is a foreground thread by default.
                if (e.Data.GetDataPresent(typeof(UGTreeNode)))
                {
                    UGTreeNode selectedNode = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());
                    // With no node selected in this control's tree, a node drop does nothing.
                    if (selectedNode != null)
                    {
                        UGTreeNode sourceNode = (UGTreeNode)e.Data.GetData(typeof(UGTreeNode));
                        Thread injectionThread = new Thread(mPublisher.StartInjection);
                        InjectionNodeStruct blob = new InjectionNodeStruct();
                        blob.SourceNode = sourceNode;
                        blob.CreatedNode = selectedNode;
                        injectionThread.Start(blob);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "ItemList_DragDrop Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every failure inside logging is swallowed, and messages are dropped while no publisher
        /// or installation is attached, so the handlers' catch blocks can always call it.
        /// </summary>
        private void Log(belrara.Installation.LogType type, string text)
        {
            try
            {
                if (mPublisher != null && mPublisher.Inst != null)
                    mPublisher.Inst.Log(type, text);
            }
            catch
            {
            }
        }

        private void ListSizeChanged(object sender, EventArgs args)
        {
            try
            {
                // The list is owner-drawn, so a full repaint is queued on each resize; off the UI
                // thread it is posted with BeginInvoke instead of run directly.
                UGContainer.EmptyDel invalidate = () => ItemList.Invalidate();
                if (InvokeRequired)
                    BeginInvoke(invalidate);
                else
                    invalidate();
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "ListSizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void _GotFocus(object sender, EventArgs e)
        {
            try
            {
                focused = true;
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "_GotFocus Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void _LostFocus(object sender, EventArgs e)
        {
            try
            {
                focused = false;
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "_LostFocus Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enter and Leave are subscribed in the constructor, but both handlers are empty.
        /// </summary>
        private void OnLeave(object sender, EventArgs eventArgs)
        {
        }

        private void OnEnter(object sender, EventArgs eventArgs)
        {
        }

        //событие обозначающее окончание заполнения списка
        private void ItemList_ListFillCompleted()
        {
            try
            {
                // The publisher is told first, then the list is shown even if fewer than 100 items
                // arrived, which is how short lists become visible.
                mPublisher.Notify(UGCommand.ListFillCompleted, null, ControlOwned.ToString());
                ShowItemList(show: true);
            }
            catch (Exception e)
            {
                Log(belrara.Installation.LogType.error, "ItemList_ListFillCompleted Error: " + e.Message + " " + e.StackTrace);
            }
        }

        //изменился статус у айтема
        private void ItemList_UGItemChecked(object sender, WELVATOR.UGControls.UGList.UGItemCheckedEventArgs e)
        {
            try
            {
                ItemInfo item = e.Item;
                Log(belrara.Installation.LogType.info, "[UGListControl] ItemChecked " + item.Name);
                // The changed item goes to the publisher tagged with this control's ControlOwned
                // name, so only the matching tree acts on it.
                mPublisher.Notify(UGCommand.SetNodeItemCheck, item, ControlOwned.ToString());
                // Mirroring to the search HTML view happens only when the event asks for it.
                if (e.NeedSyncSearchHtml)
                {
                    SynchronizeSearchHtml(item.Description, item.Checked);
                }
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "ItemList_UGItemChecked Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void UGListControl_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                CorrectNoItemsLabelPos();
                CorrectGettingItemsLabelPos();
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "UGListControl_SizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        protected override void InitDelegates()
        {
            // Node items and search items share one handler, so both pass through the same
            // counter, emulation lookup and add path; ReadedItems is answered with Complete and
            // nothing else.
            mPublisher.ItemGot += OnGetItem;
            mPublisher.SearchItemGot += OnGetItem;
            mPublisher.ReadedItems += OnReadItems;
            ItemList.LogCallback += mPublisher.Log;
        }

        public void InitializeStrings(belrara.Installation Inst)
        {
            // Localized texts come from the installation resources, and the given English strings
            // are the defaults; trailing dots are trimmed from the "getting" text.
            lNoItemsForPreview.Text = Inst.Resource("App/UG/NoItemForObject", "There are no items for this object");
            lGettingNodeItems.Text = Inst.Resource("App/UG/StGetItemsText", "Getting node items").TrimEnd('.');
        }

        private void ShowItemList(bool show)
        {
            // Both branches ask for the toolbar to be brought to front first, then reorder. When
            // hiding, pGettingItems is brought to front last, so "Getting node items" covers the
            // "no items" panel.
            if (show)
            {
                mPublisher.Notify(UGCommand.BringToFrontMsvToolbar, null, "");
                pGettingItems.SendToBack();
                pNoItems.SendToBack();
                ItemList.BringToFront();
                ItemList.Visible = true;
            }
            else
            {
                mPublisher.Notify(UGCommand.BringToFrontMsvToolbar, null, "");
                ItemList.SendToBack();
                ItemList.Visible = false;
                pNoItems.BringToFront();
                pGettingItems.BringToFront();
            }
        }

        /// <summary>
        /// Returns the state from ItemList.AddElement, or Complete when the item is for another
        /// control, a stop is requested, the parent node is not found or an error occurs. Each of
        /// the three steps runs inside a blocking Invoke.
        /// </summary>
        private QueryState OnGetItem(ItemInfo item, string toElement)
        {
            try
            {
                // Main and second controls both receive every item; an item addressed to the other
                // one is acknowledged with Complete and not shown.
                if (ControlOwned.ToString() != toElement)
                {
                    return QueryState.Complete;
                }
                // Stays Complete when no parent node is found, because then AddElement is never
                // called.
                QueryState state = QueryState.Complete;
                bool added = false;
                // The counter runs on the UI thread and is reset only by ClearCtrl, ClearList and
                // SetListCurNode. After the 100th item for the current node, showList swaps the
                // placeholders for the list once, and _needShowList keeps it from doing that
                // again.
                MethodInvoker showList = () =>
                {
                    _itemCounter++;
                    if (_itemCounter >= 100 && _needShowList)
                    {
                        ShowItemList(show: true);
                        _needShowList = false;
                    }
                };
                // The stop check is repeated before each blocking Invoke. A stop request that
                // arrives between the steps can then end the call early, but only for the control
                // whose ControlOwned is Main.
                if (mPublisher.NeedStopActions && ControlOwned == WELVATOR.ControlOwned.Main)
                {
                    return QueryState.Complete;
                }
                // Invoke blocks this caller until the counter step has run on the UI thread.
                Invoke(showList);
                UGContainer.EmptyDel addElement = () =>
                {
                    // The same lock guards the NodeCheckChanged branch, so adding an item and a
                    // node-wide check change never interleave.
                    lock (this)
                    {
                        bool isEmulated = false;
                        // The emulation map is keyed by five id parts: id, sub id, root id, parent
                        // id and parent root id. A found key marks the item as emulated and
                        // replaces its Checked flag with the stored one.
                        Dictionary<IdParentId, bool> searchItemsEmulList = (Dictionary<IdParentId, bool>)mPublisher.Request(UGCommand.GetSearchItemsEmulList, null, "");
                        IdParentId key = new IdParentId
                        {
                            Id = item.Description.obj_id.Id,
                            SubId = item.Description.obj_id.SubId,
                            RootId = item.Description.obj_id.RootId,
                            ParentId = item.Description.obj_id.Parent.Id,
                            ParentRootId = item.Description.obj_id.Parent.RootId
                        };
                        if (searchItemsEmulList.ContainsKey(key))
                        {
                            isEmulated = true;
                            item.Checked = searchItemsEmulList[key];
                        }
                        // An item whose parent node is not found in the tree is not added; added
                        // stays false and no ListItemAdded follows.
                        UGTreeNode parentNode = (UGTreeNode)mPublisher.Request(UGCommand.FindNode, item.Description.Parent, "");
                        if (parentNode != null)
                        {
                            // Tree check processing for this control is switched off for the
                            // length of AddElement and back on right after it.
                            mPublisher.Notify(UGCommand.EnableTreeCheckProcessing, false, ControlOwned.ToString());
                            state = ItemList.AddElement(item, ref added, parentNode, isEmulated);
                            mPublisher.Notify(UGCommand.EnableTreeCheckProcessing, true, ControlOwned.ToString());
                        }
                    }
                };
                if (mPublisher.NeedStopActions && ControlOwned == WELVATOR.ControlOwned.Main)
                {
                    return QueryState.Complete;
                }
                Invoke(addElement);
                // ListItemAdded is sent only for an item actually added, and not when AddElement
                // reported Aborted.
                if (state != QueryState.Aborted && added)
                {
                    MethodInvoker notifyAdded = () =>
                    {
                        if (ItemList.ListItems.Count > 0)
                        {
                            mPublisher.Notify(UGCommand.ListItemAdded, item, ControlOwned.ToString());
                        }
                    };
                    if (mPublisher.NeedStopActions && ControlOwned == WELVATOR.ControlOwned.Main)
                    {
                        return QueryState.Complete;
                    }
                    Invoke(notifyAdded);
                }
                // An Aborted state is passed back to the caller unchanged.
                return state;
            }
            catch (Exception ex)
            {
                // Errors end in Complete, so the caller goes on with the next item.
                Log(belrara.Installation.LogType.error, "UGListOnGetItem Error: " + ex.Message + " " + ex.StackTrace);
                return QueryState.Complete;
            }
        }

        private QueryState OnReadItems(ObjId obj)
        {
            return QueryState.Complete;
        }

        public List<UGListItem> GetListItems()
        {
            List<UGListItem> list = new List<UGListItem>();
            // Copies the rows into a new list; the foreach cast throws if a row is not a
            // UGListItem.
            foreach (UGListItem item in ItemList.Items)
                list.Add(item);
            return list;
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // Empty toElement means a broadcast and is accepted. ClearCtrl is accepted
                // whatever its target, so both list controls clear together.
                if (ControlOwned.ToString() != toElement && !string.IsNullOrEmpty(toElement) && command != UGCommand.ClearCtrl)
                {
                    return;
                }
                switch (command)
                {
                    case UGCommand.ClearCtrl:
                        // Drops the current node, clears the list with the true argument, sets
                        // LastSelectedIndex to 0, resets the 100-item counter and shows the
                        // placeholders. Off the UI thread this is posted with BeginInvoke, so it
                        // runs after this call returns.
                        UGContainer.EmptyDel clearCtrl = () =>
                        {
                            ItemList.CurrentNode = null;
                            ItemList.ClearList(true);
                            ItemList.LastSelectedIndex = 0;
                            _itemCounter = 0;
                            _needShowList = true;
                            ShowItemList(show: false);
                        };
                        if (InvokeRequired)
                        {
                            BeginInvoke(clearCtrl);
                        }
                        else
                        {
                            clearCtrl();
                        }
                        break;

                    case UGCommand.ClearList:
                        // Unlike ClearCtrl, this runs on the calling thread and leaves CurrentNode
                        // and LastSelectedIndex as they are, while still resetting the counter and
                        // placeholders.
                        ItemList.ClearList();
                        _itemCounter = 0;
                        _needShowList = true;
                        ShowItemList(show: false);
                        break;

                    case UGCommand.SetImageList:
                        // The combined list puts the two sort images at indices 0 and 1, then the
                        // caller's images from index 2. For example, caller image 0 ends up at 2,
                        // and image 3 at 5. One list serves both large and small icons.
                        UGContainer.EmptyDel setImages = () =>
                        {
                            ItemList.LargeImageList = new ImageList();
                            ItemList.LargeImageList.ColorDepth = ColorDepth.Depth32Bit;
                            ItemList.LargeImageList.ImageSize = SystemInformation.SmallIconSize;
                            foreach (Image image in UGListSortIm.Images)
                                ItemList.LargeImageList.Images.Add(image);
                            for (int imageIndex = 0; imageIndex < ((ImageList)obj).Images.Count; imageIndex++)
                                ItemList.LargeImageList.Images.Add(((ImageList)obj).Images[imageIndex]);
                            ItemList.SmallImageList = ItemList.LargeImageList;
                        };
                        if (InvokeRequired)
                        {
                            Invoke(setImages);
                        }
                        else
                        {
                            setImages();
                        }
                        break;

                    case UGCommand.SetListCurNode:
                        // A count above zero shows the container, while 0 or -1 hides it. Both
                        // recursive calls are addressed to this control, so they pass the filter
                        // above.
                        ObjCount objCount = (ObjCount)obj;
                        if (objCount.count > 0L && objCount.count != -1L)
                            Notification(UGCommand.ShowCtrl, mContainerName, ControlOwned.ToString());
                        else
                            Notification(UGCommand.HideCtrl, mContainerName, ControlOwned.ToString());
                        ItemList.CurrentNode = objCount.NodeInfo;
                        ItemList.CurrentNodeStateIndex = objCount.state;
                        // The list is emptied and the counter reset before FillListWithGetted, so
                        // the refill starts from an empty, unsorted list with the placeholders in
                        // front.
                        ItemList.ClearList();
                        _itemCounter = 0;
                        _needShowList = true;
                        ShowItemList(show: false);
                        ItemList.ClearSort();
                        ItemList.FillListWithGetted();
                        ItemList.LastSelectedIndex = -1;
                        // If the refill added nothing, the "getting" panel stays in front until
                        // items arrive through OnGetItem or ListFillCompleted.
                        if (ItemList.ListItems.Count == 0)
                        {
                            ItemList.SendToBack();
                            ItemList.Visible = false;
                            pGettingItems.BringToFront();
                        }
                        break;

                    case UGCommand.NodeCheckChanged:
                        lock (this)
                        {
                            NodeCheckChangedEnum nodeCheckChangedEnum = (NodeCheckChangedEnum)obj;
                            // A mixed (m_UNKNOWN) state is not pushed down to items; only the
                            // repaint below happens.
                            if (nodeCheckChangedEnum.state != UGTree.m_UNKNOWN)
                            {
                                if (ItemList.CurrentNodeId != null && ItemList.CurrentNodeId == nodeCheckChangedEnum.obj_id)
                                {
                                    ItemList.CurrentNodeStateIndex = nodeCheckChangedEnum.state;
                                }
                                // Items cached for the changed node are looked up by its key; with
                                // none cached, nothing is changed.
                                Dictionary<string, ItemInfo> sortedList = ItemList.GetSortedList(ItemList.GetNodeKey(nodeCheckChangedEnum.obj_id), null);
                                if (sortedList != null)
                                {
                                    // Only m_TRUE checks the items; any other known state unchecks
                                    // them all.
                                    bool @checked = nodeCheckChangedEnum.state == UGTree.m_TRUE;
                                    // A result of the SQL search is no node of the file's tree: its rows are saved by
                                    // their marks, as a row checked in this list is.
                                    bool sqlSearchResult = mPublisher.GetControlOwned(nodeCheckChangedEnum.obj_id) != WELVATOR.ControlOwned.Main;
                                    foreach (KeyValuePair<string, ItemInfo> item in sortedList)
                                    {
                                        item.Value.Checked = @checked;
                                        // The list's hash table is updated only when the changed
                                        // node is the one being shown.
                                        if (ItemList.CurrentNodeId == nodeCheckChangedEnum.obj_id)
                                        {
                                            ItemList.SetHashTableCheck(item.Value.Description, item.Value.Checked);
                                        }
                                        if (sqlSearchResult)
                                        {
                                            SynchronizeSearchHtml(item.Value.Description, @checked);
                                        }
                                    }
                                }
                            }
                            // The list is repainted in every case, including the unknown state.
                            ItemList.Invalidate();
                        }
                        break;

                    case UGCommand.DspchNotifyGot:
                        Notify notify = (Notify)obj;
                        // Modified or closed data, and an aborted operation, each trigger a
                        // ClearCtrl broadcast, which clears every list control.
                        if (notify.Code == NotifyCode.DataModified || notify.Code == NotifyCode.DataClosed || notify.Code == NotifyCode.OperationAborted)
                        {
                            UGContainer.EmptyDel clearOnNotify = () =>
                            {
                                Notification(UGCommand.ClearCtrl, null, "");
                            };
                            if (InvokeRequired)
                            {
                                BeginInvoke(clearOnNotify);
                            }
                            else
                            {
                                clearOnNotify();
                            }
                        }
                        break;

                    case UGCommand.NoItemsForPreview:
                        // Tells the publisher to hide this container, then makes the control
                        // visible again with the "no items" panel and label in front of the hidden
                        // list.
                        MethodInvoker showNoItems = () =>
                        {
                            mPublisher.Notify(UGCommand.HideCtrl, "UGListControl", ControlOwned.ToString());
                            Visible = true;
                            ItemList.SendToBack();
                            ItemList.Visible = false;
                            pNoItems.BringToFront();
                            lNoItemsForPreview.BringToFront();
                            lNoItemsForPreview.Visible = true;
                        };
                        if (InvokeRequired)
                        {
                            Invoke(showNoItems);
                        }
                        else
                        {
                            showNoItems();
                        }
                        break;

                    case UGCommand.GotItemsForPreview:
                        MethodInvoker showGotItems = () =>
                        {
                            // The list is shown if it already holds rows or the reported count is
                            // above zero. For example, count 0 on an empty list puts the "getting"
                            // panel in front and disables the preview pages.
                            int itemCount = Convert.ToInt32(obj);
                            if (ItemList.ListItems.Count > 0 || itemCount > 0)
                            {
                                ItemList.BringToFront();
                                ItemList.Visible = true;
                                mPublisher.Notify(UGCommand.BringToFrontMsvToolbar, null, "");
                            }
                            else
                            {
                                ItemList.SendToBack();
                                ItemList.Visible = false;
                                pGettingItems.BringToFront();
                                mPublisher.Notify(UGCommand.DisableMsvPages, null, "");
                            }
                        };
                        if (InvokeRequired)
                        {
                            Invoke(showGotItems);
                        }
                        else
                        {
                            showGotItems();
                        }
                        break;

                    case UGCommand.NeedRefreshPreview:
                        MethodInvoker refreshPreview = () =>
                        {
                            ItemList.NeedRefreshPreview = true;
                        };
                        if (InvokeRequired)
                        {
                            Invoke(refreshPreview);
                        }
                        else
                        {
                            refreshPreview();
                        }
                        break;

                    case UGCommand.HideCtrl:
                        // Both placeholder panels are hidden before the base hides the container;
                        // the base gets an empty target.
                        MethodInvoker hideCtrl = () =>
                        {
                            pGettingItems.Visible = false;
                            pNoItems.Visible = false;
                            base.Notification(command, obj, "");
                        };
                        if (InvokeRequired)
                        {
                            Invoke(hideCtrl);
                        }
                        else
                        {
                            hideCtrl();
                        }
                        break;

                    case UGCommand.ShowCtrl:
                        MethodInvoker showCtrl = () =>
                        {
                            pGettingItems.Visible = true;
                            pNoItems.Visible = true;
                            base.Notification(command, obj, "");
                        };
                        if (InvokeRequired)
                        {
                            Invoke(showCtrl);
                        }
                        else
                        {
                            showCtrl();
                        }
                        break;

                    case UGCommand.GettingNodeItems:
                        MethodInvoker showGettingItems = () =>
                        {
                            ItemList.SendToBack();
                            ItemList.Visible = false;
                            pGettingItems.BringToFront();
                            // Splitter 2 is used for the main control and 3 for the second one,
                            // with panel 2 and state true in both cases.
                            SplitterInfo splitterInfo = default(SplitterInfo);
                            splitterInfo.splitter_num = 2;
                            if (ControlOwned == WELVATOR.ControlOwned.second)
                                splitterInfo.splitter_num = 3;
                            splitterInfo.panel_num = 2;
                            splitterInfo.state = true;
                            mPublisher.Notify(UGCommand.SetSplitterInfo, splitterInfo, "");
                        };
                        if (InvokeRequired)
                        {
                            Invoke(showGettingItems);
                        }
                        else
                        {
                            showGettingItems();
                        }
                        break;

                    case UGCommand.FocusItemList:
                        ItemList.Focus();
                        break;

                    case UGCommand.SetPublisher:
                        // The base call comes first, and the lines after it read mPublisher.
                        base.Notification(command, obj, "");
                        ItemList.SetController((UGController)obj);
                        if (mPublisher.IsColumnReorderAllowed)
                            ItemList.LoadSettings(mPublisher.Inst);
                        break;

                    case UGCommand.SearchItemChecked:
                        ItemList.SetItemCheck((ItemInfo)obj);
                        break;

                    case UGCommand.SelectListItemById:
                        ObjId objId = (ObjId)obj;
                        // Order matters: select the item's parent node in the main tree, select
                        // the item in the list, announce the preview, then request the item's
                        // data.
                        mPublisher.Notify(UGCommand.SelectNode, objId.Parent, WELVATOR.ControlOwned.main.ToString());
                        ItemList.SelectItem(objId);
                        mPublisher.Notify(UGCommand.GettingPreviewItem, objId, WELVATOR.ControlOwned.main.ToString());
                        mPublisher.GetDataItem(objId, false);
                        break;

                    case UGCommand.GotSearchItem:
                        ItemInfo itemInfo = (ItemInfo)obj;
                        bool added = false;
                        // Search results go straight into the list with no parent node and no
                        // emulation; unlike OnGetItem there is no Invoke, no lock and no counter,
                        // and the returned state is ignored.
                        ItemList.AddElement(itemInfo, ref added, null, false);
                        break;

                    case UGCommand.SelectListItemByIndex:
                        int index = Convert.ToInt32(obj);
                        ItemList.Focus();
                        ItemList.SelectItem(index, null);
                        break;

                    case UGCommand.SelectFirstListItem:
                        ItemList.Focus();
                        // With nothing selected, the first row is selected; otherwise the first
                        // selected row is selected again.
                        if (ItemList.SelectedIndices.Count == 0)
                            ItemList.SelectFirstItem();
                        else
                            ItemList.SelectItem(ItemList.SelectedIndices[0], null);
                        break;

                    case UGCommand.SaveSettings:
                        // Settings are saved under the same condition that loads them in
                        // SetPublisher.
                        if (mPublisher.IsColumnReorderAllowed)
                            ItemList.SaveSettings(mPublisher.Inst);
                        break;

                    case UGCommand.SetItemListFocus:
                        bool focus_flag = (bool)obj;
                        ItemList.Focus();
                        // With the flag set, the first selected row is scrolled into view. With no
                        // selection, SelectedIndices[0] throws, and the catch below logs the
                        // error.
                        if (focus_flag)
                        {
                            ItemList.NeedEnsureVisible = true;
                            ItemList.EnsureVisible(ItemList.SelectedIndices[0]);
                        }
                        break;

                    case UGCommand.ClearSelectedIndices:
                        ItemList.SelectedIndices.Clear();
                        break;

                    default:
                        // Commands not handled here go to the base with an empty target.
                        base.Notification(command, obj, "");
                        break;
                }
            }
            catch (Exception e)
            {
                Log(belrara.Installation.LogType.error, "UGListControl_Notification Error: " + command.ToString() + " " + e.Message + " " + e.StackTrace);
            }
        }

        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // Unlike Notification, a query for another control returns null whatever the
                // command.
                if (!string.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
                {
                    return null;
                }
                switch (command)
                {
                    case UGCommand.GetItemListFocus:
                        return focused;
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "UGListControl_Query Error: " + command.ToString() + " " + ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        // WM_ERASEBKGND is not passed on
        protected override void WndProc(ref Message m)
        {
            if (m.Msg != 20)
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Returns the same instance as the public ItemList field.
        /// </summary>
        public UGList GetList()
        {
            return ItemList;
        }

        public void SynchronizeSearchHtml(ObjectInfo item, bool ckeck)
        {
            // Packs the item and its flag into one struct and broadcasts it with an empty target.
            UGSearchHtmlControl.ItemCheckStruct itemCheckStruct = default(UGSearchHtmlControl.ItemCheckStruct);
            itemCheckStruct.item = item;
            itemCheckStruct.ckeck = ckeck;
            mPublisher.Notify(UGCommand.SetHtmlCheck, itemCheckStruct, "");
        }

        /// <summary>
        /// This recomputes a node's tree check state from its items and its children's states. The
        /// result is 1 when everything is checked, 0 when nothing is checked, and 2 (mixed)
        /// otherwise. With a null hPar, the node selected in the tree is used; with none selected
        /// there is no tree state to update.
        /// </summary>
        public void ModifyTreeBox(UGTreeNode hPar)
        {
            UGTreeNode node = null;
            if (hPar == null)
            {
                node = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());
            }
            else
            {
                node = hPar;
            }
            bool allChecked = true;
            bool anyChecked = false;
            if (node != null)
            {
                NodeInfo nodeInfo = node.node_info;
                // The items are read under their SyncRoot, so the scan sees one consistent set of
                // check flags.
                lock (nodeInfo.Items.SyncRoot)
                {
                    // An empty item set leaves allChecked true and anyChecked false.
                    foreach (NodeInfoStruct item in nodeInfo.Items.Values)
                    {
                        if (!item.Checked)
                        {
                            allChecked = false;
                        }
                        if (item.Checked)
                        {
                            anyChecked = true;
                        }
                    }
                }
                // A partly loaded node cannot count as fully checked. For example, with 10 of 50
                // items loaded, all checked, allChecked becomes false while anyChecked stays true,
                // which gives the mixed state.
                if (nodeInfo.Items.Count < node.TotalItemsCount && (long)node.ItemsCount != node.TotalItemsCount && nodeInfo.Items.Count > 0)
                {
                    if (allChecked)
                    {
                        allChecked = false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < ItemList.GetItemCount(); i++)
                {
                    if (!ItemList.Items[i].Checked)
                    {
                        allChecked = false;
                    }
                    if (ItemList.Items[i].Checked)
                    {
                        anyChecked = true;
                    }
                }
            }
            if (node == null)
            {
                return;
            }
            UGTreeNode child = null;
            if (node.Nodes.Count > 0)
            {
                child = (UGTreeNode)node.Nodes[0];
            }
            bool allChildrenChecked = true;
            bool anyChildChecked = false;
            // Walks the first child and its siblings through NextNode; the check state is asked
            // for again in each test.
            for (; child != null; child = (UGTreeNode)child.NextNode)
            {
                // A false or unknown child stops the children from counting as all checked, while
                // a true or unknown child counts as some checked. For example, children TRUE and
                // FALSE give allChildrenChecked false and anyChildChecked true.
                if ((int)mPublisher.Request(UGCommand.GetCheck, child, "") == UGTree.m_FALSE || (int)mPublisher.Request(UGCommand.GetCheck, child, "") == UGTree.m_UNKNOWN)
                {
                    allChildrenChecked = false;
                }
                if ((int)mPublisher.Request(UGCommand.GetCheck, child, "") == UGTree.m_TRUE || (int)mPublisher.Request(UGCommand.GetCheck, child, "") == UGTree.m_UNKNOWN)
                {
                    anyChildChecked = true;
                }
            }
            // A node with no items and no children keeps both flags true and becomes m_TRUE. When
            // all items are checked but not all children, the node becomes m_UNKNOWN.
            if (allChecked)
            {
                if (allChildrenChecked)
                {
                    node.StateImageIndex = UGTree.m_TRUE;
                }
                else
                {
                    // The state before mixed is saved only when leaving a non-mixed state, so
                    // repeated mixed results keep the earlier value.
                    if (node.StateImageIndex != UGTree.m_UNKNOWN)
                    {
                        node.StateBeforeUnknown = node.StateImageIndex;
                    }
                    node.StateImageIndex = UGTree.m_UNKNOWN;
                }
            }
            else if (anyChecked)
            {
                if (node.StateImageIndex != UGTree.m_UNKNOWN)
                {
                    node.StateBeforeUnknown = node.StateImageIndex;
                }
                node.StateImageIndex = UGTree.m_UNKNOWN;
            }
            else if (!anyChildChecked)
            {
                node.StateImageIndex = UGTree.m_FALSE;
            }
            else
            {
                if (node.StateImageIndex != UGTree.m_UNKNOWN)
                {
                    node.StateBeforeUnknown = node.StateImageIndex;
                }
                node.StateImageIndex = UGTree.m_UNKNOWN;
            }
            // The check state is read back after StateImageIndex is set, and then pushed to the
            // tree as a root update coming from the list.
            int checkState = (int)mPublisher.Request(UGCommand.GetCheck, node, "");
            mPublisher.Notify(UGCommand.SetTreeCheckBoxes, new UGTreeControl.TreeCheckBoxesStruct
            {
                hItem = node,
                nCurS = checkState,
                nRoot = true,
                bFromList = true
            }, "");
        }

        private void CorrectNoItemsLabelPos()
        {
            // Centers with integer division: Height 263 and label height 13 give Top 125; Width
            // 313 and label width 161 give Left 76.
            lNoItemsForPreview.Top = (Height - lNoItemsForPreview.Height) / 2;
            lNoItemsForPreview.Left = (Width - lNoItemsForPreview.Width) / 2;
        }

        private void CorrectGettingItemsLabelPos()
        {
            // The same centering applies here; with Width 313 and label width 95, Left is 109.
            lGettingNodeItems.Top = (Height - lGettingNodeItems.Height) / 2;
            lGettingNodeItems.Left = (Width - lGettingNodeItems.Width) / 2;
        }
    }
}
