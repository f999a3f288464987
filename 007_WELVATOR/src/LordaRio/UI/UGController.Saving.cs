using System;
using System.Collections.Generic;
using System.Threading;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using WELVATOR;
using WELVATOR.ServiceClasses;
using belrara;

namespace LordaRio.UI
{
    /// <summary>
    /// Saving: the checked folders and items of the opened file written into a folder by the engine.
    /// </summary>
    public partial class UGController
    {
        #region Fields

        private Timer _saveTimer;
        private DateTime _saveStarted;
        private List<ReportRow> _saveReport;
        private int _saveCount;

        #endregion

        #region Properties

        /// <summary>
        /// The checks the search results give items not yet listed, by item (the main window answers
        /// GetSearchItemsEmulList with it).
        /// </summary>
        public Dictionary<IdParentId, bool> SearchItemsEmulList { get; } = new Dictionary<IdParentId, bool>();

        /// <summary>
        /// The same checks by folder (GetSearchItemsEmulNodeList).
        /// </summary>
        public Dictionary<IdSubIdRootId, Dictionary<IdParentId, bool>> SearchItemsEmulNodeList { get; } = new Dictionary<IdSubIdRootId, Dictionary<IdParentId, bool>>();

        /// <summary>
        /// The encoding of the messages a save writes.
        /// </summary>
        public PstEncodings PstEncoding { get; set; } = PstEncodings.Unicode;

        /// <summary>
        /// The folder the last save went to.
        /// </summary>
        public string LastSaveFolder { get; set; }

        #endregion

        /// <summary>
        /// What a save of the file takes now: the fully checked folders and the checked items of the others.
        /// </summary>
        public List<ObjId> GetCheckedElements()
        {
            return Request(UGCommand.GetCheckedElementsForRecover, null, ControlOwned.Main.ToString()) as List<ObjId> ?? new List<ObjId>();
        }

        /// <summary>
        /// Has the engine write the objects into the folder. The status bar, the progress dialog (with the checked
        /// counts as its report) and the notification panel follow the save; the engine's report ends it.
        /// </summary>
        public void StartRecover(string folder, List<ObjId> ids, CheckedElementsCnt checkedCount)
        {
            Log(LogType.Info, "[UGController]StartRecover " + ids.Count + " object(s) to " + folder);
            LastSaveFolder = folder;
            StopSaving = false;
            CurrentState = State.ST_SAVING;
            _saveCount = ids.Count;
            _saveReport = new List<ReportRow>
            {
                new ReportRow { Description = ProductManager.ReadResource("App/Strings/Saving/ReportFolders"), Number = (uint)checkedCount.checked_nodes },
                new ReportRow { Description = ProductManager.ReadResource("App/Strings/Saving/ReportItems"), Number = (uint)checkedCount.checked_itemes }
            };
            Notify(UGCommand.ReInitProgress);
            Notify(UGCommand.SetInitializingStatus);
            string text = string.Format(ProductManager.ReadResource("App/Strings/Saving/SavingTo"), folder);
            SetStatusEx(StatusMessagePriority.MP_RECOVER, text, 0, _saveCount, 0, _saveReport, false, (int)ControlOwned.Main);
            Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Information, text));
            StartTimer();
            Client.Recover(new Recover { Fname = folder, Items = ids, Unicode = PstEncoding == PstEncodings.Unicode });
        }

        /// <summary>
        /// The progress dialog's elapsed time, sent each second from now on (a save or an export) until StopTimer.
        /// </summary>
        public void StartTimer()
        {
            _saveStarted = DateTime.Now;
            _saveTimer = new Timer(state => Notify(UGCommand.SendTimerTime, DateTime.Now - _saveStarted), null, 0, 1000);
        }

        public void StopTimer()
        {
            _saveTimer.Dispose();
        }

        /// <summary>
        /// The save has ended (its report came before it as the engine's form), or the user stopped it.
        /// </summary>
        public void EndRecover()
        {
            if (CurrentState != State.ST_SAVING)
            {
                return;
            }
            StopTimer();
            Log(LogType.Info, "[UGController]EndRecover" + (StopSaving ? " (stopped)" : string.Empty));
            CurrentState = State.ST_NONE;
            SetStatusEx(StatusMessagePriority.MP_RECOVER, UGStatusBar.ReadyText, _saveCount, _saveCount, 0, _saveReport, false, (int)ControlOwned.Main);
            SetStatus(StatusMessagePriority.MP_NORMAL, UGStatusBar.ReadyText);
            Notify(UGCommand.StartDialogCloseAnimation);
            if (StopSaving)
            {
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Warning, UGStrings.SavingCanceled));
            }
        }

        /// <summary>
        /// Stop: the save ends for the window at once; the engine's report still tells what it has written.
        /// </summary>
        public void StopRecover()
        {
            if (CurrentState == State.ST_SAVING)
            {
                StopSaving = true;
                EndRecover();
            }
        }
    }
}
