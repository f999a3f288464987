/*
 * Checks the program's common services against an installed copy of the shipped product XML: the
 * file's signature and the resources read from it, the refusal of an edited copy, the licence
 * check with and without a key, the sign-in token's expiry and parsing, and the log file. Each
 * test that reads resources calls ProductFixture.Install first, because ProductManager and
 * XmlManager read the installed XML. Tests that change a resource or the current folder restore it
 * in a finally block, so later tests see the shipped state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DralAPI;
using LordaRio.Protection;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Fact]
        public void ShippedXmlIsSignedAndGivesItsResources()
        {
            string xml = File.ReadAllText(ProductFixture.ShippedXml);
            // The regex is greedy from the opening Signed tag to the last closing one, so the
            // whole signed part, tags included, is what GetSign signs. The file must carry exactly
            // that value between Signature tags.
            string signed = System.Text.RegularExpressions.Regex.Match(xml, "<Signed desc=\"Signed part of the file.\">[\\s\\S]*</Signed>").Value;
            // The failure message carries the expected signature, so the XML can be signed again
            // after an edit.
            Assert.True(xml.Contains("<Signature>" + Signer.GetSign(signed) + "</Signature>"), "sign the XML: " + Signer.GetSign(signed));

            string folder = ProductFixture.Install();
            Assert.Equal("Pelnerix", ProductManager.ProductName);
            Assert.Equal("The license key has expired", ProductManager.ReadResource("App/Strings/LicenseManager/Key/ExpiredKeyError"));
            // An unknown path gives XmlManager.NotFoundResource, while ReadResourceDefault gives
            // the caller's default instead.
            Assert.Equal(XmlManager.NotFoundResource, ProductManager.ReadResource("App/Strings/NoSuchText"));
            Assert.Equal("fallback", ProductManager.ReadResourceDefault("Options/NoSuchOption", "fallback"));
            Assert.Equal("1.0.0.0", ProductManager.ReadBuildVersion());
            Assert.True(ProductManager.AutoUpdatesEnable);

            // Started from another folder: protection.dll, which checks the signature, is the one
            // beside the program.
            Environment.CurrentDirectory = folder;
            try
            {
                XmlManager.Initialize(Path.Combine(folder, "pelnerix.exe"));
                Assert.Equal("Pelnerix", ProductManager.ProductName);

                // A resource that another installed product lacks leaves the program's own XML loaded.
                string other = Path.Combine(Path.GetDirectoryName(folder), "pelnerixother");
                Directory.CreateDirectory(other);
                // The copy differs only in its root element: the opening tag's name is replaced,
                // and the closing tag is matched at the very end of the file. It can then be
                // loaded under its own handle beside the program's XML.
                string otherXml = Regex.Replace(File.ReadAllText(ProductFixture.ShippedXml).Replace("<pelnerix handle=", "<pelnerixother handle="), "</pelnerix>\\s*$", "</pelnerixother>");
                File.WriteAllText(Path.Combine(other, "pelnerixother.xml"), otherXml);
                Assert.True(XmlManager.IsResourcesValid("pelnerixother"));
                Assert.False(XmlManager.ResourceExists("pelnerixother", "Options/NoSuchOption"));
                Assert.Equal("The license key has expired", ProductManager.ReadResource("App/Strings/LicenseManager/Key/ExpiredKeyError"));
                Assert.True(ProductManager.AutoUpdatesEnable);
            }
            finally
            {
                // The current folder is shared by the whole process, so it is restored to the test
                // binaries folder even when an assertion fails.
                Environment.CurrentDirectory = ProductFixture.Bin;
            }
        }

        [Fact]
        public void TamperedProductXmlIsRefused()
        {
            // Changing one value in the shipped XML without signing it again must make Install
            // throw InvalidSignException.
            string xml = File.ReadAllText(ProductFixture.ShippedXml).Replace("<UseCustomLicenseMode>0<", "<UseCustomLicenseMode>1<");
            Assert.Throws<InvalidSignException>(() => ProductFixture.Install(xml));
        }

        [Fact]
        public void LicenceCheckGivesTrialWithoutKeyAndRefusesAKey()
        {
            ProductFixture.Install();
            string product = ProductManager.InternalProductHandle;
            // With the key resource empty, the key worker reports KEY_1MINTRIAL.
            XmlManager.ResourceSet(product, "Activation/Key", "");
            string error = null;
            Assert.Equal(KeyErrors.KEY_1MINTRIAL, CommonUtils.GetKeyWorker().ProductSerialProcessing(DateTime.Now, ref error, false));

            // A key together with an activation response that the check does not accept gives
            // INVALID_KEY and the product's error text. It also leaves SerialProcessingWas false
            // and makes CommitActivation return -1.
            XmlManager.ResourceSet(product, "Activation/Key", "AAAA-BBBB-CCCC-DDDD");
            XmlManager.ResourceSet(product, "Activation/Activation", "response");
            try
            {
                var key = (Key)CommonUtils.GetKeyWorker();
                Assert.Equal(KeyErrors.INVALID_KEY, key.ProductSerialProcessing(DateTime.Now, ref error, false));
                Assert.Equal("The license key is invalid for product Pelnerix", error);
                Assert.False(key.SerialProcessingWas);
                byte[] response = null;
                Assert.Equal(-1, key.CommitActivation(product, "AAAA-BBBB-CCCC-DDDD", true, DateTime.Now, ref response, ref error));
            }
            finally
            {
                // Both resources are cleared again, so later tests start without a key.
                XmlManager.ResourceSet(product, "Activation/Key", "");
                XmlManager.ResourceSet(product, "Activation/Activation", "");
            }
        }

        [Fact]
        public void TokenIsValidUntilItsSessionTimesOut()
        {
            // Seconds since the Unix epoch, the unit of the token's exp field.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // The token is the unpadded base64 of a JSON body. For example, exp = now - 31*24*3600
            // puts it 2,678,400 seconds in the past, and it must then read as expired.
            Func<long, string> token = exp => Convert.ToBase64String(Encoding.UTF8.GetBytes(
                "{\"exp\":" + exp + ",\"data\":{\"role\":\"admin\",\"username\":\"bob\"}}")).TrimEnd('=');
            Assert.True(new DRToken(token(now)).isValid());
            Assert.False(new DRToken(token(now - 31L * 24 * 3600)).isValid());

            // A token of the sign-in that is not base64 or not JSON is a failed attempt of the retry loop.
            var drToken = new DRToken(token(now));
            // parseTokenOnce is private and is reached by reflection. The valid token is passed
            // last, to show that the same instance still accepts it after two failed attempts.
            MethodInfo parseTokenOnce = typeof(DRToken).GetMethod("parseTokenOnce", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.False((bool)parseTokenOnce.Invoke(drToken, new object[] { "not a token!" }));
            Assert.False((bool)parseTokenOnce.Invoke(drToken, new object[] { Convert.ToBase64String(Encoding.UTF8.GetBytes("plain text")) }));
            Assert.True((bool)parseTokenOnce.Invoke(drToken, new object[] { token(now) }));
        }

        [Fact]
        public void LogLineIsWritten()
        {
            ProductFixture.Install();
            // A fresh GUID makes the line unique, so a log left by an earlier run cannot satisfy
            // the check.
            string mark = "test line " + Guid.NewGuid();
            Logger.Log(LogType.Info, mark);
            // FlushXml is called before the file is read, so that the line is on disk.
            Logger.FlushXml();
            string log = Path.Combine(ProductManager.GetLogFolder(), "pelnerix.log");
            // FileShare.ReadWrite lets the file be opened while the logger may still hold it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("[Info] " + mark, reader.ReadToEnd());
            }
        }
    }
}
