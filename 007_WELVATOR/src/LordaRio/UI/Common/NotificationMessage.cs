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
    }
}
