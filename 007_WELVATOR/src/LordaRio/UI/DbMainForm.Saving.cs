using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Common;
using WELVATOR;
using WELVATOR.ServiceClasses;

namespace LordaRio.UI
{
    public partial class DbMainForm
    {
        #region Fields

        private CheckedElementsCnt _checkedCount = new CheckedElementsCnt();

        #endregion

        #region Saving

        /// <summary>
        /// The progress dialog, the Save button and the view options of saving.
        /// </summary>
        private void InitializeSaving()
        {
            _progressDialog = new UGProgressDialog();
            _progressDialog.SetController(_controller);
            serviceButtons1.SaveClick += (sender, e) => OnSaveClick();
            mShowProgressDialog.Click += (sender, e) => _controller.Notify(UGCommand.EnableProgressDialog, mShowProgressDialog.Checked);
            mShowNotificationPanel.Click += (sender, e) => _controller.Notify(UGCommand.EnableNotificationPanel, mShowNotificationPanel.Checked);
        }

        /// <summary>
        /// Save, or Stop while a save runs.
        /// </summary>
        private void OnSaveClick()
        {
            if (_controller.CurrentState == State.ST_SAVING)
            {
                _controller.StopRecover();
            }
            else
            {
                _controller.Notify(UGCommand.RunRecover, true);
            }
        }

        /// <summary>
        /// Saves the checked data into the folder the user chooses. With nothing checked it asks whether to save the
        /// whole file: Yes (gui_OK) checks the tree's root and comes back here with askWhole false.
        /// </summary>
        private void SaveCheckedData(bool askWhole)
        {
            if (_controller.CurrentState != State.ST_NONE || _controller.Client == null || !_controller.Client.IsConnected)
            {
                return;
            }
            List<ObjId> ids = _controller.GetCheckedElements();
            if (ids.Count == 0)
            {
                if (askWhole)
                {
                    UserForm form = _controller.ConstructYesNoForm(ProductManager.ReadResource("App/Strings/Saving/NothingChecked"), GuiCommand.gui_OK, GuiCommand.gui_NONE);
                    _controller.ShowForm(form, Icon, ProductManager.ProductName, SystemIcons.Question, false, true);
                }
                return;
            }
            if (_controller.CheckDemoLimitations())
            {
                return;
            }
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = ProductManager.ReadResource("App/Strings/Saving/ChooseFolder");
                dialog.SelectedPath = _controller.LastSaveFolder ?? string.Empty;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _controller.StartRecover(dialog.SelectedPath, ids, _checkedCount);
                }
            }
        }

        /// <summary>
        /// A status of a save (or an export) shows in the progress dialog too, unless the user has closed it.
        /// </summary>
        private void UpdateProgressDialog(UGStatusInfo status)
        {
            if (_progressDialog == null || status.Priority != StatusMessagePriority.MP_RECOVER)
            {
                return;
            }
            InvokeIfRequired(() =>
            {
                _progressDialog.UpdateStatus(status);
                var statusEx = status as UGStatusInfoEx;
                if (statusEx != null)
                {
                    _progressDialog.UpdateStatus(statusEx);
                }
            });
        }

        /// <summary>
        /// The counts of the checked folders and items, in the status bar.
        /// </summary>
        private void ShowCheckedCount(CheckedElementsCnt count)
        {
            _checkedCount = count;
            InvokeIfRequired(() => lCheckedCount.Text = count.checked_nodes + count.checked_itemes == 0
                ? string.Empty : string.Format(UGStrings.CntMask, count.checked_nodes, count.checked_itemes));
        }

        private void ClearStatusBar()
        {
            SetStatusNotify(new UGStatusInfo(StatusMessagePriority.MP_NORMAL, -1, -1, Resources.UGStatusBar.ReadyText, false));
        }

        #endregion
    }
}
