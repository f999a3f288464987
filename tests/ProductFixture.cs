using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LordaRio.UI.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// An installation of the main program in a temporary folder: &lt;root&gt;/pelnerix/pelnerix.xml, the
    /// shipped product XML (with the product's icon), read by XmlManager as the program reads it. protection.dll is loaded from the
    /// program's folder, the test output folder.
    /// </summary>
    public static class ProductFixture
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string ShippedXml = Path.Combine(Bin, "shipped", "pelnerix.xml");

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now, for a stand-in server of a test.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Install(string xmlText = null)
        {
            string root = Path.Combine(Path.GetTempPath(), "pelnerix-test-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "pelnerix");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "pelnerix.xml"), xmlText ?? File.ReadAllText(ShippedXml));
            File.Copy(Path.Combine(Bin, "shipped", "pelnerix.ico"), Path.Combine(folder, "pelnerix.ico"));
            Environment.CurrentDirectory = Bin;
            CommonUtils.IsDesignMode = false;
            ProductManager.ReturnMainForm = true;
            XmlManager.Initialize(Path.Combine(folder, "pelnerix.exe"));
            return folder;
        }
    }
}
