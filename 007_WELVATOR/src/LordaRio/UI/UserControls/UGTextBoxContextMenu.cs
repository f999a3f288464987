/*
 * Each entry is built by Add from an action and an enable rule; every rule is checked again on
 * Opening against the box that opened the menu, so one menu can serve many text boxes.
 */
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// The edit menu of the search text boxes: cut, copy, paste as plain text, delete and select all.
    /// </summary>
    public class UGTextBoxContextMenu : ContextMenuStrip
    {
        public UGTextBoxContextMenu()
        {
            Add("Cut", box => box.Cut(), box => !box.ReadOnly && box.SelectionLength > 0);
            Add("Copy", box => box.Copy(), box => box.SelectionLength > 0);
            // Paste is enabled only for a RichTextBox, and the cast in its action relies on that.
            Add("Paste", box => Utils.PastePlainText((RichTextBox)box), box => !box.ReadOnly && box is RichTextBox && Clipboard.ContainsText());
            Add("Delete", box => box.SelectedText = string.Empty, box => !box.ReadOnly && box.SelectionLength > 0);
            Items.Add(new ToolStripSeparator());
            Add("SelectAll", box => box.SelectAll(), box => box.TextLength > 0);
        }

        private void Add(string name, System.Action<TextBoxBase> action, System.Func<TextBoxBase, bool> enabled)
        {
            var item = new ToolStripMenuItem(ProductManager.ReadResource("App/Strings/UGTextBoxContextMenu/" + name));
            // SourceControl is the box the menu was opened from; the enable test has already
            // checked that it is a TextBoxBase.
            item.Click += (sender, e) => action((TextBoxBase)SourceControl);
            // Each item adds its own Opening handler, so the entries are enabled independently of
            // one another.
            Opening += (sender, e) => item.Enabled = SourceControl is TextBoxBase && enabled((TextBoxBase)SourceControl);
            Items.Add(item);
        }
    }
}
