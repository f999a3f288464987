using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using UGFileView;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// A question or message of the engine or the program: the texts of its labels above one button per button
    /// control, in the UserForm's order. The chosen button's index is the ReturnValue.
    /// </summary>
    public class UGYesNoForm : UGForm
    {
        #region Fields

        private const int Spacer = 12;
        private readonly Icon _bodyIcon;
        private readonly CheckBox _checkBox = new CheckBox();

        #endregion

        public UGYesNoForm(UserForm form, Icon formIcon, string caption, Icon bodyIcon, bool showCheckBox, string checkBoxText)
            : base(form, formIcon, caption)
        {
            _bodyIcon = bodyIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _checkBox.Visible = showCheckBox;
            _checkBox.Text = checkBoxText;
            CreateFormAppearence();
        }

        /// <summary>
        /// True when the form's check box ("do not ask again") was ticked.
        /// </summary>
        public bool IsChecked
        {
            get { return _checkBox.Checked; }
        }

        public override void CreateFormAppearence()
        {
            int left = Spacer;
            int top = Spacer;
            if (_bodyIcon != null)
            {
                var iconBox = new PictureBox { Image = _bodyIcon.ToBitmap(), Location = new Point(Spacer, Spacer), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
                Controls.Add(iconBox);
                left = iconBox.Right + Spacer;
            }
            int width = 0;
            var buttons = new List<Button>();
            for (int i = m_form.Controls.Count - 1; i >= 0; i--)
            {
                AsyncClient.DataTypes.Full.Control control = m_form.Controls[i];
                if (control.Type != ControlType.Button)
                {
                    continue;
                }
                int index = i;
                var button = new Button { Text = control.Text };
                button.Size = new Size(Math.Max(75, TextRenderer.MeasureText(control.Text, Font).Width + 16), 23);
                button.Click += (sender, e) => Choose(index);
                buttons.Add(button);
                if (control.DefaultButton)
                {
                    AcceptButton = button;
                    Shown += (sender, e) => button.Focus();
                }
            }
            foreach (AsyncClient.DataTypes.Full.Control control in m_form.Controls)
            {
                if (control.Type == ControlType.Button)
                {
                    continue;
                }
                // Sized to its wrapped text: an AutoSize label with a MaximumSize clips its last line under Mono, and so
                // does the measured height, as Mono draws underscores and the tails of g, j, p, y a few pixels below it.
                var label = new Label { Text = control.Text, Location = new Point(left, top) };
                label.Size = TextRenderer.MeasureText(control.Text, label.Font, new Size(420, 0), TextFormatFlags.WordBreak);
                label.Height += label.Font.Height / 4;
                Controls.Add(label);
                top = label.Bottom + Spacer;
                width = Math.Max(width, label.Right);
            }
            if (_checkBox.Visible)
            {
                _checkBox.AutoSize = true;
                _checkBox.Location = new Point(left, top);
                Controls.Add(_checkBox);
                top = _checkBox.Bottom + Spacer;
            }
            // The buttons stand in a row at the bottom right, the last control of the form rightmost.
            width = Math.Max(Math.Max(width, left + buttons.Sum(b => b.Width + Spacer / 2)) + Spacer, 300);
            int x = width - Spacer;
            int buttonsTop = Math.Max(top, 44 + Spacer);
            foreach (Button button in buttons)
            {
                x -= button.Width;
                button.Location = new Point(x, buttonsTop);
                Controls.Add(button);
                x -= Spacer / 2;
            }
            ClientSize = new Size(width, buttonsTop + 23 + Spacer);
        }

        private void Choose(int index)
        {
            ReturnValue = index;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
