using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace belrara
{
	/// <summary>
	/// What a licence-manager run is for, handed to the panels of LicenseManager.dll.
	/// </summary>
	[Flags]
	public enum LaunchLmParams
	{
		NoMode = 1,				// the user chooses on the Mode page
		Activate = 2,
		Deactivate = 4,
		ExpiredChild = 8,
		ExpiredKey = 16,
		RmcActivation = 32		// activation through the account of the Authentication page
	}

	public enum WizardStatus
	{
		Ready,
		Running,
		Executing,
		Success
	}

	public enum WizardFuctionality
	{
		Recover,
		License
	}

	/// <summary>
	/// A wizard of pages shown one at a time in a container panel, under a header browser (the page
	/// title) and over a messages browser (the page's notices) and a footer of buttons. The panels
	/// that own the pages drive it: they handle Next, show pages and finish it.
	/// </summary>
	public class Wizard
	{
		/// <summary>
		/// A page: its panel, title and notices; the intro is the first notice.
		/// </summary>
		public class Page
		{
			public Panel Panel { get; set; }
			public Control DefaultControl { get; set; }
			public bool Enabled { get; set; }
			public int Number { get; set; }
			public string Title { get; set; }
			public string TitlePath { get; set; }
			public string IntroPath { get; set; }
			public List<NotificationMessage> MessagesList { get; } = new List<NotificationMessage>();

			public void AddMessage(NotificationMessage.MessageTypes type, string message, string xmlPath)
			{
				MessagesList.Add(new NotificationMessage(type, message, xmlPath));
			}
		}

		#region Fields

		private const string HtmlMask = "<html><body style=\"font-family:Tahoma;font-size:9pt;margin:6px\">{0}</body></html>";
		private readonly Panel _container;
		private readonly WebBrowser _header;
		private readonly WebBrowser _messages;
		private readonly Panel _footer;
		private readonly WizardFuctionality _functionality;
		private readonly Stack<Page> _history = new Stack<Page>();

		public List<Page> Pages { get; } = new List<Page>();
		public Page Currentpage { get; private set; }
		public Button BCancel { get; private set; }
		public Button BPrevious { get; private set; }
		public Button BNext { get; private set; }
		public WizardStatus Status { get; set; }
		public WizardResult Result { get; private set; }

		/// <summary>
		/// True when closing the window while the wizard executes must wait for it.
		/// </summary>
		public bool NeedCancelEvent { get; set; }

		#endregion

		public Wizard(Panel container, WebBrowser header, WebBrowser messages, Panel footer, Button bCancel, Button bPrevious,
			Button bNext, WizardFuctionality functionality, bool needCancelEvent)
		{
			_container = container;
			_header = header;
			_messages = messages;
			_footer = footer;
			BCancel = bCancel;
			BPrevious = bPrevious;
			BNext = bNext;
			_functionality = functionality;
			NeedCancelEvent = needCancelEvent;
		}

		#region Building

		/// <summary>
		/// Puts the header, the messages and the footer into the container and starts a new result.
		/// </summary>
		public void InitBeforePanels()
		{
			_container.Controls.Clear();
			_header.Dock = DockStyle.Top;
			_messages.Dock = DockStyle.Bottom;
			_footer.Dock = DockStyle.Bottom;
			_container.Controls.AddRange(new Control[] { _header, _messages, _footer });
			Pages.Clear();
			_history.Clear();
			Result = new WizardResult { WizardFunctionality = _functionality };
			Status = WizardStatus.Ready;
		}

		/// <summary>
		/// Wires Previous after the panels have wired their own buttons.
		/// </summary>
		public void InitAfterPanels()
		{
			BPrevious.Click += (sender, e) => Previous();
		}

		public Page AddPage(Panel panel, Control defaultControl, bool enabled, string title, string intro, string titlePath, string introPath)
		{
			var page = new Page
			{
				Panel = panel,
				DefaultControl = defaultControl,
				Enabled = enabled,
				Number = Pages.Count,
				Title = title,
				TitlePath = titlePath,
				IntroPath = introPath
			};
			page.AddMessage(NotificationMessage.MessageTypes.Intro, intro, "");
			panel.Visible = false;
			panel.Dock = DockStyle.Fill;
			_container.Controls.Add(panel);
			panel.BringToFront();
			Pages.Add(page);
			return page;
		}

		public Page GetPage(Panel panel)
		{
			return Pages.Find(page => page.Panel == panel);
		}

		#endregion

		#region Running

		/// <summary>
		/// Shows the first enabled page.
		/// </summary>
		public void Run()
		{
			Status = WizardStatus.Running;
			ShowPage(Pages.Find(page => page.Enabled));
		}

		/// <summary>
		/// Shows the next enabled page; the current one is kept for Previous.
		/// </summary>
		public void Next()
		{
			Page next = Pages.Find(page => page.Enabled && page.Number > Currentpage.Number);
			if (next == null)
				return;
			_history.Push(Currentpage);
			ShowPage(next);
		}

		public void Previous()
		{
			if (_history.Count > 0 && Status == WizardStatus.Running)
				ShowPage(_history.Pop());
		}

		public void ShowPage(Page page)
		{
			if (Currentpage != null)
				Currentpage.Panel.Visible = false;
			Currentpage = page;
			page.Enabled = true;
			page.Panel.Visible = true;
			BPrevious.Enabled = _history.Count > 0;
			Draw();
			if (page.DefaultControl != null)
				page.DefaultControl.Focus();
		}

		/// <summary>
		/// Ends the wizard with success: the caller reads Result when Cancel (now the closing button)
		/// is pressed.
		/// </summary>
		public void Finish(bool activation)
		{
			Status = WizardStatus.Success;
			Result.Ended = true;
			Result.WizardStatus = WizardStatus.Success;
			Result.Activation = activation;
			BNext.Enabled = false;
			BPrevious.Enabled = false;
		}

		#endregion

		#region Drawing

		public void Draw()
		{
			if (Currentpage == null)
				return;
			Currentpage.Panel.BringToFront();
			DrawHeader();
			DrawMessages();
		}

		public void DrawHeader()
		{
			_header.DocumentText = string.Format(HtmlMask, "<b>" + Currentpage.Title + "</b>");
		}

		public void DrawMessages()
		{
			var html = new StringBuilder();
			foreach (NotificationMessage message in Currentpage.MessagesList)
				html.AppendFormat("<p>{0}</p>", message.Message);
			_messages.DocumentText = string.Format(HtmlMask, html);
		}

		#endregion
	}
}
