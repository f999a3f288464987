/*
 * Draws a push button with a small icon at a fixed left offset and one line of text beside it,
 * both painted over the standard button face in OnPaint. The image is scaled to the system
 * small-icon size, and both the image and the text are greyed when the button is disabled.
 */
using System.Windows.Forms;
using System.Drawing;

namespace WELVATOR.UserControls
{
    public class PictureButton : Button
    {
        private Image _Image = null;
        private string _Text = null;

        public Image Image
        {
            get { return _Image; }
            set { _Image = value; }
        }

        /// <summary>
        /// Hides Button.Text, so a value set through a PictureButton reference is stored only here
        /// and drawn by OnPaint, not by the base painting.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        private int imageOffset = 10;
        public int ImageOffset
        {
            get { return imageOffset; }
            set { imageOffset = value; }
        }

        private Size imageSize = SystemInformation.SmallIconSize;

        /// <summary>
        /// Left edge of the narrow text box: with a 16-pixel icon and the default offset of 10, it
        /// is 10 + 5 + 16 = 31.
        /// </summary>
        public int TextOffset
        {
            get { return imageOffset + 5 + imageSize.Width; }
        }

        public int RightTextOffset
        {
            get { return 10; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Image != null)
                if (Enabled)
                    e.Graphics.DrawImage(Image, imageOffset, (ClientRectangle.Height - (SystemInformation.SmallIconSize.Height)) / 2, imageSize.Width, imageSize.Height);
                else
                    ControlPaint.DrawImageDisabled(e.Graphics, Image, imageOffset, (ClientRectangle.Height - (SystemInformation.SmallIconSize.Height)) / 2, Color.Transparent);

            if (!string.IsNullOrEmpty(Text))
            {
                SizeF size = e.Graphics.MeasureString(Text, Font);
                StringFormat stringFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
                stringFormat.LineAlignment = StringAlignment.Center;
                RectangleF textRectangle = new RectangleF(TextOffset, (ClientRectangle.Height - size.Height) / 2, size.Width, size.Height);
                // If centering the text in the space right of the icon leaves at least imageOffset
                // on each side, the text is centered across that whole space instead; e.g. width
                // 200, text 60, icon 16: (200 - 10 - 16 - 60) / 2 = 57 ≥ 10, so the box starts at
                // 26 with width 172.
                if ((ClientRectangle.Width - imageOffset - imageSize.Width - size.Width) / 2 >= imageOffset)
                    textRectangle = new RectangleF(imageOffset + imageSize.Width, (ClientRectangle.Height - size.Height) / 2, ClientRectangle.Width - imageOffset - imageSize.Width - 2, size.Height);

                if (Enabled)
                    e.Graphics.DrawString(Text, Font, SystemBrushes.MenuText, textRectangle, stringFormat);
                else
                    ControlPaint.DrawStringDisabled(e.Graphics, Text, Font, Color.Transparent, textRectangle, stringFormat);
                stringFormat.Dispose();
            }
        }
    }
}
