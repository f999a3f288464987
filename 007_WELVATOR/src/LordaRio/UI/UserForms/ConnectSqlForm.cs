/*
 * A fixed dialog that takes a SQL Server host, a login and a password and connects through the
 * controller. The Connect button stays disabled until both the server and login boxes have text.
 * Connect builds a ConnectInfo of InjectionType MSSqlbackupFile, asks the controller to connect
 * and reports the attempt on the bus. Success closes the dialog with OK, and failure leaves it
 * open with the error line filled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;
using WELVATOR;
using belrara;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Connects to a SQL Server with a SQL login: a new connection, or a saved one filled in.
    /// </summary>
    public class ConnectSqlForm : Form
    {
        #region Fields

        private readonly UGController _controller;
        private readonly Label _lError = new Label();
        private readonly Label _lServer = new Label();
        private readonly TextBox _tbServer = new TextBox();
        private readonly Label _lLogin = new Label();
        private readonly TextBox _tbLogin = new TextBox();
        private readonly Label _lPassword = new Label();
        private readonly TextBox _tbPassword = new TextBox();
        private readonly Button _bConnect = new Button();
        private readonly Button _bCancel = new Button();

        #endregion

        public ConnectSqlForm(UGController controller, ConnectInfo info)
            : this(controller)
        {
            _tbServer.Text = info.Host;
            _tbLogin.Text = info.Username;
            _tbPassword.Text = info.Password;
        }

        public ConnectSqlForm(UGController controller)
        {
            _controller = controller;
            Text = ProductManager.ReadResource("App/Strings/ConnectSqlForm/Caption");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 200);

            // _lError has no text until a failed connect, so the top line stays empty at first.
            _lError.ForeColor = Color.Red;
            _lError.SetBounds(12, 8, 336, 18);
            _lServer.Text = ProductManager.ReadResource("App/Strings/ConnectSqlForm/Server");
            _lServer.SetBounds(12, 28, 336, 16);
            _tbServer.SetBounds(12, 46, 336, 20);
            _lLogin.Text = ProductManager.ReadResource("App/Strings/ConnectSqlForm/Login");
            _lLogin.SetBounds(12, 74, 336, 16);
            _tbLogin.SetBounds(12, 92, 336, 20);
            _lPassword.Text = ProductManager.ReadResource("App/Strings/ConnectSqlForm/Password");
            _lPassword.SetBounds(12, 120, 336, 16);
            _tbPassword.UseSystemPasswordChar = true;
            _tbPassword.SetBounds(12, 138, 336, 20);
            _bConnect.Text = ProductManager.ReadResource("App/Strings/ConnectSqlForm/Connect");
            _bConnect.SetBounds(192, 168, 75, 23);
            _bConnect.Enabled = false;
            _bConnect.Click += Connect;
            _bCancel.Text = ProductManager.ReadResource("App/Strings/Dialogs/Cancel");
            // Cancel closes the dialog through its DialogResult, while Connect sets DialogResult
            // only after a successful connection.
            _bCancel.DialogResult = DialogResult.Cancel;
            _bCancel.SetBounds(273, 168, 75, 23);
            // The server and the login are needed; a login may have an empty password.
            _tbServer.TextChanged += (sender, e) => _bConnect.Enabled = _tbServer.Text.Length > 0 && _tbLogin.Text.Length > 0;
            _tbLogin.TextChanged += (sender, e) => _bConnect.Enabled = _tbServer.Text.Length > 0 && _tbLogin.Text.Length > 0;
            Controls.AddRange(new Control[] { _lError, _lServer, _tbServer, _lLogin, _tbLogin, _lPassword, _tbPassword, _bConnect, _bCancel });
            AcceptButton = _bConnect;
            CancelButton = _bCancel;
        }

        /// <summary>
        /// A refused login keeps the dialog open with its message; the server's reason is in the notification panel.
        /// </summary>
        private void Connect(object sender, EventArgs e)
        {
            var info = new ConnectInfo
            {
                Host = _tbServer.Text,
                Username = _tbLogin.Text,
                Password = _tbPassword.Text,
                InjectionType = InjectionTypes.MSSqlbackupFile
            };
            // The wait cursor covers the call, which runs on the dialog's thread and holds the
            // dialog until it returns.
            Cursor = Cursors.WaitCursor;
            // The controller gets info by ref and may change it; OnConnected carries that version
            // whether or not the connection succeeded.
            bool connected = _controller.ConnectToServer(ref info, false);
            _controller.Notify(UGCommand.OnConnected, info);
            Cursor = Cursors.Default;
            if (connected)
            {
                // Setting DialogResult closes the modal dialog with OK.
                DialogResult = DialogResult.OK;
                return;
            }
            _lError.Text = ProductManager.ReadResource("App/Strings/ConnectSqlForm/ConnectionFailed");
        }
    }
}
