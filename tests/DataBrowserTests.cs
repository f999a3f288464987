/*
 * xUnit tests that open the engine's sample files in the demo-edition main window and drive it the
 * way a user would, through tree and list check boxes, menus, commands and modal dialogs, then
 * check the list, the preview, check states, saved files, password prompts, kept options and the
 * updater's close request. Open installs the product, waits for the controller to initialise,
 * opens the sample and waits until the root's first-level folders have their counts. Pump keeps
 * the UI thread's messages moving until a condition holds, because results reach the window
 * asynchronously. AnswerDialogs must be called before the action that opens a modal dialog; its
 * timer then answers the dialog from inside the dialog's own message loop. Node and All search the
 * whole tree depth-first by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using WELVATOR;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main window of the demo edition on the engine's samples: the item list, the preview, the checks and saving,
    /// driven as the user drives them (tree selection and check boxes, list check boxes, the Save command).
    /// </summary>
    public class DataBrowserTests
    {
        /// <summary>
        /// Open joins each sample file name to this folder.
        /// </summary>
        private static readonly string Samples = Path.Combine(ProductFixture.Bin, "data", "engine");

        /// <summary>
        /// Runs once, before the class is first used, so each of these three names exists in the
        /// bin folder as a copy of the same engine file; overwrite is on so copies left by earlier
        /// runs are replaced.
        /// </summary>
        static DataBrowserTests()
        {
            foreach (string name in new[] { "pelnerixdd.dll", "olrdd.dll", "drsqldd.dll" })
            {
                File.Copy(Path.Combine(ProductFixture.Bin, "RecoveryEngine.dll"), Path.Combine(ProductFixture.Bin, name), true);
            }
        }

        [Fact]
        public void ListPreviewAndChecksFollowTheChosenFolder()
        {
            // The using block disposes the window even when an assertion fails.
            using (DbMainForm form = Open("sample.pst"))
            {
                UGWorkspace workspace = form.GetWorkspace((int)ControlOwned.Main);
                UGTree tree = workspace.TreeControl.NodeTree;
                var list = workspace.ListControl.ItemList;
                UGTreeNode inbox = Node(tree, "Inbox");
                // With no folder chosen the list has no folder to give its checks to.
                tree.SelectedNode = null;
                // With no node selected, the root's state image must stay m_FALSE.
                workspace.ListControl.ModifyTreeBox(null);
                Assert.Equal(UGTree.m_FALSE, tree.GetRootNode().StateImageIndex);
                // Another node of the same folder is the same key of a set.
                Assert.Contains(new UGTreeNode(inbox.NodeInfo), new System.Collections.Generic.HashSet<UGTreeNode> { inbox });
                inbox.Expand();
                tree.SelectedNode = inbox;
                // Selecting the folder fills the list asynchronously, so the test waits for its
                // two items.
                Pump(() => list.Items.Count == 2);
                Assert.Equal(new[] { "From", "Subject", "To", "Date" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                Assert.Equal(new[] { "anna@example.com", "Quarterly report", "bob@example.com", "2021-03-05 10:15" },
                    list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                list.Items[0].Selected = true;
                // The preview also arrives later; the test waits until a view is keyed by the
                // first item's subject.
                Pump(() => workspace.PreviewTab.Views.Any(v => v.Key == "Quarterly report"));
                string preview = workspace.PreviewTab.Views[0].Value;
                Assert.Contains("From: anna@example.com", preview);
                Assert.Contains("Attachments: report.txt", preview);
                Assert.Contains("the quarterly report is attached.", preview);

                // A checked folder checks its sub-folders; one of two items leaves its folder and the root partly checked.
                Pump(() => Node(tree, "Projects") != null && Node(tree, "Projects").ItemsCountGot);
                // Checking Inbox also checks Projects, which the Pump above waited on until its
                // item count had arrived.
                tree.SetNextState(inbox);
                Assert.Equal(UGTree.m_TRUE, Node(tree, "Projects").StateImageIndex);
                // With one of Inbox's two items unchecked, Inbox and the root become partly
                // checked. The checked elements then stand for what remains: the still-checked
                // item and the sub-folder, one of each by the counters.
                list.Items[1].Checked = false;
                Assert.Equal(UGTree.m_UNKNOWN, inbox.StateImageIndex);
                Assert.Equal(UGTree.m_UNKNOWN, tree.GetRootNode().StateImageIndex);
                // Name resolves each id to a tree node first and only then to a list item.
                Assert.Equal(new[] { "Quarterly report", "Projects" }, form.Controller.GetCheckedElements().Select(id => Name(tree, list, id)));
                Assert.Equal(1, tree._checkedNodesCount);
                Assert.Equal(1, tree._checkedItemsCount);

                // With every item checked again, the folder alone stands for its contents.
                list.Items[1].Checked = true;
                Assert.Equal(UGTree.m_TRUE, inbox.StateImageIndex);
                Assert.Equal(new[] { "Inbox" }, form.Controller.GetCheckedElements().Select(id => Name(tree, list, id)));

                // A check box set from the list: the folder's siblings decide its parent's check.
                UGTreeNode sent = Node(tree, "Sent Items");
                // Only Sent Items is checked among the root's folders, so the root stays unchecked
                // and partly checked; once all first-level folders are checked, the same call
                // checks the root.
                sent.Checked = true;
                tree.SetTreeCheckBoxes(sent, UGTree.m_TRUE, true, true);
                Assert.False(tree.GetRootNode().Checked);
                Assert.Equal(UGTree.m_UNKNOWN, tree.GetRootNode().StateImageIndex);
                foreach (TreeNode folder in tree.GetRootNode().Nodes)
                {
                    folder.Checked = true;
                }
                tree.SetTreeCheckBoxes(sent, UGTree.m_TRUE, true, true);
                Assert.True(tree.GetRootNode().Checked);
            }
        }

        /// <summary>
        /// Save with two folders and an item checked: the demo edition saves an Exchange 2013 database, into the
        /// folder chosen in the dialog; the engine's report ends it.
        /// </summary>
        [Fact]
        public void SaveWritesTheCheckedMessagesAndAttachments()
        {
            // The "N" format gives a unique folder name with no dashes; it is deleted only when
            // every assertion has passed.
            string folder = Path.Combine(Path.GetTempPath(), "pelnerix-save-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (DbMainForm form = Open("sample.edb"))
            {
                UGWorkspace workspace = form.GetWorkspace((int)ControlOwned.Main);
                UGTree tree = workspace.TreeControl.NodeTree;
                // Expanding starts the loading; the test waits until six nodes of the whole tree
                // have both their item and sub-node counts.
                foreach (TreeNode mailbox in tree.GetRootNode().Nodes)
                {
                    mailbox.Expand();
                }
                Pump(() => All(tree.Nodes).Count(n => n.ItemsCountGot && n.SubnodesCountGot) == 6);
                // Two folders are checked from the tree and one item from the list; the report
                // expects 2 items and 1 attachment.
                tree.SetNextState(Node(tree, "Contacts"));
                tree.SetNextState(Node(tree, "Bob Brown"));
                tree.SelectedNode = Node(tree, "Anna Adams").Nodes[0];
                Pump(() => workspace.ListControl.ItemList.Items.Count == 2);
                workspace.ListControl.ItemList.Items[0].Checked = true;

                // The first queued answer accepts the first dialog (the folder choice), and the
                // second keeps the report's text before accepting it. Both are queued before
                // Notify, whose dialogs block the call.
                form.Controller.LastSaveFolder = folder;
                string report = null;
                AnswerDialogs(dialog => dialog.AcceptButton, dialog =>
                {
                    report = string.Join("\n", dialog.Controls.Cast<Control>().Select(c => c.Text));
                    return dialog.AcceptButton;
                });
                form.Controller.Notify(UGCommand.RunRecover, true);
                // ST_NONE marks the end of the save.
                Pump(() => form.Controller.CurrentState == State.ST_NONE);

                Assert.Contains("2 item(s), 1 attachment(s) and 0 table(s) saved to " + folder + ".\nMessages: 2\r\nAttachments: 1\r\nTables: 0", report);
                // File paths are taken relative to the folder and sorted. The assertion shows an
                // attachment saved as the message name, "_" and the attachment name, and a ':' in
                // a subject turned into '_'.
                Assert.Equal(new[] { "Anna Adams/Inbox/Budget.eml", "Anna Adams/Inbox/Budget_budget.csv", "Bob Brown/Inbox/Re_ Budget.eml" },
                    Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f));
                Assert.Equal("item,amount\nrent,1000", File.ReadAllText(Path.Combine(folder, "Anna Adams/Inbox/Budget_budget.csv")));
                Assert.Contains("Subject: Re: Budget", File.ReadAllText(Path.Combine(folder, "Bob Brown/Inbox/Re_ Budget.eml")));

                // The progress dialog after an export's status and a save's, with the same two report rows, is as high
                // as after the save alone; a status with no report rows keeps its speed and time rows inside it.
                var progress = (UGProgressDialog)typeof(DbMainForm).GetField("_progressDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // The height is measured after the save's own status; the dialog itself is read
                // from the window's private _progressDialog field.
                int height = progress.Height;
                var rows = new System.Collections.Generic.List<AsyncClient.DataTypes.Full.ReportRow>
                {
                    new AsyncClient.DataTypes.Full.ReportRow { Description = "Folders:", Number = 1 },
                    new AsyncClient.DataTypes.Full.ReportRow { Description = "Items:", Number = 2 }
                };
                // The same two rows with the flag true leave the dialog lower than measured, and
                // with false bring it back to the measured height.
                form.Controller.SetStatusEx(StatusMessagePriority.MP_RECOVER, "Exporting", 1, 2, 0, rows, true, (int)ControlOwned.Main);
                Assert.True(progress.Height < height);
                form.Controller.SetStatusEx(StatusMessagePriority.MP_RECOVER, "Saving", 1, 2, 0, rows, false, (int)ControlOwned.Main);
                Assert.Equal(height, progress.Height);
                rows.Clear();
                // A status with no rows must still keep the elapsed-time label between the status
                // text and the cbShowDialog check box.
                progress.UpdateStatus(new UGStatusInfoEx(StatusMessagePriority.MP_RECOVER, "Saved", 2, 2, 0, rows, false));
                Control status = progress.Controls["lStatusText"], time = progress.Controls["lTimeElapsed"];
                Assert.Equal("Saved", status.Text);
                Assert.True(time.Top > status.Bottom && time.Bottom < progress.Controls["cbShowDialog"].Top);
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The demo edition saves nothing of a PST file: Save shows the demo-limit dialog and no save starts.
        /// </summary>
        [Fact]
        public void DemoEditionRefusesToSaveAPstFile()
        {
            using (DbMainForm form = Open("sample.pst"))
            {
                UGTree tree = form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree;
                // Checking a folder gives Save something to work on.
                tree.SetNextState(Node(tree, "Sent Items"));
                string text = null;
                // The only dialog's text is gathered from all its controls before it is cancelled.
                AnswerDialogs(dialog =>
                {
                    text = dialog.Controls.Cast<Control>().Aggregate(string.Empty, (all, c) => all + c.Text + "\n");
                    return dialog.CancelButton;
                });
                form.Controller.Notify(UGCommand.RunRecover, true);
                Assert.Contains("The demo version does not save the data of this file.", text);
                Assert.Contains("https://www.lordario.example/order", text);
                // No save started, so the controller stays in ST_NONE.
                Assert.Equal(State.ST_NONE, form.Controller.CurrentState);
            }
        }

        /// <summary>
        /// A protected PST asks its password; a wrong one is refused, and the second prompt says so.
        /// </summary>
        [Fact]
        public void WrongPstPasswordIsAskedAgainWithItsMessage()
        {
            // One entry per password prompt: whether the incorrect-password label was visible on
            // it.
            var incorrectShown = new System.Collections.Generic.List<bool>();
            // Each answer types its password into the dialog's first TextBox and accepts.
            Func<string, Func<Form, IButtonControl>> answer = password => dialog =>
            {
                incorrectShown.Add(dialog.Controls.OfType<Label>().Any(l => l.Visible && l.Text == "The password is incorrect."));
                dialog.Controls.OfType<TextBox>().First().Text = password;
                return dialog.AcceptButton;
            };
            // Queued before Open because the prompts come up while the file opens. The first
            // prompt (answered "wrong") shows no message and the second ("secret") shows it, hence
            // false then true.
            AnswerDialogs(answer("wrong"), answer("secret"));
            using (DbMainForm form = Open("protected.pst"))
            {
                Assert.Equal(new[] { false, true }, incorrectShown);
                // Once the right password is given, the root node is named after the file.
                Assert.Equal("protected.pst", form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree.GetRootNode().NodeInfo.Name);
            }
        }

        /// <summary>
        /// The options chosen in the menu are read back at the next start (and put back as they were).
        /// </summary>
        [Fact]
        public void OptionsAreKeptForTheNextStart()
        {
            ProductFixture.Install();
            // On the first pass Unicode and the progress dialog are on; clicking PSTAnsi and
            // toggling the dialog off, then closing, must be read back by a new window. The second
            // pass clicks PSTUnicode and toggles the dialog on again, which restores the first
            // pass's starting options.
            foreach (bool change in new[] { true, false })
            {
                var form = new DbMainForm(LicenseVersion.DemoVersion);
                form.Show();
                Assert.Equal(change, Menu(form, "PSTUnicode").Checked);
                Assert.Equal(change, Menu(form, "mShowProgressDialog").Checked);
                Menu(form, change ? "PSTAnsi" : "PSTUnicode").PerformClick();
                Menu(form, "mShowProgressDialog").PerformClick();
                form.Close();

                form = new DbMainForm(LicenseVersion.DemoVersion);
                // The second window is read without being shown.
                Assert.Equal(change ? UGController.PstEncodings.Ansi : UGController.PstEncodings.Unicode, form.Controller.PstEncoding);
                Assert.Equal(change, Menu(form, "PSTAnsi").Checked);
                Assert.Equal(!change, Menu(form, "mShowProgressDialog").Checked);
                form.Dispose();
            }
        }

        /// <summary>
        /// "[Close]" from the updater the program started: the program answers "[ClosingSuccess]" and closes.
        /// </summary>
        [Fact]
        public void UpdaterCloseRequestIsAnsweredAndTheWindowCloses()
        {
            // The updater writes the line it reads into this unique file.
            string answer = Path.Combine(Path.GetTempPath(), "pelnerix-close-" + Guid.NewGuid().ToString("N"));
            ProductFixture.Install();
            var form = new DbMainForm(LicenseVersion.DemoVersion);
            form.Show();
            // The window is made the updater's owner before the updater starts.
            form.SetUpdateFormOwner();
            // The script prints "[Close]", reads one line from its standard input and writes it to
            // the answer file with no newline.
            UiCommon.src.AutoUpdateCommonResources.StartUpdater("/bin/sh", "-c \"echo '[Close]'; read line; printf %s \\\"$line\\\" > '" + answer + "'\"");
            // Passes only once the window has been disposed and the answer file holds exactly
            // "[ClosingSuccess]".
            Pump(() => form.IsDisposed && File.Exists(answer) && File.ReadAllText(answer) == "[ClosingSuccess]");
            File.Delete(answer);
        }

        /// <summary>
        /// Searches the whole menu depth-first, each item before its drop-down items; First throws
        /// when no item has the name.
        /// </summary>
        private static ToolStripMenuItem Menu(Form form, string name)
        {
            // The lambda is declared first as null so that it can call itself.
            Func<ToolStripItemCollection, System.Collections.Generic.IEnumerable<ToolStripMenuItem>> all = null;
            all = items => items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(all(i.DropDownItems)));
            return all(form.MainMenuStrip.Items).First(i => i.Name == name);
        }

        internal static DbMainForm Open(string sample)
        {
            ProductFixture.Install();
            var form = new DbMainForm(LicenseVersion.DemoVersion);
            form.Show();
            // The file is opened only after the controller reports it is initialised.
            Pump(() => form.Controller.Initialized);
            form.OpenFile(Path.Combine(Samples, sample));
            // The wait below needs every first-level folder to have both counts, and a folder with
            // sub-folders to have its child nodes too.
            UGTree tree = form.GetWorkspace((int)ControlOwned.Main).TreeControl.NodeTree;
            // A folder with sub-folders can be opened once its placeholder is there.
            Pump(() => tree.GetRootNode() != null && tree.GetRootNode().Nodes.Count > 0 &&
                       tree.GetRootNode().Nodes.Cast<UGTreeNode>().All(n => n.ItemsCountGot && n.SubnodesCountGot && (n.TotalNodesCount == 0 || n.Nodes.Count > 0)));
            return form;
        }

        /// <summary>
        /// Runs the window's messages until the condition holds (or fails the test after 10 s).
        /// </summary>
        internal static void Pump(Func<bool> condition)
        {
            // The condition is checked before each sleep, so one that already holds returns at
            // once; DoEvents lets asynchronous results posted to the window be handled.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next modal dialogs that open, each with the button its function picks (none yet: it waits).
        /// </summary>
        internal static void AnswerDialogs(params Func<Form, IButtonControl>[] buttons)
        {
            // The functions answer dialogs in the order they are given.
            var answers = new System.Collections.Generic.Queue<Func<Form, IButtonControl>>(buttons);
            Form answered = null;
            // A Windows Forms timer ticks on the UI thread, including inside a modal dialog's
            // message loop, so it can answer the dialog while ShowDialog holds the test's call.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The dialog last clicked is skipped while it is still open, so it is not answered
                // twice.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f != answered);
                // A function that returns null leaves the dialog open and stays at the head of the
                // queue for the next tick.
                IButtonControl button = dialog == null ? null : answers.Peek()(dialog);
                if (button != null)
                {
                    answered = dialog;
                    answers.Dequeue();
                    // Once the last function is used, the timer is disposed and stops ticking.
                    if (answers.Count == 0)
                    {
                        timer.Dispose();
                    }
                    button.PerformClick();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// With duplicate names the first in depth-first order wins; null when no node matches.
        /// </summary>
        private static UGTreeNode Node(UGTree tree, string name)
        {
            return All(tree.Nodes).FirstOrDefault(n => n.NodeInfo.Name == name);
        }

        private static System.Collections.Generic.IEnumerable<UGTreeNode> All(TreeNodeCollection nodes)
        {
            // Each node comes before its children (pre-order).
            return nodes.Cast<UGTreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        private static string Name(UGTree tree, WELVATOR.UGControls.UGList list, AsyncClient.DataTypes.Full.ObjId id)
        {
            // Ids that are not tree nodes are matched to list items by Id; First throws when
            // neither holds the id.
            UGTreeNode node = tree.FindNode(id, tree.Nodes);
            return node != null ? node.NodeInfo.Name : list.ListItems.First(i => i.item_info.Description.Id == id.Id).item_info.Name;
        }
    }
}
