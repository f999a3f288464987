/*
 * Collects a server host, a logon and an optional impersonated mailbox, and hands them to the
 * controller's ConnectToEsServer on a separate thread while the inputs are disabled. The outcome
 * comes back to the UI thread through Invoke. On success the host, user name and both check states
 * are copied into static fields, which the constructor loads into the next form, and the dialog
 * closes with OK. On failure a message is shown and the inputs are re-enabled. The password and
 * mailbox are not kept. SetBtConnectState runs when the host, user name, password or current-user
 * box changes, and keeps Connect disabled until the required fields hold text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace belrara
{
    public partial class ConnectForm : Form
    {
        public LordaRio.UI.UGController mPublisher;

        /// <summary>
        /// Static, so values from the last successful connection carry over to later forms; the
        /// first form starts with the current-user box on and impersonation off.
        /// </summary>
        private static string HostName;
        private static string UserName;
        private static bool UseCurUserChecked = true;
        private static bool UseImpersonationChecked = false;

        public ConnectForm(LordaRio.UI.UGController controller, Icon icon)
        {
            InitializeComponent();
            Icon = icon;
            mPublisher = controller;
            InitializeStrings();
            // Runs while the impersonation box is still unchecked from the designer, cutting the
            // designed height by the mailbox row (314 to 278 client pixels). Setting the box to
            // true next raises CheckedChanged, which adds the row back.
            ResizeImpersonationItems();
            UseCurUserCheckBox.Checked = UseCurUserChecked;
            UseImpersonationCkeckBox.Checked = UseImpersonationChecked;
            HostText.Text = HostName;
            UserNameText.Text = UserName;
            // Called explicitly because assigning a property its current value raises no change
            // event, as with a null HostName on the first form.
            SetBtConnectState();
        }

        private void InitializeStrings()
        {
            // Each key is "App/Resources/DllStrings/", the product, "/ConnectForm/" and a name,
            // with the designer's text passed as the second argument.
            HostLabel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "HostText", HostLabel.Text);
            UserNameLabel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "UserNameText", UserNameLabel.Text);
            PasswordLabel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "PasswordText", PasswordLabel.Text);
            UseCurUserCheckBox.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "UseCurrentUserText", UseCurUserCheckBox.Text);
            UseImpersonationCkeckBox.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "UseImpersonationText", UseImpersonationCkeckBox.Text);
            MailboxLabel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "MailboxText", MailboxLabel.Text);
            btConnect.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "ConnectText", btConnect.Text);
            btCancel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "CancelText", btCancel.Text);
            Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "Caption", Text);
        }

        private void UpdateTextPosition()
        {
            Graphics g = CreateGraphics();
            double horCenter = (Width - SystemInformation.IconSize.Width * 2) / 2 - g.MeasureString(Text.Trim(), Font).Width / 2;
            double spaceWidth = g.MeasureString(" ", Font).Width;
            g.Dispose();
            string space = " ";
            // Take Width 400, icon 32 and title 200: horCenter is (400 - 64) / 2 - 100 = 68. With
            // 4-pixel spaces the loop runs for i = 0 to 60, giving 17 spaces in all. Trim keeps
            // repeated calls from stacking padding.
            for (double i = 0; i + spaceWidth < horCenter; i += spaceWidth)
                space += " ";
            Text = space + Text.Trim();
        }

        private void ConnectForm_Load(object sender, EventArgs e)
        {
            // Widens the separator one space at a time until it reaches the form's right edge.
            // This needs AutoSize on; otherwise the width never changes and the loop does not end.
            // Mono measures no trailing spaces, so the label is stretched to the edge at once there.
            splitLabel.AutoSize = false;
            splitLabel.Width = Size.Width - splitLabel.Location.X;
            while (true)
            {
                // Location.X is -17 and Width was set to Size.Width + 17, so the right edge
                // already equals Size.Width and the first test breaks.
                if (splitLabel.Location.X + splitLabel.Size.Width >= Size.Width)
                    break;
                splitLabel.Text = splitLabel.Text + " ";
            }
        }

        private void btConnect_Click(object sender, EventArgs e)
        {
            ConnectInfo connectInfo = new ConnectInfo();
            connectInfo.Host       = HostText.Text;
            // Mailbox is filled only when impersonation is checked; user name and password are
            // copied even when the current-user box is on.
            if(UseImpersonationCkeckBox.Checked)
                connectInfo.Mailbox = MailboxText.Text;
            connectInfo.Username = UserNameText.Text;
            connectInfo.Password = PasswordText.Text;
            EnableControls(false);
            Cursor = Cursors.WaitCursor;
            new Thread(new ParameterizedThreadStart(ConnectToES)).Start(connectInfo);
        }

        private void EnableControls(bool state)
        {
            btConnect.Enabled = state;
            btCancel.Enabled = state;
            HostText.Enabled = state;
            MailboxText.Enabled = state;
            // Disabling always covers the user name and password; enabling skips them while the
            // current-user box is checked, so they stay greyed out.
            if (!UseCurUserCheckBox.Checked || (state == false))
            {
                UserNameText.Enabled = state;
                PasswordText.Enabled = state;
            }
            UseCurUserCheckBox.Enabled = state;
            UseImpersonationCkeckBox.Enabled = state;
        }

        public void ConnectToES(object obj)
        {
            // Runs on the worker thread; the controls belong to the UI thread, so everything after
            // the connect call goes through Invoke.
            bool connected = mPublisher.ConnectToEsServer((ConnectInfo)obj);
            Invoke((MethodInvoker)delegate
            {
                Cursor = Cursors.Default;
                // A read-only host, which only FillFields sets, is not saved for later forms.
                if (connected)
                {
                    // The fields of a connection that worked are offered the next time.
                    if (!HostText.ReadOnly)
                        HostName = HostText.Text;
                    UserName = UserNameText.Text;
                    UseCurUserChecked = UseCurUserCheckBox.Checked;
                    UseImpersonationChecked = UseImpersonationCkeckBox.Checked;
                    DialogResult = DialogResult.OK;
                    return;
                }
                // The server's reason is in the notification panel.
                Error.ForeColor = Color.Red;
                Error.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/" + "ConnectForm/" + "ConnectionFailedText", "Unable to connect. Check the host, user name and password.");
                ResizeControls();
                EnableControls(true);
            });
        }

        /// <summary>
        /// Puts a saved or given connection into the fields; a fixed host can't be changed.
        /// </summary>
        protected void FillFields(ConnectInfo info, bool fixedHost)
        {
            if (!string.IsNullOrEmpty(info.Host))
                HostText.Text = info.Host;
            HostText.ReadOnly = fixedHost;
            // A non-empty user name switches to explicit credentials; unchecking the box first
            // enables the user and password fields through its handler.
            if (!string.IsNullOrEmpty(info.Username))
            {
                UseCurUserCheckBox.Checked = false;
                UserNameText.Text = info.Username;
                PasswordText.Text = info.Password;
            }
            if (!string.IsNullOrEmpty(info.Mailbox))
            {
                UseImpersonationCkeckBox.Checked = true;
                MailboxText.Text = info.Mailbox;
            }
            // A service in the cloud knows no Windows credentials of this domain.
            if (fixedHost)
            {
                UseCurUserCheckBox.Checked = false;
                UseCurUserCheckBox.Visible = false;
            }
        }

        private void ResizeControls()
        {
            // Gap between the message's bottom and HostLabel's top. Design values give 28 - 9 - 13
            // = 6, so one line needs no room. A two-line message of height 26 gives -7, so every
            // other control moves down 13 and the form grows by 13. A second call then sees 41 - 9
            // - 26 = 6 and changes nothing.
            int lower_space = HostLabel.Location.Y - Error.Location.Y - Error.Size.Height;
            if (lower_space < 3)
            {
                foreach (Control control in Controls)
                {
                    if (control != Error)
                    {
                        control.Location = new Point(control.Location.X, control.Location.Y + Error.Size.Height - 13);
                    }
                }
                Size = new Size(Size.Width, Size.Height + Error.Size.Height - 13);
            }
        }

        private void UseCurUserCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (UseCurUserCheckBox.Checked)
            {
                UserNameText.Enabled = false;
                PasswordText.Enabled = false;
            }
            else
            {
                UserNameText.Enabled = true;
                PasswordText.Enabled = true;
            }
            // Whether user name and password are required depends on this box, so Connect's state
            // is recomputed.
            SetBtConnectState();
        }

        private void UseImpersonationCkeckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (UseImpersonationCkeckBox.Checked)
            {
                MailboxLabel.Visible = true;
                MailboxText.Visible = true;
            }
            else
            {
                MailboxLabel.Visible = false;
                MailboxText.Visible = false;
            }
            ResizeImpersonationItems();
        }

        private void ResizeImpersonationItems()
        {
            // Each call adds or removes the mailbox row, 240 + 20 - 224 = 36 pixels with design
            // sizes, so it must run once per real change of the check.
            if (UseImpersonationCkeckBox.Checked)
            {
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + MailboxText.Location.Y + MailboxText.Height - MailboxLabel.Location.Y);
                splitLabel.Location = new Point(splitLabel.Location.X, MailboxText.Location.Y + MailboxText.Height + 8);
            }
            else
            {
                ClientSize = new Size(ClientSize.Width, ClientSize.Height - MailboxText.Location.Y - MailboxText.Height + MailboxLabel.Location.Y);
                splitLabel.Location = new Point(splitLabel.Location.X, UseImpersonationCkeckBox.Location.Y + UseImpersonationCkeckBox.Height + 8);
            }

            // Centres the buttons below the separator. Unchecked, with design sizes, height 278
            // and a separator at 224 give (278 - 224 - 23) / 2 = 15, placing the buttons at 224 +
            // 4 + 15 = 243.
            int btn_move =(ClientSize.Height - splitLabel.Location.Y - btConnect.Size.Height) / 2;
            btConnect.Location  = new Point(btConnect.Location.X, splitLabel.Location.Y + splitLabel.Height + btn_move);
            btCancel.Location   = new Point(btCancel.Location.X, splitLabel.Location.Y + splitLabel.Height + btn_move);
        }

        private void SetBtConnectState()
        {
            // Host is always required; user name and password are required only while the
            // current-user box is off. With the box off, a host and an empty password leave
            // Connect disabled.
            if ((string.IsNullOrEmpty(HostText.Text)) ||
                ((!UseCurUserCheckBox.Checked) && (string.IsNullOrEmpty(UserNameText.Text) || string.IsNullOrEmpty(PasswordText.Text))))
                btConnect.Enabled = false;
            else
                btConnect.Enabled = true;
        }

        private void HostText_TextChanged(object sender, EventArgs e)
        {
            // Each edit of host, user name or password re-evaluates the Connect button.
            SetBtConnectState();
        }

        private void UserNameText_TextChanged(object sender, EventArgs e)
        {
            SetBtConnectState();
        }

        private void PasswordText_TextChanged(object sender, EventArgs e)
        {
            SetBtConnectState();
        }
    }
}
