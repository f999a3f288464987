using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// A menu item the connections menus create at run time for a saved or a connected server.
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        public ToolStripMenuItemEx()
        {
        }

        public ToolStripMenuItemEx(string text) : base(text)
        {
        }
    }
}
