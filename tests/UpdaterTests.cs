using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AutoUpdater;
using LordaRio.UI.Common;
using Xunit;
using Mode = UiCommon.src.AutoUpdateCommonResources.UpdaterMode;

namespace Tests
{
    /// <summary>
    /// update.exe's check through UpdateManager.Start, with the product XML copy beside the running exe and
    /// the feed served on 127.0.0.1. The installed version is the shipped XML's 1.0.0.0.
    /// </summary>
    public class UpdaterTests
    {
        private static string _shownText;

        private static Mode Check(HttpStatusCode status, string feedVersion, params string[] args)
        {
            string url = "http://127.0.0.1:" + ProductFixture.FreePort() + "/";

            string xml = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "pelnerix.xml");
            File.WriteAllText(xml, Regex.Replace(File.ReadAllText(ProductFixture.ShippedXml), "<UpdateUrl>[^<]*", "<UpdateUrl>" + url + "update.xml"));
            var feed = new HttpListener();
            feed.Prefixes.Add(url);
            feed.Start();
            feed.BeginGetContext(ar =>
            {
                HttpListenerContext context = feed.EndGetContext(ar);
                byte[] body = Encoding.UTF8.GetBytes("<BuildInfo><Version>" + feedVersion + "</Version><Notice>Faster export.</Notice><MsiPath>"
                    + url + "Pelnerix.msi</MsiPath></BuildInfo>");
                context.Response.StatusCode = (int)status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            _shownText = null;
            EventHandler closeWindow = (s, e) =>
            {
                Form form = Application.OpenForms.OfType<UpdateForm>().FirstOrDefault();
                if (form == null || _shownText != null) return;
                _shownText = string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text));
                form.Close();
            };
            Application.Idle += closeWindow;
            try
            {
                CommandLineParser.MainModuleName = CommandLineParser.MainModuleLocation = null;
                CommandLineParser.NoParams = CommandLineParser.IgnoreDontRemindAndUpdateDisableFlag = false;
                CommandLineParser.ProcessCommandLine(args);
                return (Mode)new UpdateManager().Start();
            }
            finally
            {
                Application.Idle -= closeWindow;
                feed.Close();
                File.Delete(xml);
            }
        }

        private static readonly string Location = "/AppLocation=" + InstalledFolder();

        /// <summary>
        /// The main program's folder as it hands it to the updater: &lt;root&gt;/pelnerix with pelnerix.exe and pelnerix.xml.
        /// </summary>
        private static string InstalledFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pelnerix-update-" + Guid.NewGuid().ToString("N"), "pelnerix");
            Directory.CreateDirectory(folder);
            File.Copy(ProductFixture.ShippedXml, Path.Combine(folder, "pelnerix.xml"));
            File.WriteAllText(Path.Combine(folder, "pelnerix.exe"), "");
            return folder;
        }

        [Fact]
        public void NewerFeedVersionOpensTheUpdateWindowUnlessNotToBeReminded()
        {
            Assert.Equal(Mode.Normal, Check(HttpStatusCode.OK, "0.9.9.9", "/AppName=pelnerix", Location));
            Assert.Equal(Mode.Normal, Check(HttpStatusCode.OK, "1.0.0.0", "/AppName=pelnerix", Location));
            Assert.Null(_shownText);

            Assert.Equal(Mode.ShowWarningWindow, Check(HttpStatusCode.OK, "1.0.1.0", "/AppName=pelnerix", Location));
            Assert.Contains("A new version of Pelnerix is available: 1.0.1.0 (installed: 1.0.0.0).", _shownText);
            Assert.Contains("|Faster export.|", _shownText);

            XmlManager.ResourceSet("pelnerix", "DontRemindVersion", "1.0.1.0");
            try
            {
                Assert.Equal(Mode.DoseNotRemindAboutThisVersion, Check(HttpStatusCode.OK, "1.0.1.0", "/AppName=pelnerix", Location));
                Assert.Equal(Mode.ShowWarningWindow, Check(HttpStatusCode.OK, "1.0.1.0", "/AppName=pelnerix", Location, "/idrv"));
            }
            finally
            {
                XmlManager.ResourceSet("pelnerix", "DontRemindVersion", "");
            }
        }

        [Fact]
        public void WrongArgumentsAndFeedErrorsGiveTheirExitCodes()
        {
            Assert.Equal(Mode.WrongCommandLineParameters, Check(HttpStatusCode.OK, "2.0.0.0", Location));
            Assert.Equal(Mode.WrongCommandLineParameters, Check(HttpStatusCode.OK, "2.0.0.0", "/AppName=pelnerix", "/AppLocation=/no/such/folder"));
            Assert.Equal(Mode.FileNotFound, Check(HttpStatusCode.NotFound, "2.0.0.0", "/AppName=pelnerix", Location));
            Assert.Equal(Mode.ServerNotAvailable, Check(HttpStatusCode.ServiceUnavailable, "2.0.0.0", "/AppName=pelnerix", Location));
        }
    }
}
