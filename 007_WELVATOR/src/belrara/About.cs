/*
 * An About dialog that fills its labels from resource lookups on an Installation, shows the user's
 * activation data and a license description, loads a product icon, then stacks the labels
 * vertically and fits the window height to them. Callers construct the form and must call one of
 * the Init overloads before showing it, because Init sets the inst field that string loading, icon
 * loading and logging read. Init lays out the labels through ResizeAbout, which runs twice. The
 * two link labels open the product URL or a mailto address through the shell and log each click
 * through inst, catching any error.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Diagnostics;
using LordaRio.Protection;
using ui = LordaRio.UI.Common;

namespace belrara
{
	internal class About : System.Windows.Forms.Form
	{
		#region Dll Interop
		public const String DllName = "orcmn.dll";
		[DllImport(DllName)]
		static extern public int ORdiag(String file, int needzip, String prname, String gui, int build);
		[DllImport(DllName)]
		static extern public int Initialize(int product);
		#endregion

		private System.Windows.Forms.Label pAbout_lProduct;
		private System.Windows.Forms.Label pAbout_lCopyright;
		private System.Windows.Forms.Label pAbout_lLicense;
		private System.Windows.Forms.LinkLabel pAbout_lnkProduct;
		private System.Windows.Forms.Label pAbout_lntEmail;
		private System.Windows.Forms.LinkLabel pAbout_lnkSupport;
		private System.Windows.Forms.Label pAbout_lNameComp;
		private System.Windows.Forms.Label pAbout_lKey;
		private System.Windows.Forms.Button pAbout_bOk;
		private System.Windows.Forms.Label pAbout_lWarning;
		private System.Windows.Forms.Label pAbout_lIcon;
		private System.ComponentModel.IContainer components;
		
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label FullVersion;
		/// <summary>
		/// Built-in texts; InitializeStrings replaces each with a resource value and passes the
		/// built-in text as the fallback.
		/// </summary>
		private string Warning = "This computer program is protected by copyright law and international treaties. Unauthorized reproduction or distribution of this program is prohibited.";
		private string DiagnosticWarning = "You are about to perform diagnostics of your system. The diagnostic\r\nroutine will create a report on your system and email it to support staff\r\nfor analysis. \r\n\r\nDo you want to proceed?";
		private string DiagnosticCaption = "Vendorco Diagnostics";
		/// <summary>
		/// Init runs this through string.Format with 2013, which only changes the text if the
		/// resource value holds a {0} placeholder; this built-in text has none, so it passes
		/// through unchanged.
		/// </summary>
		private string Copyright = "Copyright © 2015 Vendorco Inc.";
		private string Title = "About";
		private Installation inst;
		private string Product, UserName, Company, LicenseVersion, KeyString, ProductUrl, Version;
		private Key KeyWorker;
		
		public About()
		{
			// Required designer variable Initialization
			InitializeComponent();
			
		}

        /// <summary>
        /// Reads this.inst, so it must run after Init assigns that field; the result is always
        /// true.
        /// </summary>
        private bool InitializeStrings()
		{
			Warning = inst.Resource("App/Resources/About/pAbout_lWarning/Text", Warning);
			DiagnosticWarning = inst.Resource("App/Resources/About/DiagnosticWarning",DiagnosticWarning);
			DiagnosticCaption=inst.Resource("App/Resources/About/DiagnosticCaption",DiagnosticCaption);
			Copyright = inst.Resource("App/Resources/About/pAbout_lCopyright/Text", Copyright);
			Title = inst.Resource("App/Resources/About/Title", Title);
			// An empty value here makes ResizeAbout show a contact-support message in place of the
			// e-mail row.
			pAbout_lnkSupport.Text = inst.Resource(string.Format("App/Resources/DllStrings/{0}/gen/SupportEmail", inst.CurrentProduct), "support@vendorco.example");

            return true;
		}

        /// <summary>
        /// Asks KeyWorker for the text of the given license type, but uses the demo license text
        /// whenever not every key is activated. The result is stored in LicenseVersion and also
        /// shown in the license label.
        /// </summary>
        private string SetLicenseText(int nLicense)
        {
            string License = null;
            License = KeyWorker.GetLicenseString((ui.LicenseVersion)nLicense);
            if (KeyWorker.AreAllActivated() == false)
                License = KeyWorker.GetLicenseString(ui.LicenseVersion.DemoVersion);
            LicenseVersion = License;
            pAbout_lLicense.Text = License;
            return License;
        }

		/// <summary>
		/// Init for the installation of the running program.
		/// </summary>
		public bool Init(bool bIsDemo)
		{
			return Init(new Installation(Application.ExecutablePath, true), bIsDemo);
		}

		public bool Init(Installation inst, bool bIsDemo)
		{
            // User documents are loaded before any lookup under User/Activation, which is where
            // the name, company and key are read from below.
            inst.LoadXmlUserDocuments();
			// Assigned before InitializeStrings, which reads the field rather than the parameter.
			this.inst = inst;

			InitializeStrings();

            KeyWorker = new Key();

			Copyright = string.Format(Copyright, 2013);

			pAbout_lCopyright.Text=Copyright;
			
			Product = inst.Resource("App/Resources/DllStrings/"+ inst.CurrentProduct + "/gen/Product", "Vendorco");
			if (inst.IsSuite)
				Product += " " + SelteraResources.General.MultipleFileWizard;

			FullVersion.Text = String.Empty;
			
			Version = inst.CurrentORProduct.BuildVersion;
			pAbout_lProduct.Text = Product + " " + Version;
			this.Text = Title;
			
            // In demo mode the name and key rows stay blank, and license type 0 is passed;
            // SetLicenseText still switches to demo text if keys are not all activated.
            if (!bIsDemo)
            {
                UserName = inst.Resource("User/Activation/Name", "");
                pAbout_lNameComp.Text = UserName;
                Company = inst.Resource("User/Activation/Company", "");
                if (!String.IsNullOrEmpty(Company)) pAbout_lNameComp.Text += ", " + Company;
                KeyString = inst.Resource("User/Activation/Key", "");
                pAbout_lKey.Text = KeyString;
                SetLicenseText(KeyWorker.LicenseType);
            }
            else
            {
                pAbout_lNameComp.Text = "";
                pAbout_lKey.Text = "";
                SetLicenseText(0);
            }
			ProductUrl = inst.Resource("App/Resources/DllStrings/"+ inst.CurrentProduct + "/gen/ProductUrl", "www.vendorco.example");
			pAbout_lnkProduct.Text = ProductUrl;

            LoadIcon(inst.CurrentProduct);
            pAbout_lWarning.Text = Warning;

			// Widens the form when a long URL or product line would be clipped. Example: a link at
			// Left 77 with Width 300 on a 380-wide form gives 389 > 380, so Width becomes 393.
			if (pAbout_lnkProduct.Left + pAbout_lnkProduct.Width +12 > this.Width)
				this.Width = pAbout_lnkProduct.Left + pAbout_lnkProduct.Width +16;
			if (pAbout_lProduct.Left + pAbout_lProduct.Width > this.Width)
				this.Width = pAbout_lProduct.Left + pAbout_lProduct.Width + 12;
			
			ResizeAbout(true, inst);
				
			return true;
		}

        /// <summary>
        /// Stacks each row at the previous row's Y plus its height plus a small gap, so rows that
        /// are empty close up. When resize is true it sets the client height to fit the warning and
        /// then runs once more with false. The warning label and the OK button are bottom-anchored,
        /// so changing ClientSize shifts them, and the second pass puts them back in place.
        /// </summary>
        private void ResizeAbout(bool resize, Installation inst)
        {
            FullVersion.Location = new Point(pAbout_lProduct.Location.X, pAbout_lProduct.Location.Y + pAbout_lProduct.Size.Height + 3);
            if (String.IsNullOrEmpty(FullVersion.Text)) pAbout_lCopyright.Location = new Point(pAbout_lProduct.Location.X, pAbout_lProduct.Location.Y + pAbout_lProduct.Size.Height + 3);
            else pAbout_lCopyright.Location = new Point(pAbout_lCopyright.Location.X, FullVersion.Location.Y + FullVersion.Size.Height + 3);
            pAbout_lnkProduct.Location = new Point(pAbout_lnkProduct.Location.X, pAbout_lCopyright.Location.Y + pAbout_lCopyright.Size.Height + 14);
            if (String.IsNullOrEmpty(pAbout_lnkProduct.Text))
            {
                pAbout_lntEmail.Location = new Point(pAbout_lntEmail.Location.X, pAbout_lCopyright.Location.Y + pAbout_lCopyright.Size.Height + 3);
                pAbout_lnkSupport.Location = new Point(pAbout_lnkSupport.Location.X, pAbout_lCopyright.Location.Y + pAbout_lCopyright.Size.Height + 3);
            }
            else
            {
                pAbout_lntEmail.Location = new Point(pAbout_lntEmail.Location.X, pAbout_lnkProduct.Location.Y + pAbout_lnkProduct.Size.Height + 3);
                pAbout_lnkSupport.Location = new Point(pAbout_lnkSupport.Location.X, pAbout_lnkProduct.Location.Y + pAbout_lnkProduct.Size.Height + 3);
            }
            if (String.IsNullOrEmpty(pAbout_lnkSupport.Text))
            {
                if (String.IsNullOrEmpty(inst.Resource("App/CompanyNameStr", "")))
                {
                    pAbout_lntEmail.Text = inst.Resource("App/Resources/DllStrings/" + inst.CurrentProduct + "/gen/ContactSupportMsg", "Please contact your service provider for Technical Support and product information.");
                    pAbout_lntEmail.MaximumSize = new Size(280, 500);
                    pAbout_lntEmail.Location = new Point(pAbout_lntEmail.Location.X, pAbout_lCopyright.Location.Y + pAbout_lCopyright.Size.Height + 7);
                    pAbout_lNameComp.Location = new Point(pAbout_lNameComp.Location.X, pAbout_lntEmail.Location.Y + pAbout_lntEmail.Size.Height + 7);
                }
                else
                {
                    pAbout_lntEmail.Text = String.Empty;
                    pAbout_lNameComp.Location = new Point(pAbout_lNameComp.Location.X, pAbout_lCopyright.Location.Y + pAbout_lCopyright.Size.Height + 7);
                }
            }
            else pAbout_lNameComp.Location = new Point(pAbout_lNameComp.Location.X, pAbout_lntEmail.Location.Y + pAbout_lntEmail.Size.Height + 7);
            pAbout_lKey.Location = new Point(pAbout_lKey.Location.X, pAbout_lNameComp.Location.Y + pAbout_lNameComp.Size.Height + 2);
            // When both name and key are blank, as in demo mode, the license row takes their place
            // just under the e-mail row.
            if (String.IsNullOrEmpty(pAbout_lNameComp.Text) && String.IsNullOrEmpty(pAbout_lKey.Text)) pAbout_lLicense.Location = new Point(pAbout_lNameComp.Location.X, pAbout_lntEmail.Location.Y + pAbout_lntEmail.Size.Height + 7);
            else pAbout_lLicense.Location = new Point(pAbout_lLicense.Location.X, pAbout_lKey.Location.Y + pAbout_lKey.Size.Height + 9);
            pAbout_lWarning.Location = new Point(pAbout_lWarning.Location.X, pAbout_lLicense.Location.Y + pAbout_lLicense.Size.Height + 5);
            // Bottom-aligns the OK button with the bottom of the warning text.
            pAbout_bOk.Location = new Point(pAbout_bOk.Location.X, pAbout_lWarning.Bottom - pAbout_bOk.Height);

            if (resize)
            {
                // Sets the height to the warning's bottom plus a 12 px margin; the recursive call
                // then lays the rows out again at the new size.
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, pAbout_lWarning.Bounds.Bottom + 12);
                ResizeAbout(false, inst);
            }
        }
		
		private void pAbout_bOk_Click(object sender, System.EventArgs e)
		{
			Log(Installation.LogType.info,"ABOUT: Ok Click");			
		}

		/// <summary>
		/// Adds an [ABOUT] prefix, does nothing before Init has set inst, and swallows any
		/// exception so that logging cannot break the dialog.
		/// </summary>
		private void Log(Installation.LogType type,string text)
		{
			try
			{
				if (inst != null)
				{
					inst.Log(type, "[ABOUT]" + text);
				}
			}
			catch{}
		}
		
		private void pAbout_bDiagnostics_Click(object sender, System.EventArgs e)
		{
		}

		private void pAbout_lnkProduct_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Log(Installation.LogType.info,"ABOUT: Product Link Click");			
				// Passes the URL text to the shell, which opens it with the default handler; any
				// failure is logged instead of thrown.
				Process.Start(ProductUrl);
			}
			catch(Exception ex)
			{
				Log(Installation.LogType.error,"ABOUT: pAbout_lnkProduct_LinkClicked error" + ex.Message + " " + ex.StackTrace);			
			}
		}

        /// <summary>
        /// Builds the path &lt;product folder&gt;\&lt;product&gt;.ico, extracts the icon, appends
        /// it to imageList1 and shows the last image added. On any failure the error is logged and
        /// the designer's default image stays in place.
        /// </summary>
        private void LoadIcon(string product)
        {
            string ProductFile = inst.ProductPath(product);
            // Example: the folder C:\P becomes C:\P\ so that product X resolves to C:\P\X.ico.
            if (!ProductFile.EndsWith("\\"))
                ProductFile += "\\";
            ProductFile += product + ".ico";
            try
            {
                Icon ProductIcon = Icon.ExtractAssociatedIcon(ProductFile);
                imageList1.Images.Add(ProductIcon);
                ProductIcon.Dispose();
                pAbout_lIcon.ImageIndex = imageList1.Images.Count - 1;
            }
            catch (Exception e)
            {
                if (inst != null)
                    inst.Log(Installation.LogType.error, "Load Icon for About Failed with message: " + e.Message);
            }
        }

		private void pAbout_lnkSupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Log(Installation.LogType.info,"ABOUT: Support Link Click");			
				// Opens a new mail to the displayed support address with the product name as its
				// subject.
				Process.Start("mailto:" + pAbout_lnkSupport.Text + "?Subject=" + Product);
			}
			catch(Exception ex)
			{
				Log(Installation.LogType.error,"ABOUT: pAbout_lnkSupport_LinkClicked error" + ex.Message + " " + ex.StackTrace);			
			}						
		}

		#region Windows Form Designer generated code

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components such as imageList1 are owned by the container and are released here only
			// on an explicit dispose.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region InitializeComponent
		/// <summary>
		/// Designer layout; the vertical positions set here are only starting values, since Init
		/// and ResizeAbout move the rows afterward.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::belrara.About));
			this.pAbout_lProduct = new System.Windows.Forms.Label();
			this.pAbout_lCopyright = new System.Windows.Forms.Label();
			this.pAbout_lLicense = new System.Windows.Forms.Label();
			this.pAbout_lnkProduct = new System.Windows.Forms.LinkLabel();
			this.pAbout_lntEmail = new System.Windows.Forms.Label();
			this.pAbout_lnkSupport = new System.Windows.Forms.LinkLabel();
			this.pAbout_lNameComp = new System.Windows.Forms.Label();
			this.pAbout_lKey = new System.Windows.Forms.Label();
			this.pAbout_bOk = new System.Windows.Forms.Button();
			this.pAbout_lWarning = new System.Windows.Forms.Label();
			this.pAbout_lIcon = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.FullVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pAbout_lProduct
			// 
			this.pAbout_lProduct.AutoSize = true;
			this.pAbout_lProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.pAbout_lProduct.Location = new System.Drawing.Point(76, 19);
			this.pAbout_lProduct.Name = "pAbout_lProduct";
			this.pAbout_lProduct.Size = new System.Drawing.Size(80, 13);
			this.pAbout_lProduct.TabIndex = 1;
			this.pAbout_lProduct.Text = "Recovery for";
			// 
			// pAbout_lCopyright
			// 
			this.pAbout_lCopyright.AutoSize = true;
			this.pAbout_lCopyright.Location = new System.Drawing.Point(77, 52);
			this.pAbout_lCopyright.Name = "pAbout_lCopyright";
			this.pAbout_lCopyright.Size = new System.Drawing.Size(51, 13);
			this.pAbout_lCopyright.TabIndex = 2;
			this.pAbout_lCopyright.Text = "Copyright";
			// 
			// pAbout_lLicense
			// 
			this.pAbout_lLicense.AutoSize = true;
			this.pAbout_lLicense.Location = new System.Drawing.Point(76, 145);
			this.pAbout_lLicense.MaximumSize = new System.Drawing.Size(280, 500);
			this.pAbout_lLicense.Name = "pAbout_lLicense";
			this.pAbout_lLicense.Size = new System.Drawing.Size(89, 13);
			this.pAbout_lLicense.TabIndex = 3;
			this.pAbout_lLicense.Text = "Unknown license";
			// 
			// pAbout_lnkProduct
			// 
			this.pAbout_lnkProduct.AutoSize = true;
			this.pAbout_lnkProduct.Location = new System.Drawing.Point(77, 72);
			this.pAbout_lnkProduct.Name = "pAbout_lnkProduct";
			this.pAbout_lnkProduct.Size = new System.Drawing.Size(155, 13);
			this.pAbout_lnkProduct.TabIndex = 4;
			this.pAbout_lnkProduct.TabStop = true;
			this.pAbout_lnkProduct.Text = "http://www.vendorco.example";
			this.pAbout_lnkProduct.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.pAbout_lnkProduct_LinkClicked);
			// 
			// pAbout_lntEmail
			// 
			this.pAbout_lntEmail.AutoSize = true;
			this.pAbout_lntEmail.Location = new System.Drawing.Point(76, 88);
			this.pAbout_lntEmail.Name = "pAbout_lntEmail";
			this.pAbout_lntEmail.Size = new System.Drawing.Size(37, 13);
			this.pAbout_lntEmail.TabIndex = 5;
			this.pAbout_lntEmail.Text = "e-mail:";
			// 
			// pAbout_lnkSupport
			// 
			this.pAbout_lnkSupport.AutoSize = true;
			this.pAbout_lnkSupport.Location = new System.Drawing.Point(112, 88);
			this.pAbout_lnkSupport.Name = "pAbout_lnkSupport";
			this.pAbout_lnkSupport.Size = new System.Drawing.Size(143, 13);
			this.pAbout_lnkSupport.TabIndex = 6;
			this.pAbout_lnkSupport.TabStop = true;
			this.pAbout_lnkSupport.Text = "support@vendorco.example";
			this.pAbout_lnkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.pAbout_lnkSupport_LinkClicked);
			// 
			// pAbout_lNameComp
			// 
			this.pAbout_lNameComp.AutoSize = true;
			this.pAbout_lNameComp.Location = new System.Drawing.Point(76, 108);
			this.pAbout_lNameComp.MaximumSize = new System.Drawing.Size(280, 500);
			this.pAbout_lNameComp.Name = "pAbout_lNameComp";
			this.pAbout_lNameComp.Size = new System.Drawing.Size(85, 13);
			this.pAbout_lNameComp.TabIndex = 7;
			this.pAbout_lNameComp.Text = "Name, Company";
			// 
			// pAbout_lKey
			// 
			this.pAbout_lKey.AutoSize = true;
			this.pAbout_lKey.Location = new System.Drawing.Point(76, 123);
			this.pAbout_lKey.Name = "pAbout_lKey";
			this.pAbout_lKey.Size = new System.Drawing.Size(25, 13);
			this.pAbout_lKey.TabIndex = 8;
			this.pAbout_lKey.Text = "Key";
			// 
			// pAbout_bOk
			// 
			this.pAbout_bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pAbout_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.pAbout_bOk.Location = new System.Drawing.Point(285, 198);
			this.pAbout_bOk.Name = "pAbout_bOk";
			this.pAbout_bOk.Size = new System.Drawing.Size(79, 23);
			this.pAbout_bOk.TabIndex = 9;
			this.pAbout_bOk.Text = "&OK";
			this.pAbout_bOk.UseVisualStyleBackColor = true;
			this.pAbout_bOk.Click += new System.EventHandler(this.pAbout_bOk_Click);
			// 
			// pAbout_lWarning
			// 
			this.pAbout_lWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pAbout_lWarning.AutoSize = true;
			this.pAbout_lWarning.BackColor = System.Drawing.SystemColors.Control;
			this.pAbout_lWarning.Location = new System.Drawing.Point(5, 168);
			this.pAbout_lWarning.MaximumSize = new System.Drawing.Size(253, 0);
			this.pAbout_lWarning.MinimumSize = new System.Drawing.Size(253, 52);
			this.pAbout_lWarning.Name = "pAbout_lWarning";
			this.pAbout_lWarning.Size = new System.Drawing.Size(253, 52);
			this.pAbout_lWarning.TabIndex = 11;
			this.pAbout_lWarning.Text = "This computer program is protected by copyright law and international treaties. " +
    "Unauthorized reproduction or distribution of this program is prohibited.";
			// 
			// pAbout_lIcon
			// 
			this.pAbout_lIcon.ImageKey = "sanet.ico";
			this.pAbout_lIcon.ImageList = this.imageList1;
			this.pAbout_lIcon.Location = new System.Drawing.Point(12, 19);
			this.pAbout_lIcon.Name = "pAbout_lIcon";
			this.pAbout_lIcon.Size = new System.Drawing.Size(53, 54);
			this.pAbout_lIcon.TabIndex = 12;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "sanet.ico");
			// 
			// FullVersion
			// 
			this.FullVersion.AutoSize = true;
			this.FullVersion.Location = new System.Drawing.Point(76, 36);
			this.FullVersion.Name = "FullVersion";
			this.FullVersion.Size = new System.Drawing.Size(58, 13);
			this.FullVersion.TabIndex = 13;
			this.FullVersion.Text = "FullVersion";
			// 
			// About
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(376, 233);
			this.Controls.Add(this.FullVersion);
			this.Controls.Add(this.pAbout_lIcon);
			this.Controls.Add(this.pAbout_lWarning);
			this.Controls.Add(this.pAbout_bOk);
			this.Controls.Add(this.pAbout_lKey);
			this.Controls.Add(this.pAbout_lNameComp);
			this.Controls.Add(this.pAbout_lnkSupport);
			this.Controls.Add(this.pAbout_lntEmail);
			this.Controls.Add(this.pAbout_lnkProduct);
			this.Controls.Add(this.pAbout_lLicense);
			this.Controls.Add(this.pAbout_lCopyright);
			this.Controls.Add(this.pAbout_lProduct);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion
	}
}
