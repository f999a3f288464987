/*
 * Builds a modal wizard that collects a new mailbox's settings. The form stacks WizardPage
 * controls in one panel and shows only the current one. Each page builds its own labelled text
 * boxes and raises Changed as they are edited, which makes the form recompute which of Back, Next
 * and Create are enabled. Create asks every page, in the order they were added, to copy its fields
 * into the MailboxCreator held in Data. Pages must all be added before RefreshView is first
 * called, since that call sets the current page that RefreshButtons reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;

namespace LordaRio.Exchange
{
    /// <summary>
    /// The new mailbox wizard: its pages one after another, Next once a page is complete, Create on the last one, which
    /// puts every page's fields into Data.
    /// </summary>
    public class WizardForm : Form
    {
        #region Fields

        private readonly List<WizardPage> _pages = new List<WizardPage>();
        private readonly Label _lTitle = new Label();
        private readonly Panel _pPages = new Panel();
        private readonly Button _bBack = new Button();
        private readonly Button _bNext = new Button();
        private readonly Button _bCreate = new Button();
        private readonly Button _bCancel = new Button();
        /// <summary>
        /// The 1-based number of the shown page. It is 0 until RefreshView first runs.
        /// </summary>
        private int _page;

        #endregion

        /// <summary>
        /// Data must be a MailboxCreator, because Create casts it to that type for every page's
        /// Save. The button captions are passed in, and the layout is in fixed pixels inside a
        /// 400×312 client area, with the four buttons in one row at y=278.
        /// </summary>
        public WizardForm(string title, object data, string back, string next, string create, string cancel)
        {
            Data = data;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 312);
            _lTitle.Font = new Font(Font, FontStyle.Bold);
            _lTitle.SetBounds(12, 12, 376, 20);
            _pPages.SetBounds(20, 40, 360, 228);
            _bBack.Text = back;
            _bBack.SetBounds(70, 278, 75, 23);
            // Back and Next only move the number by one. RefreshButtons disables them at the ends,
            // so through them the number stays within 1..Count.
            _bBack.Click += (sender, e) => RefreshView(_page - 1);
            _bNext.Text = next;
            _bNext.SetBounds(151, 278, 75, 23);
            _bNext.Click += (sender, e) => RefreshView(_page + 1);
            _bCreate.Text = create;
            _bCreate.SetBounds(232, 278, 75, 23);
            // Create saves every page, not only the visible one, then closes the dialog with OK.
            // Cancel closes through its own DialogResult and saves nothing.
            _bCreate.Click += (sender, e) =>
            {
                _pages.ForEach(p => p.Save((MailboxCreator)Data));
                DialogResult = DialogResult.OK;
            };
            _bCancel.Text = cancel;
            _bCancel.DialogResult = DialogResult.Cancel;
            _bCancel.SetBounds(313, 278, 75, 23);
            Controls.AddRange(new Control[] { _lTitle, _pPages, _bBack, _bNext, _bCreate, _bCancel });
            CancelButton = _bCancel;
        }

        public object Data { get; private set; }

        public void AddPage(WizardPage page)
        {
            // A page starts hidden and filling the panel. Hooking its Changed event makes typing
            // on it re-evaluate the buttons.
            page.Dock = DockStyle.Fill;
            page.Visible = false;
            page.Changed += (sender, e) => RefreshButtons();
            _pages.Add(page);
            _pPages.Controls.Add(page);
        }

        /// <summary>
        /// Shows the page of the number (from 1) under its title.
        /// </summary>
        public void RefreshView(int page)
        {
            _page = page;
            // Exactly one page is visible: for page 2 only index 1 is shown. A number outside
            // 1..Count throws at the title lookup.
            for (int i = 0; i < _pages.Count; i++)
            {
                _pages[i].Visible = i == page - 1;
            }
            _lTitle.Text = _pages[page - 1].Title;
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            // Next needs only the current page to be complete. Create also needs the last page to
            // be shown and every page to be complete, because earlier pages can be edited again
            // after Back. Example: on page 3 of 3 with page 1's password cleared, Create stays
            // disabled.
            bool complete = _pages[_page - 1].IsComplete;
            _bBack.Enabled = _page > 1;
            _bNext.Enabled = complete && _page < _pages.Count;
            _bCreate.Enabled = complete && _page == _pages.Count && _pages.All(p => p.IsComplete);
            // Enter presses Next while it is enabled and otherwise targets Create.
            AcceptButton = _bNext.Enabled ? _bNext : _bCreate;
        }
    }

    /// <summary>
    /// A page of the wizard: its fields, each a label over a box; complete once its required fields are filled.
    /// </summary>
    public abstract class WizardPage : UserControl
    {
        /// <summary>
        /// The y position of the next field. Each field takes 46 pixels: a 16 pixel label, a 2
        /// pixel gap, a 20 pixel box and 8 pixels of spacing. So the fourth field starts at 138 and
        /// the fifth would start at 184.
        /// </summary>
        private int _top;

        public event EventHandler Changed;

        public abstract string Title { get; }

        /// <summary>
        /// A page without required fields keeps this default of true, so it never blocks Next or
        /// Create.
        /// </summary>
        public virtual bool IsComplete
        {
            get { return true; }
        }

        /// <summary>
        /// Puts the page's fields into the new mailbox.
        /// </summary>
        public abstract void Save(MailboxCreator data);

        /// <summary>
        /// Adds a label and a text box under the previous field and returns the box for the page to
        /// read later. A null text becomes empty. The TextChanged handler is attached after the
        /// initial text is set, so building a page raises no Changed.
        /// </summary>
        protected TextBox AddField(string label, string text, bool password = false)
        {
            var title = new Label { Text = label };
            title.SetBounds(0, _top, 360, 16);
            var box = new TextBox { Text = text ?? string.Empty, UseSystemPasswordChar = password };
            box.SetBounds(0, _top + 18, 360, 20);
            box.TextChanged += (sender, e) => OnChanged();
            Controls.Add(title);
            Controls.Add(box);
            _top += 46;
            return box;
        }

        protected void OnChanged()
        {
            // With no subscribers nothing happens; otherwise the page itself is the sender.
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        protected static string Resource(string name)
        {
            // Page strings come from resources under one prefix: "ServerSettings/Title" is read as
            // App/Strings/CreatingMailbox/ServerSettings/Title.
            return ProductManager.ReadResource("App/Strings/CreatingMailbox/" + name);
        }
    }

    /// <summary>
    /// The Exchange server and the administrator's account that creates the mailbox.
    /// </summary>
    public class ServerSettingsPage : WizardPage
    {
        private readonly TextBox _server;
        private readonly TextBox _user;
        private readonly TextBox _password;

        public ServerSettingsPage(string domain, string user, string password)
        {
            // The three fields are prefilled with the given values, and the password box masks its
            // text.
            _server = AddField(Resource("ServerSettings/Server"), domain);
            _user = AddField(Resource("ServerSettings/UserName"), user);
            _password = AddField(Resource("ServerSettings/Password"), password, true);
        }

        /// <summary>
        /// The page with the server and account of the program's Exchange connection, when it has one.
        /// </summary>
        public ServerSettingsPage(UGController controller)
            : this(controller.GetExchangeHost(), controller.GetOriginalMailboxParameters(controller.GetExchangeHost(), null).username,
                   controller.GetOriginalMailboxParameters(controller.GetExchangeHost(), null).password)
        {
        }

        public override string Title
        {
            get { return Resource("ServerSettings/Title"); }
        }

        public override bool IsComplete
        {
            // All three fields must be non-empty; the page does not check their content.
            get { return _server.Text.Length > 0 && _user.Text.Length > 0 && _password.Text.Length > 0; }
        }

        public override void Save(MailboxCreator data)
        {
            data.Server = _server.Text;
            data.ServerUserName = _user.Text;
            data.ServerPassword = _password.Text;
        }
    }

    /// <summary>
    /// The mailbox's user: display name, logon name and password (typed twice; a mismatch is told on the page).
    /// </summary>
    public class UserInformationPage : WizardPage
    {
        private readonly TextBox _name;
        private readonly TextBox _logonName;
        private readonly TextBox _password;
        private readonly TextBox _confirm;
        /// <summary>
        /// The message label sits at y=186, just below the fourth field (4 × 46 = 184).
        /// </summary>
        private readonly Label _lMessage = new Label();

        public UserInformationPage()
        {
            _name = AddField(Resource("UserInformation/Name"), null);
            _logonName = AddField(Resource("UserInformation/UserLogonName"), null);
            _password = AddField(Resource("UserInformation/Password"), null, true);
            _confirm = AddField(Resource("UserInformation/ConfirmPassword"), null, true);
            _lMessage.ForeColor = Color.Red;
            _lMessage.SetBounds(0, 186, 360, 16);
            Controls.Add(_lMessage);
            // The page handles its own Changed before the wizard does, because this handler is
            // attached in the constructor and AddPage attaches its handler later. The warning
            // appears only when both boxes have text and they differ. So typing the first
            // characters of the confirmation already shows it, until the two match.
            Changed += (sender, e) => _lMessage.Text = _password.Text.Length > 0 && _confirm.Text.Length > 0 && _password.Text != _confirm.Text
                ? Resource("UserInformation/PasswordsDiffer") : string.Empty;
        }

        public override string Title
        {
            get { return Resource("UserInformation/Title"); }
        }

        public override bool IsComplete
        {
            // Completeness also needs the two passwords to be equal. A filled password with an
            // empty confirmation is incomplete even though no warning is shown.
            get { return _name.Text.Length > 0 && _logonName.Text.Length > 0 && _password.Text.Length > 0 && _password.Text == _confirm.Text; }
        }

        public override void Save(MailboxCreator data)
        {
            // The confirmation is not saved; it only gates IsComplete.
            data.Name = _name.Text;
            data.UserLogonName = _logonName.Text;
            data.Password = _password.Text;
        }
    }

    /// <summary>
    /// The mailbox's alias and database, which the server chooses when they are left empty.
    /// </summary>
    public class MailboxSettingsPage : WizardPage
    {
        private readonly TextBox _alias;
        private readonly TextBox _database;

        /// <summary>
        /// IsComplete is not overridden here, so this page is always complete and both fields may
        /// stay empty.
        /// </summary>
        public MailboxSettingsPage()
        {
            _alias = AddField(Resource("MailboxSettings/Alias"), null);
            _database = AddField(Resource("MailboxSettings/Database"), null);
        }

        public override string Title
        {
            get { return Resource("MailboxSettings/Title"); }
        }

        public override void Save(MailboxCreator data)
        {
            // Empty boxes are saved as empty strings, not null.
            data.Alias = _alias.Text;
            data.Database = _database.Text;
        }
    }
}
