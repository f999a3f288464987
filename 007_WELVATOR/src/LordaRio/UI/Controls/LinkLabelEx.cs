/*
 * Lets a link label's access key raise LinkClicked for its first link.
 */
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    class LinkLabelEx : LinkLabel
    {
        protected override bool ProcessMnemonic(char charCode)
        {
            if (base.ProcessMnemonic(charCode))
            {
                // No links means nothing to raise, so the mnemonic counts as unhandled.
                if (Links.Count == 0)
                    return false;

                OnLinkClicked(new LinkLabelLinkClickedEventArgs(Links[0]));
                return true;
            }
            return false;
        }
    }
}
