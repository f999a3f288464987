/*
 * Keeps a headerless, one-column list of time-stamped messages from the bus. AddMessage notices
 * add a row, DisableAllMessages clears the list, and every other command goes to the base
 * container. A unique notification replaces the earlier row with the same ID, and one that asks
 * for the panel makes the publisher broadcast ShowNotificationPanel.
 */
using System;
using System.Windows.Forms;
using LordaRio.UI.Common;
using belrara;
using WELVATOR;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// The notification panel under the workspaces: the messages of the engine and of the program's operations,
    /// newest last.
    /// </summary>
    public class NotificationPanel : UGContainer
    {
        #region Fields

        private readonly ListView _lvMessages = new ListView();

        #endregion

        public NotificationPanel()
        {
            mContainerName = "NotificationPanel";
            _lvMessages.Dock = DockStyle.Fill;
            _lvMessages.View = View.Details;
            _lvMessages.FullRowSelect = true;
            _lvMessages.HeaderStyle = ColumnHeaderStyle.None;
            _lvMessages.Columns.Add(string.Empty, 2000);
            Controls.Add(_lvMessages);
            ControlFiller();
        }

        /// <summary>
        /// The texts now shown, oldest first.
        /// </summary>
        public string[] Messages
        {
            get
            {
                // The texts are read back from the rows, so each one includes its time stamp
                // prefix; an empty list gives an empty array.
                var texts = new string[_lvMessages.Items.Count];
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = _lvMessages.Items[i].Text;
                }
                return texts;
            }
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            switch (command)
            {
                case UGCommand.AddMessage:
                    // A payload that is not a WizardMessage is ignored.
                    var message = obj as WizardMessage;
                    if (message != null)
                    {
                        InvokeIfRequired(() => AddMessage(message));
                    }
                    break;
                case UGCommand.DisableAllMessages:
                    InvokeIfRequired(() => _lvMessages.Items.Clear());
                    break;
                default:
                    base.Notification(command, obj, toElement);
                    break;
            }
        }

        private void AddMessage(WizardMessage message)
        {
            var notification = message as NotificationMessage;
            // Only the first earlier row with the same ID is removed, so a unique message is shown
            // once, while messages that are not unique pile up.
            if (notification != null && notification.Unique)
            {
                foreach (ListViewItem shown in _lvMessages.Items)
                {
                    // The message object kept in Tag is what makes this ID comparison possible.
                    if (shown.Tag is WizardMessage && ((WizardMessage)shown.Tag).ID == message.ID)
                    {
                        shown.Remove();
                        break;
                    }
                }
            }
            // Line breaks become spaces so that each message fits on one row: "a\r\nb" shows as "a
            // b", while a lone \n is left as it is.
            string text = UGPreviewTab.PlainText(message.Message).Replace("\r\n", " ");
            // Local time as HH:mm:ss, two spaces, then the text; the message is stored in Tag for
            // later uniqueness tests.
            var item = new ListViewItem(DateTime.Now.ToString("HH:mm:ss") + "  " + text) { Tag = message };
            _lvMessages.Items.Add(item);
            // Scrolls the list so the newest row, which is last, is in view.
            item.EnsureVisible();
            if (notification != null && notification.ShowPanel && mPublisher != null)
            {
                // The panel is asked for only when this container has a publisher.
                mPublisher.Notify(UGCommand.ShowNotificationPanel, null);
            }
        }
    }
}
