/*
 * Hosts a Windows Forms window that checks the product licence at construction and, depending on
 * the MainMode passed in and the check's result code, loads LicenseManager.dll by reflection and
 * runs its panels as wizard pages inside pContainer. The constructor builds the controls, applies
 * resource strings, records layout margins in CalculateSize, loads the icon, then calls
 * CheckLicense and, where needed, LaunchLicenseManager. When the wizard's Cancel button fires,
 * bCancelLicence_Click reads the wizard result and either keeps the form, closes it, exits the
 * application or hands over through SwitchToDataBrowser. The _wizard field is the shared state: it
 * stays null until the licence manager launches, and resizing, key handling, help and closing all
 * check it. The form also serves the auto-update contract through CloseToUpdate and
 * SetUpdateFormOwner.
 */
namespace LordaRio.UI
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics;
	using System.Drawing;
	using Microsoft.Win32;
	using Microsoft.API;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using LordaRio.UI.Common;
	using LordaRio.ServiceClasses;
	using LordaRio.Protection;
	using LordaRio.Resources;
	using belrara;
	using System.Security.Permissions;
	using Newtonsoft.Json;
	using UiCommon.src;

	/// <summary>
	/// Summary description for ui.
	/// </summary>
	public class WizardMainForm : System.Windows.Forms.Form, IAutoUpdateMainForm
    {
/* -------------------- OBJECT FIELDS -------------------- */

        public bool    ShouldClose             = false;        
        /// <summary>
        /// When true, a wizard that ends without success closes the form. The constructor sets it
        /// true in every mode but RunNormal, and sets it true again in RunNormal when the licence
        /// check fails.
        /// </summary>
        private bool                    _quitOnLicenseFail     = false;
		/// <summary>
		/// Set once in the constructor; it picks which licence manager launch, if any, the
		/// constructor performs, and it drives WorkingFromUg.
		/// </summary>
		private readonly MainMode		_runMode;        
        private System.Drawing.Icon     _smallIcon                  = null;
		private System.Drawing.Icon     _bigIcon                    = null;
		/// <summary>
		/// Horizontal layout of pContainer used by ui_Resize: MaxX is the left edge the container
		/// returns to when the window is wide enough, Offset is the margin kept on its right, and
		/// MinX equals Offset.
		/// </summary>
		private int                     _pContainerMaxX             = 0;
		private int                     _pContainerMinX             = 0;        
		private int                     _pContainerOffset           = 0;        
        /// <summary>
        /// Overlay containers kept on top of pContainer. CancelContainer hides and removes the last
        /// one, and the resize helpers give each of them pContainer's location, size and anchor.
        /// </summary>
        private readonly System.Collections.Generic.List<WizardContainer>   _containerList     = new System.Collections.Generic.List<WizardContainer>();
		/// <summary>
		/// Instance of the reflected PanelsOrlm type, created in LaunchLicenseManager; while it is
		/// null, InitializeWizardStrings updates only the support button.
		/// </summary>
		private object					_panelsOrlm					= null;
		/// <summary>
		/// Created only in LaunchLicenseManager. Its null state tells resizing, key handling,
		/// closing and LicenseManagerShown whether the licence manager is up.
		/// </summary>
		private Wizard					_wizard						= null;
		/// <summary>
		/// Licence kind, taken first from GetDllLicenseVersion or set to ServiceVersion in the
		/// constructor, then replaced by the key worker's LicenseType in LoadControls and after a
		/// successful wizard.
		/// </summary>
		private LicenseVersion			_license;
		/// <summary>
		/// Assigned only in the constructor when custom licence mode is off, and null otherwise;
		/// each path that reaches CheckLicense either runs outside custom mode or returns first
		/// when this is null.
		/// </summary>
		private readonly IKey			_keyWorker					= null;
		/// <summary>
		/// Designer icon captured in CalculateSize and put back by LoadIcon when the product icon
		/// fails to load, so CalculateSize has to run before LoadIcon.
		/// </summary>
		private Icon					_mainIcon;
        /// <summary>
        /// Readonly, so only the constructor sets it. It turns true after CalculateSize and the
        /// Resize handler are in place, and any resize before that is ignored by ui_Resize.
        /// </summary>
        private readonly bool           _resizeEnabled = false;

        /// <summary>
        /// Set only in bCancelLicence_Click, after activation succeeds in one of the Ug run modes.
        /// </summary>
        public bool NeedReloadLicense;

        /// <summary>
        /// True when the form runs the licence manager; in RunNormal only when the licence check failed.
        /// </summary>
        public bool LicenseManagerShown
        {
            get { return _wizard != null; }
        }

        /// <summary>
        /// True for the four Ug modes and for the combined NormalUg|ActivateByRMCUg value. That
        /// value has to be listed on its own because each mode is compared by equality, not by
        /// testing flag bits.
        /// </summary>
        private bool WorkingFromUg {
            get {
                if (_runMode == MainMode.RunLmActivateUg 
                    || _runMode == MainMode.RunLmDeactivateUg 
                    || _runMode == MainMode.RunLmNormalUg
                    || _runMode == MainMode.RunLmActivateByRMCUg
                    || _runMode == (MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Read needed strings from resource-file
        /// </summary>
        private void InitializeStrings()
        {            
            // Replaces the English defaults declared with the fields. It runs in the constructor
            // and again from InitializeWizardStrings.
            _uiCtorErrorText    = ProductManager.ReadResource(@"App/Strings/LicenseManager/InitializingError");            
            _expiredKeyError    = ProductManager.ReadResource(@"App/Strings/LicenseManager/Key/ExpiredKeyError");
            _expiredCurrentKeyError = ProductManager.ReadResource(@"App/Strings/LicenseManager/Key/ExpiredCurrentKeyError");
        }

		public void InitializeTexts() 
		{
			// Menu texts come from resources; the web-site text may hold a {0} format item for the
			// product name.
			this.fileToolStripMenuItem.Text						= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/File/File");
            this.openLogFolderToolStripMenuItem.Text			= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/File/OpenLogFolder");
			this.exitToolStripMenuItem.Text						= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/File/Exit");			
			
			this.helpToolStripMenuItem.Text						= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/Help/Help");
			this.contentToolStripMenuItem.Text					= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/Help/Contents");
			this.goToCToolStripMenuItem.Text					= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/Help/Support");
            this.goToProductWebSiteToolStripMenuItem.Text       = ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/Help/GoToWebSite");
            // Formats only when the placeholder is present; for example "Go to {0} Web Site" with
            // ProductName P becomes "Go to P Web Site".
            if (goToProductWebSiteToolStripMenuItem.Text.Contains("{0}")) {
                string s = goToProductWebSiteToolStripMenuItem.Text;
                s = String.Format(s, ProductManager.ProductName);
                goToProductWebSiteToolStripMenuItem.Text = s;
            }
			this.aboutToolStripMenuItem.Text					= ProductManager.ReadResource(@"App/Strings/LicenseManager/Menus/Help/About");
			
			this.bSupport.Text					= ProductManager.ReadResource(@"App/Strings/LicenseManager/Buttons/Support");
		}

        private void InitializeMenus() {
			// On a system that CommonUtils.CheckServerCoreOs reports as Server Core, four menu
			// items are disabled. EnableMenuItems and LaunchLicenseManager also leave the support
			// item alone there.
			if (CommonUtils.CheckServerCoreOs()) 
            { 
    			this.openLogFolderToolStripMenuItem.Enabled 			= false;
				this.contentToolStripMenuItem.Enabled 				= false;
    			this.goToCToolStripMenuItem.Enabled 					= false;
    			this.goToProductWebSiteToolStripMenuItem.Enabled       = false;
			}
        }

		public void InitializeWizardStrings()
		{
			// Reapplies resource strings to the running wizard: page titles from TitlePath and, on
			// pages that have an IntroPath, the intro and path-bound messages. It then redraws the
			// messages and the header; the support button text is refreshed even when no licence
			// manager is loaded.
			this.bSupport.Text					= ProductManager.ReadResource(@"App/Strings/LicenseManager/Buttons/Support");

			// Before LaunchLicenseManager there is no wizard, so only the button text changes.
			if(_panelsOrlm==null)
				return;
			
            InitializeStrings();
			
			foreach(Wizard.Page page in this._wizard.Pages) {
				if (page!=null) {
					if(!string.IsNullOrEmpty(page.TitlePath))
						page.Title=ProductManager.ReadResource(page.TitlePath);
	
					if(!string.IsNullOrEmpty(page.IntroPath)) {
						foreach(NotificationMessage noticeMessage in page.MessagesList) {
							if (noticeMessage.Type==NotificationMessage.MessageTypes.Intro) {
                                // Intro messages take the page's IntroPath text. A message that
                                // also has its own XmlPath is then overwritten with that text, so
                                // the XmlPath text wins.
                                noticeMessage.Message = ProductManager.ReadResource(page.IntroPath);
                            }

							if (!string.IsNullOrEmpty(noticeMessage.XmlPath)) {
								// The text passes through a new NotificationMessage and only its
								// Message is copied back, so the type and path of the original
								// message stay as they were.
								var tmpMsg=new NotificationMessage(noticeMessage.Type,ProductManager.ReadResource(noticeMessage.XmlPath),noticeMessage.XmlPath);
								noticeMessage.Message=tmpMsg.Message;
							}
						}
						// Messages are redrawn once for each page that has an IntroPath.
						this._wizard.DrawMessages();
					}
				}
			}
		
			this._wizard.DrawHeader();
		}

		/// <summary>
		/// Shows a modal exclamation box titled with the company name and returns 1, whatever the
		/// user clicks.
		/// </summary>
		public static int ShowErrorMessage(string message)
		{
			MessageBox.Show(message, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return 1;
		}

        /// <summary>
        /// English fallback texts that stay in use only until InitializeStrings replaces them from
        /// resources.
        /// </summary>
        private string _uiCtorErrorText     = "An error occured while creating user interface. Try reinstalling the application. If the problem remains, please contact our support team.";        
        private string _expiredKeyError     = "The license key has expired.";
        private string _expiredCurrentKeyError = "Current license key has expired.";

        /// <summary>
        /// Constructor of the Main Form
        /// </summary>      
    	public WizardMainForm(MainMode mode)
		{
			try
			{
				Log(LogType.Info, "UI constructor begins");
			    
				// On systems other than Server Core, creates a WebBrowser inside a throwaway
				// UserControl. Access denial is rethrown; any other failure here is ignored and
				// construction goes on.
				try {
					if (!CommonUtils.CheckServerCoreOs()) {
					    var userControl = new System.Windows.Forms.UserControl();
					    userControl.Controls.Add(new WebBrowser());
					}
				}
				catch (UnauthorizedAccessException)	{ throw; } 
				catch (System.Exception) { }

				// Controls must exist before texts and menus are applied; CalculateSize then reads
				// the designed layout before LoadIcon changes the icon.
				InitializeComponent();
                InitializeStrings();
                InitializeTexts();
				InitializeMenus();
				
                this.menuStrip.BackColor = System.Windows.Forms.Control.DefaultBackColor;
			    
                // RunNormal alone starts with _quitOnLicenseFail false; in every other mode the
                // form closes when the wizard ends without success.
                _runMode					= mode;
                _quitOnLicenseFail			= true;
				if(_runMode==MainMode.RunNormal)
					_quitOnLicenseFail		= false;

				CalculateSize();
			    AttachEventHandlers();

                this.toolStripStatusLabel1.Text = ProductManager.ReadResource(@"App/Strings/LicenseManager/ReadyText");

				this._resizeEnabled = true;
				LoadIcon(ProductManager.InternalProductHandle);

				DateTime   dt    = ProductManager.GetDateTime();
				int result;

    			// In custom licence mode no key worker is created and result is fixed at 0, so in
    			// RunNormal no licence manager opens.
    			if (ProductManager.UseCustomLicenseMode == false)
    			{
					_keyWorker = CommonUtils.GetKeyWorker();
    				this._license = ProductManager.GetDllLicenseVersion(null);

					// CheckLicense returns 0 when valid, otherwise the KeyErrors value as an int;
					// the branches below test it against 2 and 3.
					result = CheckLicense(dt);
				}
				else
				{
					this._license = LicenseVersion.ServiceVersion;
					result = 0;
				}

				// Each Lm mode listed here always opens the licence manager, whatever the check
				// returned; result only selects extra parameters.
				if(_runMode == MainMode.RunLmActivate ||
					_runMode == MainMode.RunLmDeactivate ||
					_runMode == MainMode.RunLmNormal ||
				    _runMode == MainMode.RunLmActivateUg || 
                    _runMode == MainMode.RunLmDeactivateUg ||
                    _runMode == MainMode.RunLmNormalUg ||
                    _runMode == MainMode.RunLmActivateByRMCUg ||
                    _runMode == (MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg))
				{
					LoadControls(this);
					if (_runMode == MainMode.RunLmActivate || _runMode == MainMode.RunLmActivateUg)
					{
						LaunchLicenseManager(LaunchLmParams.Activate);
					}
                    else if (_runMode == MainMode.RunLmDeactivate || _runMode == MainMode.RunLmDeactivateUg)
					{
						// Deactivation with result 3 opens as ExpiredChild instead of Deactivate.
						LaunchLicenseManager((result == 3) ? LaunchLmParams.ExpiredChild : LaunchLmParams.Deactivate);
					}
					else if (_runMode == MainMode.RunLmActivateByRMCUg)
					{
					    // With result 2, Activate is added to RmcActivation; with any other result
					    // RMC activation is requested alone.
					    LaunchLicenseManager(result == 2 ? (LaunchLmParams.Activate | LaunchLmParams.RmcActivation) : LaunchLmParams.RmcActivation);
					} 
					else if (_runMode == MainMode.RunLmNormal || _runMode == MainMode.RunLmNormalUg)
					{
						LaunchLicenseManager(LaunchLmParams.NoMode);
					}
                    else if (_runMode == (MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg))
					{
					    // Same choice as above with NoMode added, for the combined
					    // NormalUg|ActivateByRMCUg mode.
					    LaunchLicenseManager(result == 2 ? (LaunchLmParams.NoMode | LaunchLmParams.Activate | LaunchLmParams.RmcActivation) : (LaunchLmParams.NoMode | LaunchLmParams.RmcActivation));
					}
				}
				else
				{
					// Reached for RunNormal and any mode not listed above.
					Log(LogType.Info, ((this._license == LicenseVersion.DemoVersion) ? "Dll version: DEMO" : "Dll version: RELEASE"));
					// A result of 0 opens no wizard and the form runs with _wizard null.
					if (result != 0 && (CheckXmlValidity("") == true))
					{
						Log(LogType.Info, "Prepare to start loading controls...");
						LoadControls(this);
						// From here on, a wizard that ends without success closes the form.
						this._quitOnLicenseFail = true;
						if (result == 2)
						{								
							// Result 2 opens activation with ExpiredKey, which puts the
							// expired-key warning on a page; result 3 opens plain activation; any
							// other nonzero code opens with NoMode.
							LaunchLicenseManager(LaunchLmParams.Activate | LaunchLmParams.ExpiredKey);								
						}
						else if (result == 3)
						{
							LaunchLicenseManager(LaunchLmParams.Activate);
						} 
						else
						{
							LaunchLicenseManager(LaunchLmParams.NoMode);								
						}
					} 						
					Log(LogType.Info, "UI SUCCESSFULL STARTED AT: " + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			catch (UnauthorizedAccessException) { throw; }
			catch (System.IO.FileNotFoundException) { throw; }
			catch(System.Exception error)
			{
				// Access errors and missing-file errors propagate to the caller before this point.
				// Anything else is logged and reported, showing the exception's own text for
				// InvalidSignException and the generic constructor text otherwise, and then the
				// form is closed.
				Log(LogType.Error, " UI CONSTRUCTOR EXCEPTION " + error.Message + Environment.NewLine + error.StackTrace);
                ShowErrorMessage((error is InvalidSignException) ? error.Message : this._uiCtorErrorText);
				this.Close();
			}
		}

		
		/// <summary>
		/// Prefixes each message with [UI] before passing it to Logger.Log.
		/// </summary>
		private void Log(LogType type, string message)
		{
			Logger.Log(type, string.Format("[UI]{0}", message), false);
		}

		/// <summary>
		/// Message 0x7E8 with WParam 0x0A brings the recorded active form to the front and is not
		/// passed on. Any exception from message handling is logged and swallowed, so it does not
		/// leave the message loop.
		/// </summary>
		protected override void WndProc(ref Message msg)
		{
			try
			{
				if (msg.Msg == 0x7E8 && msg.WParam.ToInt32() == 0x0A)
				{
					// With no active form handle recorded, the message falls through to the base
					// handler.
					if (!CommonUtils.ActiveFormHandle.Equals(IntPtr.Zero))
					{
						Win32.ShowWindowToFront(CommonUtils.ActiveFormHandle);
						Win32._ForceForegroundWindow(CommonUtils.ActiveFormHandle);
						return;
					}
				}
				base.WndProc(ref msg);
			}
			catch (Exception error)
			{
				Log(LogType.Error, "UI WndProc call Exception: " + error.Message + " " + error.StackTrace);
			}
		}

	    private void AttachEventHandlers()
	    {
            this.Resize += ui_Resize;
        }

		/// <summary>
		/// Measures pContainer's margins from the designed layout and stores them for ui_Resize,
		/// then shrinks pContainer if it runs past the client area.
		/// </summary>
		private void CalculateSize()
		{
			Log(LogType.Info, "Calculating sizes...");
			this._mainIcon	= base.Icon;

			// Offset is the gap to the right of pContainer. With the designed client width 784, X
			// 176 and width 580, it is 784 - 176 - 580 = 28, and MaxX is 176.
			this._pContainerOffset	= this.ClientSize.Width - this.pContainer.Location.X - this.pContainer.Width;
			this._pContainerMinX	= this._pContainerOffset;
			this._pContainerMaxX	= this.pContainer.Location.X;

			int minDesignedWindowsWidth		= 0;
			int minDesignedWindowsHeight	= 0;
			
			//Pattern for correct restore wizard from minimized state
			if (minDesignedWindowsHeight < 0 || minDesignedWindowsWidth < 0)
			{
				this.pContainer.Location	= new System.Drawing.Point(176, 127);
				this.pContainer.Size		= new System.Drawing.Size(this.Width - 176 - 36, this.Height - 210);
				this.pContainer.Width		= this.Width - 176 - 36;
				this.pContainer.Height		= this.Height - 210;
				this.pContainer.MinimumSize	= new Size(512, 256);

				this._pContainerOffset  = ClientSize.Width - this.pContainer.Location.X - this.pContainer.Width;
				this._pContainerMinX    = this._pContainerOffset;
				this._pContainerMaxX    = this.pContainer.Location.X;

				minDesignedWindowsWidth		= this.pContainer.MinimumSize.Width + this._pContainerMinX * 2 + (this.Width - this.ClientSize.Width);
				minDesignedWindowsHeight	= this.MinimumSize.Height;
			}
			// With both minimums left at zero, the else branch runs and stores the same 28 and 176
			// as fixed values.
			if (minDesignedWindowsHeight > 0 && minDesignedWindowsWidth > 0)
				this.MinimumSize = new Size(minDesignedWindowsWidth, minDesignedWindowsHeight);
			else
			{
				this._pContainerOffset	= 28;
				this._pContainerMinX	= this._pContainerOffset;
				this._pContainerMaxX	= 176;
			}

			// Past the bottom edge, the height is cut so the container ends 8 pixels above the
			// status strip; past the right edge, the width is cut so the Offset margin remains.
			if (this.pContainer.Location.Y + this.pContainer.Height > this.ClientSize.Height)
				this.pContainer.Height	= this.ClientSize.Height - this.pContainer.Location.Y - this.statusStrip.Height - 8;
			if (this.pContainer.Location.X + this.pContainer.Width > this.ClientSize.Width)
				this.pContainer.Width	= this.ClientSize.Width  - this.pContainer.Location.X - this._pContainerOffset;

			Log(LogType.Info, "Calculating sizes finished");
		}
		#region license manager callbacks
		/// <summary>
		/// Opens orlm.chm from the executable's folder at the topic for the current wizard page.
		/// Page numbers are zero-based, so page 0 opens step1.html.
		/// </summary>
		private void LicenseManagerHelp(object sender, EventArgs e)
		{
			try
			{
				//	Getting path  
				string helpPath = System.Windows.Forms.Application.ExecutablePath;
				// Keeps the folder including its trailing backslash; for example X\run.exe becomes
				// X\.
				helpPath = helpPath.Substring(0, helpPath.LastIndexOf('\\') + 1);
				helpPath += "orlm.chm";

				Log(LogType.Info, "Start LM Help Page:" + this._wizard.Currentpage.Number.ToString(System.Globalization.CultureInfo.InvariantCulture));
				
				string page = String.Format("step{0}.html", this._wizard.Currentpage.Number+1);
				System.Windows.Forms.Help.ShowHelp(this, helpPath, HelpNavigator.Topic, page);
			}
			catch (Exception error)
			{
				Log(LogType.Error, "[UI]LicenseManagerHelp error: " + error.Message + Environment.NewLine + error.StackTrace);
			}
		}
		#endregion
		#region Icons
		/// <summary>
		/// Loads &lt;product&gt;.ico from the product folder. It sends message 0x80 with wparam
		/// true for the full icon and false for a 16x16 copy; on any failure the icon captured in
		/// CalculateSize is put back.
		/// </summary>
		private void LoadIcon(string product)
		{
			Log(LogType.Info, "Loading icon...");

			string path		= ProductManager.ProductPath(product);
            // Makes sure a separator sits between the folder and the file name.
            if (!path.EndsWith("\\"))	path += "\\";
			path	+= product + ".ico";

			try
			{                
                _bigIcon      = new Icon(path);
                _smallIcon    = new Icon(_bigIcon, new Size(16, 16));
				SendMessage(this.Handle.ToInt32(), 0x80, true, _bigIcon.Handle); 
				SendMessage(this.Handle.ToInt32(), 0x80, false, _smallIcon.Handle);
			}
			catch (Exception error)
			{
				base.Icon   = _mainIcon;
                Log(LogType.Error, "Load Icon Failed with message: " + error.Message);
			}

			Log(LogType.Info, "Loading icon finished");
		}
		#endregion

		/// <summary>
		/// Check current license state
		/// </summary>
		/// <param name="dt">Time</param>
		/// <returns>0 if the license is valid, otherwise the key error code</returns>
		private int CheckLicense(DateTime dt)
		{

			// A demo licence skips the key check and returns 0. Otherwise the key worker checks
			// the product serial against dt, and any result other than KeyErrors.Success is
			// returned as its integer value.
			int result		= 0;
            if (_license != LordaRio.UI.Common.LicenseVersion.DemoVersion)
			{
				Log(LogType.Info, "UI.CheckLicense...");
                // Passed by reference to ProductSerialProcessing; its value is not read here
                // afterwards.
                string CC       = null;
				KeyErrors ke    = _keyWorker.ProductSerialProcessing(dt, ref CC, true);

				#region CC_ProcessResult
				if (ke != KeyErrors.Success) 
				{
					return (int)ke;
				}
				#endregion
			}			
			return result;
		}

		private void LoadControls(Control ctrl)
		{
			// Refreshes the status bar, window title and header label from the current licence and
			// product data. It runs from the constructor and again from LaunchLicenseManager after
			// the pages are added.
			Log(LogType.Info, "Loading controls...");
			LicenseVersion licenseType	= this._license;
			if (ProductManager.UseCustomLicenseMode == false)
			{
				// Outside custom mode the key worker's LicenseType replaces _license, so the label
				// shows the licence from the latest key check.
				this._license			= (LicenseVersion)this._keyWorker.LicenseType;
				licenseType				= this._license;
			}
			// The licence label stays blank when ShowLmLabelLicense is off or the value is not a
			// defined LicenseVersion member; this guards against an undefined number coming from
			// the key worker.
			this.toolStripStatusLabelLicense.Text	= ProductManager.ShowLmLabelLicense && Enum.IsDefined(typeof(LicenseVersion), licenseType) ? licenseType.ToString() : "";
            if (ProductManager.ShowDetailBuildVersionInAboutForm) {
			    this.toolStripStatusLabelVersion.Text	= ProductManager.ReadResource(@"App/Strings/About/Version") + ProductManager.ReadBuildVersion();
            } else {
                this.toolStripStatusLabelVersion.Text	= ProductManager.ShortBuildVersion;
            }


            // Formatted again with the product name; text with no format items comes back
            // unchanged.
            string s = goToProductWebSiteToolStripMenuItem.Text;
            s = String.Format(s, ProductManager.ProductName);
            goToProductWebSiteToolStripMenuItem.Text = s;

        	s										= ProductManager.ProductName;
			this.Text	= s;
			this.labelTitle.Text	= s;

			// panel_OR is placed 6 pixels below the title, whose height follows its AutoSize text.
			this.panel_OR.Top	= this.labelTitle.Top + this.labelTitle.Height + 6;

			Log(LogType.Info, "Loading controls finished");
		}

		

        private bool CheckXmlValidity(string product="")
		{
            // Returns false only when ProductName is "FAIL"; in that case the constructor opens no
            // licence manager even after a failed check.
            if (ProductManager.ProductName == "FAIL")
            {
                return false;
            }
            return true;		
		}

		private void SwitchToDataBrowser()
        {
            // Hides the form and records termination through WriteTerminationInfo(true) before
            // Close, which goes through WizardMainForm_FormClosing.
            this.Hide();
            ProductManager.WriteTerminationInfo(true);
            this.Close();
        }
		
		#region license functions
        private void EnableMenuItems(bool bEnable) {
            // Only the support item is toggled, and never on Server Core.
            if (!CommonUtils.CheckServerCoreOs()) {
                this.goToCToolStripMenuItem.Enabled						= bEnable;
            }
		}

		private void LaunchLicenseManager(LaunchLmParams par)
		{
			// Builds and starts the licence wizard. It removes any overlay container, adjusts the
			// support items, loads LicenseManager.dll, creates PanelsOrlm, wires its footer
			// controls into a Wizard, adds pages chosen by par, and runs it. A missing library
			// surfaces as FileNotFoundException; other failures are logged and rethrown, and in
			// the constructor they end in the error box and Close.
			try
			{                
				Log(LogType.Info, "[UI] Launch License Manager");
				this.CancelContainer();
			    
                Log(LogType.Info, "Launching License Manager...");
			    Log(LogType.Info, "Parameters = " + par.ToString());

				this.EnableMenuItems(false);

				// With no company name resource, the separator, the support and web-site items and
				// the support button are removed or hidden.
				if (String.IsNullOrEmpty(ProductManager.ReadResourceDefault("App/CompanyNameStr", "")))
		        {
                    this.toolStripMenuItem2.Visible		= false;
		            this.helpToolStripMenuItem.DropDownItems.Remove(this.goToCToolStripMenuItem);
                    this.helpToolStripMenuItem.DropDownItems.Remove(goToProductWebSiteToolStripMenuItem);
		            this.bSupport.Visible				= false;
		        }
		        
			    // Support is re-enabled right after EnableMenuItems(false), except on Server Core,
			    // where the button is also hidden.
			    if(!CommonUtils.CheckServerCoreOs())
					this.goToCToolStripMenuItem.Enabled				= true;
				this.bSupport.Enabled				= true;

                if (CommonUtils.CheckServerCoreOs())
                    this.bSupport.Visible = false;

				// The library is taken from the program's own folder, whatever the current directory.
				string lmPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LicenseManager.dll");
				if (!File.Exists(lmPath))
					throw new FileNotFoundException(string.Format(Resources.Errors.DllNotFoundMessageMask, "LicenseManager.dll"));

				var lm = Assembly.LoadFrom(lmPath);

				this.TPanelsOrlm			= lm.GetType("LordaRio.LicenseManager.PanelsOrlm");
				this._panelsOrlm			= Activator.CreateInstance(this.TPanelsOrlm);
				
				// Fields are fetched by name from the library type. Renaming one there makes the
				// cast or the lookup fail, and the catch below logs it and passes it on.
				TPanelsOrlm.GetMethod("InitializeStrings").Invoke(_panelsOrlm, new object[] {});

				var buttonHelp = (Button)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pFooter_bHelp");
				buttonHelp.Click += LicenseManagerHelp;

				var webBrowserHeader = (WebBrowser)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"WHeader");
				var webBrowserMessage = (WebBrowser) CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"WMessages");
                var panelFooter = (Panel)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pFooter");
                var buttonCancel = (Button)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm, "pFooter_bCancel");
                var buttonPrev = (Button)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm, "pFooter_bPrevious");
                var buttonNext = (Button)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm, "pFooter_bNext");

				// The wizard draws its pages inside pContainer and drives the reflected header,
				// message and footer controls.
				this._wizard					= new Wizard(this.pContainer, webBrowserHeader,webBrowserMessage,panelFooter,buttonCancel,buttonPrev,buttonNext, WizardFuctionality.License, false);
				// The order is InitBeforePanels, then PanelsOrlm.Init with the wizard, key worker
				// and par, then InitAfterPanels; pages are added only after that.
				this._wizard.InitBeforePanels();

				this.TPanelsOrlm.GetMethod("Init").Invoke(_panelsOrlm,new object[]{this._wizard,this._keyWorker,par});

				this._wizard.InitAfterPanels();

				///////////////////////////////////////////////
				/////////////////////////////////////////////// adding pages
                bool tmpCond = ((par & LaunchLmParams.RmcActivation) == 0 && (par & LaunchLmParams.Deactivate) != LaunchLmParams.Deactivate && (par & LaunchLmParams.Activate) != LaunchLmParams.Activate);

				Log(LogType.Info, "Adding LM pages...");
				var pageOption		= (Panel) CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pMode");
					this._wizard.AddPage(pageOption,null, tmpCond, ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Mode/Header"), 
					ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Mode/ModeDesc"), 
					@"App/Strings/LicenseManager/Panels/Mode/Header", @"App/Strings/LicenseManager/Panels/Mode/ModeDesc");

				// The authentication page is added only for RMC activation.
				if ((par & LaunchLmParams.RmcActivation) != 0)
				{
					var pageAuthentication	= (Panel) CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pAuthentication");
						this._wizard.AddPage(pageAuthentication, null, true, ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfo"), 
						ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfoDesc"), @"App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfo", 
						@"App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfoDesc");
				}

				var pageKey				= (Panel) CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pKey");
					// The key page's third argument is true only when RmcActivation is absent;
					// unlike most pages, it gets empty resource paths, so InitializeWizardStrings
					// does not re-read its title.
					this._wizard.AddPage(pageKey,null, (par & LaunchLmParams.RmcActivation) == 0, ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Key/EnterLicenseKey"),
						ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Key/EnterLicenseKeyDesc"), "", ""); 
				// The expired-key warning goes on the key page, or on the authentication page when
				// RMC authentication is enabled and that page was added.
				if ((par & LaunchLmParams.ExpiredKey) == LaunchLmParams.ExpiredKey) {
                    if (!ProductManager.CheckBooleanResource(@"Options/UseRMCAuthentication") || (par & LaunchLmParams.RmcActivation) == 0)
                    {
                        var tmp = (Panel)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm, "pKey");
                        this._wizard.GetPage(tmp).AddMessage(NotificationMessage.MessageTypes.Warning, _expiredCurrentKeyError, "");
                    } else {
                        var tmp = (Panel)CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm, "pAuthentication");
                        this._wizard.GetPage(tmp).AddMessage(NotificationMessage.MessageTypes.Warning, _expiredCurrentKeyError, "");
                    }
				}

				var pageActivation		= (Panel) CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pCode");
					// The code page is always added with false as its third argument, and the
					// confirmation page below with true.
					this._wizard.AddPage(pageActivation, null, false,ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Code/Code"),
					ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Code/CodeDesc"), 
					@"App/Strings/LicenseManager/Panels/Code/Code", @"App/Strings/LicenseManager/Panels/Code/CodeDesc");

				var pageConfirmation	= (Panel) CommonUtils.GetFieldValueByReflection(this.TPanelsOrlm, this._panelsOrlm,"pConfirmation");
					this._wizard.AddPage(pageConfirmation,null, true,ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Confirmation/Confirmation"),
					ProductManager.ReadResource(@"App/Strings/LicenseManager/Panels/Confirmation/ConfirmationDesc"), 
					@"App/Strings/LicenseManager/Panels/Confirmation/Confirmation", @"App/Strings/LicenseManager/Panels/Confirmation/ConfirmationDesc");

				// Cancel is hooked after all pages exist; bCancelLicence_Click decides what
				// happens when the wizard ends.
				this._wizard.BCancel.Click += bCancelLicence_Click;    

				// Called again so the labels reflect the key worker's licence after
				// PanelsOrlm.Init.
				this.LoadControls(this.pContainer);

				this._wizard.Run();
				Log(LogType.Info, "LicenseManager after create");
			}
			catch(FileNotFoundException) { throw; }
			catch(Exception error) 
			{
				Log(LogType.Error, "UI_LaunchLicenseManager_error " + error.Message + " " + error.StackTrace);
				throw;
			}
		}

		/// <summary>
		/// Shows pContainer, then hides and removes the most recent overlay container; with an
		/// empty list only the Show happens. Errors are logged, not thrown.
		/// </summary>
		private void CancelContainer()
		{
			try
			{
                this.pContainer.Show();
                if (this._containerList.Count > 0)
                {
                    this._containerList[this._containerList.Count - 1].Container.Hide();
                    this._containerList.RemoveAt(this._containerList.Count - 1);
                }
			}
			catch (Exception error)
			{
				Log(LogType.Error, "CancelContainer " + error.Message + " " + error.StackTrace);
			}
		}

		/// <summary>
		/// Runs on the wizard's Cancel, including Alt+C and the click FormClosing performs. A
		/// successful wizard reloads _license; activation in a Ug mode hands over through
		/// SwitchToDataBrowser, and deactivation exits the application or, in Ug modes, closes the
		/// form and sets ShouldClose. An unsuccessful end closes the form when _quitOnLicenseFail
		/// is set.
		/// </summary>
		private void bCancelLicence_Click(object sender, EventArgs e)
		{
			Log(LogType.Info, "Wizard Ends - bCancelLicence_Click...");
			if (this._wizard != null && this._wizard.Result != null)
			{
				if (this._wizard.Result.Ended)
				{
					if (this._wizard.Result.WizardStatus == WizardStatus.Success)
                    {
						Log(LogType.Info, "Wizard ended successfully");
						// The key worker is null in custom licence mode, so _license is kept
						// there.
						if (this._keyWorker != null)
							this._license			= (LicenseVersion)this._keyWorker.LicenseType;

						if (this._wizard.Result.Activation)
						{
							Log(LogType.Info, "Product activated");
							if (this.WorkingFromUg)
							{								
								SwitchToDataBrowser();
								this.NeedReloadLicense		= true;
                                if (this.WorkingFromUg == false) Application.Exit();
							}													
						}
						else
						{
                            Log(LogType.Info, "Product deactivated. Closing UI...");
                            if (this.WorkingFromUg == false)
                            {
                                Application.Exit();
                                return;
                            }
                            else
                            {
                                this.Hide();
                                Close();

                                this.ShouldClose = true;

                                return;
                            }
						}
					}
					else if (this._quitOnLicenseFail)
					{
						Log(LogType.Warning, "Close ui: QuitOnLicenseFail:" + this._quitOnLicenseFail.ToString(System.Globalization.CultureInfo.InvariantCulture));
						this.Close();
						return;
					}

					// Reached after a success without exit, or after a failure with the flag off;
					// clearing it means later cancels leave the form open.
					this._quitOnLicenseFail	= false;
				}                

				// Also reached when the wizard has not ended, as when the user cancels part way.
				if (this._quitOnLicenseFail)
				{
					Log(LogType.Warning, "Close ui   : " + this._quitOnLicenseFail.ToString(System.Globalization.CultureInfo.InvariantCulture));
					this.Close();
					return;
				}                
			}

			// Writes the stored license back and resets SerialProcessingWas before CheckLicense
			// runs; the result is not used here. Custom license mode has no key worker for this.
			if (this._keyWorker == null)
				return;
			this._keyWorker.LicenseType 		= (int)this._license;
			Log(LogType.Info, "Assigned license");

			this._keyWorker.SerialProcessingWas	= false;

			DateTime dt	    = ProductManager.GetDateTime();
			CheckLicense(dt);

			Log(LogType.Info, "Created new Index");
		}

		/// <summary>
		/// Set Size of all containers
		/// </summary>
		/// <param name="sz"></param>
		private void SetContainersSize(Size sz)
		{
			foreach (WizardContainer ctrl in this._containerList)
			{
				ctrl.Container.Size		= sz;
			}
		}

		/// <summary>
		/// Set Location of all containers
		/// </summary>
		/// <param name="pt"></param>
		private void SetContainersLocation(Point pt)
		{		
			foreach (WizardContainer ctrl in this._containerList)
			{
				ctrl.Container.Location	= pt;
			}
		}

		/// <summary>
		/// Set Anchor of all containers
		/// </summary>
		/// <param name="astyle"></param>
		private void SetContainersAnchors(AnchorStyles astyle)
		{
			foreach (WizardContainer ctrl in this._containerList)
			{
				ctrl.Container.Anchor	= astyle;
			}
		}

		/// <summary>
		/// Keeps pContainer's left edge at MaxX while the window is wide enough and stretches it to
		/// leave Offset on the right; when the window is narrower, it slides the container left to
		/// keep Offset and anchors it to the right. With MaxX 176, Offset 28 and width 580, the
		/// wide case needs 784; at 900 the width becomes 696, and at 700 X becomes 700 - 580 - 28 =
		/// 92.
		/// </summary>
		private void ui_Resize(object sender, EventArgs e)
		{
			try
			{
				if (!this._resizeEnabled)
					return;

            	if (this.ClientSize.Width >= this._pContainerMaxX + this.pContainer.Size.Width + this._pContainerOffset)
                {
           
                    // (Anchor | Left) == Anchor tests whether Left is already part of the anchor.
                    if ((this.pContainer.Anchor | AnchorStyles.Left) == this.pContainer.Anchor)
                    {
						Point newLocaltion		= new Point(this._pContainerMaxX, this.pContainer.Location.Y);

						this.pContainer.Location	= newLocaltion;
						this.SetContainersLocation(newLocaltion);

						Size newSize			= new Size(this.ClientSize.Width - this._pContainerMaxX - this._pContainerOffset, this.pContainer.Size.Height);

						this.pContainer.Size	= newSize;
						this.SetContainersSize(newSize);
                    }

            		this.pContainer.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
					this.SetContainersAnchors(this.pContainer.Anchor);
                }
                else if (!this.ClientSize.IsEmpty)
				{                    
            		this.pContainer.Location	= new Point(this.ClientSize.Width - this.pContainer.Size.Width - this._pContainerOffset, this.pContainer.Location.Y);
            		this.pContainer.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;

            		this.SetContainersAnchors(this.pContainer.Anchor);
            		this.SetContainersLocation(this.pContainer.Location);
                }

				// Only a running wizard is redrawn after the layout changes.
				if (this._wizard!=null && this._wizard.Status == WizardStatus.Running)
					this._wizard.Draw();

			}
			catch(Exception error)
			{
				Log(LogType.Error, "UI_Resize error:" + error.Message + " " + error.StackTrace);
			}
		}

		private void pContainer_LocationChanged(object sender, EventArgs e)
		{       
			// Once the container is back at MaxX or further right, it is anchored on all four
			// sides again so it stretches with the window.
			if (this.pContainer.Location.X >= this._pContainerMaxX)
			{
				this.pContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				this.SetContainersAnchors(this.pContainer.Anchor);
			}
		}

		private void contentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Opens <InternalProductHandle>.chm in the product folder at HelpStartPage; the item
			// is bound to F1 in the designer.
			try
			{
				Log(LogType.Info, "[UI] ShowHelp");

				//	Getting path
				string helpPath	= ProductManager.ProductPath();
				if (!helpPath.EndsWith("\\")) helpPath += "\\";
				string productHandle    = ProductManager.InternalProductHandle + ".chm";
				helpPath += productHandle;

				Log(LogType.Info, "Start Main Help Page:" + helpPath);
				string page = Resources.Common.HelpStartPage;
				System.Windows.Forms.Help.ShowHelp(this, helpPath, HelpNavigator.Topic, page);
			}
			catch (Exception error)
			{
				Log(LogType.Error, "contentToolStripMenuItem_Click" + error.Message);
			}
		}

        private void bSupport_MouseEnter(object sender, System.EventArgs e)
        {
            // Switching Active off and on restarts the support tooltip.
            ttSupport.Active = false;
            ttSupport.Active = true;
        }

		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Flushes the XML log and closes the form, which runs WizardMainForm_FormClosing and
			// flushes the log again there.
			try
			{				
				Log(LogType.Info, "[UI] close");
				Logger.FlushXml();				
				this.Close();
			}
			catch (Exception error)
			{
				Log(LogType.Error, "UI_close_error " + error.Message + " " + error.StackTrace);
			}
		}

        private void goToCToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Starts SupportUrl through the shell; bSupport_Click reuses this handler.
            try
            {
                Log(LogType.Info, "[UI] Support");
                Process.Start(ProductManager.SupportUrl);
            }
            catch (Exception error)
            {
                Log(LogType.Error, "UI_goToCToolStripMenuItem_Click_error " + error.Message + " " + error.StackTrace);
            }
        }

        private void goToProductWeSiteToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] Web Site");
                Process.Start(ProductManager.ProductUrl);
            }
            catch (Exception error)
            {
                Log(LogType.Error, "UI_close_error " + error.Message + " " + error.StackTrace);
            }
        }

        
        private void bSupport_Click(object sender, EventArgs e)
        {
            this.goToCToolStripMenuItem_Click(sender, e);
        }

		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The product counts as demo when GetDllVersion returns zero or less.
			try
			{
				Log(LogType.Info, "[UI] About");							
				var about	= new About();
				var isDemo	= (ProductManager.GetDllVersion(ProductManager.InternalProductHandle) <= 0);
				about.Init(isDemo);
				about.ShowDialog(this);
			}
			catch (Exception error)
			{
				Log(LogType.Error, "UI_aboutToolStripMenuItem_Click_error " + error.Message + " " + error.StackTrace);
			}
		}

		private void openLogFolderToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				Log(LogType.Info, "[UI] Open Log Folder");

				string logFile  = ProductManager.GetLogFolder();
				// Drops the last separator segment. Both "X\Y\" and "X\Y\file" become "X\Y". A
				// path without a separator throws here, and the exception is logged.
				logFile         = logFile.Remove(logFile.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
				// The folder is opened in the shell only if it exists; otherwise nothing happens.
				if (System.IO.Directory.Exists(logFile))
				{
					System.Diagnostics.Process.Start(logFile);
				}
			}
			catch (Exception error)
			{
				Log(LogType.Error, "UI_openLog_error " + error.Message + " " + error.StackTrace);
			}
		}

		#endregion

		#region PersistedForm

	    private void WizardMainForm_FormClosing(object sender, FormClosingEventArgs e)
	    {
	        // While the wizard is executing, closing first clicks its Cancel, and the close is
	        // cancelled if the wizard then reports NeedCancelEvent. Only a close that goes ahead
	        // releases the close mutex; the XML log is flushed in both cases.
	        Log(LogType.Info, "Trying to close main form...");
			if (this._wizard != null && this._wizard.Status == WizardStatus.Executing)
			{
				Log(LogType.Info, "Wizard is executing");
				Log(LogType.Info, "Performing cancel click");
				this._wizard.BCancel.PerformClick();
				if (this._wizard.NeedCancelEvent)
				    e.Cancel = true;
			}

			if (e.Cancel)
				Log(LogType.Info, "Form close canceled");
			else
			{
				Log(LogType.Info, "Form close completed");
				CommonUtils.ReleaseCloseMutex();
			}

			Logger.FlushXml();
		}

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Without a wizard (no licence manager shown) the keys are processed as usual.
            if (this._wizard == null)
                return base.ProcessCmdKey(ref msg, keyData);
            // With a wizard shown, Alt+N, Alt+P and Alt+C press Next, Previous and Cancel and mark
            // the key as handled; other keys go to the base.
            switch (keyData)
            {
                case Keys.N | Keys.Alt:
                    this.InvokeOnClick(this._wizard.BNext, EventArgs.Empty);
                    return true;
                case Keys.P | Keys.Alt:
                    this.InvokeOnClick(this._wizard.BPrevious, EventArgs.Empty);
                    return true;
                case Keys.C | Keys.Alt:
                    this.InvokeOnClick(this._wizard.BCancel, EventArgs.Empty);
                    return true;
            }
            
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void WizardMainForm_Shown(object sender, EventArgs e)
		{
            try
            {
                // Hands this form to the auto-updater as owner once it is on screen; failures are
                // logged only.
                SetUpdateFormOwner();
            }
            catch(Exception error)
            {
                Log(LogType.Error, "Shown error: " + error.Message + "  " + error.StackTrace);
            }
		}


        public void CloseToUpdate()
        {
            // Writes [ClosingSuccess] to the updater stream, then closes the form on its own
            // thread, going through Invoke when called from another thread.
            try
            {
                Log(LogType.Info, "CloseToUpdate");
                AutoUpdateCommonResources.UpdaterInputStream("[ClosingSuccess]");
                MethodInvoker methodCloseInvoker = new MethodInvoker(Close);
                if (this.InvokeRequired == true)
                {
                    this.Invoke(methodCloseInvoker);
                }
                else
                {
                    methodCloseInvoker();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "CloseToUpdate error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        public void SetUpdateFormOwner()
        {
            try
            {
                AutoUpdateCommonResources.SetUpdateFormOwner(this, string.Empty);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "SetUpdateFormOwner error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

	    public void CheckUpdaterExitCode()
        {
            
        }

        public void SetCheckForUpdateState()
        {
        }

		public void RefreshAutoUpdateFlag(string value)
		{
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardMainForm));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.goToCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.goToProductWebSiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelLicense = new System.Windows.Forms.ToolStripStatusLabel();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.panel_Arrow = new System.Windows.Forms.Panel();
            this.pContainer = new System.Windows.Forms.Panel();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.panel_OR = new System.Windows.Forms.Panel();
            this.bSupport = new System.Windows.Forms.Button();
            this.ttRecover = new System.Windows.Forms.ToolTip(this.components);
            this.ttSupport = new System.Windows.Forms.ToolTip(this.components);
            this.ttOrder = new System.Windows.Forms.ToolTip(this.components);
            this.labelTitle = new System.Windows.Forms.Label();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.ImageScalingSize = new System.Drawing.Size(28, 28);
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Padding = new System.Windows.Forms.Padding(12, 4, 0, 4);
            this.menuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStrip.Size = new System.Drawing.Size(784, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openLogFolderToolStripMenuItem,
            this.toolStripMenuItem6,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openLogFolderToolStripMenuItem
            // 
            this.openLogFolderToolStripMenuItem.Name = "openLogFolderToolStripMenuItem";
            this.openLogFolderToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.openLogFolderToolStripMenuItem.Text = "Open &Log Folder...";
            this.openLogFolderToolStripMenuItem.Click += new System.EventHandler(this.openLogFolderToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(168, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentToolStripMenuItem,
            this.toolStripMenuItem2,
            this.goToCToolStripMenuItem,
            this.goToProductWebSiteToolStripMenuItem,
            this.toolStripSeparator3,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // contentToolStripMenuItem
            // 
            this.contentToolStripMenuItem.Name = "contentToolStripMenuItem";
            this.contentToolStripMenuItem.ShortcutKeyDisplayString = "F1";
            this.contentToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.contentToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.contentToolStripMenuItem.Text = "Contents and &Index";
            this.contentToolStripMenuItem.Click += new System.EventHandler(this.contentToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(238, 6);
            // 
            // goToCToolStripMenuItem
            // 
            this.goToCToolStripMenuItem.Name = "goToCToolStripMenuItem";
            this.goToCToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.goToCToolStripMenuItem.Text = "Go to &Customer Support Online";
            this.goToCToolStripMenuItem.Click += new System.EventHandler(this.goToCToolStripMenuItem_Click);
            // 
            // goToProductWebSiteToolStripMenuItem
            // 
            this.goToProductWebSiteToolStripMenuItem.Name = "goToProductWebSiteToolStripMenuItem";
            this.goToProductWebSiteToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.goToProductWebSiteToolStripMenuItem.Text = "&Go to {0} Web Site";
            this.goToProductWebSiteToolStripMenuItem.Click += new System.EventHandler(this.goToProductWeSiteToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(238, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(28, 28);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.toolStripStatusLabelVersion,
            this.toolStripStatusLabelLicense});
            this.statusStrip.Location = new System.Drawing.Point(0, 538);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Padding = new System.Windows.Forms.Padding(2, 0, 28, 0);
            this.statusStrip.Size = new System.Drawing.Size(784, 24);
            this.statusStrip.TabIndex = 1;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(598, 19);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.Text = "Ready";
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Margin = new System.Windows.Forms.Padding(10, 5, 10, 3);
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(200, 17);
            this.toolStripProgressBar1.Visible = false;
            // 
            // toolStripStatusLabelVersion
            // 
            this.toolStripStatusLabelVersion.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabelVersion.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.toolStripStatusLabelVersion.Name = "toolStripStatusLabelVersion";
            this.toolStripStatusLabelVersion.Size = new System.Drawing.Size(67, 19);
            this.toolStripStatusLabelVersion.Text = "Version 0.1";
            // 
            // toolStripStatusLabelLicense
            // 
            this.toolStripStatusLabelLicense.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabelLicense.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.toolStripStatusLabelLicense.Margin = new System.Windows.Forms.Padding(0, 3, 13, 2);
            this.toolStripStatusLabelLicense.Name = "toolStripStatusLabelLicense";
            this.toolStripStatusLabelLicense.Size = new System.Drawing.Size(91, 19);
            this.toolStripStatusLabelLicense.Text = "Demo Licencse";
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog1";
            // 
            // panel_Arrow
            // 
            this.panel_Arrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel_Arrow.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Arrow.Location = new System.Drawing.Point(0, 260);
            this.panel_Arrow.Margin = new System.Windows.Forms.Padding(6);
            this.panel_Arrow.Name = "panel_Arrow";
            this.panel_Arrow.Size = new System.Drawing.Size(784, 278);
            this.panel_Arrow.TabIndex = 302;
            // 
            // pContainer
            // 
            this.pContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pContainer.BackColor = System.Drawing.SystemColors.Window;
            this.pContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pContainer.Location = new System.Drawing.Point(176, 127);
            this.pContainer.Margin = new System.Windows.Forms.Padding(6);
            this.pContainer.Name = "pContainer";
            this.pContainer.Size = new System.Drawing.Size(580, 382);
            this.pContainer.TabIndex = 300;
            this.pContainer.LocationChanged += new System.EventHandler(this.pContainer_LocationChanged);
            // 
            // panel_OR
            // 
            this.panel_OR.BackColor = System.Drawing.SystemColors.Control;
            this.panel_OR.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel_OR.Location = new System.Drawing.Point(17, 72);
            this.panel_OR.Margin = new System.Windows.Forms.Padding(6);
            this.panel_OR.Name = "panel_OR";
            this.panel_OR.Size = new System.Drawing.Size(247, 40);
            this.panel_OR.TabIndex = 301;
            // 
            // bSupport
            // 
            this.bSupport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bSupport.Enabled = false;
            this.bSupport.FlatAppearance.BorderSize = 0;
            this.bSupport.Location = new System.Drawing.Point(674, 80);
            this.bSupport.Margin = new System.Windows.Forms.Padding(6);
            this.bSupport.Name = "bSupport";
            this.bSupport.Size = new System.Drawing.Size(82, 32);
            this.bSupport.TabIndex = 501;
            this.bSupport.Text = "&Support";
            this.bSupport.UseVisualStyleBackColor = true;
            this.bSupport.Click += new System.EventHandler(this.bSupport_Click);
            this.bSupport.MouseEnter += new System.EventHandler(this.bSupport_MouseEnter);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(12, 40);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(115, 25);
            this.labelTitle.TabIndex = 503;
            this.labelTitle.Text = "Application";
            // 
            // WizardMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.bSupport);
            this.Controls.Add(this.pContainer);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.panel_Arrow);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.panel_OR);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip;
            this.Margin = new System.Windows.Forms.Padding(6);
            this.MinimumSize = new System.Drawing.Size(797, 589);
            this.Name = "WizardMainForm";
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Application";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardMainForm_FormClosing);
            this.Shown += new System.EventHandler(this.WizardMainForm_Shown);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

		#region MainForm fields and properties

        /// <summary>
        /// Used by LoadIcon with the window handle as an int; as a Win32 BOOL, true arrives as 1
        /// and false as 0.
        /// </summary>
        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hwnd, int msg, bool wparam, IntPtr lparam);

        #endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.Panel panel_Arrow;
		/// <summary>
		/// Host panel for the wizard pages; its designed position and size give the margins
		/// CalculateSize records.
		/// </summary>
		private System.Windows.Forms.Panel pContainer;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.Panel panel_OR;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelVersion;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLicense;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
		private System.Windows.Forms.Button bSupport;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem contentToolStripMenuItem;
        
        private System.Windows.Forms.ToolTip ttRecover;        
        private System.Windows.Forms.ToolTip ttSupport;
        private System.Windows.Forms.ToolTip ttOrder;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem goToCToolStripMenuItem;
        private ToolStripMenuItem goToProductWebSiteToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem openLogFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
     	public Label labelTitle;
		#region LICENSE MANAGER DECLARATIONS

		/// <summary>
		/// The LordaRio.LicenseManager.PanelsOrlm type from LicenseManager.dll, set in
		/// LaunchLicenseManager and used for every reflected field and method lookup on
		/// _panelsOrlm.
		/// </summary>
		private Type				TPanelsOrlm;
		#endregion
	}

}
