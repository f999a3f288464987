namespace WELVATOR.Utilities
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using WELVATOR.UserControls;

    /// <summary>
    /// A date box of the search form: the date is typed as dd.MM.yyyy, and an empty box is DateTime.MinValue.
    /// </summary>
    public class UGDateTimePickerControl : UserControl
    {
        #region Fields

        private readonly TextBox _text = new TextBox();

        #endregion

        public UGDateTimePickerControl()
        {
            _text.Dock = DockStyle.Fill;
            _text.TextChanged += (sender, e) => OnValueChanged();
            Controls.Add(_text);
            Size = new Size(95, 20);
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// The typed date; MinValue while the box is empty or holds no date.
        /// </summary>
        public DateTime DateTimeValue
        {
            get
            {
                DateTime value;
                return DateTime.TryParseExact(_text.Text.Trim(), UGSearchControl.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
                    ? value : DateTime.MinValue;
            }
            set
            {
                _text.Text = value <= DateTime.MinValue ? string.Empty : value.ToString(UGSearchControl.DateFormat, CultureInfo.InvariantCulture);
            }
        }

        private void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
