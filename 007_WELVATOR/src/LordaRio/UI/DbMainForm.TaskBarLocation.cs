/*
 * Declares the main form's private enum for the four screen edges a taskbar can occupy.
 */
using System.Windows.Forms;
using LordaRio.UI.UserControls;
using UiCommon.src;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, IContainer, System.Windows.Forms.IMessageFilter, IAutoUpdateMainForm
    {
        #region Fields and data members
        private enum TaskBarLocation { Top, Bottom, Left, Right }
        #endregion
    }
}
