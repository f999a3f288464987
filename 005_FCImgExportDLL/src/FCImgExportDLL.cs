/*
 * Renders a Flash chart movie off-screen and saves a snapshot of it as an image file for COM
 * callers that use IFCImgExport. A caller optionally sets a log path, stores the capture
 * parameters, then calls BeginCapture. BeginCapture packs the fields into a string array and runs
 * ServerSideHandlerBase.StartProcessThread on a new STA thread, waiting for it to finish. The
 * worker resolves the paths and rewrites the chart XML so animation is off. It then hosts the
 * Flash control on a hidden form and pumps messages until the movie reports it has rendered or
 * three seconds pass. The frame is drawn into a bitmap via OleDraw and saved in a format chosen
 * from the file extension, and any error text comes back through the array's last slot.
 */
using AxShockwaveFlashObjects;
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Xml;
using System.IO;

namespace FCImgExportDLL
{
    [Guid("EB4D0320-27BF-4FDD-81E9-176ED1344BDF")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ServerSideImageHandler: IFCImgExport
    {
        
        string _swfPath;
        string _dataXML;        
        string _dataURL;
        string _imageFileName;
        int _width,_height;
        float _DPI;
        /// <summary>
        /// Static, so one log file is shared by every handler instance in the process; while it is
        /// null, Write2Log does nothing.
        /// </summary>
        static FileInfo logFile;
        System.Threading.Thread thread;
        public void setLogPath(string s)
        {
            // A null or empty path leaves any earlier log file in effect rather than turning
            // logging off.
            if (s != null && !(s.Equals("")))
            {
                logFile = new FileInfo(s);
            }
        }
        public ServerSideImageHandler()
        {            
        }

        /// <summary>
        /// Same field setup as setParamFromClient; the DPI is always fixed at 1200 here rather than
        /// taken from the caller.
        /// </summary>
        public ServerSideImageHandler(string swfPath, int width, int height, string dataXML, string dataURL, string imageFileName)
        {
            Write2Log("FusionChartsImageServer->ServerSideImageHandler() swfPath=" + swfPath + ", imageFile=" + imageFileName);            
            _swfPath = swfPath;
            _width =  width;
            _height = height;
            _dataXML = dataXML;            
            _dataURL = dataURL;
            _imageFileName = imageFileName;
            _DPI = 1200;
        }

        ~ServerSideImageHandler()
        {
            _swfPath = null;
            _dataURL = null;
            _dataXML = null;
            _imageFileName = null;
            _width = 0;
            _height = 0;
            _DPI = 0;            
            if(thread != null)
            {
                thread = null;
            }
        }        
        
        /// <summary>
        /// Must run before BeginCapture on an instance made with the parameterless constructor,
        /// otherwise the capture gets null paths and a zero size.
        /// </summary>
        public void setParamFromClient(string swfPath, int width, int height, string dataXML, string dataURL, string imageFileName)
        {
            Write2Log("FusionChartsImageServer->ServerSideImageHandler() swfPath=" + swfPath + ", imageFile=" + imageFileName);
            _swfPath = swfPath;
            _width = width;
            _height = height;
            _dataXML = dataXML;
            _dataURL = dataURL;
            _imageFileName = imageFileName;
            _DPI = 1200;
        }

        /// <summary>
        /// Blocks until the worker thread ends, then returns either the worker's error text or
        /// "Success".
        /// </summary>
        public string BeginCapture()
        {
            ServerSideHandlerBase ssh = new ServerSideHandlerBase();
            string[] sArgs = new string[8];
            sArgs[0] = _swfPath;
            sArgs[1] = _width.ToString();
            sArgs[2] = _height.ToString();
            sArgs[3] = _dataXML; 
            sArgs[4] = _dataURL; 
            sArgs[5] = _imageFileName; 
            sArgs[6] = _DPI.ToString();
            // Slot 7 starts empty and the worker writes exception text into it, so a non-blank
            // value after Join means failure.
            sArgs[7] = "";//this will recieve the message on exit.
            thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ssh.StartProcessThread));
            // The Flash ActiveX control and its WinForms host form need a single-threaded
            // apartment.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            // Appending the tick count gives each capture thread a distinct name.
            thread.Name = "FusionChartsServerSideImageSaverID" + DateTime.Now.Ticks.ToString();
            thread.Start(sArgs);
            // Join guarantees the worker has finished writing sArgs[7] before it is read below.
            thread.Join();
            if (sArgs[7].Trim().Length > 0)
            {
                Write2Log("FusionChartsImageServer->BeginCapture() return = " + sArgs[7]);
                return sArgs[7];
            }
            else
            {
                Write2Log("FusionChartsImageServer->BeginCapture() return = Success.");
                return "Success";
            }
        }

        /// <summary>
        /// Opens, appends and closes the file on every call, writing a timestamp line, the message
        /// and a blank separator line.
        /// </summary>
        public void Write2Log(string message)
        {
            if (logFile != null)
            {
                StreamWriter sw = logFile.AppendText();
                sw.WriteLine(DateTime.Now.ToString());
                sw.WriteLine(message);
                sw.Write(sw.NewLine);
                sw.Close();
            }
        }

    }

    /// <summary>
    /// One instance handles one capture and owns the Flash control and its hidden form for its
    /// duration.
    /// </summary>
    class ServerSideHandlerBase : IDisposable
    {
        AxShockwaveFlash shObj;
        Form frm;
        string _completePath;
        string _imageFileName;
        int width, height;
        /// <summary>
        /// Set by shObj_FlashCall once the movie reports rendering; the polling loop in
        /// InitializeObjects stops when it becomes true.
        /// </summary>
        Boolean FC_RenderedCalled;
        /// <summary>
        /// Defaults to white and is replaced by the chart's bgcolor attribute in TurnOffAnimation,
        /// which runs before InitializeObjects applies it to the control.
        /// </summary>
        string bgColor = "ffffff";
        float _DPI;

        /// <summary>
        /// Asks an OLE object to draw itself onto a device context within the given bounds; used to
        /// paint the Flash control into a bitmap.
        /// </summary>
        [DllImportAttribute("ole32.dll")]
        static extern int OleDraw(IntPtr pUnk, int dwAspect, IntPtr hdcDraw, ref Rectangle lprcBounds);

        public void Dispose()
        {
            // The form is disposed only when the control exists; exceptions are swallowed because
            // this also runs from the finalizer and the error path.
            try
            {
                if (shObj != null)
                {
                    shObj.Dispose();
                    frm.Dispose();
                }
            }
            catch
            {
            }
        }

        ~ServerSideHandlerBase()
        {
            Dispose();
        }   
                
        /// <summary>
        /// Thread entry point; expects the eight-element array built by BeginCapture and reports
        /// any failure in slot 7 instead of throwing.
        /// </summary>
        public void StartProcessThread(object oArgs)
        {
            string[] args = oArgs as string[];
            try
            {
                _DPI = Convert.ToSingle(args[6]);                
                // Width and height go through Convert.ToInt16, so values above 32767 throw
                // OverflowException and end up as error text in args[7].
                SetParameters(args[0], Convert.ToInt16(args[1]), Convert.ToInt16(args[2]), args[3], args[4], args[5]);
            }
            catch (Exception ex)
            {
                // ex.ToString carries the exception type and stack trace as well as the message
                // back to BeginCapture.
                args[7] = ex.ToString();
                Dispose();
            }
        }

        /// <summary>
        /// Resolves the movie path, which must exist, and the output path, which need not. A
        /// non-empty dataURL takes precedence over dataXML, and either way the XML is de-animated
        /// and escaped before being embedded in the movie URL.
        /// </summary>
        public void SetParameters(string swfPath, int width, int height, string dataXML, string dataURL, string imageFileName)
        {
            string fullPath;
            this.width = width;
            this.height = height;
            fullPath = GetFullPath(swfPath, true);
            // GetFullPath signals a missing file by returning the string "-1".
            if (fullPath.Equals("-1"))
            {
                throw new FileNotFoundException("File \"" + swfPath + "\" not found.");
            }
            else
            {
                swfPath = fullPath;
            }

            if (imageFileName.Length > 0)
            {
                _imageFileName = GetFullPath(imageFileName, false);
            }
            else
            {
                _imageFileName = "";
            }

            if (dataURL.Length > 0)
            {
                // http and https addresses are passed unchanged to XmlReader; only local paths are
                // checked for existence.
                if (IsServerURL(dataURL) == true)
                {
                    fullPath = dataURL;
                }
                else
                {
                    fullPath = GetFullPath(dataURL, true);
                }

                if (fullPath.Equals("-1"))
                {
                    throw new Exception("XML data file \"" + dataURL + "\" not found.");
                }
                else
                {
                    dataXML = TurnOffAnimation_DataURL(fullPath);
                }
            }
            else
            {
                dataXML = TurnOffAnimation(dataXML);
            }
            _completePath = "file:///" + swfPath.Replace(@"\", "/") + "?dataXML=" + dataXML + "&" + DateTime.Now.Ticks.ToString();
            InitializeObjects();
        }

        private Boolean IsServerURL(string sURL)
        {
            Boolean blnServerURL = false;
            if ((sURL.ToLower().StartsWith("http://")) || (sURL.ToLower().StartsWith("https://")))
            {
                blnServerURL = true;
            }
            return blnServerURL;
        }

        public void InitializeObjects()
        {
            //Initialize AXObject
            shObj = new AxShockwaveFlash();
            shObj.FlashCall += new AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEventHandler(shObj_FlashCall);
            //Initialize a Form that would serve as a container for control
            frm = new Form();
            //Hide the form
            frm.Hide();
            //Initialize ActiveX Object
            ((System.ComponentModel.ISupportInitialize)(shObj)).BeginInit();
            // The control is given its parent before EndInit so it is created inside the hidden
            // form.
            shObj.Parent = frm;
            shObj.EndInit();
            shObj.BGColor = bgColor;
            shObj.Width = width;
            shObj.Height = height;
            // Movie is assigned last so loading starts only after colour and size are already set.
            shObj.Movie = _completePath + "&registerWithJS=1";            
            // Deadline for the render notification; after three seconds the control is captured in
            // whatever state it has reached.
            DateTime maxTime = DateTime.Now.AddSeconds(3);
            //Wait for the chart to render; capture it anyway once the time is up
            while (true)
            {
                // Pumping messages lets the control load and raise FlashCall on this thread;
                // without it FC_RenderedCalled could never become true.
                Application.DoEvents();
                if (FC_RenderedCalled != true)
                {
                    // Before the deadline the loop simply spins, so this thread stays busy for up
                    // to three seconds while waiting.
                    if (DateTime.Compare(DateTime.Now, maxTime) <= 0)
                    {
                        continue;
                    }
                    else
                    {
                        Bitmap bmp = GetChartImage();
                        SaveImageToFile(bmp);
                        break;
                    }
                }
                else
                {
                    // The FlashCall handler has already saved the image, so the loop only needs to
                    // exit.
                    break;
                }
            }

            //Clean up Object
            Dispose();
        }        
        
        private string TurnOffAnimation_DataURL(string sXMLPath)
        {
            //Loads the XML file and returns it with animation set to 0.
            string sXML = "";
            XmlDocument xDoc = new XmlDocument();
            // With no resolver and DTDs ignored, the load does not fetch external entities or
            // DTDs.
            xDoc.XmlResolver = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(sXMLPath, settings))
            {
                xDoc.Load(reader);
            }
            sXML = TurnOffAnimation(xDoc.OuterXml);
            xDoc = null;
            return sXML;
        }
        /// <summary>
        /// Only a root element named chart, matched case-insensitively, is altered; any other root
        /// is returned unchanged apart from escaping. Invalid XML makes LoadXml throw, and that
        /// error reaches the caller through args[7].
        /// </summary>
        private string TurnOffAnimation(string sXML)
        {
            //This will alter the XML and set animation attribute of chart element as "0."
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            Boolean blnAnimation = false;
            xDoc.LoadXml(sXML);
            XmlAttribute xAtt;
            // Example: <chart caption='A'> becomes <chart caption="A" animation="0"> after
            // reserialising, while an existing animation attribute of any value is overwritten
            // with 0.
            if (xDoc.DocumentElement.Name.ToLower().Equals("chart") == true)
            {
                foreach (XmlAttribute x in xDoc.DocumentElement.Attributes)
                {
                    if (x.Name.ToLower().Equals("animation") == true)
                    {
                        blnAnimation = true;
                        x.Value = "0";
                    }
                    if (x.Name.ToLower().Equals("bgcolor"))
                    {
                        // Records the chart's own background colour so the control's background
                        // matches it.
                        bgColor = x.Value;
                    }
                }
                if (blnAnimation == false)
                {
                    xAtt = xDoc.CreateAttribute("animation");
                    xAtt.Value = "0";
                    xDoc.DocumentElement.Attributes.Append(xAtt);
                }
                sXML = xDoc.OuterXml;
            }
            xAtt = null;
            xDoc = null;
            return EncodeXMLData(sXML);
        }
        /// <summary>
        /// The XML travels in a URL query string, where a raw &amp; would start a new parameter and
        /// # a fragment.
        /// </summary>
        private string EncodeXMLData(string sXMLData)
        {
            //Replace % & and #
            sXMLData = sXMLData.Replace("%", "%25");
            // % is escaped first so the %26 and %23 produced here are not escaped again; "A&B#1%"
            // becomes "A%26B%231%25".
            return sXMLData.Replace("&", "%26").Replace("#", "%23");
        }
        private System.Drawing.Imaging.ImageFormat GetImageFormat(string filename)
        {
            // Path.GetExtension returns an empty string when there is no extension, which falls
            // through to JPEG.
            string extension = Path.GetExtension(filename).ToLower();
            System.Drawing.Imaging.ImageFormat imgFormat;
            // Contains rather than equality means ".tiff" matches ".tif", while ".jpeg" and
            // unknown extensions reach the JPEG default anyway.
            if (extension.Contains(".jpg"))
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (extension.Contains(".bmp"))
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Bmp;
            }
            else if (extension.Contains(".png"))
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Png;
            }
            else if (extension.Contains(".gif"))
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Gif;
            }
            else if (extension.Contains(".tif"))
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Tiff;
            }
            else
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            return imgFormat;

        }
        private Boolean SaveImageToFile(Bitmap bmp)
        {
            Boolean blnImageSaved = false;
            System.Drawing.Imaging.ImageFormat sFormat = GetImageFormat(_imageFileName);
            try
            {
                // Both .emf and .wmf outputs go through the metafile path; all other extensions
                // use an encoder chosen from the extension.
                if ((_imageFileName.ToLower().EndsWith(".emf") == true) || (_imageFileName.ToLower().EndsWith(".wmf") == true))
                {
                    SaveToEMF(ref bmp, _imageFileName);
                }
                else
                {
                    sFormat = GetImageFormat(_imageFileName);                    
                    // Quality 100 is passed as the single encoder parameter.
                    bmp.Save(_imageFileName, GetEncoder(sFormat), GetEncoderParameters(100));
                }

            }
            catch (Exception exc)
            {
                blnImageSaved = false;
                // Rethrown with a prefix so the save failure surfaces in the caller's error text.
                throw new Exception("Image saving failed:\n" + exc.Message);
            }
            try
            {
                bmp.Dispose();
            }
            catch
            {
            }
            return blnImageSaved;
        }
        /// <summary>
        /// A blank bitmap of the same size provides the reference device context for the metafile;
        /// the chart is then drawn into it as a raster image.
        /// </summary>
        private void SaveToEMF(ref Bitmap bmp, string sImageFileName)
        {
            Bitmap bmpClone = new Bitmap(bmp.Width, bmp.Height);
            Graphics gr = Graphics.FromImage(bmpClone);
            IntPtr h1 = gr.GetHdc();
            System.Drawing.Imaging.Metafile tempMeta = new System.Drawing.Imaging.Metafile(sImageFileName, h1, System.Drawing.Imaging.EmfType.EmfOnly);
            Graphics mg = Graphics.FromImage(tempMeta);
            // The reference DC is needed only by the Metafile constructor, so it is released
            // before drawing.
            gr.ReleaseHdc(h1);
            gr.Dispose();
            mg.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            mg.Dispose();
            tempMeta.Dispose();
            bmpClone.Dispose();
        }
        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            // Matches a codec by comparing its FormatID with the format's Guid, returning null
            // when none matches.
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
            for (int x = 0; x < codecs.Length; x++)
            {
                if (codecs[x].FormatID == format.Guid)
                {
                    return codecs[x];
                }
            }
            return null;
        }
        private System.Drawing.Imaging.EncoderParameters GetEncoderParameters(long quality)
        {
            System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
            System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            System.Drawing.Imaging.EncoderParameter paramSet = new System.Drawing.Imaging.EncoderParameter(qualityEncoder, quality);
            encoderParams.Param[0] = paramSet;

            return encoderParams;
        } 

        /// <summary>
        /// Raised when the movie calls out to its host; any request containing "fc_rendered", in
        /// any case, triggers capture and save before the flag stops the polling loop.
        /// </summary>
        public void shObj_FlashCall(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEvent e)
        {            
            if (e.request.ToLower().Contains("fc_rendered") == true)
            {
                Bitmap bmp;
                try
                {
                    bmp = GetChartImage();
                }
                catch (Exception iExc)
                {
                    throw new Exception("Unable to get the chart image:\n" + iExc.Message);
                }
                if (bmp != null)
                {
                    SaveImageToFile(bmp);
                }

                // Set after the save so the loop in InitializeObjects does not capture and save a
                // second time.
                FC_RenderedCalled = true;
            }
        }
        
        //We'll use GDI+
        private Bitmap GetChartImage()
        {
            // The bitmap matches the control's pixel size, so a 400 by 300 control yields a 400 by
            // 300 image.
            Rectangle rc = new Rectangle(0, 0, width, height);
            Bitmap bitmap = new Bitmap(width, height);
            
            Graphics g = Graphics.FromImage(bitmap);
            IntPtr bmpHdc = g.GetHdc();
            // The IUnknown reference taken here is released right after the draw so the control is
            // not kept alive.
            IntPtr pUnk = Marshal.GetIUnknownForObject(shObj.GetOcx());
            // DVASPECT_CONTENT requests the normal on-screen view of the control.
            OleDraw(pUnk, (System.Convert.ToInt16(System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT)), bmpHdc, ref rc);
            Marshal.Release(pUnk);
            g.ReleaseHdc(bmpHdc);

            Bitmap bInter = new Bitmap(bitmap);
            // SetResolution changes only DPI metadata, not pixel dimensions; 400 by 300 pixels at
            // 1200 DPI is still 400 by 300 pixels.
            bInter.SetResolution(_DPI, _DPI);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.DrawImage(bitmap, new Point(bitmap.Size));
            g.Dispose();
            bitmap.Dispose();
            return bInter;
        }

        /// <summary>
        /// Empty input returns an empty string without checks. Otherwise the path is rebuilt from
        /// its parent's full name and file name, so relative input resolves against the current
        /// directory; with C:\srv current, "out\a.png" becomes "C:\srv\out\a.png".
        /// </summary>
        private string GetFullPath(string partialPath, bool checkFileExists)
        {
            if (partialPath.Length == 0)
            {
                return "";
            }
            string filename, parent, completePath;
            FileInfo objFile = new FileInfo(partialPath);
            filename = objFile.Name;
            //Now get the complete directory path
            parent = System.IO.Directory.GetParent(partialPath).FullName;
            // Root directories such as "C:\" already end in a separator, so one is added only for
            // longer parents; "C:\a.png" stays "C:\a.png".
            if (parent.Length > 3)
            {
                parent += Path.DirectorySeparatorChar;
            }
            completePath = parent + filename;

            FileInfo objInfo = new FileInfo(completePath);
            //Check if the file exists
            if (objInfo.Exists != true && checkFileExists == true)
            {
                completePath = "-1";
            }

            return completePath;
        }
    }

    /// <summary>
    /// The fixed DispIds keep late-bound callers' dispatch numbers stable; the expected order is
    /// setLogPath if wanted, then setParamFromClient, then BeginCapture.
    /// </summary>
    [Guid("BAEBB89C-BA21-4B63-A9A7-85EB51CEAFE3")]
    public interface IFCImgExport
    {
        [DispId(1)]
        void setLogPath(string s);
        [DispId(2)]
        void setParamFromClient(string swfPath, int width, int height, string dataXML, string dataURL, string imageFileName);
        [DispId(3)]
        string BeginCapture();
    }
}
