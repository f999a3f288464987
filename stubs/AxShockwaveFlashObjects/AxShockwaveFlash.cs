// Stand-in for AxInterop.ShockwaveFlashObjects (the Shockwave Flash ActiveX control, Flash.ocx),
// holding only what FCImgExportDLL uses. It plays no SWF: once Movie is set it draws the chart data
// the movie URL carries (?dataXML=...) as a column chart, and raises FlashCall with FusionCharts'
// FC_Rendered notice. The drawing is reached the way the real control is: GetOcx() gives an object
// whose IViewObject.Draw paints into the device context OleDraw hands over.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace AxShockwaveFlashObjects
{
    public delegate void _IShockwaveFlashEvents_FlashCallEventHandler(object sender, _IShockwaveFlashEvents_FlashCallEvent e);

    public class _IShockwaveFlashEvents_FlashCallEvent
    {
        public string request;

        public _IShockwaveFlashEvents_FlashCallEvent(string request)
        {
            this.request = request;
        }
    }

    public class AxShockwaveFlash : Control, ISupportInitialize
    {
        #region Fields

        private string _movie;
        private XmlElement _chart;
        private readonly ShockwaveFlash _ocx;

        #endregion

        public event _IShockwaveFlashEvents_FlashCallEventHandler FlashCall;

        public AxShockwaveFlash()
        {
            _ocx = new ShockwaveFlash(this);
        }

        #region Properties

        public string BGColor { get; set; }

        public string Movie
        {
            get { return _movie; }
            set
            {
                _movie = value;
                int start = value.IndexOf("dataXML=", StringComparison.OrdinalIgnoreCase);
                XmlDocument doc = new XmlDocument();
                if (start >= 0)
                {
                    string data = value.Substring(start + 8);
                    doc.LoadXml(Uri.UnescapeDataString(data.Split('&')[0]));
                }
                _chart = doc.DocumentElement;
                FlashCall?.Invoke(this, new _IShockwaveFlashEvents_FlashCallEvent(
                    "<invoke name=\"FC_Rendered\" returntype=\"xml\"><arguments><string>chart</string></arguments></invoke>"));
            }
        }

        #endregion

        #region Methods

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public object GetOcx()
        {
            return _ocx;
        }

        internal void DrawChart(Graphics g, Rectangle bounds)
        {
            string[] back = (BGColor ?? "ffffff").Split(',');
            g.Clear(ColorTranslator.FromHtml("#" + back[0].Trim().TrimStart('#')));
            if (_chart == null)
            {
                return;
            }
            g.DrawString(_chart.GetAttribute("caption"), Font, Brushes.Black, bounds.Left + 10, bounds.Top + 5);
            // With animation on, the render notice comes at the first frame: the columns have not grown yet.
            if (_chart.GetAttribute("animation") != "0")
            {
                return;
            }
            XmlNodeList sets = _chart.SelectNodes("set");
            double max = 0;
            foreach (XmlElement set in sets)
            {
                max = Math.Max(max, Convert.ToDouble(set.GetAttribute("value"), System.Globalization.CultureInfo.InvariantCulture));
            }
            int plotTop = bounds.Top + 30, plotBottom = bounds.Bottom - 25;
            float slot = (bounds.Width - 20f) / Math.Max(1, sets.Count);
            for (int i = 0; i < sets.Count; i++)
            {
                XmlElement set = (XmlElement)sets[i];
                double value = Convert.ToDouble(set.GetAttribute("value"), System.Globalization.CultureInfo.InvariantCulture);
                float h = max > 0 ? (float)(value / max * (plotBottom - plotTop)) : 0;
                string color = set.GetAttribute("color");
                using (Brush brush = new SolidBrush(color.Length > 0 ? ColorTranslator.FromHtml("#" + color.TrimStart('#')) : Color.SteelBlue))
                {
                    g.FillRectangle(brush, bounds.Left + 10 + i * slot + slot / 6, plotBottom - h, slot * 2 / 3, h);
                }
                g.DrawString(set.GetAttribute("label") + set.GetAttribute("name"), Font, Brushes.Black, bounds.Left + 10 + i * slot + slot / 6, plotBottom + 5);
            }
        }

        #endregion
    }

    /// <summary>The ActiveX object behind the control, as GetOcx gives it to OleDraw.</summary>
    [ComVisible(true)]
    public class ShockwaveFlash : IViewObject
    {
        private readonly AxShockwaveFlash _host;

        internal ShockwaveFlash(AxShockwaveFlash host)
        {
            _host = host;
        }

        public int Draw(int dwDrawAspect, int lindex, IntPtr pvAspect, IntPtr ptd, IntPtr hdcTargetDev, IntPtr hdcDraw,
            ref RECTL lprcBounds, IntPtr lprcWBounds, IntPtr pfnContinue, IntPtr dwContinue)
        {
            using (Graphics g = Graphics.FromHdc(hdcDraw))
            {
                _host.DrawChart(g, Rectangle.FromLTRB(lprcBounds.left, lprcBounds.top, lprcBounds.right, lprcBounds.bottom));
            }
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECTL
    {
        public int left, top, right, bottom;
    }

    /// <summary>OLE's IViewObject, down to Draw, the one method OleDraw calls.</summary>
    [ComImport, Guid("0000010d-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IViewObject
    {
        [PreserveSig]
        int Draw(int dwDrawAspect, int lindex, IntPtr pvAspect, IntPtr ptd, IntPtr hdcTargetDev, IntPtr hdcDraw,
            ref RECTL lprcBounds, IntPtr lprcWBounds, IntPtr pfnContinue, IntPtr dwContinue);
    }
}
