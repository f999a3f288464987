using System;
using System.Threading;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    /// <summary>
    /// The controller without a window: the console recoverer and the silent batch. The engine's answers go to
    /// the events the caller subscribes, and its forms to the console.
    /// </summary>
    public partial class UGController
    {
        /// <summary>
        /// The console recoverer's controller, for the product of inst; the demo licence gives the demo mode.
        /// </summary>
        public UGController(Installation inst, LicenseVersion license) : this()
        {
            _inst = inst;
            DemoMode = license == LicenseVersion.Demo ? DemoModes.Green : DemoModes.None;
        }

        #region Console

        /// <summary>
        /// Starts the engine and opens the file; every notification goes to NotifyGot while ConsoleRecoverer is set.
        /// </summary>
        public void ConnectConsoleRecoverer(string fileName)
        {
            Initialize();
            OpenFile(new OpenFileParams { FileName = fileName, UseCache = UseOpenCache, LogsPath = string.Empty });
        }

        public static void SetEncoding(ref Recover recover, UGController controller)
        {
            recover.Unicode = controller.PstEncoding == PstEncodings.Unicode;
        }

        /// <summary>
        /// Writes an attachment to path; a failure is logged and the other attachments go on.
        /// </summary>
        public static void SaveAttachFile(AsyncClient.DataTypes.Full.FileInfo file, string path, UGController controller)
        {
            try
            {
                System.IO.File.WriteAllBytes(path, file.Body);
            }
            catch (Exception ex)
            {
                controller.Log(LogType.Error, "[UGController]SaveAttachFile " + path + " error: " + ex.Message);
            }
        }

        /// <summary>
        /// The silent batch's step: opens the file with the engine its extension picks and saves all of it into
        /// targetDir. False when the engine cannot open it, finds nothing to recover or the demo limit keeps it;
        /// its text is printed.
        /// </summary>
        public bool RecoverFile(string fileName, string targetDir)
        {
            bool recovered = false;
            using (var done = new ManualResetEvent(false))
            {
                NodeGotHandler rootGot = (node, toElement) =>
                {
                    // The file's version is known once its root comes: a file the demo limit keeps is not saved.
                    if (CheckDemoLimitations())
                    {
                        done.Set();
                        return QueryState.GQST_STUB;
                    }
                    var recover = new Recover { Fname = targetDir };
                    recover.Items.Add(node.Description.obj_id);
                    SetEncoding(ref recover, this);
                    Client.Recover(recover);
                    return QueryState.GQST_STUB;
                };
                NotifyGotHandler notifyGot = data =>
                {
                    if (data.Code == NotifyCode.NdrReason || data.Code == NotifyCode.NTFY_FILE_OPENED_SAVED || data.Code == NotifyCode.OperationAborted)
                    {
                        Console.WriteLine(data.Description);
                        done.Set();
                    }
                    return QueryState.GQST_STUB;
                };
                EmptyDelegate finished = () =>
                {
                    recovered = true;
                    done.Set();
                };
                ConsoleRecoverer = true;
                TreeRootGot += rootGot;
                NotifyGot += notifyGot;
                RecoverFinished += finished;
                try
                {
                    if (OpenFile(new OpenFileParams { FileName = fileName, UseCache = true, LogsPath = string.Empty }))
                    {
                        done.WaitOne();
                    }
                }
                finally
                {
                    TreeRootGot -= rootGot;
                    NotifyGot -= notifyGot;
                    RecoverFinished -= finished;
                }
            }
            Log(LogType.Info, "[UGController]RecoverFile " + fileName + " to " + targetDir + ": " + recovered);
            return recovered;
        }

        #endregion
    }
}
