/*
 * Drives the main window end to end. Each window test installs the product into a temporary folder
 * through ProductFixture, opens a DbMainForm in demo mode and loads samples from the test output
 * folder. Tree fills, engine loads and file closes finish in the background, so each one is
 * awaited with DataBrowserTests.Pump before anything is asserted. The last test paints a
 * PictureButton twice through its protected OnPaint and compares the overlapping pixels.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main window as Program.RunNormal opens it, with the demo engines beside the program.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Samples sit under data/engine in the test output folder, so Sample("sample.edb") gives
        /// Bin/data/engine/sample.edb.
        /// </summary>
        private static string Sample(string name)
        {
            return Path.Combine(ProductFixture.Bin, "data", "engine", name);
        }

        /// <summary>
        /// Root nodes of the main workspace's tree; after a file opens, the single root is that
        /// file's node.
        /// </summary>
        private static TreeNodeCollection Tree(DbMainForm form)
        {
            return form.GetWorkspace((int)WELVATOR.ControlOwned.Main).TreeControl.NodeTree.Nodes;
        }

        [Fact]
        public void OpeningASampleFillsTheTreeAndClosingClearsIt()
        {
            // Install runs before the form is created, so the temporary product XML is loaded and
            // the current directory is the test output folder by then.
            ProductFixture.Install();
            using (var form = new DbMainForm(LicenseVersion.DemoVersion))
            {
                form.Show();
                form.OpenFile(Sample("sample.edb"));
                // Waits for the root, its two children and a second child whose text no longer
                // ends in "...". Asserting earlier would see placeholder texts.
                DataBrowserTests.Pump(() => Tree(form).Count == 1 && Tree(form)[0].Nodes.Count == 2 && !Tree(form)[0].Nodes[1].Text.EndsWith("..."));

                Assert.Equal("sample.edb", Tree(form)[0].Text);
                Assert.Equal(new[] { "Anna Adams (2)", "Bob Brown (1)" }, Tree(form)[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                // InitedDll records which engine the .edb extension loaded.
                Assert.Equal(UGController.ProductsNames.Pelnerix, UGController.InitedDll);

                Tree(form)[0].Nodes[0].Expand();
                // Expanding loads the mailbox's folders in the background, and the wait ends once
                // Inbox shows its count.
                DataBrowserTests.Pump(() => Tree(form)[0].Nodes[0].Nodes.Count == 2 && Tree(form)[0].Nodes[0].Nodes[0].Text == "Inbox (2)");

                // A folder of a mailbox loses the "..." that waits for its count.
                var inbox = (UGTreeNode)Tree(form)[0].Nodes[0].Nodes[0];
                // The text is set by hand so DeletePoints has a trailing ellipsis to strip. The
                // assertion shows the count is not put back.
                inbox.Text = "Inbox...";
                form.GetWorkspace((int)WELVATOR.ControlOwned.Main).TreeControl.NodeTree.DeletePoints(inbox);
                Assert.Equal("Inbox", inbox.Text);

                form.Controller.CloseFile(false);
                // Closing is asynchronous too, so the wait covers both the emptied tree and the
                // client's disconnection.
                DataBrowserTests.Pump(() => Tree(form).Count == 0 && !form.Controller.Client.IsConnected);
            }
        }

        /// <summary>
        /// The extension picks the engine: a PST file is read by olr and shows its folders, an MDF by drsql with
        /// its tables, and a file the engine can't read gives the engine's message in the notification panel.
        /// </summary>
        [Fact]
        public void TheExtensionPicksTheEngineAndADamagedFileGivesItsMessage()
        {
            ProductFixture.Install();
            using (var form = new DbMainForm(LicenseVersion.DemoVersion))
            using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // Every 100 ms the timer closes whatever visible form UserFormManager reports as
                // active, so windows raised while files open do not stall the waits.
                closer.Tick += (sender, e) =>
                {
                    if (UserFormManager.ActiveForm != null && UserFormManager.ActiveForm.Visible)
                    {
                        UserFormManager.ActiveForm.Close();
                    }
                };
                closer.Start();
                form.Show();

                form.OpenFile(Sample("sample.mdf"));
                DataBrowserTests.Pump(() => Tree(form).Count == 1 && Tree(form)[0].Text == "sample.mdf" && Tree(form)[0].Nodes.Count == 2);
                Assert.Equal(UGController.ProductsNames.DrSql, UGController.InitedDll);

                // Each open replaces the previous file: the tree keeps one root, and InitedDll
                // switches to the engine for the new extension.
                form.OpenFile(Sample("sample.pst"));
                DataBrowserTests.Pump(() => Tree(form).Count == 1 && Tree(form)[0].Text == "sample.pst" && Tree(form)[0].Nodes.Count > 0);
                Assert.Equal(UGController.ProductsNames.Olr, UGController.InitedDll);

                form.OpenFile(Sample("damaged.pst"));
                var panel = (LordaRio.UI.UserControls.NotificationPanel)form.Controls.Find("notificationPanel", true)[0];
                // The wait matches a message holding the damaged file's full path, and the tree
                // stays empty afterwards.
                DataBrowserTests.Pump(() => panel.Messages.Any(m => m.Contains("No data to recover detected in " + Sample("damaged.pst"))));
                Assert.Empty(Tree(form));

                // A disabled notice keeps no link.
                form.Controller.Notify(WELVATOR.UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Disabled,
                    "See <a href=\"https://www.lordario.example\">the web site</a>."));
                // The last row of the panel's list view carries the NotificationMessage as its
                // Tag. For a Disabled notice, the anchor tags are rewritten as span tags and their
                // attributes are kept.
                var shown = (NotificationMessage)panel.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Last().Tag;
                Assert.Equal("See <span href=\"https://www.lordario.example\">the web site</span>.", shown.Message);
            }
        }

        /// <summary>
        /// A picture button repainted in part (as when a window uncovers part of it) draws that part as the whole
        /// button's paint does.
        /// </summary>
        [Fact]
        public void PictureButtonRepaintedInPartDrawsAsAWhole()
        {
            // OnPaint is protected, so it is reached through reflection. Invoke dispatches
            // virtually, so the button's own override runs.
            var paint = typeof(Control).GetMethod("OnPaint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            using (var icon = new System.Drawing.Bitmap(16, 16))
            using (var button = new WELVATOR.UserControls.PictureButton { Size = new System.Drawing.Size(200, 40), Image = icon, Text = "Save" })
            using (var whole = new System.Drawing.Bitmap(200, 40))
            using (var part = new System.Drawing.Bitmap(200, 40))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(icon))
                {
                    // A red icon gives the image area visible pixels to compare.
                    graphics.Clear(System.Drawing.Color.Red);
                }
                var lower = new System.Drawing.Rectangle(0, 20, 200, 20);
                using (var graphics = System.Drawing.Graphics.FromImage(whole))
                {
                    // Both paints clip to the lower 20 rows. The first passes the whole client
                    // rectangle as the paint area, and the second passes only that strip, as a
                    // partial repaint would.
                    graphics.SetClip(lower);
                    paint.Invoke(button, new object[] { new PaintEventArgs(graphics, button.ClientRectangle) });
                }
                using (var graphics = System.Drawing.Graphics.FromImage(part))
                {
                    graphics.SetClip(lower);
                    paint.Invoke(button, new object[] { new PaintEventArgs(graphics, lower) });
                }
                // Only rows 20 to 39 are compared, the region both bitmaps were clipped to.
                for (int x = 0; x < 200; x++)
                {
                    for (int y = 20; y < 40; y++)
                    {
                        Assert.Equal(whole.GetPixel(x, y), part.GetPixel(x, y));
                    }
                }
            }
        }
    }
}
