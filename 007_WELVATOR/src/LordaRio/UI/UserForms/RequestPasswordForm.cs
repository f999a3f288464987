/*
 * A small fixed dialog that names the opened file and asks for its password. OK and Cancel close
 * it through their DialogResult, and the caller reads Password afterwards. The red
 * incorrect-password line starts hidden and is shown only when ShowIncorrectPasswordMsg is called.
 */
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Asks the password of a protected PST file; after a wrong one it says so above the box.
    /// </summary>
    public class RequestPasswordForm : Form
    {
        #region Fields

        private readonly UGController _controller;
        private readonly Label _lText = new Label();
        private readonly Label _lIncorrect = new Label();
        private readonly TextBox _tbPassword = new TextBox();
        private readonly Button _bOk = new Button();
        private readonly Button _bCancel = new Button();

        #endregion

        public RequestPasswordForm(UGController controller, Icon icon)
        {
            _controller = controller;
            Icon = icon;
            Text = ProductManager.ReadResource("App/Strings/RequestPasswordForm/Caption");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 132);

            // Only the file name part of controller.FileName, without its folder, fills the
            // placeholder of the resource text.
            _lText.Text = string.Format(ProductManager.ReadResource("App/Strings/RequestPasswordForm/Text"), System.IO.Path.GetFileName(controller.FileName));
            _lText.SetBounds(12, 12, 336, 32);
            _lIncorrect.Text = ProductManager.ReadResource("App/Strings/RequestPasswordForm/IncorrectPassword");
            _lIncorrect.ForeColor = Color.Red;
            _lIncorrect.Visible = false;
            _lIncorrect.SetBounds(12, 44, 336, 18);
            _tbPassword.UseSystemPasswordChar = true;
            _tbPassword.SetBounds(12, 64, 336, 20);
            _bOk.Text = Resources.Dialogs.Ok;
            _bOk.DialogResult = DialogResult.OK;
            _bOk.SetBounds(192, 97, 75, 23);
            _bCancel.Text = ProductManager.ReadResource("App/Strings/Dialogs/Cancel");
            _bCancel.DialogResult = DialogResult.Cancel;
            _bCancel.SetBounds(273, 97, 75, 23);
            Controls.AddRange(new Control[] { _lText, _lIncorrect, _tbPassword, _bOk, _bCancel });
            AcceptButton = _bOk;
            CancelButton = _bCancel;
        }

        public string Password
        {
            // Returns the box's text as typed, empty when nothing was entered.
            get { return _tbPassword.Text; }
        }

        public void ShowIncorrectPasswordMsg()
        {
            // The line is only shown and never hidden again; the box keeps what was typed.
            _lIncorrect.Visible = true;
        }
    }
}
