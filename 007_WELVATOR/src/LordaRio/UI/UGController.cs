/*
 * Part of UGController that connects the back-end client to the user interface. Callbacks from the
 * client (notifications, forms to show, parameters, index, injection and script data) arrive in
 * the On… methods, which turn them into UI commands through Notify or pass them to subscribed
 * handlers. The shared StopActions flag gates most of these paths. CloseFile, OnGotNotify and the
 * test-failure path set it and then close the client on a separate thread, and CloseClientThread
 * may reopen the same file afterwards. Tree queries go to Client directly for the main source, and
 * for any other source they go to an injector on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Forms;
using LordaRio.UI.UserControls.SearchEngine;
using LordaRio.UI.UserControls.ServiceButtons;
using TAFactory;
using WELVATOR;
using belrara;
using TAFactory.IconPack;
using Control = AsyncClient.DataTypes.Full.Control;

namespace LordaRio.UI
{    
    public partial class UGController
    {
        #region Construct User form methods

        /// <summary>
        /// Controls are added in a fixed order: the label at index 0, No at 1 and Yes at 2.
        /// ShowForm returns the index of the chosen control, so a caller tests that index, as
        /// CloseFile does when it checks for 2.
        /// </summary>
        public UserForm ConstructYesNoForm(string text, GuiCommand yes, GuiCommand no)
        {
            var form = new UserForm();
            var lblText = new Control
                              {
                                  Text = text,
                                  Type = ControlType.Label,
                                  DefaultButton = false,
                              };
            form.Controls.Add(lblText);
            form.Controls.Add(ConstructButton(Resources.Buttons.No, false, no));
            form.Controls.Add(ConstructButton(Resources.Buttons.Yes, true, yes));

            form.IdDialog = 1;

            return form;
        }

        /// <summary>
        /// Cmd is left at its default, so what the button does depends only on CmdGui, which
        /// ExecuteGuiCommand acts on after ShowForm.
        /// </summary>
        Control ConstructButton(string name, bool isDefault, GuiCommand command)
        {
            return new Control
                              {
                                  Text = name,
                                  Type = ControlType.Button,
                                  DefaultButton = isDefault,
                                  CmdGui = command
                              };
        }
        #endregion

        /// <summary>
        /// With showDialog true the close only happens after the user confirms. It resets the UI
        /// through a series of Notify commands, sets the stop flags and closes the client on its
        /// own thread.
        /// </summary>
        public void CloseFile(bool showDialog = true)
        {
            try
            {
                // Starts at 0 so that without a dialog no index is ever compared. The !showDialog
                // test below is what lets that case through.
                int result = 0;
                if (showDialog)
                {
                    string text = ProductManager.ReadResource("App/Strings/DialogForms/CloseFileConfirmBody");
                    string caption = ProductManager.ReadResource("App/Strings/DialogForms/CloseFileConfirmCaption");
                    // Both buttons carry gui_NONE, so ExecuteGuiCommand does nothing for them and
                    // only the returned index counts. Passing internalCall true keeps ShowForm
                    // from sending the chosen control's Cmd to the client.
                    UserForm form = ConstructYesNoForm(text, GuiCommand.gui_NONE, GuiCommand.gui_NONE);
                    result = ShowForm(form, null, caption, SystemIcons.Question, false, true);
                }
                // The form has three controls, so ShowForm takes its dialog branch and returns the
                // clicked index. Yes gives 2 and the close goes ahead, while No gives 1 and
                // nothing happens. With showDialog false, result stays 0 and the second condition
                // applies.
                if (result == 2 || !showDialog)
                {
                    LastOpenedFile = string.Empty;
                    Notify(UGCommand.DisableSaveButton, null, "");
                    // Setting the stop flags before the client is closed makes callbacks that
                    // arrive during shutdown return at once. This covers notifications, forms and
                    // main-source tree queries.
                    StopActions = true;
                    StopSaving = true;
                    Notify(UGCommand.ClearStatusBar, null, "");
                    Notify(UGCommand.DspchNotifyGot, new Notify { Code = NotifyCode.NTFY_CLEAR_FILE_INFO }, ControlOwned.Main.ToString());
                    Notify(UGCommand.DisableAllMessages, null, "");
                    Notify(UGCommand.ClearSearchPanel, null, ControlOwned.Main.ToString());
                    Notify(UGCommand.ClearSearchStructs, null, ControlOwned.Main.ToString());
                    Notify(UGCommand.ResetSearchControl, null, ControlOwned.Main.ToString());
                    if (showDialog)
                    {
                        // The message mask depends on IsEdbOpened, database or file, and both
                        // masks are filled with FileName.
                        string msg = IsEdbOpened ? string.Format(Resources.Messages.DatabaseClosedByUserMsgMask, FileName) : string.Format(Resources.Messages.FileClosedByUserMsgMask, FileName);
                        var notifyMsg = new NotificationMessage(NotificationMessage.MessageTypes.Information, msg, "");
                        Notify(UGCommand.AddMessage, notifyMsg, "");
                    }
                    Notify(UGCommand.ReloadRecentFiles, null, "");
                    // Client.Close and any reopen run on a separate STA thread, so this method
                    // does not wait for them. UpdateLiveServerMode is called right after the
                    // thread starts, not after the close finishes.
                    var closeThread = new Thread(CloseClientThread) { Name = "CloseFileThread" };
                    closeThread.SetApartmentState(ApartmentState.STA);
                    closeThread.Start();
                    UpdateLiveServerMode();
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and any flags already set stay set.
                Logger.Log(LogType.FileError, "[UGController]CloseFile error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Chooses the live server mode from the loaded DLL sets. Pelnerix or Olr together with DrSql
        /// gives All; Pelnerix or Olr alone gives Exchange. Anything else gives Sql, including when no
        /// DLL set is enabled.
        /// </summary>
        public void UpdateLiveServerMode()
        {
            // The All test must come before the Exchange test. With the order reversed, Pelnerix
            // or Olr together with DrSql would stop at Exchange.
            if (UsePelnerixDlls || UseOlrDlls)
            {
                if (UseDrSqlDlls)
                {
                    SetLiveServerMode(LiveServerMode.All);
                    return;
                }
            }
            if (UsePelnerixDlls || UseOlrDlls)
            {
                SetLiveServerMode(LiveServerMode.Exchange);
                return;
            }
            SetLiveServerMode(LiveServerMode.Sql);
        }


        /// <summary>
        /// Closes the client and then, if one of the reopen flags is set, asks the UI to open the
        /// same FileName again. Each flag is cleared before the reopen request, so the reopen
        /// happens only once per flag.
        /// </summary>
        private void CloseClientThread()
        {
            try
            {
                Logger.Log(LogType.FileInfo, "[UGController]CloseClientThread Start");
                Client.Close();
                // The password branch wins when both flags are set. In that case only the password
                // flag is cleared, and RemoveLogsAndReopenAfterClose stays set for a later close.
                if (ReopenPasswordProtectionPstAfterClose)
                {
                    // The file name is recorded as the last one for which a password was requested
                    // before the reopen is sent.
                    LastRequestedPasswordFileName = FileName;
                    ReopenPasswordProtectionPstAfterClose = false;
                    OpenFileParams parameters = new OpenFileParams
                    {
                        FileName = FileName,
                        UseCache = true,
                        ShowDeletedItemsMode = ShowDeletedItems,
                        TimeZone = TimeZone,
                        CheckNetwork = true,
                        LogsPath = ""
                    };
                    Notify(UGCommand.OpenFileByName, parameters, "");
                }
                else if (RemoveLogsAndReopenAfterClose)
                {
                    // The log and temporary database are removed before the reopen. LogsPath is
                    // filled only when the file was first opened with logs, and it is left empty
                    // otherwise.
                    ProductManager.RemoveLogAndTempDatabase();
                    RemoveLogsAndReopenAfterClose = false;
                    OpenFileParams parameters = new OpenFileParams
                    {
                        FileName = FileName,
                        UseCache = true,
                        ShowDeletedItemsMode = ShowDeletedItems,
                        TimeZone = TimeZone,
                        CheckNetwork = true,
                        LogsPath = ""
                    };
                    if (FileOpenedWithLogs)
                    {
                        parameters.LogsPath = LastLogsFolderName;
                    }
                    Notify(UGCommand.OpenFileByName, parameters, "");
                }

                Logger.Log(LogType.FileInfo, "[UGController]CloseClientThread End");
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.FileError, "[UGController]CloseClientThread error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles every notification from the client. A series of independent code checks runs in
        /// order and turns each code into status, message, dispatch or close actions. It always
        /// returns GQST_STUB except in the console-recoverer case.
        /// </summary>
        public QueryState OnGotNotify(Notify data)
        {
            Logger.Log(LogType.FileInfo, "[UGController]OnGotNotify " + data.Code);
            // In console-recoverer mode with a handler subscribed, the handler alone handles the
            // notification and its result is returned. None of the steps below run.
            if (_notifyGot != null && ConsoleRecoverer)
            {
                return _notifyGot(data);
            }
            if (StopActions)
            {
                return QueryState.GQST_STUB;
            }
            data.Description = Utils.ParseString(data.Description, false, false);
            // These three codes mark the database as opened. This happens before the CancelOpening
            // check, so a notification that is then swallowed still sets DatabaseOpened.
            if (data.Code == NotifyCode.NTFY_BUILDING_TREE || data.Code == NotifyCode.NTFY_FILE_OPENED_SAVED || data.Code == NotifyCode.NTFY_FILE_OPENED)
            {
                DatabaseOpened = true;
            }
            // NTFY_STARTED is dropped while a parse or parse-and-save is already running.
            if (data.Code == NotifyCode.NTFY_STARTED)
            {
                if (CurrentState == State.ST_PARSING || CurrentState == State.ST_PARSINGSAVING)
                {
                    return QueryState.GQST_STUB;
                }
            }
            // While CancelOpening is set, the first tree-building or opened-saved notification is
            // swallowed and the flag is reset, so later ones run normally. Other codes pass
            // through untouched.
            if (CancelOpening)
            {
                if (data.Code == NotifyCode.NTFY_BUILDING_TREE || data.Code == NotifyCode.NTFY_FILE_OPENED_SAVED)
                {
                    CancelOpening = false;
                    return QueryState.GQST_STUB;
                }
            }

            if (data.Code == NotifyCode.NTFY_BUILDING_TREE)
            {
                Notify(UGCommand.SetStatus, new UGStatusInfo(StatusMessagePriority.MP_PARSE, -1, -1, "", false), "");
                // The form is shown before StopActions is set. OnShowFormGot drops forms when
                // StopActions is true and needShow is false, so reversing these steps would lose
                // the form.
                UserForm form = ConstructNdrUserForm(data.Code);
                OnShowFormGot(form, false, SystemIcons.Information);
                StopActions = true;
                StopSaving = true;
                // The status bar is kept only when a save is running with injection. In every
                // other state it is cleared.
                if (CurrentState != State.ST_SAVING || !IsInjection)
                {
                    Notify(UGCommand.ClearStatusBar, null, "");
                }
            }

            if (data.Code == NotifyCode.NTFY_FILE_OPENED_SAVED)
            {
                StopActions = true;
                StopSaving = true;
                // This code is dispatched to Main here, followed by a password request. The
                // general dispatch below skips it, so Main receives it exactly once.
                Notify(UGCommand.DspchNotifyGot, data, ControlOwned.Main.ToString());
                Notify(UGCommand.RequestPassword, null, "");
            }
            if (data.Code == NotifyCode.NTFY_SAVING_OPERATIONS || data.Code == NotifyCode.NTFY_SAVING_ACQUIRING_OPERATIONS)
            {
                if (Client.IsConnected)
                {
                    Notify(UGCommand.DisableSaveButton, null, "");
                }
                StopActions = true;
                StopSaving = true;
                Notify(UGCommand.ClearStatusBar, null, "");
                // As in CloseFile, the client is closed on a separate STA thread so that this
                // callback returns without waiting.
                var closeThread = new Thread(CloseClientThread) { Name = "CloseClientThread" };
                closeThread.SetApartmentState(ApartmentState.STA);
                closeThread.Start();
            }
            if (data.Code != NotifyCode.NTFY_FILE_OPENED_SAVED)
            {
                // Every other code is dispatched while holding _syncObj, which serialises it with
                // other code that locks the same object.
                lock (_syncObj)
                {
                    Notify(UGCommand.DspchNotifyGot, data, ControlOwned.Main.ToString());
                }   
            }
            if (data.Code == NotifyCode.NTFY_INIT_INFO)
            {
                PstPassword = string.Empty;
            }
            // Outside console-recoverer mode the handler is still called, but its return value is
            // ignored and GQST_STUB is returned.
            if (_notifyGot != null)
            {
                _notifyGot(data);
            }
            if (data.Code == NotifyCode.NTFY_CONNECT_LOST)
            {
                string msg = IsEdbOpened ?
                                 ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionIsLost") :
                                 ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionIsLostFile");
                // The description is expected to be "exchange;database". For example, "EX1;DB2"
                // splits into two parts that fill {0} and {1}. An empty description or any other
                // part count adds no message at all.
                if (!String.IsNullOrEmpty(data.Description))
                {
                    string [] parts = data.Description.Split(new[] { ';' });
                    if (parts.Length == 2)
                    {
                        string exchangeName = parts[0];
                        string databaseName = parts[1];
                        msg = String.Format(msg, exchangeName, databaseName);
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.RestoreConnectionLost, NotificationMessage.MessageTypes.Warning, msg, "", true, true), "");
                    }

                }
            }


            if (data.Code == NotifyCode.NTFY_CONNECT_RESTORED)
            {
                // While a file (not a database) is being exported, the restart-export text is
                // used. Every other case gets the general restored text.
                if (!IsEdbOpened && CurrentState == State.ST_SAVING)
                {
                    string msg = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionRestoredExportRestart");
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Information, msg, ""), "");
                }
                else
                {
                    string msg = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionRestored");
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Information, msg, ""), "");
                }

            }

            // Handled like the saving codes above, except that this close thread is started
            // without a name or an STA setting.
            if (data.Code == NotifyCode.NTFY_TEST_CONNECT_FAILED)
            {
                if (Client.IsConnected)
                {
                    Notify(UGCommand.DisableSaveButton, null, "");
                }
                StopActions = true;
                StopSaving = true;
                Notify(UGCommand.ClearStatusBar, null, "");
                var thread = new Thread(CloseClientThread);
                thread.Start();
            }

            if (data.Code == NotifyCode.NTFY_NEED_LOGS)
            {
                // Both log notifications set this flag and both post under the CantFindLogs
                // message id. Only the text they read differs.
                ReceivedLogsNotFountNotify = true;
                string msg = ProductManager.ReadResource("App/Strings/NotificationPanelOperationMessages/CantFindLogs");
                // The folder is formatted with exactly one trailing separator. For example, both
                // "C:\Logs" and "C:\Logs\\" become "C:\Logs\".
                if (msg.Contains("{0}"))
                {
                    msg = String.Format(msg, LastLogsFolderName.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar);
                }
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.CantFindLogs, NotificationMessage.MessageTypes.Warning, msg, "", true, true), "");
            }

            if (data.Code == NotifyCode.NTFY_LOGS_NOT_MATCHED)
            {
                ReceivedLogsNotFountNotify = true;
                string msg = ProductManager.ReadResource("App/Strings/NotificationPanelOperationMessages/LogsDoNotMatchDatabase");
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.CantFindLogs, 
                    NotificationMessage.MessageTypes.Warning, msg, "", true, true), "");
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// Normalises a form's texts and then either shows it in a window or prints its first text
        /// to the console. When StopActions is set the form is dropped unless needShow is true.
        /// </summary>
        public QueryState OnShowFormGot(UserForm form, bool needShow = false, Icon icon = null)
        {
            // The non-short-circuit & on two bools gives the same result as && here.
            if (StopActions & !needShow)
            {
                return QueryState.GQST_STUB;
            }
            form.StringParam = Utils.ParseString(form.StringParam, false, false);
            if (form.Controls != null)
            {
                foreach (Control control in form.Controls)
                {
                    if (control != null)
                    {
                        // The third ParseString argument is true only for a two-control form whose
                        // second control has Cmd 0, when the OS is not Server Core. Any other form
                        // passes false for every control.
                        control.Text = Utils.ParseString(control.Text, false, form.Controls.Count == 2 && form.Controls[1].Cmd == 0 && !CommonUtils.CheckServerCoreOs());   
                    }
                }    
            }
                
            Logger.Log(LogType.FileInfo, "[UGController]OnShowFormGot");
            // The console recoverer and the silent batch have no window: their forms' texts go to the console.
            if (UGStartup.RunMode != MainMode.Console && UGStartup.RunMode != MainMode.CommandLine)
            {
                // Called with internalCall false, so after a dialog the chosen control's Cmd is
                // sent to the client.
                ShowForm(form, MainForm.Icon, ProductManager.ProductName, null, true, false, icon);
            }
            else if (form.Controls.Count >= 1)
            {
                Console.WriteLine(form.Controls[0].Text);
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// Shows a user form and reports the answer. It returns 0 for two-control forms,
        /// GQST_CANCEL cast to int for forms answered automatically, and otherwise the index of the
        /// clicked control. The UI work always runs on MainForm's thread.
        /// </summary>
        public int ShowForm(UserForm form, Icon icon, string caption, Icon bodyIcon, bool pauseUi, bool internalCall, Icon pictureIcon = null)
        {
            if (icon == null)
            {
                icon = MainForm.Icon;
            }

            var formRet = 
                new FormRet(() => { if (UserFormManager.ActiveForm != null)
                                    {
                                        Thread.Sleep(20);
                                        UserFormManager.ActiveForm.AllowClosing = true;
                                        UserFormManager.ActiveForm.Close();
                                        UserFormManager.ActiveForm = null;
                                        Thread.Sleep(20);
                                    }
                                    return 0;}
                                    );

            // On the UI thread itself the call runs at once: waiting there for a posted call would never end.
            IAsyncResult result;
            if (MainForm.InvokeRequired)
            {
                result = MainForm.BeginInvoke(formRet);
                MainForm.EndInvoke(result);
            }
            else
            {
                formRet();
            }

            // A two-control form opens no dialog. Its text becomes a notification message and its
            // second control is acted on as if it had been pressed.
            if (form.Controls.Count == 2)
            {
                // FormRole 2 maps to Warning, 0 to Information and 1 to Error. Any other role adds
                // no message but still runs the second control.
                if (form.FormRole == 2)
                {
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Warning, form.Controls[0].Text, ""), "");
                }
                else if (form.FormRole == 0)
                {
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Information, form.Controls[0].Text, ""), "");
                }
                else if (form.FormRole == 1)
                {
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, form.Controls[0].Text, ""), "");
                }
                // The GUI-side command runs first, then any client command. A control with both
                // set triggers both.
                if (form.Controls[1].CmdGui != GuiCommand.gui_NONE)
                {
                    ExecuteGuiCommand(form.Controls[1], form);
                }
                if (form.Controls[1].Cmd != 0)
                {
                    Client.SendFormCommand(form.Controls[1].Cmd, form);
                }
                return 0;
            }
            else if (ProductManager.CanReloadFile && form.Controls.Count == 3 && form.Controls[2].Cmd == 104)
            {
                // For internal calls nothing is sent. Only GQST_CANCEL is returned.
                if (!internalCall)
                {
                    if (UseOpenCache)
                    {
                        Client.SendFormCommand(form.Controls[2].Cmd, form);
                    }
                    else
                    {
                        Client.SendFormCommand(form.Controls[1].Cmd, form);
                        UseOpenCache = true;
                    }
                }
                return (int)QueryState.GQST_CANCEL;
            }
            else
            {
                formRet = new FormRet(() =>
                                          {
                                              // UserFormManager.ShowForm returns the index into
                                              // form.Controls of the control the user chose, and
                                              // that index selects the control below.
                                              int index = UserFormManager.ShowForm(form, icon, caption, bodyIcon, pauseUi, pictureIcon);

                                              Control control = form.Controls[index];
                                              try
                                              {
                                                  // The pair Cmd 102 and gui_CONTINUE starts
                                                  // RunLowLevel instead of sending the command to the
                                                  // client.
                                                  if (control.Cmd == 102 && control.CmdGui == GuiCommand.gui_CONTINUE)
                                                  {
                                                      RunLowLevel();
                                                  }
                                                  else if (!internalCall)
                                                  {
                                                      Client.SendFormCommand(control.Cmd, form);
                                                  }
                                              }
                                              catch (Exception ex)
                                              {
                                                  Logger.Log(LogType.FileError, "[UGController]ShowForm error " + ex.Message + " " + ex.StackTrace);
                                              }
                                              // This runs even when the block above threw, so the
                                              // GUI command still takes effect after a logged
                                              // client error.
                                              ExecuteGuiCommand(control, form);
                                              return index;
                                          });
                if (MainForm.InvokeRequired)
                {
                    result = MainForm.BeginInvoke(formRet);
                    // EndInvoke hands back the delegate's boxed return value, which is the chosen
                    // index, and waits for it.
                    return (int)MainForm.EndInvoke(result);
                }
                return formRet();
            }
        }

        /// <summary>
        /// Carries out the UI side of a chosen control's CmdGui. Commands without a case here, such
        /// as gui_NONE, do nothing.
        /// </summary>
        protected void ExecuteGuiCommand(Control ctrl, UserForm form)
        {
            switch (ctrl.CmdGui)
            {
                case GuiCommand.gui_CONTINUE:
                    Notify(UGCommand.ReOpenFile, null, "");
                    Notify(UGCommand.ClearCtrl, "~UGStatusBar", "");
                    SetStatus(StatusMessagePriority.MP_PARSE, Resources.UGStatusBar.StGetFileText, 0, 100, false, ControlOwned.Main);
                    break;

                case GuiCommand.gui_GIVE_UP:
                    // A give-up answer expects control 1 to be a table. The file to open is taken
                    // from the second field of the selected row, and an empty name opens nothing.
                    Control table = form.Controls[1];
                    if (table.Type == ControlType.Table)
                    {
                        var tableEx = table.Table;
                        List<SimpleField> fields = tableEx.Rows[tableEx.SelectedRow];
                        string fname = fields[1].Text;
                        if (fname.Length > 0)
                        {
                            // The Init is kept in _init as well as being passed on with
                            // OpenContainer.
                            _init = new Init
                            {
                                InContainer = false,
                                OpenExisting = false,
                                SilentMode = false,
                                FullScan = false,
                                Fname = fname,
                            };
                            Notify(UGCommand.OpenContainer, _init, "");
                        }
                    }
                    break;

                case GuiCommand.gui_CANCEL:
                    Notify(UGCommand.ClearCtrl, null, "");
                    Notify(UGCommand.CloseFile, null, "");
                    SetStatus(StatusMessagePriority.MP_NORMAL, Resources.UGStatusBar.ReadyText);
                    // The thread that ran the command blocks for half a second after the close and
                    // status update are queued.
                    Thread.Sleep(500);
                    break;

                case GuiCommand.gui_RECOVER:
                    // Recover runs with true here. gui_OK first checks the tree root and then runs
                    // with false.
                    Notify(UGCommand.RunRecover, true, "");
                    SetStatus(StatusMessagePriority.MP_RECOVER, "");
                    break;

                case GuiCommand.gui_OK:
                    Notify(UGCommand.TreeCheckRoot, null, "");
                    Notify(UGCommand.RunRecover, false, "");
                    break;

                case GuiCommand.gui_STOP_OPERATION:
                    Notify(UGCommand.ClearCtrl, null, "");
                    break;

                case GuiCommand.gui_CLOSE_FORM:
                    break;

                case GuiCommand.gui_OPEN_OLR:
                    // A synthetic tree-building notification with the description "NDR" is pushed
                    // through DspchNotifyGot.
                    var notify = new Notify
                    {
                        Code = NotifyCode.NTFY_BUILDING_TREE,
                        Description = "NDR"
                    };
                    Notify(UGCommand.DspchNotifyGot, notify, "");
                    break;
                       
            }
        }

        /// <summary>
        /// Passes the finished index task to the subscribed handler unless StopActions is set.
        /// </summary>
        public QueryState OnRealtimeIndexEnded(IndexTask task)
        {
            if (StopActions)
            {
                return QueryState.GQST_STUB;
            }
            if (_realtimeIndexEnded != null)
            {
                _realtimeIndexEnded(task);
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// Picks out the version and prints the switch list before passing the whole list to the
        /// subscribed handler. All of this is skipped once StopActions is set.
        /// </summary>
        public QueryState OnGotParams(ParamList paramList)
        {
            if (StopActions)
            {
                return QueryState.GQST_STUB;
            }
            foreach (InitParam param in paramList.Params)
            {
                if (param.Key == "version")
                {
                    ExchangeVersion = param.Value;
                }
                else if (param.Key == "/switchlist".Substring(1).ToLower())
                {
                    Console.WriteLine(param.Value);
                }
            }
            if (_paramsGot != null)
            {
                _paramsGot(paramList);
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// Looks up which control owns an object through SqlSearchList, keyed by its Id and SubId.
        /// A missing key or a null node both give Main.
        /// </summary>
        public ControlOwned GetControlOwned(BaseId objId)
        {
            LordaRio.UI.Controls.UGTreeNode node = null;
            var idSubId = new IdSubId(objId.Id, objId.SubId);
            if (SqlSearchList.ContainsKey(idSubId))
            {
                node = SqlSearchList[idSubId];
            }

            if (node != null)
            {
                return node.ControlOwned;
            }
            return ControlOwned.Main;
        }

        public QueryState OnGotInjectionData(InjectionData injectionInfo)
        {
            if (StopActions)
            {
                return QueryState.GQST_STUB;
            }
            if (_injectionDataGot != null)
            {
                _injectionDataGot(injectionInfo);
            }
            return QueryState.GQST_STUB;
        }

        public QueryState OnGotCreationScript(ObjId id, string script)
        {
            if (StopActions)
            {
                return QueryState.GQST_STUB;
            }

            if (_creationScriptGot != null)
            {
                _creationScriptGot(id, script);
            }

            return QueryState.GQST_STUB;
        }

        public virtual List<string> GetExtensions()
        {
            return Client.GetFileExtensions();
        }

        public virtual ProductFeatures GetProductFeature()
        {
            return Client.GetProductFeature();
        }

        /// <summary>
        /// Builds a 32-bit ImageList from the icon ids the client reports, reading the icons from
        /// the _dllName library, and hands the list to the UI.
        /// </summary>
        public virtual void GetIconList()
        {
            Logger.Log(LogType.FileInfo, "[UGController]GetIconList start...");
            var result = Client.GetIconList();
    
            _imageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };

            var iconExtr = new IconExtractor(_dllName);
            if (result != null)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    // Negative ids and icons that cannot be found are skipped, so image positions
                    // can differ from list positions. For example, ids [3, -1, 5] give images at
                    // positions 0 and 1.
                    if (result[i] >= 0)
                    {
                        var icon = iconExtr.GetIconById(result[i]);
                        if (icon != null)
                        {
                            _imageList.Images.Add(icon);    
                        }
                    }
                }   
            }

            // The list is sent even when the client returned null. In that case the UI receives an
            // empty list.
            Notify(UGCommand.SetImageList, _imageList, "");

            Logger.Log(LogType.FileInfo, "[UGController]GetIconListEnd...");
        }

        public virtual void GetPartitions(ref TableEx table)
        {
            Client.GetPartitions(ref table);
        }

        /// <summary>
        /// Only the main source passes the filter on, and only while StopActions is clear. Every
        /// other source returns without doing anything.
        /// </summary>
        public virtual void SetFilter(ulong filter, ObjectSourcesTypes source = 0)
        {
            if (StopActions || source != ObjectSourcesTypes.Main)
                return;

            Client.SetFilter(filter);
        }

        /// <summary>
        /// Main-source requests go straight to Client and are blocked by StopActions. Other sources
        /// are served on a background STA thread through GetSubLayerConnection, whatever
        /// StopActions is.
        /// </summary>
        public virtual void GetSubLayer(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.Main)
        {
            if (StopActions && source == ObjectSourcesTypes.Main)
                return;       
            if (source == ObjectSourcesTypes.Main)
            {
                Client.GetSubLayer(obj);
            }
            else
            {
                var thread = new Thread(GetSubLayerConnection) { Name = "GetSubLayerConnection" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(new ConnectionThreadParams(obj, source));     
            }
        }

        /// <summary>
        /// Thread body for non-main sources. It asks that source's injector for the sub-layer,
        /// clears any earlier web-error mark on the tree node, and passes non-empty results to
        /// NodesGot as owned by Destination.
        /// </summary>
        public void GetSubLayerConnection(object obj)
        {
            var prms = (ConnectionThreadParams)obj;
            try
            {
                var result = GetInjector(prms.Source).GetSubLayer(prms.ObjId);
                var node =
                    (LordaRio.UI.Controls.UGTreeNode)Request(UGCommand.FindNode, prms.ObjId, "");
                if (node != null && node.GotWebException)
                {
                    node.GotWebException = false;
                }
                // An empty or null result raises nothing, and neither does a missing NodesGot
                // subscriber.
                if (result != null && result.Count > 0 && this.NodesGot != null)
                {
                    NodesGot(result, ControlOwned.Destination.ToString());
                }
            }
            catch (Exception ex)
            {
                // Only a WebException wrapped as the inner exception marks the node and goes to
                // CheckWebException. Every error is logged.
                if (ex.InnerException is WebException)
                {
                    var node =
                        (LordaRio.UI.Controls.UGTreeNode)Request(UGCommand.FindNode, prms.ObjId, "");
                    if (node != null)
                    {
                        node.GotWebException = true;
                    }
                    CheckWebException(ex);
                }
                Logger.Log(LogType.FileError, "GetSubLayerES Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same routing as GetSubLayer: Client for the main source while StopActions is clear, and
        /// a background STA thread through GetSubCntConnection otherwise.
        /// </summary>
        public virtual void GetSubCnt(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.Main)
        {
            if (StopActions && source == ObjectSourcesTypes.Main)
                return;
            if (source == ObjectSourcesTypes.Main)
            {
                Client.GetSubCnt(obj);    
            }
            else
            {
                var thread = new Thread(GetSubCntConnection) { Name = "GetSubCntConnection" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(new ConnectionThreadParams(obj, source));
                
            }
        }

        /// <summary>
        /// Asks the source's injector for the count and raises SubCntGot as owned by Destination.
        /// The injector is queried only when a subscriber exists.
        /// </summary>
        public void GetSubCntConnection(object obj)
        {
            try
            {
                var parameters = (ConnectionThreadParams)obj;
                if (this.SubCntGot != null)
                {
                    this.SubCntGot(parameters.ObjId,
                                   GetInjector(parameters.Source).GetSubCnt(parameters.ObjId), ControlOwned.Destination.ToString());
                }
            }
            catch (Exception ex)
            {
                // Every exception here goes to CheckWebException, not only one wrapping a
                // WebException, and is then logged.
                CheckWebException(ex);
                Logger.Log(LogType.FileError, "GetSubCntES Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same routing as GetSubLayer: Client for the main source while StopActions is clear, and
        /// a background STA thread through GetItemsConnection for any other source.
        /// </summary>
        public virtual void GetItems(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.Main)
        {
            if (StopActions && source == ObjectSourcesTypes.Main)
                return;
            if (source == ObjectSourcesTypes.Main)
            {
                Client.GetItems(obj);
            }
            else
            {
                var thread = new Thread(GetItemsConnection) { Name = "GetItemsConnection" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(new ConnectionThreadParams(obj, source));
            }
        }
    }
}
