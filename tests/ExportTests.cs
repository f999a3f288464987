/*
 * Drives the main window against the ExchangeStandIn fixture: it opens the EDB sample, connects as
 * the fixture's administrator and exports mailboxes, folders and items through UGController. It
 * then reads back the messages the server wrote to its data folder. Open and PointAtTheStandIn
 * point the program's EWS and PowerShell addresses at the fixture's port. Node walks and expands
 * tree paths, Items collects a folder's item IDs through the controller, and Subjects lists the
 * subjects stored for a server folder. Because work runs on other threads, every wait goes through
 * DataBrowserTests.Pump on a condition, and every dialog is answered ahead of time through
 * DataBrowserTests.AnswerDialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using belrara;
using LordaRio.Exchange;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The export of the EDB sample into the Exchange stand-in, through the controller as the main window joins it.
    /// </summary>
    public class ExportTests : IClassFixture<InjectorTests.ExchangeStandIn>, IDisposable
    {
        /// <summary>
        /// xUnit shares one instance among all tests of the class through IClassFixture, so
        /// mailboxes and items created by one test stay on the server for the others.
        /// </summary>
        private readonly InjectorTests.ExchangeStandIn _server;

        public ExportTests(InjectorTests.ExchangeStandIn server)
        {
            _server = server;
        }

        /// <summary>
        /// The connection the window keeps in the user settings goes again.
        /// </summary>
        public void Dispose()
        {
            XmlManager.RemoveConnection(InjectorTests.ExchangeStandIn.Admin + " - 127.0.0.1");
        }

        #region Helpers


        /// <summary>
        /// The main window with the file open and connected to the stand-in as its administrator.
        /// </summary>
        private DbMainForm Open(string file)
        {
            // Install comes first so the window reads the installed product XML. The addresses are
            // set before the file is opened and the connection is made.
            ProductFixture.Install();
            var form = new DbMainForm(LicenseVersion.DemoVersion);
            form.Show();
            PointAtTheStandIn();
            form.OpenFile(file);
            // Opening fills the tree asynchronously, so the test waits until Anna Adams's mailbox
            // node appears.
            DataBrowserTests.Pump(() => Node(form, WELVATOR.ControlOwned.Main, "Anna Adams (2)") != null);
            Assert.True(form.Controller.ConnectToEsServer(new ConnectInfo
                { Host = "127.0.0.1", Username = InjectorTests.ExchangeStandIn.Admin, Password = InjectorTests.ExchangeStandIn.Password }));
            return form;
        }

        private void PointAtTheStandIn()
        {
            // The {0} is kept as a format slot. The port is the fixture's, so both the EWS calls
            // and the PowerShell calls reach it.
            UGStartup.InitParams = new List<InitParam>
            {
                new InitParam { Key = "EwsUrl", Value = "http://{0}:" + _server.Port + "/EWS/Exchange.asmx" },
                new InitParam { Key = "PowerShellUrl", Value = "http://{0}:" + _server.Port + "/PowerShell/" }
            };
        }

        private static UGTreeNode Node(DbMainForm form, WELVATOR.ControlOwned owner, params string[] path)
        {
            UGWorkspace workspace = form.GetWorkspace((int)owner);
            // The path starts below the workspace's single root node. An absent workspace or an
            // empty tree gives null at once.
            TreeNodeCollection nodes = workspace == null || workspace.TreeControl.NodeTree.Nodes.Count == 0 ? null : workspace.TreeControl.NodeTree.Nodes[0].Nodes;
            UGTreeNode node = null;
            foreach (string name in path)
            {
                // Names must match the node text exactly, counts included. For example, a source
                // folder is "Inbox (2)" and not "Inbox".
                node = nodes == null ? null : nodes.OfType<UGTreeNode>().FirstOrDefault(n => n.Text == name);
                if (node == null)
                {
                    return null;
                }
                // A node opens once its sub-node count has given it a placeholder.
                if (node.Nodes.Count > 0)
                {
                    node.Expand();
                }
                // Expand is requested so the next name can be found among this node's children.
                // Because loading may take time, callers repeat Node inside Pump until it
                // succeeds.
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>
        /// Closes the dialog without any of its buttons; gives a button that does nothing.
        /// </summary>
        private static IButtonControl Closed(Form dialog)
        {
            // The returned Button belongs to no form, so clicking it changes nothing; the dialog
            // itself has already been closed.
            dialog.Close();
            return new Button();
        }

        private static string[] Messages(DbMainForm form)
        {
            // The notification panel is found by name anywhere under the form. Its Messages hold
            // the finished-run texts the tests wait for.
            return ((NotificationPanel)form.Controls.Find("notificationPanel", true)[0]).Messages;
        }

        private static List<ObjId> Items(UGController controller, UGTreeNode folder)
        {
            var items = new List<ObjId>();
            // Only items whose owner is the Main workspace are kept, and GQST_STUB is the
            // handler's reply for every item.
            controller.ItemGot += (item, owner) =>
            {
                if (owner == WELVATOR.ControlOwned.Main.ToString())
                {
                    items.Add(item.Description.obj_id);
                }
                return QueryState.GQST_STUB;
            };
            controller.GetItems(folder.NodeInfo.Description.obj_id);
            // Waits until as many IDs have arrived as the folder's TotalItemsCount, so the list is
            // complete before it is exported.
            DataBrowserTests.Pump(() => items.Count == folder.TotalItemsCount);
            return items;
        }

        private string[] Subjects(string mailbox, string folder)
        {
            // Each stored item is one XML file under the mailbox's folder in Data. The subject is
            // the text after "<Subject>" (9 characters) up to the next '<', so
            // "<Subject>Budget</Subject>" gives "Budget". Sorting makes the comparisons
            // independent of order.
            return Directory.GetFiles(Path.Combine(_server.Data, mailbox, folder), "*.xml")
                .Select(f => File.ReadAllText(f)).Select(x => x.Substring(x.IndexOf("<Subject>") + 9).Split('<')[0]).OrderBy(s => s).ToArray();
        }

        #endregion

        /// <summary>
        /// A folder dropped on a mailbox folder is copied with its items, and two items dropped on that copy go into it;
        /// each run ends with its counts.
        /// </summary>
        [Fact]
        public void DroppedFolderAndItemsAreCreatedAndCounted()
        {
            string sample = Path.Combine(ProductFixture.Bin, "data", "engine", "sample.edb");
            using (DbMainForm form = Open(sample))
            {
                UGController controller = form.Controller;
                // Turning off the mismatch warning lets Anna's items go into the administrator's
                // mailbox without a question.
                controller.ShowMailboxMismatchWarning = false;
                UGTreeNode source = null, inbox = null;
                DataBrowserTests.Pump(() => (source = Node(form, WELVATOR.ControlOwned.Main, "Anna Adams (2)", "Inbox (2)")) != null);
                DataBrowserTests.Pump(() => (inbox = Node(form, WELVATOR.ControlOwned.Destination, "administrator", "Inbox")) != null);

                // StartInjection runs on its own thread, as a drag and drop would, while the test
                // thread keeps pumping so the window and its dialogs stay live.
                new Thread(controller.StartInjection).Start(new WELVATOR.InjectionNodeStruct { DragAndDrop = true, SourceNode = source, CreatedNode = inbox });
                // The run counts as over only when the message is shown and IsInjection is false.
                // The copied folder Inbox/Inbox then holds both items.
                DataBrowserTests.Pump(() => Messages(form).Any(m => m.EndsWith("Export finished: 1 folder(s) and 2 item(s) created.")) && !controller.IsInjection);
                Assert.Equal(new[] { "Budget", "Welcome" }, Subjects(InjectorTests.ExchangeStandIn.Admin, "Inbox/Inbox"));
                // The user closes the progress dialog: the next run brings it back, with its own total.
                WELVATOR.UGProgressDialog progress = Application.OpenForms.OfType<WELVATOR.UGProgressDialog>().Single(d => d.Owner == form);
                progress.CloseDialog();

                List<ObjId> items = Items(controller, source);
                UGTreeNode copy = null;
                DataBrowserTests.Pump(() => (copy = Node(form, WELVATOR.ControlOwned.Destination, "administrator", "Inbox", "Inbox")) != null);
                // The copy made by the first run is looked up in the destination tree before the
                // two items are dropped on it.
                controller.StartItemsInjection(copy, items, WELVATOR.ControlOwned.Unknown, true);
                DataBrowserTests.Pump(() => Messages(form).Any(m => m.EndsWith("Export finished: 0 folder(s) and 2 item(s) created.")) && !controller.IsInjection);
                Assert.Equal(new[] { "Budget", "Budget", "Welcome", "Welcome" }, Subjects(InjectorTests.ExchangeStandIn.Admin, "Inbox/Inbox"));
                // The dialog closed after the first run is visible again. TotalMsgCount holds only
                // this run's two items, not four.
                Assert.True(progress.Visible);
                Assert.Equal(2, controller.TotalMsgCount);
                // No creation errors, and empty drag-and-drop and node queues, show that the
                // controller left nothing pending.
                Assert.Equal(0, controller.CreateItemErrors + controller.DaDItems.Count + controller.InjectionNodes.Count);
            }
        }

        /// <summary>
        /// Items of another mailbox ask once per export whether to go on: No, or closing the question, exports nothing (a
        /// dropped folder is not even copied), Yes all of them.
        /// </summary>
        [Fact]
        public void ItemsOfAnotherMailboxAskWhetherToGoOn()
        {
            using (DbMainForm form = Open(Path.Combine(ProductFixture.Bin, "data", "engine", "sample.edb")))
            {
                UGController controller = form.Controller;
                UGTreeNode source = null, drafts = null;
                DataBrowserTests.Pump(() => (source = Node(form, WELVATOR.ControlOwned.Main, "Anna Adams (2)", "Inbox (2)")) != null);
                DataBrowserTests.Pump(() => (drafts = Node(form, WELVATOR.ControlOwned.Destination, "administrator", "Drafts")) != null);
                // Every question in this first run is answered No, so the dropped Inbox is not
                // created under Drafts.
                DataBrowserTests.AnswerDialogs(dialog => dialog.Controls.OfType<Button>().Single(b => b.Text == "No"));
                new Thread(controller.StartInjection).Start(new WELVATOR.InjectionNodeStruct { DragAndDrop = true, SourceNode = source, CreatedNode = drafts });
                DataBrowserTests.Pump(() => Messages(form).Any(m => m.Contains("Export finished")) && !controller.IsInjection);
                Assert.False(Directory.Exists(Path.Combine(_server.Data, InjectorTests.ExchangeStandIn.Admin, "Drafts", "Inbox")));

                List<ObjId> items = Items(controller, source);
                // The same two items are exported three times. Closing the question adds nothing
                // and No adds nothing, while Yes adds both, so Drafts ends with one Budget and one
                // Welcome.
                foreach (string answer in new[] { null, "No", "Yes" })
                {
                    // No answer: the question's window is closed (its close box, Alt+F4).
                    DataBrowserTests.AnswerDialogs(dialog => answer == null ? Closed(dialog) : dialog.Controls.OfType<Button>().Single(b => b.Text == answer));
                    controller.StartItemsInjection(drafts, items, WELVATOR.ControlOwned.Unknown, true);
                    DataBrowserTests.Pump(() => !controller.IsInjection);
                }
                Assert.Equal(new[] { "Budget", "Welcome" }, Subjects(InjectorTests.ExchangeStandIn.Admin, "Drafts"));
                // The first finished message in the panel reports that nothing was created.
                Assert.EndsWith("Export finished: 0 folder(s) and 0 item(s) created.", Messages(form).First(m => m.Contains("Export finished")));
            }
        }

        /// <summary>
        /// The dialog lists each checked mailbox once, found by its GUID on the server or not, each time it opens; the export
        /// puts the found one's items into their folders there.
        /// </summary>
        [Fact]
        public void StandardExportMatchesMailboxesByGuid()
        {
            string sample = Path.Combine(Path.GetTempPath(), "standard-" + Guid.NewGuid().ToString("N") + ".edb");
            // The GUID text in a temporary copy of the sample is replaced by the fixture
            // administrator's GUID. Anna Adams then matches the administrator, while Bob Brown
            // matches no mailbox.
            File.WriteAllText(sample, File.ReadAllText(Path.Combine(ProductFixture.Bin, "data", "engine", "sample.edb"))
                .Replace("5b2f1c3e-8a4d-4e6b-9f21-0c7d3a9e4b15", _server.AdminGuid));
            using (DbMainForm form = Open(sample))
            {
                // Setting StateImageIndex to Checked marks the mailbox for the standard export.
                Node(form, WELVATOR.ControlOwned.Main, "Anna Adams (2)").StateImageIndex = (int)CheckState.Checked;
                Node(form, WELVATOR.ControlOwned.Main, "Bob Brown (1)").StateImageIndex = (int)CheckState.Checked;
                var details = new List<string>();
                // The dialog opens four times. Three Cancels check that its list is built the same
                // way on every opening, and the fourth opening starts the export.
                foreach (string button in new[] { "btCancel", "btCancel", "btCancel", "btExport" })
                {
                    // Answered once both mailboxes are in and Export is on.
                    DataBrowserTests.AnswerDialogs(dialog =>
                    {
                        if (!dialog.Controls.Find("btExport", true)[0].Enabled)
                        {
                            return null;
                        }
                        // The table text of each opening is kept for the check below.
                        details.Add(dialog.Controls.Find("mailboxesTable", true)[0].Text);
                        return (Button)dialog.Controls.Find(button, true)[0];
                    });
                    form.Controller.Notify(WELVATOR.UGCommand.ShowStandardInjectionForm);
                }
                string[] mailboxes =
                {
                    "Export from source mailbox 'Anna Adams' to destination mailbox administrator",
                    "Source mailbox 'Bob Brown' could not to be matched to destination mailbox: 1 folder will not be exported."
                };
                // Only lines containing " mailbox '" are compared, in order. A count of 4 means
                // every opening listed Anna's match and Bob's miss, each exactly once.
                Assert.Equal(4, details.Count(d => mailboxes.SequenceEqual(d.Split('\n').Where(l => l.Contains(" mailbox '")))));
                DataBrowserTests.Pump(() => Messages(form).Any(m => m.EndsWith("Export finished: 0 folder(s) and 2 item(s) created.")) && !form.Controller.IsInjection);
                // The administrator's Inbox holds only Anna's two messages; Bob's folder was left
                // out.
                Assert.Equal(new[] { "Budget", "Welcome" }, Subjects(InjectorTests.ExchangeStandIn.Admin, "Inbox"));
                // Messages alone, not the mailbox's folders.
                Assert.Equal(2, form.Controller.TotalMsgCount);
            }
        }

        /// <summary>
        /// Two found mailboxes, the second never expanded: each one's items go into its own mailbox.
        /// </summary>
        [Fact]
        public void StandardExportFillsEachFoundMailbox()
        {
            PointAtTheStandIn();
            // A unique logon per run keeps the creation from clashing with mailboxes that earlier
            // tests left on the shared server.
            string logon = "carol" + Guid.NewGuid().ToString("N") + "@contoso.example", error;
            Assert.True(new MailboxCreator { Name = "Carol Chk", UserLogonName = logon, Password = "Carol-1" }
                .CreateMailboxByIp(InjectorTests.ExchangeStandIn.Admin, InjectorTests.ExchangeStandIn.Password, "127.0.0.1", out error));
            // The new mailbox's GUID is read from the server's mailboxes.xml by its upn attribute.
            string carolGuid = (string)System.Xml.Linq.XElement.Load(Path.Combine(_server.Data, "mailboxes.xml")).Elements("Mailbox")
                .Single(m => (string)m.Attribute("upn") == logon).Attribute("guid");
            string sample = Path.Combine(Path.GetTempPath(), "standard-" + Guid.NewGuid().ToString("N") + ".edb");
            // Two GUIDs of the sample are replaced, the first by the administrator's and the
            // second by the new mailbox's, so both checked mailboxes are found.
            File.WriteAllText(sample, File.ReadAllText(Path.Combine(ProductFixture.Bin, "data", "engine", "sample.edb"))
                .Replace("5b2f1c3e-8a4d-4e6b-9f21-0c7d3a9e4b15", _server.AdminGuid).Replace("c81d7e20-3f5a-4b9c-a6e4-2d0f8b1c7a93", carolGuid));
            using (DbMainForm form = Open(sample))
            {
                Node(form, WELVATOR.ControlOwned.Main, "Anna Adams (2)").StateImageIndex = (int)CheckState.Checked;
                // Bob Brown is found directly among the root's children instead of through Node,
                // so his node is never expanded before the export.
                form.GetWorkspace((int)WELVATOR.ControlOwned.Main).TreeControl.NodeTree.Nodes[0].Nodes.OfType<UGTreeNode>()
                    .Single(n => n.Text == "Bob Brown (1)").StateImageIndex = (int)CheckState.Checked;
                // The administrator's Inbox may already hold items from other tests, so its
                // subjects before the export serve as the baseline.
                string[] inbox = Subjects(InjectorTests.ExchangeStandIn.Admin, "Inbox");
                DataBrowserTests.AnswerDialogs(dialog => dialog.Controls.Find("btExport", true)[0].Enabled ? (Button)dialog.Controls.Find("btExport", true)[0] : null);
                form.Controller.Notify(WELVATOR.UGCommand.ShowStandardInjectionForm);
                DataBrowserTests.Pump(() => Messages(form).Any(m => m.Contains("Export finished")) && !form.Controller.IsInjection);
                // Anna's two messages are added to the baseline, and Bob's one message lands in
                // the new mailbox's Inbox.
                Assert.Equal(inbox.Concat(new[] { "Budget", "Welcome" }).OrderBy(s => s), Subjects(InjectorTests.ExchangeStandIn.Admin, "Inbox"));
                Assert.Equal(new[] { "Re: Budget" }, Subjects(logon, "Inbox"));
            }
        }

        /// <summary>
        /// The wizard's mailbox is created through the management shell, in a mounted database; the same logon again is
        /// refused with the server's reason.
        /// </summary>
        [Fact]
        public void MailboxCreatorCreatesAMailboxTheServerLists()
        {
            PointAtTheStandIn();
            // The logon is fixed because the second creation below depends on it already existing.
            var mailbox = new MailboxCreator { Name = "Dora Dean", UserLogonName = "dora@contoso.example", Password = "Dora-1" };
            string error;
            Assert.True(mailbox.CreateMailboxByIp(InjectorTests.ExchangeStandIn.Admin, InjectorTests.ExchangeStandIn.Password, "127.0.0.1", out error));
            Assert.True(mailbox.DatabaseIsMounted);
            Assert.Contains("upn=\"dora@contoso.example\"", File.ReadAllText(Path.Combine(_server.Data, "mailboxes.xml")));

            // Creating the same logon again fails, and the error carries the server's text
            // containing "already used".
            Assert.False(mailbox.CreateMailboxByIp(InjectorTests.ExchangeStandIn.Admin, InjectorTests.ExchangeStandIn.Password, "127.0.0.1", out error));
            Assert.Contains("already used", error);
        }
    }
}
