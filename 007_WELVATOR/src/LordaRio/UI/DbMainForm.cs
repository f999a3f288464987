/*
 * Receives commands from a controller and applies them to the main window. Notification switches
 * on a UGCommand, casts the payload to the type that command carries, and updates menus, tabs,
 * focus, the status bar and the progress dialog, or opens connection and password dialogs. Many
 * branches wrap their UI work in InvokeIfRequired so it runs on the form's thread, while others
 * touch controls directly. SetLiveServerMode rebuilds the Recent Connections menu for Exchange,
 * SQL or both kinds of server, using DisableMenuItem for servers already connected.
 * RemoveConnectionMenuItem drops one live connection entry from the new-connection menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using AsyncClient.DataTypes.Full;
using LordaRio.Sdk.Utility;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using Microsoft.Win32;
using UiCommon.src;
using WELVATOR;
using WELVATOR.ServiceClasses;
using belrara;
using Con = AsyncClient.DataTypes.Full.Consts;
using static LordaRio.UI.UGController.PstEncodings;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, IContainer, IMessageFilter, IAutoUpdateMainForm
    {
        /// <summary>
        /// The type of obj depends on the command, and each branch casts it directly, so a wrong
        /// payload type throws and is caught by the handler at the end. toElement names the target
        /// workspace or control: some branches compare it to a ControlOwned name, some parse it as
        /// an enum name, and some convert it to an integer id.
        /// </summary>
        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.ControllerInitialized:
                        // Once the controller is ready, the live-server mode is applied on the
                        // form's thread so that the connection menus match it.
                        MethodInvoker m = () => { _controller.UpdateLiveServerMode(); };
                        InvokeIfRequired(m);
                        break;
                    case UGCommand.DspchNotifyGot:
                        var notify = (Notify)obj;
                        DspchNotifyGot(notify);
                        break;
                    case UGCommand.SetStatus:
                        var status = (UGStatusInfo)obj;
                        SetStatusNotify(status);
                        break;
                    case UGCommand.SetSplitterInfo:
                        // Splitter info with an empty target applies here, as does info addressed
                        // to Main or Destination; info for any other element is ignored.
                        if (!String.IsNullOrEmpty(toElement) && toElement != ControlOwned.Main.ToString() && toElement != ControlOwned.Destination.ToString()) break;
                        // The as cast gives null for a payload of another type, and that null is
                        // passed on to SetSplitterInfoNotify.
                        SplitterInfo splitterInfo = obj as SplitterInfo;
                        MethodInvoker inv = () => { SetSplitterInfoNotify(splitterInfo); };
                        InvokeIfRequired(inv);
                        break;
                    // Reopening and opening share one path: after the file is opened, the search
                    // counter is refreshed and the reopen-with-logs menu item is hidden.
                    case UGCommand.ReOpenFile:
                    case UGCommand.OpenFile:
                        var fileName = obj as string;
                        OpenFileNotify(fileName);
                        _controller.SqlController.RefreshSearchCounter();
                        mReopenDatabaseLogs.Available = false;
                        break;
                    case UGCommand.EnableReloadFile:
                        var enableReload = (bool)obj;
                        EnableFileReload(enableReload);
                        break;
                    case UGCommand.OpenFileByName:
                        var openParams = (AsyncClient.DataTypes.OpenFileParams)obj;
                        InvokeIfRequired(() => OpenFileByName(openParams));
                        break;
                    case UGCommand.SetStatusProgressDialog:
                        var statusInfo = (UGStatusInfo)obj;
                        SetStatusNotify(statusInfo);
                        break;
                    case UGCommand.ReInitProgress:
                        // The progress dialog's hidden flag follows the Show Progress Dialog menu
                        // check, so unchecking the menu keeps the dialog hidden after a reinit.
                        _progressDialog.IsHidden = !mShowProgressDialog.Checked;
                        break;
                    case UGCommand.SetStatusEx:
                        var statusEx = (UGStatusInfoEx)obj;
                        SetStatusExNotify(statusEx);
                        break;
                    case UGCommand.SendTimerTime:
                        var time = (TimeSpan)obj;
                        // Timer ticks that arrive while no progress dialog exists are dropped.
                        if (_progressDialog == null) break;
                        _progressDialog.UpdateTime(time);
                        break;
                    case UGCommand.EnableProgressDialog:
                        bool showDialog = (bool)obj;
                        EnableProgressDialogNotify(showDialog);
                        break;
                    // The braces give mi its own scope, so the next case can declare a delegate
                    // with the same name.
                    case UGCommand.EnableNotificationPanel:
                        {
                            bool enable = (bool)obj;

                            MethodInvoker mi = () =>
                            {
                                mShowNotificationPanel.Checked = enable;
                                splitMessages.Panel2Collapsed = !enable;
                            };
                            InvokeIfRequired(mi);
                        }
                        break;
                    // Unlike EnableNotificationPanel, this always opens the panel and checks the
                    // menu item, whatever the payload.
                    case UGCommand.ShowNotificationPanel:
                    {
                            MethodInvoker mi = () =>
                            {
                                mShowNotificationPanel.Checked = true;
                                splitMessages.Panel2Collapsed = false;
                            };
                            InvokeIfRequired(mi);                           
                    }
                        break;
                    // Both the main form and the progress dialog are hidden, each only if it is
                    // currently visible.
                    case UGCommand.HideForm:
                        if (Visible)
                            Hide();
                        if (_progressDialog.Visible)
                            _progressDialog.Hide();
                        break;
                    case UGCommand.SetInitializingStatus:
                        _progressDialog.SetInitializingStatus();
                        break;
                    // This command is accepted and has no effect here.
                    case UGCommand.ClearGetitemsStatus:
                        break;
                    case UGCommand.RunRecover:
                        // The bool payload is passed to SaveCheckedData on the form's thread.
                        InvokeIfRequired(() => SaveCheckedData((bool)obj));
                        break;
                    case UGCommand.FillCheckedElementsCount:
                        ShowCheckedCount((CheckedElementsCnt)obj);
                        break;
                    case UGCommand.ClearStatusBar:
                        ClearStatusBar();
                        break;
                    case UGCommand.DisableSaveButton:
                        InvokeIfRequired(() => serviceButtons1.SaveEnabled = false);
                        break;

                    case UGCommand.EnableHotkeys:
                        var enableHotkeys = (bool)obj;
                        // A true payload turns global hotkeys on and a false one turns them off.
                        if (enableHotkeys)
                            _hotKeys.EnableHotkeys();
                        else
                            _hotKeys.DisableHotkeys();
                        break;

                    case UGCommand.SaveAndFlushSettings:
                        SaveAndFlushSettings();
                        break;
                    case UGCommand.SetActiveControl:
                        var ctrl = (Control)obj;
                        try
                        {
                            // This break leaves the switch. A request to focus the form itself, or
                            // a control the form does not contain, is ignored.
                            if (ctrl == this || !Contains(ctrl))
                                break;
                            // Hidden or disabled controls cannot take focus, so they are skipped
                            // without logging.
                            if (ctrl.Visible && ctrl.Enabled)
                            {
                                ActiveControl = ctrl;
                                ctrl.Select();
                            }
                        }
                        catch (Exception exc)
                        {
                            // Focus failures are logged here and not rethrown, so the outer
                            // handler never sees them.
                            Logger.Log(LogType.FILE_ERROR, "SetActiveControl failed. " + exc.Message);
                        }
                        break;
                    case UGCommand.PstEncodingChanged:
                        var enc = (UGController.PstEncodings) obj;
                        // Any encoding other than Unicode checks the ANSI item. Exactly one of the
                        // two menu items therefore ends up checked.
                        var isUnicode = enc == UGController.PstEncodings.Unicode;
                        PSTUnicode.Checked = isUnicode;
                        PSTAnsi.Checked = !PSTUnicode.Checked;
                        break;
                    case UGCommand.AddSearchTab:
                        {
                            // The payload bundles the target workspace id with the FindQuery for
                            // the new search tab.
                            NotifyArgs args = (NotifyArgs)obj;
                            int wspId = args.WorkspaceId;
                            var q = (FindQuery)args.Data;
                            AddSearchTab(wspId, q);
                        }
                        break;
                    case UGCommand.AddSqlSearchTab:
                        AddSqlSearchTab(obj);
                        break;
                    case UGCommand.HideSearchTab:
                        RemoveSearchTabs();
                        break;
                    case UGCommand.ChangeSearchVisibility:
                        InvokeIfRequired(() => _searchBox.Visible = (bool)obj);
                        break;
                    case UGCommand.SelectTab:
                        var nSel = (int)obj;
                        SelectTab(nSel);
                        break;
                    case UGCommand.EnableDestinationTab:
                        {
                            EnableDestinationTab();
                            break;
                        }
                    case UGCommand.ShowTreeDialog:
                        // The tree dialog is shown only when the command is addressed to the
                        // Destination element; other targets do nothing.
                        if (toElement == ControlOwned.Destination.ToString())
                            ShowDestinationDialog();
                        break;
                    case UGCommand.OnConnected:
                        var cnInf = (ConnectInfo)obj;
                        OnConnectedNotify(cnInf);
                        break;
                    case UGCommand.LoadConnectionInfo:
                        ConnectInfo connectionInfo = (ConnectInfo) obj;
                        LoadConnectionInfo(connectionInfo);
                        break;
                    case UGCommand.ConnectToSavedConnection:
                        {
                            ConnectInfo info = (ConnectInfo)obj;
                            // Exchange connections pick their dialog by host. The Office 365 host,
                            // compared case-insensitively, gets the O365 form and any other host
                            // gets the generic server form. SQL backup file connections get the
                            // SQL form, and other injection types open nothing. Each form is modal
                            // and owned by this window.
                            if (info.InjectionType == InjectionTypes.Exchange)
                            {
                                if (string.Equals(info.Host, "outlook.office365.com", StringComparison.OrdinalIgnoreCase))
                                {
                                    ConnectO365Form form = new ConnectO365Form(_controller, Icon, info);
                                    form.ShowDialog(this);

                                }
                                else
                                {
                                    ConnectEsForm form = new ConnectEsForm(_controller, Icon, info);
                                    form.ShowDialog(this);
                                }

                            }
                            else if (info.InjectionType == InjectionTypes.MSSqlbackupFile)
                            {
                                ConnectSqlForm form = new ConnectSqlForm(_controller, info);
                                form.ShowDialog(this);
                            }
                        }
                        break;
                    case UGCommand.RemoveSavedConnection:
                        RemoveSavedConnections((ConnectInfo)obj);
                        break;
                    case UGCommand.SetShowMailboxMismatch:
                        mShowMailboxMismatchWarning.Checked = (bool)obj;
                        break;
                    case UGCommand.SetShowRemoveFolderWarning:
                        mShowRemoveFolderWarning.Checked = (bool) obj;
                        break;
                    case UGCommand.ShowStandardInjectionForm:
                            ShowStandardInjectionForm();
                        break;
                    case UGCommand.AddMailboxInfo:
                        MailboxXmlStruct mailboxXml = (MailboxXmlStruct) obj;
                        AddMailboxInfo(mailboxXml.Mailbox, mailboxXml.XmlText);
                        break;
                    case UGCommand.EnableExportMode:
                        bool state = (bool)obj;
                        // While export mode is on, the Allow Connections menu item is disabled; it
                        // is enabled again when the payload is false.
                        MethodInvoker setExportMode = () =>
                                              {
                                                  mAllowConnections.Enabled = !state;
                                              };
                        InvokeIfRequired(setExportMode);
                        break;
                    case UGCommand.ShowHelp:
                        string err = (string)obj;
                        ShowHelp(err);
                        break;
                    case UGCommand.ReloadRecentFiles:
                        string strFileName = (string)obj;
                        ReloadRecentFiles(strFileName);
                        break;
                    case UGCommand.RequestMailboxes:
                        RequestMailboxes();
                        break;
                    case UGCommand.CurrentStateChanged:
                        MethodInvoker updateStateMenus = () =>
                            {
                                // The payload is cast inside the delegate, so the cast happens
                                // wherever the delegate runs.
                                State currentState = (State) obj;
                                // Disconnect-related items are disabled only while saving during
                                // an injection; in every other state they are enabled.
                                EnableMenuItems(_disconnectItemsList,
                                                !(currentState == State.ST_SAVING && _controller.IsInjection));
                                // Close File is enabled only when the controller is idle and its
                                // client is connected.
                                if (currentState == State.ST_NONE && _controller.Client.IsConnected)
                                    mCloseFile.Enabled = true;
                                else
                                    mCloseFile.Enabled = false;
                                            // Help and Remove Log And Temp Database are available
                                            // only in the idle ST_NONE state.
                                            mHelpLM.Enabled = currentState == State.ST_NONE;
                                mRemoveLogAndTempDatabase.Enabled = currentState == State.ST_NONE;
                                serviceButtons1.UpdateOpenButtonState(_controller);
                            };
                        InvokeIfRequired(updateStateMenus);
                        break;
                    case UGCommand.CurrentDllChanged:
                        SetMenuItemsByProduct();
                        break;
                    case UGCommand.CancelCurrentOperation:
                        CancelCurrentOperation();
                        break;
                    case UGCommand.StartDialogCloseAnimation:
                        _progressDialog.StartCloseAnimation();
                        break;
                    case UGCommand.SaveCurrentPageQuery:
                        var query = (FindQuery)obj;
                        // The query is stored on the workspace of the active tab page.
                        var ctrlCurr = GetActivePageWorkspace();
                        ctrlCurr.SearchQuery = query;
                        break;
                    case UGCommand.CloseDemoBanner:
                        demoBanner.Visible = false;
                        break;
                    case UGCommand.SetTabCaption:
                        MethodInvoker setTabCaption = null;
                        var caption = (string) obj;
                        // Here toElement carries a numeric id. Convert.ToInt32 throws on text that
                        // is not a number, and the outer handler catches it. When no page matches,
                        // the caption is left unchanged.
                        var page = GetTabPageByControlOwned(Convert.ToInt32(toElement));
                        if (page == null) break;
                        setTabCaption = () => { page.Text = caption; };
                        InvokeIfRequired(setTabCaption);
                        break;
                    case UGCommand.UpdateSearchTabFoundCount:
                        int count = (int) obj;
                        // The found count is written into the caption of the search tab whose
                        // workspace id is given in toElement; an unknown id is ignored.
                        var workspace = GetWorkspace(Convert.ToInt32(toElement));
                        if (workspace == null) break;
                        SetSearchTabCaption(workspace, count);
                        break;
                    case UGCommand.DisconnectEsTreeControlClick:
                        {
                            // Every menu connection whose main source node or server node equals
                            // the clicked tree node is gathered first. They are disconnected only
                            // after the index loop over mNewConnection has finished.
                            ObjId nodeId = (ObjId)obj;
                            List<ConnectInfo> removeEsInfo = new List<ConnectInfo>();

                            for (int i = 0; i < mNewConnection.DropDownItems.Count; i++)
                            {
                                ToolStripMenuItem menu = mNewConnection.DropDownItems[i] as ToolStripMenuItem;
                                // Only menu items tagged with a ConnectInfo stand for connections,
                                // so separators and other entries are skipped.
                                if (menu != null && menu.Tag != null && menu.Tag is ConnectInfo)
                                {
                                    ConnectInfo info = (ConnectInfo)menu.Tag;
                                    if (info.MainSourceNode == nodeId || info.ServerNode == nodeId)
                                        removeEsInfo.Add(info);
                                }
                            }
                            foreach (var connectInfo in removeEsInfo)
                            {
                                DisconnectConnection(connectInfo);
                            }
                        }
                        break;
                    case UGCommand.DisableRecentMenu:
                        // The payload is the Enabled value itself: true enables the Recent menu
                        // and false disables it.
                        menuRecent.Enabled = (bool)obj;
                        break;
                    case UGCommand.SetLastShownYesNoForm:
                        // The dialog is stored so the form can refer to the most recently shown
                        // yes/no form.
                        LastShownYesNoForm = (UGYesNoForm) obj;

                        break;
                    case UGCommand.FocusTree:
                        // toElement is parsed as a ControlOwned name and its numeric value is used
                        // as the workspace id. An unknown name throws ArgumentException, which the
                        // outer handler catches.
                        var workspaceTree = GetWorkspace((int)Enum.Parse(typeof(ControlOwned), toElement));
                        // The node tree does not take focus while a search inside the tree is
                        // active.
                        if (workspaceTree != null && !workspaceTree.TreeControl.IsSearchInTree)
                            workspaceTree.TreeControl.NodeTree.Select();
                        break;
                    case UGCommand.FocusItemList:
                        var workspaceList = GetWorkspace((int)Enum.Parse(typeof(ControlOwned), toElement));
                        if (workspaceList != null)
                            workspaceList.ListControl.ItemList.Focus();
                        break;
                    case UGCommand.FocusPreviewTab:
                        var workspacePreview = GetWorkspace((int) Enum.Parse(typeof(ControlOwned), toElement));
                        if (workspacePreview != null)
                            workspacePreview.PreviewTab.Focus();
                        break;
                    case UGCommand.RequestPassword:
                        MethodInvoker askPassword = () =>
                            {
                                // The password dialog is centred on this form and shown modally
                                // from the form's thread.
                                var dlg = new RequestPasswordForm(_controller, Icon) {StartPosition = FormStartPosition.CenterParent};
                                // The incorrect-password message appears only if the last password
                                // request was for the file now open and a password is already
                                // stored, which means the stored password was just tried on this
                                // file.
                                if (!string.IsNullOrEmpty(_controller.LastRequestedPasswordFileName) &&
                                    _controller.LastRequestedPasswordFileName == _controller.FileName &&
                                    !string.IsNullOrEmpty(_controller.PstPassword))
                                {
                                    dlg.ShowIncorrectPasswordMsg();
                                }
                                var res = dlg.ShowDialog(this);

                                // The file is closed in both outcomes. On OK, the new password is
                                // stored and the reopen flag is set so the file opens again with
                                // it. On cancel, the password is cleared and no reopen follows.
                                if (res == DialogResult.OK)
                                {
                                    _controller.PstPassword = dlg.Password;
                                    _controller.ReopenPasswordProtectionPstAfterClose = true;
                                    _controller.CloseFile(false);
                                }
                                else
                                {
                                    _controller.PstPassword = String.Empty;
                                    _controller.ReopenPasswordProtectionPstAfterClose = false;
                                    _controller.CloseFile(false);
                                }
                                // A form shown with ShowDialog is not disposed when it closes, so
                                // it is disposed here explicitly.
                                dlg.Dispose();
                            };
                        InvokeIfRequired(askPassword);
                        break;
                    case UGCommand.SaveFocusedControlBeforeShowSearch:
                        // The control that had focus is saved so it can be focused again when the
                        // search form closes.
                        _focusedControlBeforeShowSearchForm = UGController.FocusedControl(this);
                        break;
                    case UGCommand.SearchFormClosed:
                        if (_focusedControlBeforeShowSearchForm != null)
                        {
                            // The prevent-show-search flag is raised only for the duration of the
                            // Focus call. Afterwards the saved control is forgotten, so a second
                            // close notification does nothing.
                            _controller.Notify(UGCommand.SetPreventShowSearchFlag, true);
                            _focusedControlBeforeShowSearchForm.Focus();
                            _controller.Notify(UGCommand.SetPreventShowSearchFlag, false);
                            _focusedControlBeforeShowSearchForm = null;
                        }
                        break;
                    case UGCommand.SearchQueryChanged:
                        var newq = (FindQuery)obj;
                        var wsp = GetActivePageWorkspace();
                        // Without an active workspace, the new query is dropped.
                        if (wsp == null) break;
                        wsp.SearchQuery = newq;
                        break;
                    case UGCommand.SetUpdateFormOwner:
                        SetUpdateFormOwner();
                        break;
                    case UGCommand.BringToFrontUpdateForm:
                        BringToFrontUpdateForm();
                        break;
                    case UGCommand.ReopenDatabaseWithLogs:
                        ReopenDatabaseWithLogs();
                        break;
                    case UGCommand.DisconnectServers:
                        var connections = (List<ConnectInfo>) obj;
                        // Each connection in the payload list is disconnected in turn.
                        foreach (var info in connections)
                        {
                            DisconnectConnection(info);
                        }
                        break;
                    case UGCommand.SetCreateMailboxStatus:
                        // A normal-priority status carrying the creating-mailbox resource text is
                        // posted before the progress dialog switches to its create-mailbox state.
                        SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_NORMAL, -1, -1, ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/CreatingMailbox"), false));
                        _progressDialog.SetCreateMailboxStatus();
                        break;
                    case UGCommand.SetLiveServerMode:
                        var mode = (LiveServerMode) obj;
                        SetLiveServerMode(mode);
                        break;
                    
                }
            }
            catch (Exception e)
            {
                // Every exception raised in a branch ends here and is logged with the command
                // name, message and stack trace, so Notification never throws to its caller.
                Log(LogType.FILE_ERROR, "Notification Error: " + command + " " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Disables the menu item and hides every entry of its drop-down, so a connected server's
        /// entry cannot be opened and shows no submenu.
        /// </summary>
        private void DisableMenuItem(ToolStripMenuItem item)
        {
            item.Enabled = false;
            if (item.DropDown != null)
            {
                foreach (ToolStripMenuItem i in item.DropDown.Items)
                {
                    i.Available = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the new-connection and Recent Connections menus for the given live-server mode.
        /// All shows both server kinds with nested submenus, while Exchange and Sql show one kind
        /// with its saved entries placed directly under Recent Connections.
        /// </summary>
        private void SetLiveServerMode(LiveServerMode mode)
        {
            switch (mode)
            {
                case LiveServerMode.All:
                    // In All mode, both recent submenus are cleared and refilled by
                    // LoadConnections, and the Recent Connections menu gets back its two nested
                    // submenus.
                    ClearConnectionMenu(mRecentEs, false);
                    ClearConnectionMenu(mRecentSql, false);
                    mAttachToEs.Available = true;
                    mCreateMailbox.Available = ProductManager.CreateNewMailboxEnabled;
                    mAttachToSqlServer.Available = true;
                    SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, true);
                    mRecentEs.Available = true;
                    mRecentSql.Available = true;
                    mRecentConnections.Available = true;

                    // The original ES and SQL submenus, the separator and the Clear item are put
                    // back in that order, undoing the flat layout the single-server modes leave
                    // behind.
                    mRecentConnections.DropDownItems.Clear();
                    mRecentConnections.DropDownItems.AddRange(new ToolStripItem[]{ mRecentEs, mRecentSql, mRecentConnectionsSeparator, mRecentConnectionsClear});
                    LoadConnections();
                    CheckSeparatorVisibility();
                    break;
                // Exchange mode hides every SQL option and lists the saved Exchange entries
                // directly under Recent Connections.
                case LiveServerMode.Exchange:
                    mAttachToEs.Available = true;
                    mCreateMailbox.Available = ProductManager.CreateNewMailboxEnabled;
                    mAttachToSqlServer.Available = false;
                    SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, false);
                    mRecentEs.Available = true;
                    mRecentSql.Available = false;
                    mRecentConnections.DropDownItems.Clear();
                    // With no saved Exchange connections, Recent Connections and its separator are
                    // hidden; otherwise both are shown.
                    if (!HasSavedConnections(InjectionTypes.Exchange))
                    {
                        mRecentConnections.Available = false;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, false);
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, true);
                    }
                    // New items are built instead of reusing mRecentEs's own items, because a
                    // ToolStripItem belongs to only one strip and adding it elsewhere removes it
                    // from mRecentEs. For example, three connections, a separator and Clear fill
                    // five slots in the same order.
                    ToolStripItem[] items = new ToolStripItem[mRecentEs.DropDownItems.Count];
                    for (int i = 0; i < mRecentEs.DropDownItems.Count; i++)
                    {
                        ToolStripItem menu = mRecentEs.DropDownItems[i];
                        if (menu is ToolStripSeparator)
                        {
                            items[i] = new ToolStripSeparator();
                        }
                        else if ((menu.Tag as string) is string
                            && (menu.Tag as string) == ClearTagString)
                        {
                            var newMenu = new ToolStripMenuItemEx();
                            newMenu.Tag = ClearTagString;
                            newMenu.Text = menu.Text;
                            newMenu.Click += new EventHandler(mRecentConnectionsClear_Click);
                            items[i] = newMenu;
                        }
                        else
                        {
                            // Any other entry is treated as a saved connection and gets a fresh
                            // menu item built from its ConnectInfo.
                            ConnectInfo info = (ConnectInfo)menu.Tag;
                            ToolStripMenuItem addMenu = CreateConnectionMenuItem(info);
                            // A server that is already connected appears disabled, with its
                            // submenu hidden.
                            if (_controller.IsServerConnected(info))
                            {
                                DisableMenuItem(addMenu);
                            }
                            items[i] = addMenu;
                        }
                    }
                    mRecentConnections.DropDownItems.AddRange(items);
                    break;
                // Sql mode mirrors Exchange mode: the Exchange and create-mailbox options are
                // hidden, and the saved SQL entries are copied directly under Recent Connections.
                case LiveServerMode.Sql:
                    mAttachToEs.Available = false;
                    mCreateMailbox.Available = false;
                    mAttachToSqlServer.Available = true;
                    SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, true);
                    mRecentEs.Available = false;
                    mRecentSql.Available = true;
                    mRecentConnections.DropDownItems.Clear();
                    if (!HasSavedConnections(InjectionTypes.MSSqlbackupFile))
                    {
                        mRecentConnections.Available = false;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, false);
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, true);
                    }
                    // The entries are copied for the same reason as in Exchange mode, so
                    // mRecentSql keeps its own items.
                    ToolStripItem[] sqlItems = new ToolStripItem[mRecentSql.DropDownItems.Count];
                    for (int i = 0; i < mRecentSql.DropDownItems.Count; i++)
                    {
                        ToolStripItem menu = mRecentSql.DropDownItems[i];
                        if (menu is ToolStripSeparator)
                        {
                            sqlItems[i] = new ToolStripSeparator();
                        }
                        else if ((menu.Tag as string) is string
                           && (menu.Tag as string) == ClearTagString)
                        {
                            var newMenu = new ToolStripMenuItemEx();
                            newMenu.Tag = ClearTagString;
                            newMenu.Text = menu.Text;
                            newMenu.Click += new EventHandler(mRecentConnectionsClear_Click);
                            sqlItems[i] = newMenu;
                        }
                        else
                        {
                            ConnectInfo info = (ConnectInfo)menu.Tag;
                            ToolStripMenuItem addMenu = CreateConnectionMenuItem(info);
                            if (_controller.IsServerConnected(info))
                            {
                                DisableMenuItem(addMenu);
                            }
                            sqlItems[i] = addMenu;
                        }
                    }
                    mRecentConnections.DropDownItems.AddRange(sqlItems);
                    break;
            }
            // The open button is refreshed once the menus are set, and also for a mode value that
            // matches none of the cases.
            serviceButtons1.UpdateOpenButtonState(_controller);
        }

        /// <summary>
        /// The scan starts at index 2, so the first two entries of the new-connection menu are
        /// never examined. Only connections not loaded from a file whose main source node equals id
        /// can match. The first match is removed and the method returns at once, so at most one
        /// entry goes and no index shifts during the loop.
        /// </summary>
        private void RemoveConnectionMenuItem(BaseId id)
        {
            for (int i = 2; i < mNewConnection.DropDownItems.Count; i++)
            {
                ToolStripMenuItem menu = mNewConnection.DropDownItems[i] as ToolStripMenuItem;
                if (menu != null && menu.Tag != null && menu.Tag is ConnectInfo)
                {
                    ConnectInfo info = (ConnectInfo)menu.Tag;
                    if (!info.FromFile && info.MainSourceNode == id)
                    {
                        mNewConnection.DropDownItems.Remove(menu);
                        return;
                    }                    
                }
            }
        }
    }
}
