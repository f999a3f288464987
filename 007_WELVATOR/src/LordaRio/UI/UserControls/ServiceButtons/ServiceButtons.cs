/*
 * Two buttons in a 32-pixel strip that only raise OpenClick and SaveClick; whoever holds the
 * control decides what they do. UpdateOpenButtonState recomputes both buttons and the Save text
 * from the controller's client and CurrentState, and it may be called from any thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;
using WELVATOR;

namespace LordaRio.UI.UserControls.ServiceButtons
{
    /// <summary>
    /// The main window's toolbar buttons: Open a file and Save the checked data.
    /// </summary>
    public class ServiceButtons : UserControl
    {
        #region Fields

        private readonly Button _bOpen = new Button();
        private readonly Button _bSave = new Button();

        #endregion

        public ServiceButtons()
        {
            _bOpen.Name = "bOpen";
            _bOpen.Text = ProductManager.ReadResource("App/Strings/ServiceButtons/Open");
            _bOpen.AutoSize = true;
            _bOpen.Location = new Point(4, 4);
            // Relayed with this control as the sender, not the inner button.
            _bOpen.Click += (sender, e) => OpenClick?.Invoke(this, e);
            _bSave.Name = "bSave";
            _bSave.Text = ProductManager.ReadResource("App/Strings/ServiceButtons/Save");
            _bSave.AutoSize = true;
            // Save stays disabled until UpdateOpenButtonState or SaveEnabled turns it on.
            _bSave.Enabled = false;
            _bSave.Click += (sender, e) => SaveClick?.Invoke(this, e);
            Controls.Add(_bOpen);
            Controls.Add(_bSave);
            Height = 32;
            // Save is placed again at each layout, 4 pixels right of Open, because Open's width
            // follows its auto-sized text from the resources.
            Layout += (sender, e) => _bSave.Location = new Point(_bOpen.Right + 4, 4);
        }

        public event EventHandler OpenClick;
        public event EventHandler SaveClick;

        public bool OpenEnabled
        {
            get { return _bOpen.Enabled; }
        }

        public bool SaveEnabled
        {
            get { return _bSave.Enabled; }
            set { _bSave.Enabled = value; }
        }

        /// <summary>
        /// A file can be opened while no operation runs and an engine is loaded; an open file can be saved, and a
        /// running save stopped.
        /// </summary>
        public void UpdateOpenButtonState(UGController controller)
        {
            MethodInvoker update = () =>
            {
                // Example: with a client loaded and state ST_SAVING, Open is disabled, and Save is
                // enabled while the client is connected and StopActions is clear, showing the Stop
                // text.
                _bOpen.Enabled = controller != null && controller.Client != null &&
                                 (controller.CurrentState == State.ST_NONE || controller.CurrentState == State.ST_PARSING);
                _bSave.Enabled = controller != null && controller.Client != null && controller.Client.IsConnected && !controller.StopActions &&
                                 (controller.CurrentState == State.ST_NONE || controller.CurrentState == State.ST_SAVING);
                // The Stop text is used only while saving, so the same button both starts and
                // stops a save.
                _bSave.Text = ProductManager.ReadResource(controller != null && controller.CurrentState == State.ST_SAVING
                    ? "App/Strings/ServiceButtons/Stop" : "App/Strings/ServiceButtons/Save");
            };
            if (InvokeRequired)
            {
                // Invoke runs the update on the UI thread and waits for it to finish.
                Invoke(update);
            }
            else
            {
                update();
            }
        }
    }
}
