using System;

namespace CustomControls.OS
{
    /// <summary>
    /// Edges are stored as unsigned values, so a negative coordinate cast in wraps to a large
    /// number. Width and Height assume Right &gt;= Left and Bottom &gt;= Top; otherwise the
    /// subtraction wraps instead of going negative.
    /// </summary>
    public struct RECT
    {
        public uint Left; 
        public uint Top; 
        public uint Right;
        public uint Bottom;

        /// <summary>
        /// Gets or sets the left top <see cref="POINT"/> 
        /// of the rectangle.
        /// </summary>
        public POINT Location
        {
            get { return new POINT((int)Left, (int)Top); }
            set
            {
                // Moving keeps the size. Right and Bottom are shifted by the same amount before
                // Left and Top change, because that difference needs the old values. For example,
                // Left 10 and Right 50 moved to x 30 gives Right 70.
                Right -= Left - (uint)value.x;
                Bottom -= Top - (uint)value.y;
                Left = (uint)value.x;
                Top = (uint)value.y;
            }
        }

        /// <summary>
        /// Get or Set the Width of the rectangle
        /// </summary>
        public uint Width
        {
            get { return Right - Left; }
            // Setting the width moves only the right edge and leaves Left fixed. Height likewise
            // moves only Bottom.
            set { Right = Left + value; }
        }


        /// <summary>
        /// Gets or sets the height of the rectangle.
        /// </summary>
        public uint Height
        {
            get { return Bottom - Top; }
            set { Bottom = Top + value; }
        }
        

        public override string ToString()
        {
            return Left + ":" + Top + ":" + Right + ":" + Bottom;
        }

    }

    /// <summary>
    /// Field order and types follow the native window-position layout that the window manager fills
    /// in, so fields must not be reordered or resized.
    /// </summary>
    public struct WINDOWPOS
    {
        public IntPtr hwnd;
        public IntPtr hwndAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public uint flags;

        public override string ToString()
        {
            return 
                x.ToString() + ":" + 
                y.ToString() + ":" + 
                cx.ToString() + ":" + 
                cy.ToString() + ":" + 
                ((SWP_Flags) flags).ToString();
        }
    }
}
