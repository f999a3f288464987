/*
 * Drives the image export handler through its IFCImgExport interface and checks the files it
 * writes. Each test calls Capture, which sets a log path and the client parameters (movie, a
 * 200x100 size, inline XML or a data file, output path) and returns BeginCapture's status string.
 * The written images are then opened with System.Drawing to check their format, size and pixels.
 * All tests share one folder under the temp path.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FCImgExportDLL;
using Xunit;

namespace Tests
{
    public class FCImgExportTests
    {
        /// <summary>
        /// Created when the test class is constructed; CreateDirectory does nothing if the folder
        /// already exists, so reruns reuse it.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fcimgexport")).FullName;

        private string Capture(string swf, string dataXML, string dataURL, string image)
        {
            // The movie file must exist for BeginCapture to succeed; the missing-movie test shows
            // that an absent path gives a not-found message instead.
            File.WriteAllText(Path.Combine(_dir, "Column2D.swf"), "FWS");
            // Removes output from an earlier run, so a test can't pass on a stale image and the
            // not-found test can assert that nothing was written.
            File.Delete(image);
            IFCImgExport export = new ServerSideImageHandler();
            export.setLogPath(Path.Combine(_dir, "export.log"));
            export.setParamFromClient(swf, 200, 100, dataXML, dataURL, image);
            return export.BeginCapture();
        }

        [Theory]
        [InlineData("")]
        [InlineData("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n")]
        public void DataFileIsRenderedToPngWithAnimationOffAndLogged(string declaration)
        {
            string data = Path.Combine(_dir, "data.xml"), png = Path.Combine(_dir, "chart.png");
            File.WriteAllText(data, declaration + "<chart bgColor='EEF3FA' animation='1'><set value='1'/><set value='2' color='D64646'/></chart>");
            // Deleted first so that the Contains check below can only match a line written by this
            // capture.
            File.Delete(Path.Combine(_dir, "export.log"));

            Assert.Equal("Success", Capture(Path.Combine(_dir, "Column2D.swf"), "", data, png));
            using (Bitmap bmp = new Bitmap(png))
            {
                Assert.Equal(new Size(200, 100), bmp.Size);
                // No column is drawn at x=5, so this pixel shows the chart's bgColor.
                Assert.Equal(ColorTranslator.FromHtml("#EEF3FA").ToArgb(), bmp.GetPixel(5, 60).ToArgb());
                // The second column is only there when the movie got animation="0".
                Assert.Equal(ColorTranslator.FromHtml("#D64646").ToArgb(), bmp.GetPixel(145, 60).ToArgb());
            }
            Assert.Contains("BeginCapture() return = Success.", File.ReadAllText(Path.Combine(_dir, "export.log")));
        }

        [Fact]
        public void InlineDataIsSavedAsJpeg()
        {
            string jpg = Path.Combine(_dir, "chart.jpg");
            // The data goes inline with an empty data URL, and the .jpg output path is expected to
            // yield a JPEG file.
            Assert.Equal("Success", Capture(Path.Combine(_dir, "Column2D.swf"), "<chart caption='A &amp; B'><set value='1'/></chart>", "", jpg));
            using (Image img = Image.FromFile(jpg))
            {
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                Assert.Equal(new Size(200, 100), img.Size);
            }
        }

        [Fact]
        public void MissingMovieOrDataFileReturnsNotFound()
        {
            string png = Path.Combine(_dir, "none.png");
            Assert.Contains("Missing.swf\" not found.", Capture(Path.Combine(_dir, "Missing.swf"), "<chart/>", "", png));
            // With empty inline XML, the data file path is used, and a missing file gives a
            // message about the XML data file.
            Assert.Contains("XML data file", Capture(Path.Combine(_dir, "Column2D.swf"), "", Path.Combine(_dir, "missing.xml"), png));
            Assert.False(File.Exists(png));
        }
    }
}
