using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.UserForms;
using UGFileView;
using WELVATOR.UserForms;

namespace LordaRio.UI.Forms
{
    /// <summary>
    /// Runs code that must run on the main window's thread and returns its result.
    /// </summary>
    public delegate int FormRet();

    /// <summary>
    /// Shows the dialogs the engine and the controller describe as UserForms: a text with a link and OK as the
    /// hyperlink dialog, anything else as a question with one button per button control.
    /// </summary>
    public static class UserFormManager
    {
        /// <summary>
        /// The dialog now shown, which the controller closes when the engine sends the next one.
        /// </summary>
        public static UGForm ActiveForm;

        /// <summary>
        /// Shows the form modally over the active window and returns the index of the chosen control.
        /// </summary>
        public static int ShowForm(UserForm form, Icon icon, string caption, Icon bodyIcon, bool pauseUi, Icon pictureIcon)
        {
            UGForm dialog;
            if (form.Controls.Count >= 3 && form.Controls[1].Type == ControlType.Label && form.Controls[form.Controls.Count - 1].Type == ControlType.Button)
            {
                dialog = pictureIcon != null ? new UGHyperLinkForm(form, icon, caption, pictureIcon) : new UGHyperLinkForm(form, icon, caption);
            }
            else
            {
                dialog = new UGYesNoForm(form, icon, caption, bodyIcon, false, string.Empty);
            }
            ActiveForm = dialog;
            using (dialog)
            {
                dialog.ShowDialog(Form.ActiveForm);
                if (ActiveForm == dialog)
                {
                    ActiveForm = null;
                }
                if (dialog.ReturnValue >= 0)
                {
                    return dialog.ReturnValue;
                }
            }
            // The dialog was closed without a choice: the last control, its OK or No, stands for that.
            return dialog is UGHyperLinkForm ? form.Controls.Count - 1 : 1;
        }
    }
}
