/*
 * Shows the matches between checked offline source mailboxes and live destination mailboxes on a
 * host, then lets the user confirm the export. The caller sets RequestedMailboxes and passes each
 * source mailbox to AddMailbox. AddMailbox tries a connection through the publisher's injector,
 * records the result in the shared FoundMailboxes list and appends a line to the details box. When
 * the list size reaches RequestedMailboxes, EnableForm unlocks the controls. Refresh and
 * Diagnostics run on worker threads that copy the list under its lock and marshal text changes to
 * the UI thread with Invoke. Export closes the form with OK, asking first if the host was edited
 * since the last complete lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using WELVATOR;
using WELVATOR.UGControls;
using WELVATOR.UserControls;
using static belrara.Installation;
using LordaRio.UI.Controls;
using UGController = LordaRio.UI.UGController;
using System.Diagnostics;

namespace belrara
{
    public class StandardInjectionForm : Form
    {
        #region form inicialization

        private Button btCancel;
        private Button btExport;
        private Label HostLabel;
        public TextBox hostText;
        private Label splitLabel;
        private Label MailboxesLabel;
        private RichTextBox mailboxesTable;
        private LinkLabel InfoLable;
        private Button btRefresh;
        private Button btDiagnosis;
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardInjectionForm));
            this.btCancel = new System.Windows.Forms.Button();
            this.btExport = new System.Windows.Forms.Button();
            this.HostLabel = new System.Windows.Forms.Label();
            this.hostText = new System.Windows.Forms.TextBox();
            this.splitLabel = new System.Windows.Forms.Label();
            this.MailboxesLabel = new System.Windows.Forms.Label();
            this.mailboxesTable = new System.Windows.Forms.RichTextBox();
            this.InfoLable = new System.Windows.Forms.LinkLabel();
            this.btRefresh = new System.Windows.Forms.Button();
            this.btDiagnosis = new System.Windows.Forms.Button();
            this.ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.mCopyAll = new System.Windows.Forms.ToolStripMenuItem();
            this.ContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(678, 471);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(100, 23);
            this.btCancel.TabIndex = 13;
            this.btCancel.Text = "Ca&ncel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // btExport
            // 
            this.btExport.Enabled = false;
            this.btExport.Location = new System.Drawing.Point(572, 471);
            this.btExport.Name = "btExport";
            this.btExport.Size = new System.Drawing.Size(100, 23);
            this.btExport.TabIndex = 12;
            this.btExport.Text = "&Export";
            this.btExport.UseVisualStyleBackColor = true;
            this.btExport.Click += new System.EventHandler(this.btExport_Click);
            // 
            // HostLabel
            // 
            this.HostLabel.AutoSize = true;
            this.HostLabel.Location = new System.Drawing.Point(222, 31);
            this.HostLabel.Name = "HostLabel";
            this.HostLabel.Size = new System.Drawing.Size(194, 13);
            this.HostLabel.TabIndex = 14;
            this.HostLabel.Text = "&Host (ex.: contoso.com or 192.168.0.5):";
            // 
            // hostText
            // 
            this.hostText.Location = new System.Drawing.Point(221, 54);
            this.hostText.Name = "hostText";
            this.hostText.ReadOnly = true;
            this.hostText.Size = new System.Drawing.Size(476, 20);
            this.hostText.TabIndex = 15;
            this.hostText.TextChanged += new System.EventHandler(this.hostText_TextChanged);
            // 
            // splitLabel
            // 
            this.splitLabel.AutoSize = true;
            this.splitLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 0.1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.splitLabel.Location = new System.Drawing.Point(-5, 457);
            this.splitLabel.Name = "splitLabel";
            this.splitLabel.Size = new System.Drawing.Size(807, 4);
            this.splitLabel.TabIndex = 16;
            this.splitLabel.Text = resources.GetString("splitLabel.Text");
            // 
            // MailboxesLabel
            // 
            this.MailboxesLabel.AutoSize = true;
            this.MailboxesLabel.Location = new System.Drawing.Point(222, 94);
            this.MailboxesLabel.Name = "MailboxesLabel";
            this.MailboxesLabel.Size = new System.Drawing.Size(42, 13);
            this.MailboxesLabel.TabIndex = 17;
            this.MailboxesLabel.Text = "&Details:";
            // 
            // mailboxesTable
            // 
            this.mailboxesTable.Location = new System.Drawing.Point(221, 117);
            this.mailboxesTable.Name = "mailboxesTable";
            this.mailboxesTable.ReadOnly = true;
            this.mailboxesTable.Size = new System.Drawing.Size(557, 326);
            this.mailboxesTable.TabIndex = 18;
            this.mailboxesTable.Text = "";
            this.mailboxesTable.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mailboxesTable_MouseUp);
            // 
            // InfoLable
            // 
            this.InfoLable.AutoSize = true;
            this.InfoLable.LinkArea = new System.Windows.Forms.LinkArea(274, 22);
            this.InfoLable.Location = new System.Drawing.Point(12, 32);
            this.InfoLable.MaximumSize = new System.Drawing.Size(190, 0);
            this.InfoLable.Name = "InfoLable";
            this.InfoLable.Size = new System.Drawing.Size(190, 241);
            this.InfoLable.TabIndex = 19;
            this.InfoLable.TabStop = true;
            this.InfoLable.Text = resources.GetString("InfoLable.Text");
            this.InfoLable.UseCompatibleTextRendering = true;
            this.InfoLable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.InfoLable_LinkClicked);
            // 
            // btRefresh
            // 
            this.btRefresh.Enabled = false;
            this.btRefresh.Location = new System.Drawing.Point(703, 52);
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(75, 22);
            this.btRefresh.TabIndex = 20;
            this.btRefresh.Text = "&Refresh";
            this.btRefresh.UseVisualStyleBackColor = true;
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            // 
            // btDiagnosis
            // 
            this.btDiagnosis.Enabled = false;
            this.btDiagnosis.Location = new System.Drawing.Point(221, 471);
            this.btDiagnosis.Name = "btDiagnosis";
            this.btDiagnosis.Size = new System.Drawing.Size(100, 23);
            this.btDiagnosis.TabIndex = 21;
            this.btDiagnosis.Text = "D&iagnostics";
            this.btDiagnosis.UseVisualStyleBackColor = true;
            this.btDiagnosis.Click += new System.EventHandler(this.btDiagnosis_Click);
            // 
            // ContextMenu
            // 
            this.ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mCopy,
            this.mCopyAll});
            this.ContextMenu.Name = "contextMenu";
            this.ContextMenu.Size = new System.Drawing.Size(153, 70);
            // 
            // mCopy
            // 
            this.mCopy.Name = "mCopy";
            this.mCopy.Size = new System.Drawing.Size(152, 22);
            this.mCopy.Text = "Copy";
            this.mCopy.Click += new System.EventHandler(this.mCopy_Click);
            // 
            // mCopyAll
            // 
            this.mCopyAll.Name = "mCopyAll";
            this.mCopyAll.Size = new System.Drawing.Size(152, 22);
            this.mCopyAll.Text = "Copy All";
            this.mCopyAll.Click += new System.EventHandler(this.mCopyAll_Click);
            // 
            // StandardInjectionForm
            // 
            this.AcceptButton = this.btExport;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(790, 508);
            this.Controls.Add(this.btRefresh);
            this.Controls.Add(this.splitLabel);
            this.Controls.Add(this.mailboxesTable);
            this.Controls.Add(this.btDiagnosis);
            this.Controls.Add(this.MailboxesLabel);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btExport);
            this.Controls.Add(this.InfoLable);
            this.Controls.Add(this.HostLabel);
            this.Controls.Add(this.hostText);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StandardInjectionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export into original Mailbox";
            this.Load += new System.EventHandler(this.StandardInjectionForm_Load);
            this.ContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        /// <summary>
        /// Results of the current lookup. AddMailbox, RefreshMailboxes and ShowDiagnostics may run
        /// on different threads, so each locks on this list before reading or changing it.
        /// </summary>
        public List<StandardInjectionStruct> FoundMailboxes = new List<StandardInjectionStruct>();

        public UGController mPublisher;
        /// <summary>
        /// Accumulated over a lookup: Found becomes true if any mailbox matched, NotFound if any
        /// did not; when both are true, EnableForm puts the warning at the top. RefreshMailboxes
        /// resets both.
        /// </summary>
        public bool Found;
        public bool NotFound;
        /// <summary>
        /// Set only when a completed lookup matched at least one mailbox; from then on
        /// hostText_TextChanged re-enables Export whenever the host box is non-empty.
        /// </summary>
        public bool AllMailboxRequested;
        /// <summary>
        /// The number of source mailboxes whose details are coming through AddMailbox.
        /// </summary>
        public int RequestedMailboxes;

        // strings
        private string NotFoundText = "Not found";
        private string WarningText = "Warning: not all source and destination mailboxes could be matched. It is safe to proceed, but unmatched items will not be exported.";
        /// <summary>
        /// {0} is the source mailbox name; AppendMailboxText adds the destination name after it in
        /// blue and underlined.
        /// </summary>
        private string MailboxFoundText = "Export from source mailbox '{0}' to destination mailbox ";
        /// <summary>
        /// {0} is the source mailbox name, {1} the text from CalculateCheckedCount, e.g. '2
        /// folders, 14 items'.
        /// </summary>
        private string MailboxNotFoundText = "Source mailbox '{0}' could not to be matched to destination mailbox: {1} will not be exported.";
        private string ExchangeImpersonationLink = "http://blogs.msdn.com/b/exchangedev/archive/2009/06/15/exchange-impersonation-vs-delegate-access.aspx";
        private string LinkText = "Exchange Impersonation";
        /// <summary>
        /// The first {0} is replaced with LinkText, and that span becomes the clickable part of
        /// InfoLable.
        /// </summary>
        private string InfoText = "Ready to export selected items from offline mailboxes to live Exchange server." +
                                  "\r\n\r\nThe destination Exchange server is detected automatically using the current Active Directory domain. Current user should be a member of the same domain as target Exchange Server and should have {0} access to destination mailboxes." +
                                  "\r\n\r\nEach selected item will go to its original location in respective mailbox, e.g. Patrick's offline mail will go to Patrick's mailbox, Lisa's calendar items to Lisa's mailbox etc. When selected items cannot be matched to destination mailbox, they will not be exported.\r\n";
        private string WarningFormText = "'Host' parameter has been changed, but mailbox information hadn't been updated by pressing 'Refresh' button.\r\n\r\nDo you want to continue export?";
        /// <summary>
        /// Static because the static CalculateCheckedCount uses them; InitializeStrings on any
        /// instance overwrites them for all instances.
        /// </summary>
        private static string FolderText = "folder";
        private static string FoldersText = "folders";
        private static string ItemText = "item";
        private static string ItemsText = "items";
        private string MailboxText = "Mailbox: ";

        /// <summary>
        /// Host text used by the last lookup that reached RequestedMailboxes; btExport_Click
        /// compares it with the current host box.
        /// </summary>
        public string LastHostParametr = string.Empty;
        private ContextMenuStrip ContextMenu;
        private ToolStripMenuItem mCopy;
        private ToolStripMenuItem mCopyAll;

        /// <summary>
        /// InitializeComponent must run first, since InitializeStrings reads and overwrites the
        /// designer texts of the controls.
        /// </summary>
        public StandardInjectionForm(UGController controller, Icon icon)
        {
            InitializeComponent();
            this.Icon = icon;
            mPublisher = controller;

            InitializeStrings();
        }

        /// <summary>
        /// Replaces each text with the resource at
        /// App/Resources/DllStrings/&lt;product&gt;/StandardInjectionForm/&lt;key&gt;, passing the
        /// current text as Resource's second argument. It ends with InitInfoLable so the label is
        /// built from the localized InfoText and LinkText.
        /// </summary>
        public void InitializeStrings()
        {
            HostLabel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/HostText", HostLabel.Text);
            NotFoundText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/NotFoundText", NotFoundText);
            WarningText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/WarningText", WarningText);
            MailboxFoundText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/MailboxFoundText", MailboxFoundText);
            MailboxNotFoundText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/MailboxNotFoundText", MailboxNotFoundText);
            MailboxesLabel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/DetailsText", MailboxesLabel.Text);
            btExport.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/ExportText", btExport.Text);
            btCancel.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/CancelText", btCancel.Text);
            FolderText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/FolderText", FolderText);
            FoldersText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/FoldersText", FoldersText);
            ItemText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/ItemText", ItemText);
            ItemsText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/ItemsText", ItemsText);
            this.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/Caption", this.Text);

            ExchangeImpersonationLink = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/ExchangeImpersonationLink", ExchangeImpersonationLink);
            LinkText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/LinkText", LinkText);
            InfoText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/InfoText", InfoText);
            btRefresh.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/RefreshText", btRefresh.Text);
            WarningFormText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/WarningFormText", WarningFormText);
            btDiagnosis.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/DiagnosisText", btDiagnosis.Text);
            mCopy.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/CopyText", mCopy.Text);
            mCopyAll.Text = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/CopyAllText", mCopyAll.Text);
            MailboxText = mPublisher.Inst.Resource("App/Resources/DllStrings/" + mPublisher.Inst.CurrentProduct + "/StandardInjectionForm" + "/MailboxText", MailboxText);
            
            InitInfoLable();
        }

        /// <summary>
        /// Finds the placeholder before formatting, because after string.Format the link text
        /// starts at that same index. For example, with '{0}' at index 120 and the 22-character
        /// 'Exchange Impersonation', the link covers characters 120 to 141. Without a placeholder
        /// the text is shown plain with an empty link area; a malformed format string is logged
        /// instead of thrown.
        /// </summary>
        private void InitInfoLable()
        {
            try
            {
                int pos = InfoText.IndexOf("{0}");
                if (pos == -1)
                {
                    InfoLable.Text = InfoText;
                    InfoLable.LinkArea = new LinkArea(0, 0);
                    return;
                }

                InfoLable.Text = string.Format(InfoText, LinkText);
                InfoLable.LinkArea = new LinkArea(pos, LinkText.Length);
            }
            catch (Exception exc)
            {
                mPublisher.Inst.Log(LogType.error, "[StandardInjectionForm] InitInfoLable error: " + exc.Message + "  " + exc.StackTrace);
            }
        }

        private void StandardInjectionForm_Load(object sender, EventArgs e)
        {
            // Pads the AutoSize separator with spaces until its right edge reaches the form width.
            // Each space only adds a sliver at its 0.1 pt font.
            // Mono measures no trailing spaces, so the label is stretched to the edge at once there.
            splitLabel.AutoSize = false;
            splitLabel.Width = Size.Width - splitLabel.Location.X;
            while (splitLabel.Location.X + splitLabel.Size.Width < this.Size.Width)
            {
                splitLabel.Text += " ";
            }
        }

        /// <summary>
        /// A checked source mailbox with the engine's XML of it: the mailbox of its GUID is looked for on the host, and the
        /// form unlocks once every requested mailbox is in.
        /// </summary>
        public void AddMailbox(UGTreeNode mailbox, string xmlText)
        {
            // Only the MailboxGUID element of the XML is read; RefreshMailboxes relies on this by
            // passing a document holding just that element.
            string guid = System.Xml.Linq.XElement.Parse(xmlText).Element("MailboxGUID").Value;
            // Invoke reads the host box on the UI thread, so this method can be called from a
            // worker thread; the value read here is also what LastHostParametr records.
            string host = (string)Invoke((Func<string>)(() => hostText.Text));
            var sis = new StandardInjectionStruct { Mailbox = mailbox, ConnectParameters = mPublisher.GetOriginalMailboxParameters(host, guid) };
            try
            {
                // A match needs at least two root nodes from Connect: the second gives the
                // destination name, and the connection named by the first root's Description is
                // closed again. A failed or throwing connect leaves Found false, so the mailbox is
                // listed as unmatched.
                injector.ConnectionNodes nodes = mPublisher.EsInjector.Connect(sis.ConnectParameters);
                if (nodes != null && nodes.RootNodes.Count > 1)
                {
                    sis.Found = true;
                    sis.DestinationName = nodes.RootNodes[1].Name;
                    mPublisher.EsInjector.Disconnect(nodes.RootNodes[0].Description);
                }
            }
            catch (Exception exc)
            {
                mPublisher.Inst.Log(LogType.error, "[StandardInjectionForm] AddMailbox error: " + exc.Message);
            }
            // Adding, flag updates and the completion check happen under one lock; since each add
            // raises the count by one, only the add that brings it to RequestedMailboxes calls
            // EnableForm.
            lock (FoundMailboxes)
            {
                FoundMailboxes.Add(sis);
                Found |= sis.Found;
                NotFound |= !sis.Found;
                // Every entry but the first starts on a new line.
                Invoke((MethodInvoker)(() => AppendMailboxText(sis, FoundMailboxes.Count > 1, false)));
                // The check is for equality, so RequestedMailboxes must be set before the first
                // call.
                if (FoundMailboxes.Count == RequestedMailboxes)
                {
                    LastHostParametr = host;
                    EnableForm();
                }
            }
        }

        /// <summary>
        /// A matched mailbox gets the source-name text followed by the destination name in blue
        /// underline; an unmatched one gets a single chocolate-coloured line naming what will be
        /// skipped.
        /// </summary>
        private void AppendMailboxText(StandardInjectionStruct sis, bool newLine, bool showDiagnostic)
        {
            if (newLine)
                AppendText(Environment.NewLine, mailboxesTable.ForeColor);
            if (sis.Found)
            {
                AppendText(string.Format(MailboxFoundText, sis.Mailbox.NodeInfo.Name), mailboxesTable.ForeColor);
                AppendText(sis.DestinationName, Color.Blue, -1, true);
            }
            else
                AppendText(string.Format(MailboxNotFoundText, sis.Mailbox.NodeInfo.Name, CalculateCheckedCount(sis.Mailbox, true)), Color.Chocolate);
        }

        /// <summary>
        /// Runs its body on the UI thread whether called from a worker thread or from the UI thread
        /// itself.
        /// </summary>
        public void EnableForm(bool refresh = false)
        {
            MethodInvoker del = delegate
            {
                Cursor = Cursors.Default;
                btRefresh.Enabled = true;
                hostText.ReadOnly = false;
                btRefresh.Enabled = true;
                btDiagnosis.Enabled = true;

                // Export is unlocked only if at least one mailbox matched; otherwise, unless
                // refresh is true, the host box is overwritten with NotFoundText.
                if (Found)
                {
                    if (NotFound)
                    {
                        // The warning is inserted at position 0, above all mailbox lines, and the
                        // blank line right after it at WarningText.Length, so it forms a separate
                        // paragraph at the top.
                        AppendText(WarningText, Color.Chocolate, 0, false);
                        AppendText(Environment.NewLine + Environment.NewLine, mailboxesTable.ForeColor, WarningText.Length, false);
                    }

                    AllMailboxRequested = true;
                    btExport.Enabled = true;
                }
                else if (!refresh)
                    hostText.Text = NotFoundText;
            };

            if (this.InvokeRequired)
                this.Invoke(del);
            else
                del();
        }

        /// <summary>
        /// Builds a phrase such as '1 folder, 3 items' or '2 folders' from the checked subtree;
        /// zero counts are omitted, so nothing checked gives an empty string. mailbox reaches only
        /// the top-level calls, which then treat node as a whole mailbox.
        /// </summary>
        public static string CalculateCheckedCount(UGTreeNode node, bool mailbox = false)
        {
            string text = "";
            int folders = CalculateCheckedNodeCount(node, mailbox);
            int items = CalculateCheckedItemsCount(node, mailbox);
            if (folders > 0)
            {
                if (folders == 1)
                    text += string.Format("{0} " + FolderText, folders);
                else
                    text += string.Format("{0} " + FoldersText, folders);
            }
            if (items > 0)
            {
                if (folders > 0)
                    text += ", ";
                if (items == 1)
                    text += string.Format("{0} " + ItemText, items);
                else
                    text += string.Format("{0} " + ItemsText, items);
            }

            return text;
        }

        /// <summary>
        /// A node in state 1 counts as one folder, or as TotalNodesCount when it is the mailbox
        /// itself, and its children are not visited; a node in state 2 sums its children; any other
        /// state counts zero. Recursive calls drop the mailbox flag.
        /// </summary>
        private static int CalculateCheckedNodeCount(UGTreeNode node, bool mailbox = false)
        {
            int count = 0;

            if (node.StateImageIndex == 1)
            {
                if (mailbox)
                    count += node.TotalNodesCount;
                else
                    count += 1;
                return count;
            }
            else if (node.StateImageIndex == 2)
                foreach (UGTreeNode n in node.Nodes)
                    count += CalculateCheckedNodeCount(n);

            return count;
        }

        /// <summary>
        /// Each node in state 2, except the top node when mailbox is true, adds TotalItemsCount if
        /// StateBeforeUnknown is 1 and CheckedItemsCount otherwise. Unlike the folder count, all
        /// children are visited whatever the node's state.
        /// </summary>
        private static int CalculateCheckedItemsCount(UGTreeNode node, bool mailbox = false)
        {
            int count = 0;
            if (node.StateImageIndex == 2 && !mailbox)
            {
                if (node.StateBeforeUnknown == 1)
                    count += (int)node.TotalItemsCount;
                else
                    count += (int)node.CheckedItemsCount;
            }

            foreach (UGTreeNode n in node.Nodes)
                count += CalculateCheckedItemsCount(n);

            return count;
        }

        /// <summary>
        /// Inserts text at startPosition, or at the end when it is negative, then selects the
        /// inserted span to colour it and set or clear the underline.
        /// </summary>
        public void AppendText(string text, Color color, int startPosition = -1, bool Underline = false)
        {
            int newLineCount = 0;
            string newLine = Environment.NewLine;
            // RichTextBox stores each line break as a single character, so every
            // Environment.NewLine in text shortens the inserted span by one; e.g. 'a\r\nb' has
            // length 4 but occupies 3 characters, so the selection length becomes 3.
            int matches = Regex.Matches(text, newLine).Count;
            if (matches > 0)
                    newLineCount = matches;

            if (startPosition < 0)
                startPosition = mailboxesTable.TextLength;

            mailboxesTable.SelectionStart = startPosition;
            mailboxesTable.SelectionLength = 0;
            mailboxesTable.SelectedText = text;

            mailboxesTable.SelectionStart = startPosition;
            mailboxesTable.SelectionLength = text.Length - newLineCount;

            // The plain case resets the span to the control's base font, so only spans appended
            // with Underline true are underlined.
            if (Underline)
                mailboxesTable.SelectionFont = new Font(mailboxesTable.SelectionFont, FontStyle.Underline);
            else
                mailboxesTable.SelectionFont = mailboxesTable.Font;

            mailboxesTable.SelectionColor = color;
        }

        /// <summary>
        /// LastHostParametr changes only when a lookup completes, so a host edited without a
        /// finished Refresh triggers a Yes/No warning; any answer but Yes keeps the form open.
        /// </summary>
        private void btExport_Click(object sender, EventArgs e)
        {
            if (LastHostParametr != hostText.Text)
            {
                DialogResult result = MessageBox.Show(this, WarningFormText, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result != DialogResult.Yes)
                    return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// An empty host disables Export; a non-empty one re-enables it only after a lookup has
        /// matched something.
        /// </summary>
        private void hostText_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(hostText.Text))
            {
                btExport.Enabled = false;
            }
            else if (AllMailboxRequested)
            {
                btExport.Enabled = true;
            }
        }

        private void btRefresh_Click(object sender, EventArgs e)
        {
            // The lookup runs on a worker thread so that connection attempts do not block the UI;
            // RefreshMailboxes marshals its UI updates with Invoke.
            Thread worker = new Thread(RefreshMailboxes);
            worker.Start();
        }

        /// <summary>
        /// Looks for the mailboxes again on the host now typed.
        /// </summary>
        private void RefreshMailboxes()
        {
            // The list is copied and cleared under the lock, and Found and NotFound are reset, so
            // the AddMailbox calls below rebuild the list from zero and reach RequestedMailboxes
            // again.
            List<StandardInjectionStruct> mailboxes;
            lock (FoundMailboxes)
            {
                mailboxes = new List<StandardInjectionStruct>(FoundMailboxes);
                FoundMailboxes.Clear();
                Found = NotFound = false;
            }
            Invoke((MethodInvoker)(() => mailboxesTable.Clear()));
            // Each mailbox is re-added with an XML document holding only its GUID, which is all
            // AddMailbox reads; the host is read anew from the host box.
            foreach (StandardInjectionStruct sis in mailboxes)
                AddMailbox(sis.Mailbox, "<Item><MailboxGUID>" + sis.ConnectParameters.guid + "</MailboxGUID></Item>");
        }

        private void InfoLable_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the address in ExchangeImpersonationLink with the shell's default handler.
            System.Diagnostics.Process.Start(ExchangeImpersonationLink);
        }

        private void btDiagnosis_Click(object sender, EventArgs e)
        {
            // Diagnostics run on a worker thread; each mailbox's report is appended through Invoke
            // as soon as it is ready.
            Thread worker = new Thread(ShowDiagnostics);
            worker.Start();
        }

        /// <summary>
        /// The report of the injector's checks of each mailbox's connection, below the details.
        /// </summary>
        private void ShowDiagnostics()
        {
            List<StandardInjectionStruct> mailboxes;
            // Iterates over a copy so that a concurrent refresh clearing FoundMailboxes does not
            // disturb the loop.
            lock (FoundMailboxes)
                mailboxes = new List<StandardInjectionStruct>(FoundMailboxes);
            foreach (StandardInjectionStruct sis in mailboxes)
            {
                List<string> report;
                try
                {
                    // The injector is cast to ESWrapper for GetDiagnostics; any exception from the
                    // cast or the call becomes a one-line report holding its message.
                    report = ((injector.eswrapper.ESWrapper)mPublisher.EsInjector).GetDiagnostics(sis.ConnectParameters);
                }
                catch (Exception exc)
                {
                    report = new List<string> { exc.Message };
                }
                Invoke((MethodInvoker)(() =>
                {
                    // Each report starts after a blank line with a heading naming the source
                    // mailbox.
                    AppendText(Environment.NewLine + Environment.NewLine + MailboxText + sis.Mailbox.NodeInfo.Name + Environment.NewLine, mailboxesTable.ForeColor);
                    AppendDiagnostic(report);
                }));
            }
        }

        private void AppendDiagnostic(List<string> diagnosisStr)
        {
            for (int i = 0; i < diagnosisStr.Count; i++)
            {
                // Each line goes through Program.ParseString and loses every ampersand before it
                // is appended; line breaks go between lines only, not after the last.
                string str = Program.ParseString(diagnosisStr[i], mPublisher.Inst).Replace("&", "");
                AppendText(str, mailboxesTable.ForeColor);
                if (i < diagnosisStr.Count-1)
                    AppendText(Environment.NewLine, mailboxesTable.ForeColor);
            }
        }

        private void mailboxesTable_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Copy appears only when text is selected; Copy All is always shown.
                    if (string.IsNullOrEmpty(mailboxesTable.SelectedText))
                        mCopy.Visible = false;
                    else
                        mCopy.Visible = true;

                    ContextMenu.Show(mailboxesTable, e.Location);
                }
            }
            catch (Exception exc)
            {
                mPublisher.Inst.Log(LogType.error, "[StandardInjectionForm] mailboxesTable_MouseUp error: " + exc.Message + "  " + exc.StackTrace);
            }
        }

        private void mCopy_Click(object sender, EventArgs e)
        {
            try
            {
                Clipboard.SetText(mailboxesTable.SelectedText);
            }
            catch (Exception exc)
            {
                mPublisher.Inst.Log(LogType.error, "[StandardInjectionForm] mCopy_Click error: " + exc.Message + "  " + exc.StackTrace);
            }
        }

        private void mCopyAll_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard.SetText throws on an empty string, as happens when the details box is
                // empty; such errors are logged rather than shown.
                Clipboard.SetText(mailboxesTable.Text);
            }
            catch (Exception exc)
            {
                mPublisher.Inst.Log(LogType.error, "[StandardInjectionForm] mCopyAll_Click error: " + exc.Message + "  " + exc.StackTrace);
            }
        }
        
    }
}
