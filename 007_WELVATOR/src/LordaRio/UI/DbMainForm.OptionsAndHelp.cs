/*
 * Keeps the main form's options, File, Help, licence and update-check actions in one place, wired
 * once by InitializeMenus. Menu clicks either change state held by _controller or call the helpers
 * below. LoadOptions reads the saved options and pushes them into _controller, and SaveOptions
 * writes back only the values that changed. The Help, URL, log-folder, licence and update helpers
 * each catch their own exceptions and write them to the log, so a failure there never stops the
 * form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using UiCommon.src;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    public partial class DbMainForm
    {
        #region Fields

        /// <summary>
        /// Where the options are kept in the user settings.
        /// </summary>
        private const string OptionsPath = "Options/";

        #endregion

        #region Options

        /// <summary>
        /// The Options, File and Help menus, the demo banner, the hotkeys and the update check at the start.
        /// </summary>
        private void InitializeMenus()
        {
            PSTAnsi.Click += (sender, e) => _controller.SetPstEncoding(UGController.PstEncodings.Ansi);
            PSTUnicode.Click += (sender, e) => _controller.SetPstEncoding(UGController.PstEncodings.Unicode);
            // CheckOnClick has already flipped Checked by the time Click runs, so the controller
            // gets the new state.
            mShowMailboxMismatchWarning.Click += (sender, e) => _controller.ShowMailboxMismatchWarning = mShowMailboxMismatchWarning.Checked;
            mShowRemoveFolderWarning.Click += (sender, e) => _controller.ShowRemoveFolderWarning = mShowRemoveFolderWarning.Checked;
            mReopenDatabaseLogs.Click += (sender, e) => ReopenDatabaseWithLogs();
            mRemoveLogAndTempDatabase.Click += (sender, e) => _controller.RemoveLogAndTempDatabase();
            mHelpContents.Click += (sender, e) => ShowHelp(Resources.Common.HelpStartPage);
            mSupport.Click += (sender, e) => OpenUrl(ProductManager.SupportUrl);
            mWebSite.Click += (sender, e) => OpenUrl(ProductManager.ProductUrl);
            mOpenLogFolder.Click += (sender, e) => OpenLogFolder();
            mAbout.Click += (sender, e) => ShowAbout();
            mHelpLM.Click += (sender, e) => RunLicenseManager();

            lDemoBanner.Text = ProductManager.ReadResource("App/Strings/DbMainForm/DemoBanner");
            lnkDemoOrder.Text = ProductManager.ReadResource("App/Strings/DbMainForm/DemoOrder");
            // The link is placed 12 pixels right of the auto-sized label after its text is set, so
            // it follows the label's width in any language.
            lnkDemoOrder.Location = new System.Drawing.Point(lDemoBanner.Right + 12, lDemoBanner.Top);
            lnkDemoOrder.LinkClicked += (sender, e) => OpenUrl(ProductManager.OrderUrl);
            bCloseDemoBanner.Click += (sender, e) => _controller.Notify(UGCommand.CloseDemoBanner);
            // The designer hides the banner, so it shows only for the demo edition.
            demoBanner.Visible = _edition == LicenseVersion.DemoVersion;

            _hotKeys.Add(Keys.Control | Keys.S, () =>
            {
                // The shortcut obeys the Save button's state, so a disabled save can't be run from
                // the keyboard.
                if (serviceButtons1.SaveEnabled)
                {
                    OnSaveClick();
                }
            });
            _hotKeys.Add(Keys.Control | Keys.M, () => _searchBox.SwitchSearchMod());
            // The check waits for Shown, so the updater's window can take an owner that is already
            // on screen.
            Shown += (sender, e) => StartUpdateCheck();
            LoadOptions();
        }

        /// <summary>
        /// The options of the user settings, as the last run left them.
        /// </summary>
        private void LoadOptions()
        {
            UGController.PstEncodings encoding;
            // A missing value falls back to Unicode, and an unparsable one fails TryParse and also
            // ends as Unicode.
            if (!Enum.TryParse(ReadOption("PstEncoding", UGController.PstEncodings.Unicode.ToString()), out encoding))
            {
                encoding = UGController.PstEncodings.Unicode;
            }
            _controller.SetPstEncoding(encoding);
            // Flags are stored as "1" or "0", and a missing flag defaults to "1", so every option
            // starts on. Any other stored text counts as off.
            _controller.Notify(UGCommand.EnableProgressDialog, ReadOption("ShowProgressDialog", "1") == "1");
            _controller.Notify(UGCommand.EnableNotificationPanel, ReadOption("ShowNotificationPanel", "1") == "1");
            _controller.ShowMailboxMismatchWarning = ReadOption("ShowMailboxMismatchWarning", "1") == "1";
            // The mismatch and remove-folder flags are set on the controller and also announced
            // through Notify.
            _controller.Notify(UGCommand.SetShowMailboxMismatch, _controller.ShowMailboxMismatchWarning);
            _controller.ShowRemoveFolderWarning = ReadOption("ShowRemoveFolderWarning", "1") == "1";
            _controller.Notify(UGCommand.SetShowRemoveFolderWarning, _controller.ShowRemoveFolderWarning);
        }

        private void SaveOptions()
        {
            WriteOption("PstEncoding", _controller.PstEncoding.ToString());
            // These two flags come from the menus' check marks. The other two come from the
            // controller.
            WriteOption("ShowProgressDialog", mShowProgressDialog.Checked ? "1" : "0");
            WriteOption("ShowNotificationPanel", mShowNotificationPanel.Checked ? "1" : "0");
            WriteOption("ShowMailboxMismatchWarning", _controller.ShowMailboxMismatchWarning ? "1" : "0");
            WriteOption("ShowRemoveFolderWarning", _controller.ShowRemoveFolderWarning ? "1" : "0");
        }

        private static string ReadOption(string name, string defaultValue)
        {
            return ProductManager.ReadResourceDefault("User/" + OptionsPath + name, defaultValue);
        }

        private static void WriteOption(string name, string value)
        {
            // The stored value is compared first, so unchanged options are not written again. A
            // null default makes a missing option always count as changed.
            if (ReadOption(name, null) != value)
            {
                XmlManager.ResourceSet(XmlManager.Product, OptionsPath + name, value);
            }
        }

        #endregion

        #region File

        /// <summary>
        /// Opens the database again with the transaction logs of a folder the user chooses.
        /// </summary>
        private void ReopenDatabaseWithLogs()
        {
            // The dialog is built and shown on the UI thread, whichever thread asked for it.
            InvokeIfRequired(() =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = ProductManager.ReadResource("App/Strings/DbMainForm/ChooseLogsFolder");
                    // The browser starts in the last logs folder, or else in the database file's
                    // own folder.
                    dialog.SelectedPath = _controller.LastLogsFolderName ?? Path.GetDirectoryName(_controller.FileName);
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // The same database file is opened again, now with the chosen logs folder.
                        OpenFile(_controller.FileName, dialog.SelectedPath);
                    }
                }
            });
        }

        #endregion

        #region Help

        /// <summary>
        /// The help file's page; where no help viewer opens, the attempt is only logged.
        /// </summary>
        private void ShowHelp(string page)
        {
            try
            {
                string helpPath = Path.Combine(ProductManager.ProductPath(), ProductManager.InternalProductHandle + ".chm");
                Log(LogType.Info, "ShowHelp " + helpPath + " " + page);
                // A null or empty page opens the start page of the help file instead.
                Help.ShowHelp(this, helpPath, HelpNavigator.Topic, string.IsNullOrEmpty(page) ? Resources.Common.HelpStartPage : page);
            }
            catch (Exception ex)
            {
                // Help failures are only logged, and the user sees no message.
                Log(LogType.Error, "ShowHelp error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void OpenUrl(string url)
        {
            try
            {
                Log(LogType.Info, "Open " + url);
                // Process.Start hands the URL to the shell, which opens it with the default
                // handler.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Open " + url + " error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void OpenLogFolder()
        {
            try
            {
                string folder = ProductManager.GetLogFolder();
                // This cuts the path at its last separator, so "a\b\c" becomes "a\b". A path with
                // no separator makes Remove throw, and the catch below logs it.
                folder = folder.Remove(folder.LastIndexOf(Path.DirectorySeparatorChar));
                Log(LogType.Info, "Open Log Folder " + folder);
                // A folder that doesn't exist is skipped without a message.
                if (Directory.Exists(folder))
                {
                    Process.Start(folder);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Open Log Folder error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ShowAbout()
        {
            using (var about = new About())
            {
                // About gets whether the version reported for the product handle is zero or less.
                about.Init(ProductManager.GetDllVersion(ProductManager.InternalProductHandle) <= 0);
                about.ShowDialog(this);
            }
        }

        /// <summary>
        /// The licence manager in its data browser mode: after an activation the program works as the edition the
        /// new licence gives; after a deactivation it closes.
        /// </summary>
        private void RunLicenseManager()
        {
            try
            {
                using (var form = new WizardMainForm(MainMode.RunLmNormalUg))
                {
                    // The wizard can already be disposed after its constructor, so it is shown
                    // only if it is not.
                    if (!form.IsDisposed)
                    {
                        form.ShowDialog(this);
                    }
                    // ShouldClose is read even when the wizard was never shown. It comes before
                    // NeedReloadLicense, so a deactivation closes the form without reloading.
                    if (form.ShouldClose)
                    {
                        Close();
                    }
                    else if (form.NeedReloadLicense)
                    {
                        // Demo mode is worked out again from the reloaded licence, and the
                        // banner's visibility follows it.
                        _controller.DemoMode = ProductManager.IsDemo ? DemoModes.Green : DemoModes.None;
                        demoBanner.Visible = _controller.DemoMode != DemoModes.None;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "License manager error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        #region Auto-update

        /// <summary>
        /// The update check of the start: update.exe, started from its temporary copy, shows its window when the
        /// feed has a newer version, and asks the program to close ("[Close]") before it installs.
        /// </summary>
        private void StartUpdateCheck()
        {
            try
            {
                string folder = Path.GetDirectoryName(Application.ExecutablePath);
                // The updater runs only when both the updater executable and the product's .xml
                // file sit next to the program.
                if (File.Exists(Path.Combine(folder, AutoUpdateCommonResources.UpdaterFileName)) &&
                    File.Exists(Path.Combine(folder, ProductManager.InternalProductHandle + ".xml")))
                {
                    AutoUpdateCommonResources.LaunchUpdateProcessManually(false);
                    // The updater window is given its owner right after the launch.
                    SetUpdateFormOwner();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "StartUpdateCheck error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void BringToFrontUpdateForm()
        {
            try
            {
                // Failures here are logged and skipped, like the other update calls.
                AutoUpdateCommonResources.BringToFrontUpdateForm();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "BringToFrontUpdateForm error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion
    }
}
