/*
 * Builds the licence wizard's panels in code, then handles the wizard's Next button by deciding,
 * page by page, whether to advance, stay and show a reason, or finish. The constructor creates
 * every control, and both InitializeStrings and Init rely on those controls. Init stores the
 * wizard and the key worker and subscribes Next, so no click reaches the page handlers before Init
 * runs. The activate-or-deactivate choice is kept in _deactivate. Init and the Mode page set it,
 * and CommitKey and Save read it. CheckCode reads the key from the Key page again, so the server
 * route and the code route both reach Save with the same key.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using belrara;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.LicenseManager
{
	/// <summary>
	/// The pages of the licence manager (Mode, Authentication, Key, Code, Confirmation), its footer and
	/// its browsers. WizardMainForm takes the controls by reflection and puts them into its wizard; Init
	/// then lets these pages drive the wizard with the key worker: Next checks the page and goes on,
	/// a refusal stays on the page with its reason in the footer.
	/// </summary>
	public class PanelsOrlm
	{
		#region Fields

		/// <summary>
		/// Assigned only in Init, which is also where Next gets subscribed, so bNext_Click never
		/// sees this field as null.
		/// </summary>
		private Wizard _wizard;
		private IKey _keyWorker;
		/// <summary>
		/// True means this run removes the licence. It picks the direction passed to
		/// CommitActivation, whether a failed commit offers the Code page, what Save stores and
		/// which confirmation text is shown.
		/// </summary>
		private bool _deactivate;

		/// <summary>
		/// These English defaults stay in use until InitializeStrings replaces them with resource
		/// texts.
		/// </summary>
		private string _emptyKeyError = "Enter the license key.";
		private string _invalidCodeError = "The activation code is invalid.";
		private string _authenticationError = "The activation server refused the account.";
		private string _activatedText = "The product has been activated.";
		private string _deactivatedText = "The license has been deactivated.";
		/// <summary>
		/// Save puts this text on the Cancel button once the wizard has finished.
		/// </summary>
		private string _finishText = "&Finish";

		private Panel pFooter;
		private Button pFooter_bHelp;
		private Button pFooter_bPrevious;
		private Button pFooter_bNext;
		private Button pFooter_bCancel;
		private Label pFooter_lError;
		private WebBrowser WHeader;
		private WebBrowser WMessages;

		private Panel pMode;
		private RadioButton pMode_rbActivate;
		private RadioButton pMode_rbDeactivate;

		private Panel pAuthentication;
		private Label pAuthentication_lLogin;
		private TextBox pAuthentication_tbLogin;
		private Label pAuthentication_lPassword;
		private TextBox pAuthentication_tbPassword;

		private Panel pKey;
		private Label pKey_lKey;
		private TextBox pKey_tbKey;
		private Label pKey_lName;
		private TextBox pKey_tbName;
		private Label pKey_lCompany;
		private TextBox pKey_tbCompany;

		private Panel pCode;
		private Label pCode_lHid;
		private TextBox pCode_tbHid;
		private Label pCode_lCode;
		private TextBox pCode_tbCode;

		private Panel pConfirmation;
		private Label pConfirmation_lResult;

		#endregion

		/// <summary>
		/// Every control must exist before InitializeStrings or Init touches it.
		/// </summary>
		public PanelsOrlm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Overwrites captions and the refusal and confirmation messages with product resource
		/// strings. Text already typed into the boxes is kept, and a refusal already on screen
		/// keeps its old wording.
		/// </summary>
		public void InitializeStrings()
		{
			pFooter_bHelp.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Help");
			pFooter_bPrevious.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Previous");
			pFooter_bNext.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Next");
			pFooter_bCancel.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Cancel");
			_finishText = ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Finish");

			pMode_rbActivate.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Mode/Activate");
			pMode_rbDeactivate.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Mode/Deactivate");
			pAuthentication_lLogin.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/RMCAuthentication/Login");
			pAuthentication_lPassword.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/RMCAuthentication/Password");
			_authenticationError = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/RMCAuthentication/AuthenticationError");
			pKey_lKey.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Key/Key");
			pKey_lName.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Key/Name");
			pKey_lCompany.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Key/Company");
			_emptyKeyError = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Key/EmptyKeyError");
			pCode_lHid.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Code/HardwareId");
			pCode_lCode.Text = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Code/ActivationCode");
			_invalidCodeError = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Code/InvalidCodeError");
			_activatedText = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Confirmation/Activated");
			_deactivatedText = ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Confirmation/Deactivated");
		}

		/// <summary>
		/// Takes over Next of the wizard. A deactivation run fills the Key page with the stored key.
		/// </summary>
		public void Init(Wizard wizard, IKey keyWorker, LaunchLmParams par)
		{
			_wizard = wizard;
			_keyWorker = keyWorker;
			// The flag is tested bitwise, so par may carry other flags together with Deactivate.
			_deactivate = (par & LaunchLmParams.Deactivate) != 0;
			if (_deactivate)
				pKey_tbKey.Text = ProductManager.ReadResourceDefault("User/Activation/Key", "");
			// Each call adds another handler, so a second Init would run each page's check twice
			// per click.
			pFooter_bNext.Click += bNext_Click;
			// Clears a refusal so it does not follow the user back to the earlier page.
			pFooter_bPrevious.Click += (sender, e) => pFooter_lError.Text = "";
			Log("Init " + par);
		}

		#region Pages

		private void bNext_Click(object sender, EventArgs e)
		{
			// Clears the previous refusal so the footer shows only this click's outcome.
			pFooter_lError.Text = "";
			// Pages are told apart by comparing panel references. On any page not listed here,
			// such as Confirmation, Next does nothing in this handler.
			Panel page = _wizard.Currentpage.Panel;
			if (page == pMode)
			{
				// The radio choice overrides the flag that came from the launch parameters.
				_deactivate = pMode_rbDeactivate.Checked;
				_wizard.Next();
			}
			else if (page == pAuthentication)
			{
				// Only the activation server can check the account; protection.dll's client of it has no
				// account check, so the account is refused.
				Refuse(_authenticationError);
			}
			else if (page == pKey)
			{
				CommitKey();
			}
			else if (page == pCode)
			{
				CheckCode();
			}
		}

		/// <summary>
		/// Activates or deactivates the typed key through the activation server. A refused key stays
		/// on the page; when the server does not activate, the Code page offers activation by code.
		/// </summary>
		private void CommitKey()
		{
			// Trimming makes a key of only spaces count as empty.
			string key = pKey_tbKey.Text.Trim();
			if (key.Length == 0)
			{
				Refuse(_emptyKeyError);
				return;
			}

			string error = null;
			// The 1000-byte buffer is passed by ref. On success it is decoded as ASCII and
			// trailing NUL bytes are cut, so "AB" followed by 998 zeros yields "AB".
			byte[] response = new byte[1000];
			// The status is Executing during the blocking call. If CommitActivation throws, the
			// reset below is skipped and the status stays Executing.
			_wizard.Status = WizardStatus.Executing;
			int result = _keyWorker.CommitActivation(ProductManager.InternalProductHandle, key, !_deactivate, ProductManager.GetDateTime(), ref response, ref error);
			_wizard.Status = WizardStatus.Running;
			Log("CommitActivation: " + result);

			// Result 0 stores the activation. -1 or any failure while deactivating shows the error
			// and stays. Any other non-zero result while activating, for example 3, shows the
			// error, fills the hardware id and moves on to the Code page.
			if (result == 0)
				Save(key, Encoding.ASCII.GetString(response).TrimEnd('\0'));
			else if (result == -1 || _deactivate)
				Refuse(error);
			else
			{
				Refuse(error);
				// Shown in a read-only box on the Code page.
				pCode_tbHid.Text = _keyWorker.GenerateHID();
				// The Code page is enabled only here, so the wizard reaches it only after the
				// server did not activate.
				_wizard.GetPage(pCode).Enabled = true;
				_wizard.Next();
			}
		}

		private void CheckCode()
		{
			string key = pKey_tbKey.Text.Trim();
			string code = pCode_tbCode.Text.Trim();
			// Any non-zero result is treated as an invalid code, and the page stays.
			if (_keyWorker.CheckActivation(key, code) != 0)
			{
				Refuse(_invalidCodeError);
				return;
			}
			// On this route the typed code is stored where Save otherwise stores the server's
			// response.
			Save(key, code);
		}

		/// <summary>
		/// Stores the activation (or erases it after a deactivation) and shows the Confirmation page.
		/// </summary>
		private void Save(string key, string response)
		{
			// Name and company are taken from the Key page boxes as typed, without trimming.
			_keyWorker.SaveActivationInfo(ProductManager.InternalProductHandle, _deactivate, key, response, pKey_tbName.Text, pKey_tbCompany.Text);
			pConfirmation_lResult.Text = _deactivate ? _deactivatedText : _activatedText;
			_wizard.ShowPage(_wizard.GetPage(pConfirmation));
			// Finish gets true for an activation and false for a deactivation. The Cancel caption
			// then becomes the finish text.
			_wizard.Finish(!_deactivate);
			pFooter_bCancel.Text = _finishText;
		}

		/// <summary>
		/// Logs the reason and shows it in the footer; the current page stays.
		/// </summary>
		private void Refuse(string reason)
		{
			Log("Refused: " + reason);
			pFooter_lError.Text = reason;
		}

		private static void Log(string message)
		{
			Logger.Log(LogType.Info, "[LicenseManager]" + message);
		}

		#endregion

		#region Controls

		/// <summary>
		/// Lays out every panel at fixed pixel positions. Footer controls are anchored so that,
		/// when the footer widens, the error label stretches and the Previous, Next and Cancel
		/// buttons stay at the right edge.
		/// </summary>
		private void InitializeComponent()
		{
			WHeader = new WebBrowser { Height = 48, ScrollBarsEnabled = false };
			WMessages = new WebBrowser { Height = 72 };

			pFooter = new Panel { Size = new Size(576, 64) };
			pFooter_lError = new Label { Location = new Point(8, 4), Size = new Size(560, 24), ForeColor = Color.Firebrick, Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right };
			pFooter_bHelp = new Button { Location = new Point(8, 32), Size = new Size(80, 26), Anchor = AnchorStyles.Left | AnchorStyles.Bottom };
			pFooter_bPrevious = new Button { Location = new Point(304, 32), Size = new Size(80, 26), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
			pFooter_bNext = new Button { Location = new Point(390, 32), Size = new Size(80, 26), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
			pFooter_bCancel = new Button { Location = new Point(484, 32), Size = new Size(80, 26), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
			pFooter.Controls.AddRange(new Control[] { pFooter_lError, pFooter_bHelp, pFooter_bPrevious, pFooter_bNext, pFooter_bCancel });

			pMode = new Panel();
			pMode_rbActivate = new RadioButton { Location = new Point(24, 16), Size = new Size(500, 24), Checked = true };
			pMode_rbDeactivate = new RadioButton { Location = new Point(24, 48), Size = new Size(500, 24) };
			pMode.Controls.AddRange(new Control[] { pMode_rbActivate, pMode_rbDeactivate });

			pAuthentication = new Panel();
			pAuthentication_lLogin = NewLabel(16);
			pAuthentication_tbLogin = NewTextBox(16);
			pAuthentication_lPassword = NewLabel(48);
			pAuthentication_tbPassword = NewTextBox(48);
			pAuthentication_tbPassword.UseSystemPasswordChar = true;
			pAuthentication.Controls.AddRange(new Control[] { pAuthentication_lLogin, pAuthentication_tbLogin, pAuthentication_lPassword, pAuthentication_tbPassword });

			pKey = new Panel();
			pKey_lKey = NewLabel(16);
			pKey_tbKey = NewTextBox(16);
			pKey_lName = NewLabel(48);
			pKey_tbName = NewTextBox(48);
			pKey_lCompany = NewLabel(80);
			pKey_tbCompany = NewTextBox(80);
			pKey.Controls.AddRange(new Control[] { pKey_lKey, pKey_tbKey, pKey_lName, pKey_tbName, pKey_lCompany, pKey_tbCompany });

			pCode = new Panel();
			pCode_lHid = NewLabel(16);
			pCode_tbHid = NewTextBox(16);
			pCode_tbHid.ReadOnly = true;
			pCode_lCode = NewLabel(48);
			pCode_tbCode = NewTextBox(48);
			pCode.Controls.AddRange(new Control[] { pCode_lHid, pCode_tbHid, pCode_lCode, pCode_tbCode });

			pConfirmation = new Panel();
			pConfirmation_lResult = new Label { Location = new Point(24, 16), Size = new Size(500, 48) };
			pConfirmation.Controls.Add(pConfirmation_lResult);
		}

		private static Label NewLabel(int top)
		{
			// The label sits 3 px below its text box's top. For top 16 the label is at y 19 and
			// the box at y 16.
			return new Label { Location = new Point(24, top + 3), Size = new Size(130, 20) };
		}

		private static TextBox NewTextBox(int top)
		{
			// Starts at x 160, just right of the label, which spans x 24 to 154.
			return new TextBox { Location = new Point(160, top), Size = new Size(360, 20) };
		}

		#endregion
	}
}
