/*
 * Builds a wizard notice: the constructor prefixes the text according to its type, stores it in
 * Message, then assigns Type, whose setter turns links into spans for Disabled notices. The
 * shorter constructor leaves the ID as None.
 */
namespace belrara
{
    public class WizardMessage
    {
        private const string DisabledStyleMask = "<div style=\"color:dimgray\">{0}</div>";
        public string Message { get; set; }
        public enum MessageId
        {
            None,
            UGReopenFileTip,
            RunLowLevel,
            IndexInProgressWarning,
            LightIndexingTip,
            LightIndexingSearchWarning,
            IndexCompleted,
            IndexingIsDisabled,
            IndexingIsDisabledResultIncomplete,
            FullIndexingTip,
            ConnectionBreak,
            ConnectionIsLost,
            CantFindLogs,
            NfFailedExportFoldersInfo,
            RestoreConnectionLost
        }

        public enum MessageTypes
        {
            Intro,
            Info,
            Warning,
            Error,
            Tip,
            Disabled,
            /// <summary>
            /// Aliases share the underlying value, so Information and M_INFO compare equal to Info,
            /// and M_ERROR to Error.
            /// </summary>
            Information = Info,
            M_INFO = Info,
            M_ERROR = Error
        }

        private MessageTypes _type;
        public MessageTypes Type
        {
            get { return _type; }
            set
            {
                _type = value;
                // The rewrite runs only on what Message holds at the moment Type is assigned. Text
                // set on Message later is not converted, and switching Type away from Disabled
                // does not restore the links. Example: "<a href=x>Open</a>" becomes "<span
                // href=x>Open</span>".
                if (_type == MessageTypes.Disabled && Message != null)
                {
                    var tmp = Message.Replace("<a", "<span");
                    tmp = tmp.Replace("</a>", "</span>");
                    Message = tmp;
                }
            }
        }
        /// <summary>
        /// The setter is private, so the ID is fixed at construction.
        /// </summary>
        public MessageId ID { get; private set; }
        public string XmlPath = "";

        public WizardMessage(MessageId messageId, MessageTypes type, string message, string path = "")
        {
            ID = messageId;
            var resultMsg = "";
            XmlPath = path;
            // Error prepends its prefix without bold, while Warning and Tip prepend theirs in
            // bold. Disabled, Info and Intro pass the message through unchanged. An M_ERROR
            // argument takes the Error case because it equals Error.
            switch (type)
            {
                case MessageTypes.Error:
                    resultMsg = string.Format("{0}{1}", SelteraResources.General.ErrorPrefix, message);
                    break;
                case MessageTypes.Warning:
                    resultMsg = string.Format("<b>{0}</b>{1}", SelteraResources.General.WarningPrefix, message);
                    break;
                case MessageTypes.Tip:
                    resultMsg = string.Format("<b>{0}</b>{1}", SelteraResources.General.TipPrefix, message);
                    break;
                case MessageTypes.Disabled:
                    resultMsg = message;
                    break;
                default:
                    resultMsg = message;
                    break;
            }
            Message = resultMsg;
            // Set once Message holds the text, so a Disabled notice's links are converted.
            Type = type;
        }

        /// <summary>
        /// Delegates with MessageId.None, so these notices carry no specific ID.
        /// </summary>
        public WizardMessage(MessageTypes type, string message, string path = "") : this(MessageId.None, type, message, path)
        {
            
        }
    }
}
