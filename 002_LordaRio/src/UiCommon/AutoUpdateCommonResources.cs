using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LordaRio.ServiceClasses;

namespace UiCommon.src
{
    /// <summary>
    /// Both sides of the update channel: the exit codes of update.exe, its start from a temporary folder and,
    /// in the main program, its standard streams ("[Close]" from it, "[ClosingSuccess]" to it) and the owner
    /// of its window.
    /// </summary>
    public static class AutoUpdateCommonResources
    {
        #region Declarations

        /// <summary>
        /// Exit code of update.exe.
        /// </summary>
        public enum UpdaterMode
        {
            Normal = 0,                         // the installed version is the newest
            ShowWarningWindow = 1,              // an update was found and the update window shown
            RestartInDifferentDir = 2,          // not started by the main program: started again from the temporary folder
            ExceptionInUpdater = 3,
            ServerNotAvailable = 4,             // the feed answers 503
            WrongCommandLineParameters = 5,
            AutoUpdateDisabled = 6,
            DoseNotRemindAboutThisVersion = 7,
            FileNotFound = 8,                   // the feed answers 404
            Error = 9                           // another HTTP error, or the host cannot be reached
        }

        public const string UpdaterFileName = "update.exe";

        private const int GWL_HWNDPARENT = -8;

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion

        #region Private Members

        private static Process _updaterProcess;
        private static Form _mainForm;

        #endregion

        /// <summary>
        /// False when update.exe was started without the main program.
        /// </summary>
        public static bool LauchedFromMainApp { get; set; } = true;

        #region Public functions

        /// <summary>
        /// Copies update.exe, the libraries beside it and the product XML to a temporary folder, so that the
        /// installer can replace the installed files, and starts it there to check for updates, at once (/idrv) unless
        /// the user's flags are to be kept (the main program's check at its start).
        /// Started from the main program, it keeps the updater's standard streams for the update channel.
        /// </summary>
        public static void LaunchUpdateProcessManually(bool ignoreFlags = true)
        {
            string appLocation = Path.GetDirectoryName(Application.ExecutablePath);
            string appName = LauchedFromMainApp
                ? Path.GetFileNameWithoutExtension(Application.ExecutablePath)
                : Directory.GetFiles(appLocation, "*.xml").Select(Path.GetFileNameWithoutExtension)
                    .First(name => File.Exists(Path.Combine(appLocation, name + ".exe")));
            string updaterDir = Path.Combine(Path.GetTempPath(), appName + "Update");
            Directory.CreateDirectory(updaterDir);
            foreach (string file in Directory.GetFiles(appLocation, "*.dll")
                .Concat(new[] { Path.Combine(appLocation, UpdaterFileName), Path.Combine(appLocation, appName + ".xml") }))
            {
                File.Copy(file, Path.Combine(updaterDir, Path.GetFileName(file)), true);
            }

            string arguments = string.Format("/AppName={0} \"/AppLocation={1}\"", appName, appLocation) + (ignoreFlags ? " /idrv" : string.Empty);
            if (LauchedFromMainApp)
            {
                string[] args = Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a).ToArray();
                if (args.Length > 0)
                    arguments += " /MainAppArgs=" + string.Join(" ", args);
            }
            StartUpdater(Path.Combine(updaterDir, UpdaterFileName), arguments);
        }

        /// <summary>
        /// Starts the updater; from the main program with its standard streams, for the update channel.
        /// </summary>
        public static void StartUpdater(string fileName, string arguments)
        {
            var updater = new Process();
            updater.StartInfo.FileName = fileName;
            updater.StartInfo.Arguments = arguments;
            updater.StartInfo.UseShellExecute = false;
            if (LauchedFromMainApp)
            {
                updater.StartInfo.RedirectStandardInput = true;
                updater.StartInfo.RedirectStandardOutput = true;
                updater.OutputDataReceived += UpdaterOutputStream;
            }
            updater.Start();
            Logger.Log(LogType.Info, "[AutoUpdateCommonResources]Updater started: " + updater.StartInfo.Arguments);

            if (LauchedFromMainApp)
            {
                _updaterProcess = updater;
                updater.BeginOutputReadLine();
            }
        }

        /// <summary>
        /// Sends a line to the updater the main program started.
        /// </summary>
        public static void UpdaterInputStream(string line)
        {
            if (_updaterProcess == null || _updaterProcess.HasExited)
                return;
            _updaterProcess.StandardInput.WriteLine(line);
            _updaterProcess.StandardInput.Flush();
        }

        /// <summary>
        /// Remembers the main window, which closes when the updater asks, and makes it the owner of the
        /// updater's window: the window with the given caption, or the updater's main window.
        /// </summary>
        public static void SetUpdateFormOwner(Form owner, string updateFormCaption)
        {
            _mainForm = owner;
            if (_updaterProcess == null || _updaterProcess.HasExited)
                return;
            _updaterProcess.Refresh();
            IntPtr window = string.IsNullOrEmpty(updateFormCaption) ? _updaterProcess.MainWindowHandle : FindWindow(null, updateFormCaption);
            if (window != IntPtr.Zero)
                SetWindowLong(window, GWL_HWNDPARENT, owner.Handle);
        }

        /// <summary>
        /// Brings the updater's window in front of the main window.
        /// </summary>
        public static void BringToFrontUpdateForm()
        {
            if (_updaterProcess == null || _updaterProcess.HasExited)
                return;
            _updaterProcess.Refresh();
            if (_updaterProcess.MainWindowHandle != IntPtr.Zero)
                SetForegroundWindow(_updaterProcess.MainWindowHandle);
        }

        #endregion

        private static void UpdaterOutputStream(object sender, DataReceivedEventArgs e)
        {
            Logger.Log(LogType.Info, "[AutoUpdateCommonResources]Updater: " + e.Data);
            var mainForm = _mainForm as IAutoUpdateMainForm;
            if (e.Data == "[Close]" && mainForm != null)
                mainForm.CloseToUpdate();
        }
    }
}
