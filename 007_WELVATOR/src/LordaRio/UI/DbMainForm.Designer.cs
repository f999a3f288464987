using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls.ServiceButtons;

namespace LordaRio.UI
{
    partial class DbMainForm
    {
        private System.ComponentModel.IContainer components = null;

        private MenuStrip menuStrip;
        private ToolStripMenuItem mFile;
        private ToolStripMenuItem mOpen;
        private ToolStripMenuItem mCloseFile;
        private ToolStripSeparator mFileSeparator1;
        private ToolStripMenuItem mReopenDatabaseLogs;
        private ToolStripMenuItem mRemoveLogAndTempDatabase;
        private ToolStripSeparator mFileSeparator2;
        private ToolStripMenuItem menuRecent;
        private ToolStripSeparator mFileSeparator3;
        private ToolStripMenuItem mExit;
        private ToolStripMenuItem mAllowConnections;
        private ToolStripMenuItem mNewConnection;
        private ToolStripMenuItem mAttachToEs;
        private ToolStripMenuItem mAttachToO365;
        private ToolStripMenuItem mCreateMailbox;
        private ToolStripSeparator sepAttachToSql;
        private ToolStripMenuItem mAttachToSqlServer;
        private ToolStripSeparator sepRecentConnections;
        private ToolStripMenuItem mRecentConnections;
        private ToolStripMenuItem mRecentEs;
        private ToolStripMenuItem mRecentSql;
        private ToolStripSeparator mRecentConnectionsSeparator;
        private ToolStripMenuItemEx mRecentConnectionsClear;
        private ToolStripMenuItem mOptions;
        private ToolStripMenuItem mPstEncoding;
        private ToolStripMenuItem PSTAnsi;
        private ToolStripMenuItem PSTUnicode;
        private ToolStripSeparator mOptionsSeparator1;
        private ToolStripMenuItem mShowProgressDialog;
        private ToolStripMenuItem mShowNotificationPanel;
        private ToolStripSeparator mOptionsSeparator2;
        private ToolStripMenuItem mShowMailboxMismatchWarning;
        private ToolStripMenuItem mShowRemoveFolderWarning;
        private ToolStripMenuItem mHelp;
        private ToolStripMenuItem mHelpContents;
        private ToolStripMenuItem mSupport;
        private ToolStripMenuItem mWebSite;
        private ToolStripSeparator mHelpSeparator1;
        private ToolStripMenuItem mOpenLogFolder;
        private ToolStripMenuItem mHelpLM;
        private ToolStripSeparator mHelpSeparator2;
        private ToolStripMenuItem mAbout;
        private Panel pToolbar;
        private ServiceButtons serviceButtons1;
        private Panel demoBanner;
        private Label lDemoBanner;
        private LinkLabel lnkDemoOrder;
        private Button bCloseDemoBanner;
        private SplitContainer splitMessages;
        private TabControl tabWorkspaces;
        private UserControls.NotificationPanel notificationPanel;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lStatus;
        private ToolStripStatusLabel lCheckedCount;
        private ToolStripProgressBar pbStatus;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            menuStrip = new MenuStrip();
            mFile = new ToolStripMenuItem();
            mOpen = new ToolStripMenuItem();
            mCloseFile = new ToolStripMenuItem();
            mFileSeparator1 = new ToolStripSeparator();
            mReopenDatabaseLogs = new ToolStripMenuItem();
            mRemoveLogAndTempDatabase = new ToolStripMenuItem();
            mFileSeparator2 = new ToolStripSeparator();
            menuRecent = new ToolStripMenuItem();
            mFileSeparator3 = new ToolStripSeparator();
            mExit = new ToolStripMenuItem();
            mAllowConnections = new ToolStripMenuItem();
            mNewConnection = new ToolStripMenuItem();
            mAttachToEs = new ToolStripMenuItem();
            mAttachToO365 = new ToolStripMenuItem();
            mCreateMailbox = new ToolStripMenuItem();
            sepAttachToSql = new ToolStripSeparator();
            mAttachToSqlServer = new ToolStripMenuItem();
            sepRecentConnections = new ToolStripSeparator();
            mRecentConnections = new ToolStripMenuItem();
            mRecentEs = new ToolStripMenuItem();
            mRecentSql = new ToolStripMenuItem();
            mRecentConnectionsSeparator = new ToolStripSeparator();
            mRecentConnectionsClear = new ToolStripMenuItemEx();
            mOptions = new ToolStripMenuItem();
            mPstEncoding = new ToolStripMenuItem();
            PSTAnsi = new ToolStripMenuItem();
            PSTUnicode = new ToolStripMenuItem();
            mOptionsSeparator1 = new ToolStripSeparator();
            mShowProgressDialog = new ToolStripMenuItem();
            mShowNotificationPanel = new ToolStripMenuItem();
            mOptionsSeparator2 = new ToolStripSeparator();
            mShowMailboxMismatchWarning = new ToolStripMenuItem();
            mShowRemoveFolderWarning = new ToolStripMenuItem();
            mHelp = new ToolStripMenuItem();
            mHelpContents = new ToolStripMenuItem();
            mSupport = new ToolStripMenuItem();
            mWebSite = new ToolStripMenuItem();
            mHelpSeparator1 = new ToolStripSeparator();
            mOpenLogFolder = new ToolStripMenuItem();
            mHelpLM = new ToolStripMenuItem();
            mHelpSeparator2 = new ToolStripSeparator();
            mAbout = new ToolStripMenuItem();
            pToolbar = new Panel();
            serviceButtons1 = new ServiceButtons();
            demoBanner = new Panel();
            lDemoBanner = new Label();
            lnkDemoOrder = new LinkLabel();
            bCloseDemoBanner = new Button();
            splitMessages = new SplitContainer();
            tabWorkspaces = new TabControl();
            notificationPanel = new UserControls.NotificationPanel();
            statusStrip = new StatusStrip();
            lStatus = new ToolStripStatusLabel();
            lCheckedCount = new ToolStripStatusLabel();
            pbStatus = new ToolStripProgressBar();
            menuStrip.SuspendLayout();
            pToolbar.SuspendLayout();
            demoBanner.SuspendLayout();
            splitMessages.Panel1.SuspendLayout();
            splitMessages.Panel2.SuspendLayout();
            splitMessages.SuspendLayout();
            statusStrip.SuspendLayout();
            SuspendLayout();
            //
            // menuStrip
            //
            menuStrip.Items.AddRange(new ToolStripItem[] { mFile, mAllowConnections, mOptions, mHelp });
            menuStrip.Name = "menuStrip";
            menuStrip.TabIndex = 0;
            //
            // mFile
            //
            mFile.DropDownItems.AddRange(new ToolStripItem[]
            {
                mOpen, mCloseFile, mFileSeparator1, mReopenDatabaseLogs, mRemoveLogAndTempDatabase, mFileSeparator2,
                menuRecent, mFileSeparator3, mExit
            });
            mFile.Name = "mFile";
            mOpen.Name = "mOpen";
            mOpen.ShortcutKeys = Keys.Control | Keys.O;
            mCloseFile.Name = "mCloseFile";
            mCloseFile.Enabled = false;
            mReopenDatabaseLogs.Name = "mReopenDatabaseLogs";
            mReopenDatabaseLogs.Available = false;
            mRemoveLogAndTempDatabase.Name = "mRemoveLogAndTempDatabase";
            menuRecent.Name = "menuRecent";
            mExit.Name = "mExit";
            //
            // mAllowConnections
            //
            mAllowConnections.DropDownItems.AddRange(new ToolStripItem[] { mNewConnection, sepRecentConnections, mRecentConnections });
            mAllowConnections.Name = "mAllowConnections";
            mNewConnection.DropDownItems.AddRange(new ToolStripItem[] { mAttachToEs, mAttachToO365, mCreateMailbox, sepAttachToSql, mAttachToSqlServer });
            mNewConnection.Name = "mNewConnection";
            mAttachToEs.Name = "mAttachToEs";
            mAttachToO365.Name = "mAttachToO365";
            mCreateMailbox.Name = "mCreateMailbox";
            mAttachToSqlServer.Name = "mAttachToSqlServer";
            mRecentConnections.DropDownItems.AddRange(new ToolStripItem[] { mRecentEs, mRecentSql, mRecentConnectionsSeparator, mRecentConnectionsClear });
            mRecentConnections.Name = "mRecentConnections";
            mRecentEs.Name = "mRecentEs";
            mRecentSql.Name = "mRecentSql";
            mRecentConnectionsClear.Name = "mRecentConnectionsClear";
            //
            // mOptions
            //
            mOptions.DropDownItems.AddRange(new ToolStripItem[]
            {
                mPstEncoding, mOptionsSeparator1, mShowProgressDialog, mShowNotificationPanel, mOptionsSeparator2,
                mShowMailboxMismatchWarning, mShowRemoveFolderWarning
            });
            mOptions.Name = "mOptions";
            mPstEncoding.DropDownItems.AddRange(new ToolStripItem[] { PSTAnsi, PSTUnicode });
            mPstEncoding.Name = "mPstEncoding";
            PSTAnsi.Name = "PSTAnsi";
            PSTUnicode.Name = "PSTUnicode";
            PSTUnicode.Checked = true;
            mShowProgressDialog.Name = "mShowProgressDialog";
            mShowProgressDialog.CheckOnClick = true;
            mShowNotificationPanel.Name = "mShowNotificationPanel";
            mShowNotificationPanel.CheckOnClick = true;
            mShowMailboxMismatchWarning.Name = "mShowMailboxMismatchWarning";
            mShowMailboxMismatchWarning.CheckOnClick = true;
            mShowRemoveFolderWarning.Name = "mShowRemoveFolderWarning";
            mShowRemoveFolderWarning.CheckOnClick = true;
            //
            // mHelp
            //
            mHelp.DropDownItems.AddRange(new ToolStripItem[]
            {
                mHelpContents, mSupport, mWebSite, mHelpSeparator1, mOpenLogFolder, mHelpLM, mHelpSeparator2, mAbout
            });
            mHelp.Name = "mHelp";
            mHelpContents.Name = "mHelpContents";
            mHelpContents.ShortcutKeys = Keys.F1;
            mSupport.Name = "mSupport";
            mWebSite.Name = "mWebSite";
            mOpenLogFolder.Name = "mOpenLogFolder";
            mHelpLM.Name = "mHelpLM";
            mAbout.Name = "mAbout";
            //
            // pToolbar
            //
            pToolbar.Controls.Add(serviceButtons1);
            pToolbar.Dock = DockStyle.Top;
            pToolbar.Height = 34;
            pToolbar.Name = "pToolbar";
            serviceButtons1.Dock = DockStyle.Left;
            serviceButtons1.Width = 200;
            serviceButtons1.Name = "serviceButtons1";
            //
            // demoBanner
            //
            demoBanner.BackColor = SystemColors.Info;
            demoBanner.Controls.Add(lnkDemoOrder);
            demoBanner.Controls.Add(lDemoBanner);
            demoBanner.Controls.Add(bCloseDemoBanner);
            demoBanner.Dock = DockStyle.Top;
            demoBanner.Height = 26;
            demoBanner.Name = "demoBanner";
            demoBanner.Visible = false;
            lDemoBanner.AutoSize = true;
            lDemoBanner.Location = new Point(6, 6);
            lDemoBanner.Name = "lDemoBanner";
            lnkDemoOrder.AutoSize = true;
            lnkDemoOrder.Name = "lnkDemoOrder";
            bCloseDemoBanner.Dock = DockStyle.Right;
            bCloseDemoBanner.FlatStyle = FlatStyle.Flat;
            bCloseDemoBanner.Name = "bCloseDemoBanner";
            bCloseDemoBanner.Text = "x";
            bCloseDemoBanner.Width = 26;
            //
            // splitMessages: the workspaces above the notification panel
            //
            splitMessages.Dock = DockStyle.Fill;
            splitMessages.Name = "splitMessages";
            splitMessages.Orientation = Orientation.Horizontal;
            splitMessages.Panel1.Controls.Add(tabWorkspaces);
            splitMessages.Panel2.Controls.Add(notificationPanel);
            splitMessages.Size = new Size(900, 560);
            splitMessages.SplitterDistance = 450;
            tabWorkspaces.Dock = DockStyle.Fill;
            tabWorkspaces.Name = "tabWorkspaces";
            notificationPanel.Name = "notificationPanel";
            //
            // statusStrip
            //
            statusStrip.Items.AddRange(new ToolStripItem[] { lStatus, lCheckedCount, pbStatus });
            statusStrip.Name = "statusStrip";
            lStatus.Name = "lStatus";
            lStatus.Spring = true;
            lStatus.TextAlign = ContentAlignment.MiddleLeft;
            lCheckedCount.Name = "lCheckedCount";
            pbStatus.Name = "pbStatus";
            pbStatus.Visible = false;
            //
            // DbMainForm
            //
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(900, 640);
            Controls.Add(splitMessages);
            Controls.Add(demoBanner);
            Controls.Add(pToolbar);
            Controls.Add(statusStrip);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Name = "DbMainForm";
            StartPosition = FormStartPosition.CenterScreen;
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            pToolbar.ResumeLayout(false);
            demoBanner.ResumeLayout(false);
            demoBanner.PerformLayout();
            splitMessages.Panel1.ResumeLayout(false);
            splitMessages.Panel2.ResumeLayout(false);
            splitMessages.ResumeLayout(false);
            statusStrip.ResumeLayout(false);
            statusStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
