// Stand-in for the visual styles sample (MyVisualStyleApp) over Windows' uxtheme.dll, which this platform lacks: no
// theme is ever active, so the tree draws its check boxes without a theme.
using System;
using System.Drawing;

namespace MyVisualStyleApp
{
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(Rectangle rectangle)
        {
            Left = rectangle.Left;
            Top = rectangle.Top;
            Right = rectangle.Right;
            Bottom = rectangle.Bottom;
        }
    }

    public static class NativeMethods
    {
        public static int IsThemeActive()
        {
            return 0;
        }

        public static IntPtr OpenThemeData(IntPtr hwnd, string classList)
        {
            return IntPtr.Zero;
        }

        public static int CloseThemeData(IntPtr hTheme)
        {
            return 0;
        }

        public static int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref RECT rect, ref RECT clipRect)
        {
            return 0;
        }
    }
}
