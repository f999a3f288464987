/*
 * Runs the application's main window. It creates the UGController, registers itself and the
 * notification panel with it, and reacts to controller notifications by updating the title, menus,
 * status bar and tabs. Opening a file goes through the controller as UGCommand.OpenFile, and the
 * window then posts the actual open to its message queue. Tabs hold workspaces keyed by the int
 * value of ControlOwned, both in _workspaces and in each TabPage's Tag. Recent files and saved
 * connections are read again from the user settings through XmlManager each time their menus are
 * filled. Calls that may come from other threads are marshalled through InvokeIfRequired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Sdk.Utility;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using UiCommon.src;
using WELVATOR;
using WELVATOR.ServiceClasses;
using belrara;

namespace LordaRio.UI
{
    public partial class DbMainForm
    {
        #region Fields

        /// <summary>
        /// Tag of the "Clear" item that ends each recent connections menu.
        /// </summary>
        private const string ClearTagString = "ClearRecentConnections";

        private readonly UGController _controller;
        private readonly LicenseVersion _edition;
        private readonly HotKeys _hotKeys;
        /// <summary>
        /// Keyed by (int)ControlOwned, the same value AddWorkspace stores in the tab's Tag.
        /// </summary>
        private readonly Dictionary<int, UGWorkspace> _workspaces = new Dictionary<int, UGWorkspace>();
        private readonly List<ToolStripMenuItem> _disconnectItemsList = new List<ToolStripMenuItem>();
        private UGProgressDialog _progressDialog;
        private System.Windows.Forms.Control _focusedControlBeforeShowSearchForm;
        /// <summary>
        /// The logs folder passed to the last OpenFile call. OpenFileNotify reads it when it is
        /// given a file name; an empty value means no logs.
        /// </summary>
        private string _openLogsPath = string.Empty;

        #endregion

        /// <summary>
        /// The main window of the edition the licence step gave; it starts the controller and its first engine.
        /// </summary>
        public DbMainForm(LicenseVersion edition)
        {
            _edition = edition;
            // InitializeComponent must run first, because every later step sets text or handlers
            // on the designer's controls. The controller gets this window and the notification
            // panel as containers before the main workspace is created and given the controller.
            InitializeComponent();
            InitializeStrings();
            _hotKeys = new HotKeys(this);
            _controller = new UGController { MainForm = this };
            _controller.AddContainer(this);
            _controller.AddContainer(notificationPanel);
            AddWorkspace(ControlOwned.Main, ProductManager.ReadResource("App/Strings/DbMainForm/SourceTab"));
            InitializeSaving();
            InitializeMenus();
            InitializeSearch();

            mOpen.Click += (sender, e) => ShowOpenFileDialog();
            serviceButtons1.OpenClick += (sender, e) => ShowOpenFileDialog();
            mCloseFile.Click += (sender, e) => _controller.CloseFile();
            mExit.Click += (sender, e) => Close();
            InitializeConnections();
            Load += DbMainForm_Load;
            FormClosing += DbMainForm_FormClosing;
            // The window filters application messages so that hot keys work whichever control has
            // focus. FormClosing removes the filter.
            Application.AddMessageFilter(this);
        }

        #region Properties

        public UGController Controller
        {
            get { return _controller; }
        }

        public UGYesNoForm LastShownYesNoForm { get; set; }

        #endregion

        #region Initialization

        private void InitializeStrings()
        {
            Text = ProductManager.ProductName;
            mFile.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/File");
            mOpen.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Open");
            mCloseFile.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/CloseFile");
            mReopenDatabaseLogs.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/ReopenDatabaseLogs");
            mRemoveLogAndTempDatabase.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/RemoveLogAndTempDatabase");
            menuRecent.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/RecentFiles");
            mExit.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Exit");
            mAllowConnections.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Connections");
            mNewConnection.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/NewConnection");
            mAttachToEs.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/AttachToEs");
            mAttachToO365.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/AttachToO365");
            mCreateMailbox.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/CreateMailbox");
            mAttachToSqlServer.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/AttachToSqlServer");
            mRecentConnections.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/RecentConnections");
            mRecentEs.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/RecentEs");
            mRecentSql.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/RecentSql");
            mRecentConnectionsClear.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/ClearRecentConnections");
            // The common Clear item carries ClearTagString, the tag by which ClearConnectionMenu
            // recognises the Clear items.
            mRecentConnectionsClear.Tag = ClearTagString;
            mRecentConnectionsClear.Click += mRecentConnectionsClear_Click;
            mOptions.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Options");
            mPstEncoding.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/PstEncoding");
            PSTAnsi.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/PstAnsi");
            PSTUnicode.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/PstUnicode");
            mShowProgressDialog.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/ShowProgressDialog");
            mShowNotificationPanel.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/ShowNotificationPanel");
            mShowMailboxMismatchWarning.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/ShowMailboxMismatchWarning");
            mShowRemoveFolderWarning.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/ShowRemoveFolderWarning");
            mHelp.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Help");
            mHelpContents.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/HelpContents");
            mSupport.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/Support");
            mWebSite.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/WebSite");
            mOpenLogFolder.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/OpenLogFolder");
            mHelpLM.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/LicenseManager");
            mAbout.Text = ProductManager.ReadResource("App/Strings/DbMainForm/Menu/About");
        }

        private void DbMainForm_Load(object sender, EventArgs e)
        {
            // Controller start-up runs on Load, not in the constructor. If any step throws, the
            // remaining steps are skipped, and the error is logged and shown while the window
            // stays open.
            try
            {
                _controller.Initialize();
                ReloadRecentFiles(null);
                _controller.UpdateLiveServerMode();
                SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_NORMAL, -1, -1, Resources.UGStatusBar.ReadyText, false));
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_ERROR, "Load error: " + ex.Message + " " + ex.StackTrace);
                MessageBox.Show(this, ex.Message, ProductManager.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DbMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // StopActions is raised before the client is closed, and settings are saved before
                // the message filter is removed.
                _controller.StopActions = true;
                if (_controller.Client != null)
                {
                    _controller.Client.Close();
                }
                SaveAndFlushSettings();
                Application.RemoveMessageFilter(this);
            }
            catch (Exception ex)
            {
                // A failure is only logged. e.Cancel is never set, so the window still closes.
                Log(LogType.FILE_ERROR, "Closing error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        #region Helpers

        public void InvokeIfRequired(MethodInvoker method)
        {
            // Does nothing once the window is disposed. Invoke is synchronous, so a calling worker
            // thread waits until the UI thread has run the method.
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                Invoke(method);
            }
            else
            {
                method();
            }
        }

        private void Log(LogType type, string text)
        {
            Logger.Log(type, "[DbMainForm]" + text);
        }

        public bool PreFilterMessage(ref Message m)
        {
            // Returning true from the hot keys handler keeps the message from being dispatched any
            // further.
            return _hotKeys.PreFilterMessage(ref m);
        }

        #endregion

        #region Workspaces

        private UGWorkspace AddWorkspace(ControlOwned controlOwned, string caption)
        {
            // The tab and the dictionary share the key (int)controlOwned. Adding the same value
            // twice replaces the dictionary entry but leaves a second tab.
            var workspace = new UGWorkspace(controlOwned);
            var page = new TabPage(caption) { Tag = (int)controlOwned };
            page.Controls.Add(workspace);
            tabWorkspaces.TabPages.Add(page);
            _workspaces[(int)controlOwned] = workspace;
            workspace.SetController(_controller);
            return workspace;
        }

        public UGWorkspace GetWorkspace(int controlOwned)
        {
            UGWorkspace workspace;
            return _workspaces.TryGetValue(controlOwned, out workspace) ? workspace : null;
        }

        public UGWorkspace GetActivePageWorkspace()
        {
            TabPage page = tabWorkspaces.SelectedTab;
            // Returns null when no tab is selected, or when the tab's key has no workspace.
            return page == null ? null : GetWorkspace((int)page.Tag);
        }

        public TabPage GetTabPageByControlOwned(int controlOwned)
        {
            // Every tab's Tag must be an int, as AddWorkspace sets it. The first tab that matches
            // is returned, and null if none does.
            foreach (TabPage page in tabWorkspaces.TabPages)
            {
                if ((int)page.Tag == controlOwned)
                {
                    return page;
                }
            }
            return null;
        }

        public void SelectTab(int controlOwned)
        {
            TabPage page = GetTabPageByControlOwned(controlOwned);
            // An unknown key does nothing; a known one is selected on the UI thread.
            if (page != null)
            {
                InvokeIfRequired(() => tabWorkspaces.SelectedTab = page);
            }
        }

        #endregion

        #region Files

        private void ShowOpenFileDialog()
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = ProductManager.ReadResource("App/Strings/OpenFileDialog/Filter");
                dialog.Title = ProductManager.ReadResource("App/Strings/OpenFileDialog/Title");
                // The file is opened only when the dialog ends with OK.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenFile(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Opens the file (with its logs folder, for a database read with its transaction logs) in place of the one
        /// open now. Every control resets itself on UGCommand.OpenFile; the window opens the file on it.
        /// </summary>
        public void OpenFile(string fileName, string logsPath = "")
        {
            // The logs path is stored before Notify so that the window's handler for the OpenFile
            // command can find it through OpenFileNotify.
            _openLogsPath = logsPath;
            _controller.Notify(UGCommand.OpenFile, fileName);
        }

        private void OpenFileByName(OpenFileParams parameters)
        {
            try
            {
                // An open connection is closed first, and the main workspace's file info and
                // search state are cleared, before the new file is checked.
                if (_controller.Client != null && _controller.Client.IsConnected)
                {
                    _controller.StopActions = true;
                    _controller.Client.Close();
                    _controller.Notify(UGCommand.DspchNotifyGot, new Notify { Code = NotifyCode.NTFY_CLEAR_FILE_INFO }, ControlOwned.Main.ToString());
                    _controller.Notify(UGCommand.ClearSearchPanel, null, ControlOwned.Main.ToString());
                    _controller.Notify(UGCommand.ClearSearchStructs, null, ControlOwned.Main.ToString());
                    _controller.Notify(UGCommand.ResetSearchControl, null, ControlOwned.Main.ToString());
                }
                // A missing file, or a file that no engine takes, is reported as an error message
                // rather than thrown, and it does not go into the recent list.
                if (!File.Exists(parameters.FileName))
                {
                    _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error,
                        string.Format(ProductManager.ReadResource("App/Strings/DbMainForm/FileNotFound"), parameters.FileName)));
                    return;
                }
                if (!_controller.OpenFile(parameters))
                {
                    _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error,
                        string.Format(ProductManager.ReadResource("App/Strings/DbMainForm/NoEngineForFile"), parameters.FileName)));
                    return;
                }
                // Only a successful open is recorded, after which the recent files menu is
                // rebuilt.
                XmlManager.AddRecentFile(parameters.FileName, parameters.LogsPath);
                ReloadRecentFiles(parameters.FileName);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_ERROR, "OpenFileByName error: " + ex.Message + " " + ex.StackTrace);
                // Exceptions are logged and then reported to the user in the same way as the
                // checks above.
                _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, ex.Message));
            }
        }

        /// <summary>
        /// Opens the file named (with the logs folder OpenFile was given), or the one open now again (after the engine
        /// asked to reopen it). It runs after the other controls have reset themselves on the same command.
        /// </summary>
        private void OpenFileNotify(string fileName)
        {
            // An empty fileName means the current file is reopened, with its last logs folder if
            // it was opened with logs. Example: with an empty name, FileName "x" and
            // FileOpenedWithLogs true, x is reopened with LastLogsFolderName. With a non-empty
            // name, _openLogsPath is used instead.
            string name = string.IsNullOrEmpty(fileName) ? _controller.FileName : fileName;
            string logsPath = string.IsNullOrEmpty(fileName) ? (_controller.FileOpenedWithLogs ? _controller.LastLogsFolderName : string.Empty) : _openLogsPath;
            if (!string.IsNullOrEmpty(name))
            {
                // BeginInvoke posts the open to the message queue, so it starts only after the
                // current notification has returned. When no name is known, nothing happens.
                BeginInvoke((MethodInvoker)(() => OpenFileByName(new OpenFileParams { FileName = name, UseCache = true, CheckNetwork = true, LogsPath = logsPath })));
            }
        }

        /// <summary>
        /// Fills the recent files menu from the user settings; each item opens its file again.
        /// </summary>
        public void ReloadRecentFiles(string fileName)
        {
            // The menu is rebuilt from scratch on the UI thread. A null list counts as empty and
            // disables the menu. The fileName argument does not affect the result.
            InvokeIfRequired(() =>
            {
                menuRecent.DropDownItems.Clear();
                List<XmlManager.RecentFile> files = XmlManager.GetRecentFileList() ?? new List<XmlManager.RecentFile>();
                foreach (XmlManager.RecentFile file in files)
                {
                    // Each item's handler captures its own entry, so clicking it opens that file
                    // with that entry's logs folder.
                    XmlManager.RecentFile recent = file;
                    var item = new ToolStripMenuItem(recent.FileName) { Tag = recent };
                    item.Click += (sender, e) => OpenFile(recent.FileName, recent.LogFilesPath);
                    menuRecent.DropDownItems.Add(item);
                }
                menuRecent.Enabled = files.Count > 0;
            });
        }

        private void EnableFileReload(bool enable)
        {
            // The reload item is available only when enabled and the current file is one that
            // UGController says can have logs.
            InvokeIfRequired(() => mReopenDatabaseLogs.Available = enable && UGController.CanHaveLogsFiles(_controller.FileName));
        }

        /// <summary>
        /// Stops the opening or the operation that runs: the file is closed without asking.
        /// </summary>
        private void CancelCurrentOperation()
        {
            // CancelOpening is set only in the two parsing states, but the file is closed in every
            // state.
            if (_controller.CurrentState == State.ST_PARSING || _controller.CurrentState == State.ST_PARSINGSAVING)
            {
                _controller.CancelOpening = true;
            }
            _controller.CloseFile(false);
        }

        #endregion

        #region Engine notifications

        /// <summary>
        /// The window's part of an engine notification: its title, menus and status.
        /// </summary>
        private void DspchNotifyGot(Notify notify)
        {
            InvokeIfRequired(() =>
            {
                // Codes not listed change nothing here. The Open button state is refreshed after
                // every notification.
                switch (notify.Code)
                {
                    case NotifyCode.NTFY_STARTED:
                        SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_PARSE, -1, -1, Resources.UGStatusBar.StGetFileText, false));
                        break;
                    case NotifyCode.NTFY_FILE_OPENED:
                        Text = ProductManager.ProductName + " - " + Path.GetFileName(_controller.FileName);
                        break;
                    case NotifyCode.NTFY_INIT_INFO:
                        // Init info marks the file as ready: the state returns to none and
                        // reloading becomes possible.
                        _controller.CurrentState = State.ST_NONE;
                        EnableFileReload(true);
                        SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_NORMAL, -1, -1, Resources.UGStatusBar.ReadyText, false));
                        break;
                    // Both codes end an operation. A description on either is shown as an error
                    // message before the status returns to ready.
                    case NotifyCode.NTFY_BUILDING_TREE:
                    case NotifyCode.AsyncOperationCancelled:
                        _controller.CurrentState = State.ST_NONE;
                        if (!string.IsNullOrEmpty(notify.Description))
                        {
                            _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, notify.Description));
                        }
                        SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_NORMAL, -1, -1, Resources.UGStatusBar.ReadyText, false));
                        break;
                    // Resets the window to having no file: the title, the Close item, the reload
                    // item and the checked count.
                    case NotifyCode.NTFY_CLEAR_FILE_INFO:
                        Text = ProductManager.ProductName;
                        mCloseFile.Enabled = false;
                        EnableFileReload(false);
                        ShowCheckedCount(new CheckedElementsCnt());
                        SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_NORMAL, -1, -1, Resources.UGStatusBar.ReadyText, false));
                        break;
                }
                serviceButtons1.UpdateOpenButtonState(_controller);
            });
        }

        private void SetStatusNotify(UGStatusInfo status)
        {
            InvokeIfRequired(() =>
            {
                lStatus.Text = status.Text;
                // The bar shows only for a positive range. Maximum is set before Value, and Value
                // is clamped into 0..range: with a range of 100, a value of 130 shows 100 and -1
                // shows 0.
                pbStatus.Visible = status.ProgressRange > 0;
                if (status.ProgressRange > 0)
                {
                    pbStatus.Maximum = status.ProgressRange;
                    pbStatus.Value = Math.Max(0, Math.Min(status.ProgressValue, status.ProgressRange));
                }
            });
            // The progress dialog gets the same status, outside the block that is marshalled to
            // the UI thread.
            UpdateProgressDialog(status);
        }

        private void SetStatusExNotify(UGStatusInfoEx status)
        {
            // The extended status is shown like a plain one.
            SetStatusNotify(status);
        }

        /// <summary>
        /// Splitter 1 is the one of the notification panel; the others belong to the workspaces.
        /// </summary>
        private void SetSplitterInfoNotify(SplitterInfo info)
        {
            // Null info, or any splitter number other than 1, is ignored. Panel 2 targets Panel2
            // and any other panel number targets Panel1; a state of true shows the panel and false
            // collapses it.
            if (info != null && info.splitter_num == 1)
            {
                if (info.panel_num == 2)
                {
                    splitMessages.Panel2Collapsed = !info.state;
                }
                else
                {
                    splitMessages.Panel1Collapsed = !info.state;
                }
            }
        }

        private void EnableProgressDialogNotify(bool enable)
        {
            // The menu check and the dialog's flag are set to the same value. _progressDialog must
            // exist when this runs.
            InvokeIfRequired(() => mShowProgressDialog.Checked = _progressDialog.ShowDialogChecked = enable);
        }

        /// <summary>
        /// Writes the user settings and the log out.
        /// </summary>
        private void SaveAndFlushSettings()
        {
            // The options are saved before the log is flushed.
            SaveOptions();
            Logger.FlushXml();
        }

        #endregion

        #region Menus

        private void EnableMenuItems(List<ToolStripMenuItem> items, bool enable)
        {
            foreach (ToolStripMenuItem item in items)
            {
                item.Enabled = enable;
            }
        }

        /// <summary>
        /// The menus of the engine now loaded: PST encoding for PST/OST files, logs for databases.
        /// </summary>
        private void SetMenuItemsByProduct()
        {
            InvokeIfRequired(() =>
            {
                // PST encoding shows only when IsOlrOpened is true, and log removal only when it
                // is false. Each separator is shown exactly when the item paired with it is.
                mPstEncoding.Available = UGController.IsOlrOpened;
                mRemoveLogAndTempDatabase.Available = !UGController.IsOlrOpened;
                mOptionsSeparator1.Available = mPstEncoding.Available;
                mFileSeparator1.Available = mRemoveLogAndTempDatabase.Available;
            });
        }

        private void ClearConnectionMenu(ToolStripMenuItem menu, bool clearAll)
        {
            // Walks backwards so that removing an item does not shift the items still to be
            // visited. Without clearAll, only connection items, separators and Clear items are
            // removed, so any other item in the menu stays.
            for (int i = menu.DropDownItems.Count - 1; i >= 0; i--)
            {
                ToolStripItem item = menu.DropDownItems[i];
                if (clearAll || item.Tag is ConnectInfo || item is ToolStripSeparator || item.Tag as string == ClearTagString)
                {
                    menu.DropDownItems.RemoveAt(i);
                }
            }
        }

        private void SetNewConnectionMenuSeparatorsVisibility(ToolStripSeparator separator, bool visible)
        {
            separator.Available = visible;
        }

        /// <summary>
        /// Fills the Exchange and SQL Server recent connections menus from the user settings, each ending with a
        /// separator and its Clear item.
        /// </summary>
        private void LoadConnections()
        {
            // Connections of type MSSqlbackupFile go to mRecentSql and every other type goes to
            // mRecentEs. Items are only appended, so the menus must be cleared first or entries
            // repeat.
            foreach (ConnectInfo info in GetSavedConnections())
            {
                ToolStripMenuItem menu = info.InjectionType == InjectionTypes.MSSqlbackupFile ? mRecentSql : mRecentEs;
                menu.DropDownItems.Add(CreateConnectionMenuItem(info));
            }
            foreach (ToolStripMenuItem menu in new[] { mRecentEs, mRecentSql })
            {
                // Only a menu that has items gets the separator and the Clear item. An empty menu
                // is disabled.
                if (menu.DropDownItems.Count > 0)
                {
                    menu.DropDownItems.Add(new ToolStripSeparator());
                    var clear = new ToolStripMenuItemEx(mRecentConnectionsClear.Text) { Tag = ClearTagString };
                    clear.Click += mRecentConnectionsClear_Click;
                    menu.DropDownItems.Add(clear);
                }
                menu.Enabled = menu.DropDownItems.Count > 0;
            }
        }

        private void CheckSeparatorVisibility()
        {
            // The saved connections are read from the settings once for each type. The common
            // separator and Clear item show when either type has a saved connection.
            bool any = HasSavedConnections(InjectionTypes.Exchange) || HasSavedConnections(InjectionTypes.MSSqlbackupFile);
            mRecentConnectionsSeparator.Available = any;
            mRecentConnectionsClear.Available = any;
            SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, mRecentConnections.Available);
        }

        private bool HasSavedConnections(InjectionTypes type)
        {
            return GetSavedConnections().Exists(info => info.InjectionType == type);
        }

        /// <summary>
        /// The connections saved in the user settings, newest first.
        /// </summary>
        private List<ConnectInfo> GetSavedConnections()
        {
            var connections = new List<ConnectInfo>();
            XmlNode node = XmlManager.GetUserNode(XmlManager.ConnectionsTag);
            // Returns an empty list when the settings have no connections node.
            if (node == null)
            {
                return connections;
            }
            foreach (XmlNode connection in node.ChildNodes)
            {
                // EsWrapper is only a starting value; GetConnectionType sets the real type from
                // the element name. An element with no attributes, no id attribute or an
                // unrecognised name is skipped.
                var type = InjectionTypes.EsWrapper;
                if (connection.Attributes == null || connection.Attributes[XmlManager.IdTag] == null ||
                    !XmlManager.GetConnectionType(connection.Name, ref type))
                {
                    continue;
                }
                // Missing child elements become empty strings. The password is decrypted only when
                // it is non-empty, so an empty one never reaches Decrypt.
                string password = connection[XmlManager.PasswordTag] == null ? string.Empty : connection[XmlManager.PasswordTag].InnerText;
                connections.Add(new ConnectInfo
                {
                    muneItemText = connection.Attributes[XmlManager.IdTag].Value,
                    Host = connection[XmlManager.HostTag] == null ? string.Empty : connection[XmlManager.HostTag].InnerText,
                    Username = connection[XmlManager.UserNameTag] == null ? string.Empty : connection[XmlManager.UserNameTag].InnerText,
                    Password = string.IsNullOrEmpty(password) ? string.Empty : CommonUtils.Decrypt(password),
                    Mailbox = connection[XmlManager.MailboxOwnerAddressTag] == null ? string.Empty : connection[XmlManager.MailboxOwnerAddressTag].InnerText,
                    InjectionType = type,
                    FromFile = true
                });
            }
            return connections;
        }

        /// <summary>
        /// A menu item that connects to the server again with the saved settings.
        /// </summary>
        private ToolStripMenuItem CreateConnectionMenuItem(ConnectInfo info)
        {
            var item = new ToolStripMenuItemEx(info.muneItemText) { Tag = info };
            // The handler reads the connection from the clicked item's Tag at click time and sends
            // it through the controller.
            item.Click += (sender, e) => _controller.Notify(UGCommand.ConnectToSavedConnection, (ConnectInfo)((ToolStripItem)sender).Tag);
            return item;
        }

        /// <summary>
        /// Forgets the saved connections of the menu the Clear item ends (of all, for the common one).
        /// </summary>
        private void mRecentConnectionsClear_Click(object sender, EventArgs e)
        {
            // The Clear item's owner sets the scope. No owner, or mRecentConnections, removes
            // every saved connection; mRecentEs removes every non-SQL one; mRecentSql removes only
            // the SQL ones. Example: the Clear item at the end of mRecentSql removes only the
            // MSSqlbackupFile entries.
            var owner = ((ToolStripItem)sender).OwnerItem as ToolStripMenuItem;
            foreach (ConnectInfo info in GetSavedConnections())
            {
                bool sql = info.InjectionType == InjectionTypes.MSSqlbackupFile;
                if (owner == null || owner == mRecentConnections || owner == (sql ? mRecentSql : mRecentEs))
                {
                    // Entries are removed by their id, which is also the menu item's text.
                    XmlManager.RemoveConnection(info.muneItemText);
                }
            }
            SetLiveServerMode(_controller.LiveServerMode);
        }

        #endregion

        #region Bus

        public object Query(UGCommand command, object obj, string toElement = "")
        {
            // Answers the controller's queries. Commands not listed return null.
            switch (command)
            {
                case UGCommand.GetMainForm:
                    return this;
                case UGCommand.GetMainFormDisposedFlag:
                    return IsDisposed;
                case UGCommand.GetBtOpenFileState:
                    return serviceButtons1.OpenEnabled;
                case UGCommand.GetActivePageWorkspace:
                    return GetActivePageWorkspace();
                case UGCommand.GetSearchItemsEmulList:
                    return _controller.SearchItemsEmulList;
                case UGCommand.GetSearchItemsEmulNodeList:
                    return _controller.SearchItemsEmulNodeList;
                case UGCommand.GetActivePageControlOwned:
                    UGWorkspace workspace = GetActivePageWorkspace();
                    // With no selected tab, the answer is Main.
                    return workspace == null ? ControlOwned.Main : workspace.ControlOwned;
            }
            return null;
        }

        #endregion

        #region Auto-update

        public void CloseToUpdate()
        {
            try
            {
                Log(LogType.Info, "CloseToUpdate");
                // The updater is told about the close before the window closes. Close goes through
                // InvokeIfRequired so it runs on the UI thread, whichever thread calls.
                AutoUpdateCommonResources.UpdaterInputStream("[ClosingSuccess]");
                InvokeIfRequired(Close);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "CloseToUpdate error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        public void SetUpdateFormOwner()
        {
            try
            {
                AutoUpdateCommonResources.SetUpdateFormOwner(this, string.Empty);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "SetUpdateFormOwner error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        public void CheckUpdaterExitCode()
        {
        }

        public void SetCheckForUpdateState()
        {
        }

        /// <summary>
        /// Keeps the "update automatically" flag in the user settings and tells the updater's window.
        /// </summary>
        public void RefreshAutoUpdateFlag(string value)
        {
            // The flag is stored first, then sent to the updater as "[RefreshAutoUpdateFlag]"
            // followed by the value.
            XmlManager.ResourceSet(XmlManager.Product, "AutoUpdateEnable", value);
            AutoUpdateCommonResources.UpdaterInputStream("[RefreshAutoUpdateFlag]" + value);
        }

        #endregion
    }
}
