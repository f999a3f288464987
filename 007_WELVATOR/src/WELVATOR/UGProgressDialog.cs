/*
 * Shows the progress of an operation run through a UGController: a status line, a report of
 * description/value rows built at run time, read speed, elapsed time, a progress bar and a close
 * button. SetController stores the controller and loads localized strings. The UpdateStatus
 * overloads then push status into the form. The extended overload rebuilds the report rows when
 * their count or the save mode changes, resizes the form from DialogHeight, and lays the rows out
 * through FillReport and CheckOffSets. CloseDialog hides the form instead of closing it, and
 * IsHidden keeps the basic UpdateStatus from showing it again. Several methods marshal their work
 * to the UI thread with Invoke or BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using WELVATOR;
using WELVATOR.ServiceClasses;
using System.Reflection;
using MainFrame = LordaRio.UI.DbMainForm;
using UGController = LordaRio.UI.UGController;

namespace WELVATOR
{
    public partial class UGProgressDialog : Form
    {
        public UGProgressDialog()
        {
            InitializeComponent();

            // Records the designer height before any report rows exist; InitializeReport grows the
            // form from this base, and the save-mode switch shrinks or grows it.
            DialogHeight = this.Height;

            IsHidden = false;
            ShowDialogChecked = true;
        }

        /// <summary>
        /// Gap in pixels between the status text and the report, and below the last report row.
        /// </summary>
        private const int verticalMargin = 6;
        /// <summary>
        /// Gap in pixels between stacked rows; CheckOffSets also uses it as the smallest allowed
        /// horizontal gap between a label and its value.
        /// </summary>
        private const int rowMargin = 3;

        /// <summary>
        /// Holds two entries per report row, the description at even indexes and the value at odd
        /// ones; FillReport, CheckOffSets and IncrOffSet all walk it in steps of two on that basis.
        /// </summary>
        List<LabelXmlPath> _reportRows = new List<LabelXmlPath>();

        // The status text's two fonts, made once: the report labels share the status text's font.
        readonly Font _statusFont = new Font("Microsoft Sans Serif", 9F);
        readonly Font _statusBoldFont = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);

        public bool ShowDialogChecked { get; set; }
        public bool IsHidden { get; set; }

        /// <summary>
        /// Remembers whether the status line shows the ready text, so InitializeStrings can
        /// redisplay it after the strings are reloaded.
        /// </summary>
        bool StatusReadyText;

        private UGController _controller = null;
        /// <summary>
        /// Set to true by the first call of either UpdateStatus overload.
        /// </summary>
        public bool ProgressDialogInit = false;

        /// <summary>
        /// When false, UpdateStatus shows the dialog without activating it.
        /// </summary>
        public bool NeedActivate = true;

        int DialogHeight;

        /// <summary>
        /// Tracks whether the form is in save mode, which hides the progress bar and the read
        /// speed; the extended UpdateStatus compares it with each update to detect a mode switch.
        /// </summary>
        bool SaveToES = false;

        #region Log

        /// <summary>
        /// Logs through the controller's Inst, does nothing while no controller is set, and
        /// swallows any exception so that logging cannot break UI handlers.
        /// </summary>
        void Log(belrara.Installation.LogType type, string text)
        {
            try
            {
                if (_controller != null && _controller.Inst != null)
                    _controller.Inst.Log(type, text);
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// Default speed units, replaced by the controller's resources in InitializeStrings.
        /// </summary>
        private string SpeedKBUnits = "KB/s";
        private string SpeedBUnits = "B/s";

        /// <summary>
        /// Without a controller, only the two label captions are set; everything else waits for
        /// SetController.
        /// </summary>
        public void InitializeStrings()
        {
            this.lReadSpeed.Text = SelteraResources.UG.ProgressDialog.ReadSpeed;
            this.lTimeElapsed.Text = SelteraResources.UG.ProgressDialog.ElapsedTime;

            if (_controller != null)
            {
                cbShowDialog.Text = _controller.Inst.Resource("App/UG/UGProgressDialog/ShowDialogNextTime", "S&how the dialog next time");
                Text = _controller.Inst.Resource("App/UG/UGProgressDialog/CaptionText", "Progress");
                bClose.Text = _controller.Inst.Resource("App/UG/UGProgressDialog/CloseButtonText", "&Close");

                SpeedKBUnits = _controller.Inst.Resource("App/UG/UGProgressDialog/SpeedKBUnits", "KB/s");
                SpeedBUnits = _controller.Inst.Resource("App/UG/UGProgressDialog/SpeedBUnits", "B/s");

                // Only description entries carry an XmlPath, so value labels are skipped;
                // FillReport later writes the report's own description over these texts.
                foreach (LabelXmlPath labelXmlPath in _reportRows)
                {
                    if (!String.IsNullOrEmpty(labelXmlPath.XmlPath))
                        labelXmlPath.Lable.Text = belrara.Program.ParseString(labelXmlPath.XmlPath, _controller.Inst);
                }

                if (StatusReadyText)
                    lStatusText.Text = UGStrings.ReadyText;

                // The new strings change label widths, so the value columns are pushed right again
                // if a label now overlaps its value.
                CheckOffSets();
            }
        }

        public void SetController(UGController controller)
        {
            _controller = controller;
            InitializeStrings();
        }

        /// <summary>
        /// Handles the basic status; it does nothing when the user has hidden the dialog and it is
        /// not visible.
        /// </summary>
        public void UpdateStatus(UGStatusInfo info)
        {
            MethodInvoker del = null;

            if (info == null)
                return;

            if (!IsHidden || this.Visible)
            {
                // The file-fetch parse message only resets the form: it sets every value label to
                // "0", hides the read speed, and returns without showing the dialog.
                if (info.Priority == StatusMessagePriority.MP_PARSE && info.Text == UGStrings.StGetFileText)
                {
                    del = delegate
                    {
                        lStatusText.Font = _statusFont;
                        lStatusText.Text = info.Text;
                        if (lStatusText.Text == UGStrings.ReadyText)
                            StatusReadyText = true;
                        else
                            StatusReadyText = false;
                        lReadSpeed.Visible = false;
                        // The extra increment inside the loop lands on odd indexes 1, 3, 5 and so
                        // on, which are the value labels.
                        for (int i = 0; i < _reportRows.Count; i++)
                        {
                            i++;
                            if (_reportRows.Count - 1 >= i)
                                _reportRows[i].Lable.Text = "0";
                        }
                    };

                    if (this.InvokeRequired)
                        this.Invoke(del);
                    else
                        del();
                    return;
                }

                if (!ProgressDialogInit)
                    ProgressDialogInit = true;

                // A basic status carries no progress figures, so the bar is shown full.
                pbProgress.Value = pbProgress.Maximum;

                if (info.Text == UGStrings.ReadyText)
                    lStatusText.Font = _statusBoldFont;
                else
                    lStatusText.Font = _statusFont;

                lStatusText.Text = info.Text;
                if (lStatusText.Text == UGStrings.ReadyText)
                    StatusReadyText = true;
                else
                    StatusReadyText = false;
                if (!lReadSpeed.Visible && !info.SaveToES)
                    lReadSpeed.Visible = true;

                bClose.Enabled = true;

                IsHidden = false;

                // While the owner window is minimized, the text is updated but the dialog is
                // neither shown nor activated.
                if (Owner != null && Owner.WindowState == FormWindowState.Minimized)
                    return;

                try
                {
                    if (!this.Visible)
                    {
                        // Any failure while fetching the main form or showing the dialog is
                        // swallowed, so the status update itself still completes.
                        MainFrame parent = (MainFrame)_controller.Request(UGCommand.GetMainForm, null, "");
                        CenterDialog(parent);
                        Show(parent);
                    }
                }
                catch { }

                if (NeedActivate)
                    Activate();
            }
        }

        /// <summary>
        /// Centers the dialog on the parent window, for example with parent Left 100 and Right 900
        /// and a dialog Width of 407, x = 900 - 400 - 203 = 297.
        /// </summary>
        private void CenterDialog(MainFrame parentForm)
        {
            int x = parentForm.Right - ((parentForm.Right - parentForm.Left) / 2) - (Width / 2);
            int y = parentForm.Bottom - ((parentForm.Bottom - parentForm.Top) / 2) - (Height / 2);

            this.Location = new Point(x, y);
        }

        /// <summary>
        /// Handles the extended status carrying progress, speed and the report; it switches save
        /// mode, updates the texts, and rebuilds and lays out the report.
        /// </summary>
        public void UpdateStatus(UGStatusInfoEx info)
        {
            if (info == null)
                return;

            bool modeChanged = false;
            // Entering save mode hides the progress bar and the read speed row and takes their
            // heights off DialogHeight; leaving it restores both.
            if (info.SaveToES && !SaveToES)
            {
                DialogHeight -= pbProgress.Size.Height;
                pbProgress.Visible = false;

                DialogHeight -= lReadSpeed.Size.Height;
                lReadSpeed.Visible = false;

                lReadSpeedValue.Visible = false;

                SaveToES = true;
                modeChanged = true;
            }
            else if (SaveToES && !info.SaveToES)
            {
                DialogHeight += pbProgress.Size.Height;
                pbProgress.Visible = true;

                DialogHeight += lReadSpeed.Size.Height;
                lReadSpeed.Visible = true;

                lReadSpeedValue.Visible = true;

                SaveToES = false;
                modeChanged = true;
            }

            if (!ProgressDialogInit)
                ProgressDialogInit = true;

            // Writing the box raises CheckedChanged when the value differs, and that handler
            // notifies the controller.
            cbShowDialog.Checked = ShowDialogChecked;

            if (info.Text == UGStrings.ReadyText)
                lStatusText.Font = _statusBoldFont;
            else
                lStatusText.Font = _statusFont;

            lStatusText.Text = info.Text;
            if (lStatusText.Text == UGStrings.ReadyText)
                StatusReadyText = true;
            else
                StatusReadyText = false;
            if (!lReadSpeed.Visible && !info.SaveToES)
                lReadSpeed.Visible = true;

            // Widens the form so that it stays at least 30 pixels wider than the status label.
            if (Width < lStatusText.Width + 30)
                Width = lStatusText.Width + 30;

            lReadSpeed.Text = SelteraResources.UG.ProgressDialog.ReadSpeed;
            // Values above 1024 are shown in KB, for example 2048 as "2 KB/s"; a value of exactly
            // 1024 stays in B/s.
            if (info.ReadSpeed > 1024)
                lReadSpeedValue.Text = String.Format("{0:N0} " + SpeedKBUnits, info.ReadSpeed / 1024);
            else
                lReadSpeedValue.Text = String.Format("{0:N0} " + SpeedBUnits, info.ReadSpeed);
            pbProgress.Maximum = info.ProgressRange;
            // Caps the value at the range, so a value of 150 with a range of 100 shows 100.
            pbProgress.Value = info.ProgressValue < info.ProgressRange ? info.ProgressValue : info.ProgressRange;

            // _reportRows holds two labels per report row (description, value), so a count other
            // than twice the report size means the row set changed; a switch into or out of save
            // mode also forces a rebuild so the height is recomputed from the changed DialogHeight.
            if (_reportRows.Count != info.Report.Count * 2 || modeChanged)
                InitializeReport(info.Report);

            FillReport(info.Report);
        }

        int labelHeight = 0;

        /// <summary>
        /// Removes the old report labels, then adds a description label and a value label for each
        /// row, using the status font. It sets Height to DialogHeight + 6 plus 3 pixels more than
        /// the label height per row, plus one more label height and 6. With two rows of 15-pixel
        /// labels the form is DialogHeight + 63.
        /// </summary>
        private void InitializeReport(List<AsyncClient.DataTypes.Full.ReportRow> report)
        {
            foreach (LabelXmlPath labelXmlPath in _reportRows)
                Controls.Remove(labelXmlPath.Lable);

            _reportRows.Clear();

            Height = DialogHeight + verticalMargin;

            foreach (AsyncClient.DataTypes.Full.ReportRow row in report)
            {
                Label lblDescr = new Label()
                {
                    Font = lStatusText.Font,
                    AutoSize = true
                };
                _reportRows.Add(new LabelXmlPath()
                {
                    Lable = lblDescr,
                    XmlPath = row.xmlPath
                });
                Controls.Add(lblDescr);

                Label lblValue = new Label()
                {
                    Font = lStatusText.Font,
                    AutoSize = true
                };
                _reportRows.Add(new LabelXmlPath()
                {
                    Lable = lblValue
                });
                Controls.Add(lblValue);

                // A field, so with an empty report the final addition uses the height from the
                // previous build, or 0 before any build.
                labelHeight = lblDescr.Size.Height;

                Height += lblDescr.Size.Height + rowMargin;
            }
            Height += labelHeight + verticalMargin;

            // Adds fixed extra height at 120 and 144 horizontal DPI.
            if (belrara.Program.dpiX == 120)
                Height += 5;
            else if (belrara.Program.dpiX == 144)
                Height += 15;
        }

        /// <summary>
        /// Positions each pair, with the description under the previous one at the status text's
        /// left and the value on the same line at the read speed value's left. For example, a
        /// status label at top 19 with height 31 puts the first row at 56 and, with 15-pixel
        /// labels, the next at 74.
        /// </summary>
        private void FillReport(List<AsyncClient.DataTypes.Full.ReportRow> report)
        {
            for (int i = 0; i < _reportRows.Count; i++, i++)
            {
                _reportRows[i].Lable.Left = lStatusText.Left;

                if (i == 0)
                    _reportRows[i].Lable.Top = lStatusText.Top + lStatusText.Height + verticalMargin;
                else
                    _reportRows[i].Lable.Top = _reportRows[i - 2].Lable.Top + _reportRows[i - 2].Lable.Height + rowMargin;

                _reportRows[i].Lable.Text = report[i / 2].description;

                _reportRows[i + 1].Lable.Top = _reportRows[i].Lable.Top;
                _reportRows[i + 1].Lable.Left = lReadSpeedValue.Left;
                _reportRows[i + 1].Lable.Text = report[i / 2].number.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }

            // Uses the last description label (Count - 2) as the bottom of the report. An empty
            // report has no rows, so the status text is the bottom.
            Label last = _reportRows.Count > 0 ? _reportRows[_reportRows.Count - 2].Lable : lStatusText;
            // The read speed row goes under the report, and the elapsed time goes under the read
            // speed when that row is visible, otherwise directly under the report.
            lReadSpeed.Location = new Point(lReadSpeed.Location.X, last.Location.Y + last.Size.Height + rowMargin);
            lReadSpeedValue.Location = new Point(lReadSpeedValue.Location.X, last.Location.Y + last.Size.Height + rowMargin);
            
            if (lReadSpeed.Visible)
            {
                lTimeElapsed.Location = new Point(lTimeElapsed.Location.X, lReadSpeed.Location.Y + lReadSpeed.Size.Height + rowMargin);
                lTimeElapsedValue.Location = new Point(lTimeElapsedValue.Location.X, lReadSpeed.Location.Y + lReadSpeed.Size.Height + rowMargin);
            }
            else
            {
                lTimeElapsed.Location = new Point(lTimeElapsed.Location.X, last.Location.Y + last.Size.Height + rowMargin);
                lTimeElapsedValue.Location = new Point(lTimeElapsedValue.Location.X, last.Location.Y + last.Size.Height + rowMargin);
            }

            // Layout and texts have changed, so overlaps are checked again before the close button
            // is lined up with the checkbox.
            CheckOffSets();
            bClose.Location = new Point(bClose.Location.X, cbShowDialog.Location.Y);
        }

        void CheckButtonSize()
        {
            MessageBox.Show(bClose.Size.Height.ToString() + "\n" + bClose.Font.Size.ToString());
        }

        /// <summary>
        /// Finds the smallest gap between each label's right edge and its value, starting from 3.
        /// If it falls under 3, every value label moves right by its absolute size plus 3. For
        /// example, a gap of -5 moves them 8, leaving 3.
        /// </summary>
        private void CheckOffSets()
        {
            int offsetX = rowMargin; //min horizontal offset


            int offset;
            for (int i = 0; i < _reportRows.Count; i++, i++)
            {
                Point p2 = _reportRows[i + 1].Lable.Location;

                offset = p2.X - (_reportRows[i].Lable.Location.X + _reportRows[i].Lable.Size.Width);
                if (offset < offsetX)
                    offsetX = offset;
            }

            Point pReadSpeedValue = lReadSpeedValue.Location;
            offset = pReadSpeedValue.X - (lReadSpeed.Location.X + lReadSpeed.Size.Width);
            if (offset < offsetX)
                offsetX = offset;

            Point pTimeElapsedValue = lTimeElapsedValue.Location;
            offset = pTimeElapsedValue.X - (lTimeElapsed.Location.X + lTimeElapsed.Size.Width);
            if (offset < offsetX)
                offsetX = offset;

            if (offsetX < rowMargin)
            {
                if (offsetX < 0)
                    offsetX = -offsetX;

                IncrOffSet(offsetX);
            }
        }

        /// <summary>
        /// Shifts the value column only; the description labels keep their left edge.
        /// </summary>
        private void IncrOffSet(int offset)
        {
            for (int i = 0; i < _reportRows.Count; i++, i++)
                _reportRows[i + 1].Lable.Left += offset + rowMargin;

            lReadSpeedValue.Left += offset + rowMargin;
            lTimeElapsedValue.Left += offset + rowMargin;
        }

        /// <summary>
        /// Marshals to the UI thread and shows the span as two-digit hours, minutes and seconds.
        /// </summary>
        public void UpdateTime(TimeSpan span)
        {
            MethodInvoker del = delegate
        {
            lTimeElapsed.Text = SelteraResources.UG.ProgressDialog.ElapsedTime;
            lTimeElapsedValue.Text = String.Format("{0:d2}:{1:d2}:{2:d2}", span.Hours, span.Minutes, span.Seconds);
        };

            if (this.InvokeRequired)
                this.Invoke(del);
            else
                del();
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            try
            {
                Log(belrara.Installation.LogType.info, "[UGProgressDialog] Close");
                CloseDialog();
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "UGProgressDialog_bClose_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides the dialog instead of closing it so it can be shown again, and sets IsHidden so
        /// the basic UpdateStatus will not reopen it. Pumping messages lets the hide take effect
        /// before the owner is brought forward.
        /// </summary>
        public void CloseDialog()
        {
            this.Hide();
            IsHidden = true;

            Application.DoEvents();

            if (Owner != null)
            {
                Owner.Show();
                Owner.Activate();
            }

            Application.DoEvents();
        }

        /// <summary>
        /// Returns early while no controller is set, so changing the checkbox at that point
        /// notifies nothing.
        /// </summary>
        private void cbShowDialog_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (_controller == null)
                    return;
                Log(belrara.Installation.LogType.info, "[UGProgressDialog] cbShowDialog_CheckedChanged");
                ShowDialogChecked = cbShowDialog.Checked;
                _controller.Notify(UGCommand.EnableProgressDialog, cbShowDialog.Checked, "");
            }
            catch (Exception ex)
            {
                Log(belrara.Installation.LogType.error, "UGProgressDialog_cbShowDialog_CheckedChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the value labels to "0" and resets the status, read speed and bar; it does not
        /// marshal to the UI thread.
        /// </summary>
        public void SetInitializingStatus()
        {
            for (int i = 0; i < _reportRows.Count; i++)
            {
                i++;
                if (_reportRows.Count - 1 >= i)
                    _reportRows[i].Lable.Text = "0";
            }

            lStatusText.Font = _statusFont;
            lStatusText.Text = UGStrings.Initializing;
            lReadSpeed.Visible = false;
            lReadSpeedValue.Text = "";
            pbProgress.Value = 0;
        }

        /// <summary>
        /// Pairs a report label with the path its text is parsed from; value entries leave XmlPath
        /// null.
        /// </summary>
        struct LabelXmlPath
        {
            public Label Lable;
            public string XmlPath;
        }

        private Timer _closeTimer;
        private int _closeStep;

        /// <summary>
        /// Closes the dialog once the operation has ended: the final status stays for half a second, then the
        /// dialog fades out and hides. It may be called from any thread.
        /// </summary>
        public void StartCloseAnimation()
        {
            if (!IsHandleCreated)
                return;

            // Queued to the UI thread; the timer is created once and reused, and a repeated call
            // restarts the count from zero.
            BeginInvoke((MethodInvoker)delegate
            {
                if (_closeTimer == null)
                {
                    _closeTimer = new Timer { Interval = 50 };
                    _closeTimer.Tick += CloseTimer_Tick;
                }
                _closeStep = 0;
                _closeTimer.Start();
            });
        }

        /// <summary>
        /// Runs every 50 ms. Ticks 1 to 10 keep full opacity, and ticks 11 to 19 fade it, for
        /// example to 0.5 at tick 15. Tick 20 stops the timer, hides the dialog and restores full
        /// opacity. If the dialog is already hidden during the first ten ticks, it stops early.
        /// </summary>
        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            _closeStep++;
            // Ten ticks of the final status, then ten of fading.
            if (_closeStep > 10 && _closeStep < 20)
            {
                Opacity = (20 - _closeStep) / 10.0;
            }
            else if (_closeStep >= 20 || !Visible)
            {
                _closeTimer.Stop();
                if (Visible)
                    CloseDialog();
                Opacity = 1;
            }
        }

        /// <summary>
        /// Shows that a new mailbox is being created (no progress to tell). It may be called from any thread.
        /// </summary>
        public void SetCreateMailboxStatus()
        {
            // Shows the creating-mailbox text, hides the read speed, and shows the dialog centered
            // on the main form if it is not visible.
            MethodInvoker del = delegate
            {
                lStatusText.Font = _statusFont;
                lStatusText.Text = _controller.Inst.Resource("App/Strings/CreatingMailbox/Messages/CreatingMailbox", "Creating the mailbox...");
                lReadSpeed.Visible = lReadSpeedValue.Visible = false;
                IsHidden = false;
                if (!Visible)
                {
                    MainFrame parent = (MainFrame)_controller.Request(UGCommand.GetMainForm, null, "");
                    CenterDialog(parent);
                    Show(parent);
                }
            };

            // Before its first showing the dialog has no window to marshal with: the main window's is used.
            Control invoker = IsHandleCreated ? (Control)this : _controller.MainForm;
            if (invoker.InvokeRequired)
                invoker.Invoke(del);
            else
                del();
        }
    }
}
