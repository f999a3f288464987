using belrara;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// A notice of the wizard or of the notification panel: the wizard's message under the name the
    /// LordaRio windows give it.
    /// </summary>
    public class NotificationMessage : WizardMessage
    {
        public NotificationMessage(MessageTypes type, string message, string path = "") : base(type, message, path)
        {
        }

        /// <param name="unique">A new message with the same id takes the place of the one shown before.</param>
        /// <param name="showPanel">The message opens the notification panel when it is hidden.</param>
        public NotificationMessage(MessageId messageId, MessageTypes type, string message, string path, bool unique, bool showPanel)
            : base(messageId, type, message, path)
        {
            Unique = unique;
            ShowPanel = showPanel;
        }

        public bool Unique { get; private set; }

        public bool ShowPanel { get; private set; }
    }
}
