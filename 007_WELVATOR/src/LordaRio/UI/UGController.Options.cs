using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    /// <summary>
    /// The options of the data browser and the removal of the log and the temporary database.
    /// </summary>
    public partial class UGController
    {
        #region Properties

        /// <summary>
        /// Warn before an item is exported into a mailbox other than its own.
        /// </summary>
        public bool ShowMailboxMismatchWarning { get; set; } = true;

        /// <summary>
        /// Warn before a folder of a live mailbox is removed.
        /// </summary>
        public bool ShowRemoveFolderWarning { get; set; } = true;

        #endregion

        /// <summary>
        /// Removes the product's log and the engine's temporary database. An open file is closed and read again without
        /// them (with its logs folder, when it was opened with one).
        /// </summary>
        public void RemoveLogAndTempDatabase()
        {
            Log(LogType.Info, "[UGController]RemoveLogAndTempDatabase");
            if (Client != null && Client.IsConnected)
            {
                RemoveLogsAndReopenAfterClose = true;
                CloseFile(false);
            }
            else
            {
                ProductManager.RemoveLogAndTempDatabase();
            }
            Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Information,
                ProductManager.ReadResource("App/Strings/NotificationPanelOperationMessages/LogAndTempDatabaseRemoved")));
        }

        /// <summary>
        /// The encoding of the messages the next save writes; the Options menu follows it.
        /// </summary>
        public void SetPstEncoding(PstEncodings encoding)
        {
            PstEncoding = encoding;
            Notify(UGCommand.PstEncodingChanged, encoding);
        }
    }
}
