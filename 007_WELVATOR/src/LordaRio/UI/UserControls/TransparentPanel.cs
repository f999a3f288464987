/*
 * A panel that adds the 0x20 (WS_EX_TRANSPARENT) extended style and paints no background, so its
 * area shows what lies beneath.
 */
using System.Windows.Forms;

namespace LordaRio.UI.UserControls {
    public class TransparentPanel : Panel {

        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;
                return cp;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
    }

}
