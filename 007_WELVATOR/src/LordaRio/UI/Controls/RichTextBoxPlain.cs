/*
 * Rich text box that sends Ctrl+V and Shift+Insert through a plain-text paste helper, and keeps
 * Tab inside the box while an attached autocomplete list is shown.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LordaRio.ServiceClasses;
using TinyPG.Controls;

namespace LordaRio.UI.Controls
{
    class RichTextBoxPlain : RichTextBox
    {
        public AutoComplete AutoCompleteControl { get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            bool aIsCtrlV = e.Modifiers == Keys.Control && e.KeyCode == Keys.V;
            bool aIsShiftInsert = e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert;
            if (aIsCtrlV || aIsShiftInsert)
            {
                try
                {
                    Utils.PastePlainText(this);
                }
                catch (ExternalException)
                {
                    Logger.Log(LogType.NormalError, "[RichTextBoxPlain]Failed to paste. Clipboard is used by another process.");
                }

                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            if (AutoCompleteControl != null)
            {
                if (AutoCompleteControl.IsShowing || AutoCompleteControl.Visible)
                {
                    // Returning true makes Tab an input key for this box instead of focus
                    // navigation, so it reaches the control while the list is up.
                    if (keyData == Keys.Tab)
                    {
                        return true;
                    }
                }
            }
            return base.IsInputKey(keyData);
        }
    }
}
