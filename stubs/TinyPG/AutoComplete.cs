// Stand-in for TinyPG.Controls (the auto-complete list of the Tiny Parser Generator's text editor), which NuGet does
// not serve: only the members the program calls. A popup list under the caret of a RichTextBox: while the word left
// of the caret begins one of the words of WordList, the list shows with that word selected; Up/Down move in it, Tab,
// Enter or a double-click put the selected word in place of the typed part, Escape closes it.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TinyPG.Controls
{
    public class AutoComplete : Form
    {
        #region Fields

        private readonly RichTextBox _editor;
        public ListBox WordList;

        /// <summary>
        /// True while the list is being shown (between AutoCompleteShowing and AutoCompleteShown).
        /// </summary>
        public bool IsShowing { get; private set; }

        public event EventHandler AutoCompleteShowing;
        public event EventHandler AutoCompleteShown;

        #endregion

        #region ctor

        public AutoComplete(RichTextBox editor)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(200, 120);
            WordList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            WordList.DoubleClick += WordList_DoubleClick;
            Controls.Add(WordList);

            _editor = editor;
            _editor.KeyDown += Editor_KeyDown;
            _editor.KeyUp += Editor_KeyUp;
            _editor.MouseDown += Editor_MouseDown;
            _editor.LostFocus += Editor_LostFocus;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Detaches the list from the editor and closes it.
        /// </summary>
        public void UnsubscribeEvents()
        {
            _editor.KeyDown -= Editor_KeyDown;
            _editor.KeyUp -= Editor_KeyUp;
            _editor.MouseDown -= Editor_MouseDown;
            _editor.LostFocus -= Editor_LostFocus;
            Hide();
        }

        #endregion

        #region Word

        /// <summary>
        /// The characters a word to complete is made of.
        /// </summary>
        protected virtual bool IsWordChar(char c)
        {
            return !char.IsWhiteSpace(c);
        }

        private int WordStart()
        {
            int start = _editor.SelectionStart;
            while (start > 0 && IsWordChar(_editor.Text[start - 1]))
            {
                start--;
            }
            return start;
        }

        /// <summary>
        /// Shows the list with the first word the typed part begins (ignoring case) selected, or hides it when there is
        /// none, nothing is typed, the word is typed in full or the list is disabled.
        /// </summary>
        private void ShowList()
        {
            int start = WordStart();
            string typed = _editor.Text.Substring(start, _editor.SelectionStart - start);
            int index = WordList.Items.Cast<object>().ToList().FindIndex(w => w.ToString().StartsWith(typed, StringComparison.OrdinalIgnoreCase));
            if (!Enabled || typed.Length == 0 || index < 0 || string.Equals(WordList.Items[index].ToString(), typed, StringComparison.OrdinalIgnoreCase))
            {
                Hide();
                return;
            }
            WordList.SelectedIndex = index;
            if (Visible)
            {
                return;
            }
            IsShowing = true;
            if (AutoCompleteShowing != null)
            {
                AutoCompleteShowing(this, EventArgs.Empty);
            }
            Point caret = _editor.GetPositionFromCharIndex(start);
            Location = _editor.PointToScreen(new Point(caret.X, caret.Y + _editor.Font.Height + 2));
            if (Owner == null)
            {
                Owner = _editor.FindForm();
            }
            Show();
            // The editor keeps the focus where the system activates the list on showing.
            if (!_editor.Focused && Owner != null)
            {
                Owner.Activate();
                _editor.Focus();
            }
            IsShowing = false;
            if (AutoCompleteShown != null)
            {
                AutoCompleteShown(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Puts the selected word in place of the typed part.
        /// </summary>
        protected virtual void Insert()
        {
            if (WordList.SelectedItem != null)
            {
                int start = WordStart();
                _editor.Select(start, _editor.SelectionStart - start);
                _editor.SelectedText = WordList.SelectedItem.ToString();
            }
            Hide();
        }

        #endregion

        #region Events Handlers

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (!Visible)
            {
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Up:
                    WordList.SelectedIndex = Math.Max(WordList.SelectedIndex - 1, 0);
                    break;
                case Keys.Down:
                    WordList.SelectedIndex = Math.Min(WordList.SelectedIndex + 1, WordList.Items.Count - 1);
                    break;
                case Keys.Tab:
                case Keys.Enter:
                    Insert();
                    break;
                case Keys.Escape:
                    Hide();
                    break;
                default:
                    return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private void Editor_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.Tab && e.KeyCode != Keys.Enter && e.KeyCode != Keys.Escape)
            {
                ShowList();
            }
        }

        private void Editor_MouseDown(object sender, MouseEventArgs e)
        {
            Hide();
        }

        private void Editor_LostFocus(object sender, EventArgs e)
        {
            HideIfFocusLeft();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            HideIfFocusLeft();
        }

        /// <summary>
        /// The list stays open while the focus is in the editor or in the list.
        /// </summary>
        private void HideIfFocusLeft()
        {
            if (Visible)
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    if (!ContainsFocus && !_editor.Focused)
                    {
                        Hide();
                    }
                });
            }
        }

        private void WordList_DoubleClick(object sender, EventArgs e)
        {
            Insert();
            _editor.Focus();
        }

        #endregion
    }

    /// <summary>
    /// The list for SQL: words are names and keywords, and the editor's selection changes made while a word is put in
    /// are flagged, so that the editor's SelectionChanged handlers can pass them over.
    /// </summary>
    public class SqlAutoComplete : AutoComplete
    {
        public bool SuspendEditorSelectionChanged { get; private set; }

        public SqlAutoComplete(RichTextBox editor) : base(editor)
        {
        }

        protected override bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || "_@#$[]".IndexOf(c) >= 0;
        }

        protected override void Insert()
        {
            SuspendEditorSelectionChanged = true;
            try
            {
                base.Insert();
            }
            finally
            {
                SuspendEditorSelectionChanged = false;
            }
        }
    }
}
