using System.Windows.Forms;
using WELVATOR;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// A user control on the controller's bus: it gets the publisher with SetPublisher, shows or hides itself on
    /// ShowCtrl/HideCtrl with its container name, and answers nothing unless a derived control does.
    /// </summary>
    public class UGContainer : UserControl, IContainer
    {
        public delegate void EmptyDel();

        #region Fields

        protected UGController mPublisher;
        protected string mContainerName = string.Empty;

        #endregion

        #region Properties

        public string ContainerName
        {
            get { return mContainerName; }
            set { mContainerName = value; }
        }

        /// <summary>
        /// The tree and list pair the control belongs to.
        /// </summary>
        public ControlOwned ControlOwned { get; set; }

        #endregion

        public UGController GetPublisher()
        {
            return mPublisher;
        }

        /// <summary>
        /// The control fills its parent.
        /// </summary>
        protected void ControlFiller()
        {
            Dock = DockStyle.Fill;
        }

        protected void HideAll()
        {
            foreach (Control control in Controls)
            {
                control.Visible = false;
            }
        }

        protected void ShowAll()
        {
            foreach (Control control in Controls)
            {
                control.Visible = true;
            }
        }

        /// <summary>
        /// Subscribes the control to the publisher's events, once the publisher is known.
        /// </summary>
        protected virtual void InitDelegates()
        {
        }

        public void InvokeIfRequired(MethodInvoker method)
        {
            if (InvokeRequired)
            {
                Invoke(method);
            }
            else
            {
                method();
            }
        }

        public virtual void Notification(UGCommand command, object obj, string toElement = "")
        {
            switch (command)
            {
                case UGCommand.SetPublisher:
                    mPublisher = (UGController)obj;
                    InitDelegates();
                    break;
                case UGCommand.HideCtrl:
                    if (obj as string == mContainerName)
                    {
                        InvokeIfRequired(() => Visible = false);
                    }
                    break;
                case UGCommand.ShowCtrl:
                    if (obj as string == mContainerName)
                    {
                        InvokeIfRequired(() => Visible = true);
                    }
                    break;
            }
        }

        public virtual object Query(UGCommand command, object obj, string toElement = "")
        {
            return null;
        }
    }
}
