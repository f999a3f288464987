using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;

namespace UGFileView
{
    /// <summary>
    /// A dialog built from a form the engine (or the program) describes as a UserForm: its controls in order.
    /// ReturnValue is the index of the control that closed it; AllowClosing lets the program close it itself.
    /// </summary>
    public class UGForm : Form
    {
        #region Fields

        protected UserForm m_form;
        private IContainer components;

        #endregion

        protected UGForm()
        {
        }

        public UGForm(UserForm form, Icon ic, string caption)
        {
            m_form = form;
            ReturnValue = -1;
            Icon = ic;
            Text = caption;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            AllowClosing = true;
        }

        #region Properties

        /// <summary>
        /// The index in the UserForm of the control the user chose; -1 when the dialog was closed otherwise.
        /// </summary>
        public int ReturnValue { get; set; }

        /// <summary>
        /// False while the dialog must stay open until one of its buttons is pressed.
        /// </summary>
        public bool AllowClosing { get; set; }

        #endregion

        /// <summary>
        /// Lays the form out from the UserForm's controls.
        /// </summary>
        public virtual void CreateFormAppearence()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
