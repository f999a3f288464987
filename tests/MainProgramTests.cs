/*
 * Tests the program's entry helpers and its licence start-up. GetRunMode maps arguments to
 * MainMode flags, ParseString fills resource tokens, and the About and WizardMainForm windows are
 * built against a product installed by ProductFixture. Non-public members are reached through
 * reflection, and the Field helper reads private instance fields of forms and panels. The licence
 * test changes the installed files and the current directory; its finally block removes the full
 * engine file and restores the directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using belrara;
using LordaRio.Protection;
using LordaRio.UI;
using LordaRio.UI.Common;
using Xunit;

namespace Tests
{
    public class MainProgramTests
    {
        [Fact]
        public void RunModeFollowsTheArguments()
        {
            // No arguments give the normal run.
            Assert.Equal(MainMode.RunNormal, Program.GetRunMode(new string[0]));
            // Switches are matched regardless of case.
            Assert.Equal(MainMode.RunLmActivate, Program.GetRunMode(new[] { "/ACTIVATE" }));
            Assert.Equal(MainMode.RunLmDeactivateUg, Program.GetRunMode(new[] { "/deactivateug" }));
            // Several switches combine their flags with bitwise OR.
            Assert.Equal(MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg, Program.GetRunMode(new[] { "/lmug", "/rmcug" }));
            // A source path, a switch and a target path select command-line mode.
            Assert.Equal(MainMode.CommandLine, Program.GetRunMode(new[] { @"C:\in\*.pst", "/ug", @"C:\out" }));
            Assert.Equal(MainMode.Console, Program.GetRunMode(new[] { "/lm", "/lh" }));
        }

        [Fact]
        public void ParseStringPutsTheResourceTextsIntoTheTokens()
        {
            // Installation is built on the product that Install puts in place.
            ProductFixture.Install();
            var inst = new Installation(Application.ExecutablePath, true);

            // Each @@key|argument@@ token becomes its resource text with the argument filled in,
            // so "@@ESDiagnostics/HostText|srv1@@" becomes "Host: srv1". A ##R-prefixed key is
            // looked up too, and an unknown key is left as the bare key.
            Assert.Equal("Host: srv1; ping failed; ESDiagnostics/NoSuchText",
                Program.ParseString("@@ESDiagnostics/HostText|srv1@@; ping @@##RESDiagnostics/FailText@@; @@ESDiagnostics/NoSuchText@@", inst));
        }

        [Fact]
        public void AboutShowsProductVersionAndDemoLicence()
        {
            ProductFixture.Install();
            // About is created by name and initialised through its Init(bool) overload; with true,
            // the checks below expect the demo licence line.
            using (var about = (Form)Activator.CreateInstance(typeof(Program).Assembly.GetType("belrara.About")))
            {
                about.GetType().GetMethod("Init", new[] { typeof(bool) }).Invoke(about, new object[] { true });
                Assert.Equal("Pelnerix 1.0.0.0", about.Controls["pAbout_lProduct"].Text);
                Assert.Equal("Demo version", about.Controls["pAbout_lLicense"].Text);
                Assert.Equal("https://www.lordario.example/pelnerix", about.Controls["pAbout_lnkProduct"].Text);
            }
        }

        /// <summary>
        /// The demo engine passes the licence step. The full engine without a key opens the licence
        /// manager on its Key page, which refuses a typed key with the product's message and closes the
        /// program's window on Cancel. Both work from another current directory. An expired key's
        /// warning goes on the Key page when no Authentication page is shown; in custom licence mode
        /// (no key worker) the licence manager ends after its pages finish.
        /// </summary>
        [Fact]
        public void LicenceStepGoesOnAsDemoAndRefusesKeysOfTheFullEdition()
        {
            // The folder Install returns becomes the current directory, and the finally block sets
            // it back to the Bin folder.
            Environment.CurrentDirectory = ProductFixture.Install();
            string fullEngine = Path.Combine(ProductFixture.Bin, "pelnerixdf.dll");
            try
            {
                using (var form = new WizardMainForm(MainMode.RunNormal))
                {
                    // No full engine file exists yet, so start-up goes on without the licence
                    // manager.
                    Assert.False(form.LicenseManagerShown);
                    // Alt+N without a licence manager is an ordinary key.
                    typeof(WizardMainForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { new Message(), Keys.N | Keys.Alt });
                }

                // An empty file with the full engine's name is enough to make the form open the
                // licence manager.
                File.WriteAllText(fullEngine, "");
                using (var form = new WizardMainForm(MainMode.RunNormal))
                {
                    Assert.True(form.LicenseManagerShown);
                    form.Show();
                    // _wizard and _panelsOrlm are read through Field; the panels object holds the
                    // Key page and its controls.
                    var wizard = (Wizard)Field(form, "_wizard");
                    object panels = Field(form, "_panelsOrlm");
                    Assert.Same(Field(panels, "pKey"), wizard.Currentpage.Panel);

                    ((TextBox)Field(panels, "pKey_tbKey")).Text = "AAAA-BBBB-CCCC-DDDD";
                    // Next validates the typed key, which fails, so the error appears in the
                    // footer and the wizard stays on the Key page.
                    wizard.BNext.PerformClick();
                    Assert.Equal("The license key is invalid for product Pelnerix", ((Label)Field(panels, "pFooter_lError")).Text);
                    Assert.Same(Field(panels, "pKey"), wizard.Currentpage.Panel);
                    Assert.False(wizard.Result.Ended);

                    wizard.BCancel.PerformClick();
                    // Cancel in the licence manager disposes the whole form.
                    Assert.True(form.IsDisposed);
                }
                // Removed so that the following forms find no full engine.
                File.Delete(fullEngine);

                // Reinstalls with a re-signed product XML that turns on RMC authentication while
                // custom licence mode stays off.
                ProductFixture.Install(SignedXml("<UseCustomLicenseMode>0</UseCustomLicenseMode>",
                    "<UseCustomLicenseMode>0</UseCustomLicenseMode><UseRMCAuthentication>1</UseRMCAuthentication>"));
                using (var form = new WizardMainForm(MainMode.RunNormal))
                {
                    // As the licence check's result 2 (an expired key) launches it.
                    typeof(WizardMainForm).GetMethod("LaunchLicenseManager", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { LaunchLmParams.Activate | LaunchLmParams.ExpiredKey });
                    // The launch above put the wizard on the Key page, which must now hold the
                    // expired-key warning.
                    var wizard = (Wizard)Field(form, "_wizard");
                    Assert.Same(Field(Field(form, "_panelsOrlm"), "pKey"), wizard.Currentpage.Panel);
                    Assert.Contains(wizard.Currentpage.MessagesList, message => message.Message.EndsWith("The current license key has expired."));
                }

                // Reinstalls with custom licence mode turned on.
                ProductFixture.Install(SignedXml("<UseCustomLicenseMode>0<", "<UseCustomLicenseMode>1<"));
                using (var form = new WizardMainForm(MainMode.RunLmActivateUg))
                {
                    form.Show();
                    var wizard = (Wizard)Field(form, "_wizard");
                    // Finish(true) ends the wizard's pages, and the Cancel that follows closes the
                    // form, which then asks for the licence to be reloaded.
                    wizard.Finish(true);
                    wizard.BCancel.PerformClick();
                    Assert.True(form.NeedReloadLicense);
                    Assert.True(form.IsDisposed);
                }
            }
            finally
            {
                // File.Delete does nothing when the file is already gone, so this also covers a
                // test that fails before the file is removed.
                File.Delete(fullEngine);
                Environment.CurrentDirectory = ProductFixture.Bin;
            }
        }

        /// <summary>
        /// The shipped product XML with a change in its signed part, signed again.
        /// </summary>
        private static string SignedXml(string oldText, string newText)
        {
            // The text is replaced anywhere in the shipped XML, so callers pick text that lies
            // inside the signed part.
            string xml = File.ReadAllText(ProductFixture.ShippedXml).Replace(oldText, newText);
            // The greedy [\s\S]* spans line breaks and runs to the last </Signed>.
            string signed = Regex.Match(xml, "<Signed desc=\"Signed part of the file.\">[\\s\\S]*</Signed>").Value;
            // The new signature covers the signed part as changed. ".*" does not cross line
            // breaks, so the Signature element must sit on one line.
            return Regex.Replace(xml, "<Signature>.*</Signature>", "<Signature>" + Signer.GetSign(signed) + "</Signature>");
        }

        private static object Field(object instance, string name)
        {
            // GetField returns null for an unknown name, and the GetValue call then throws.
            return instance.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance);
        }
    }
}
