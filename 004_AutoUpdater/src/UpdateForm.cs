/*
 * Shows the offered version in a dialog and drives the update through UpdateManager events.
 * Clicking update starts the msi download. DownloadComplete asks the manager to close the main
 * application, ApplicationClosed starts the installation, and each failure event shows a message
 * and re-enables the button for a retry. Manager events and progress callbacks reach the UI thread
 * through InvokeOnUi, and the checkbox choices are saved when the form closes.
 */
using LordaRio.UI.Common;
using System;
using System.Windows.Forms;

namespace AutoUpdater
{
	/// <summary>
	/// Окно обновления: версия и описание с сервера, загрузка msi, закрытие главного приложения и установка.
	/// </summary>
	public partial class UpdateForm : Form
	{
		#region Private Members

		private const string StringsPath = "App/Strings/Updater/";

		private readonly UpdateManager _updateManager;
		/// <summary>
		/// Set once the download has finished, so a retry after a failed close skips downloading
		/// again.
		/// </summary>
		private bool _msiDownloaded;

		#endregion Private Members

		#region Constructors
		public UpdateForm ( UpdateManager updateManager )
		{
			InitializeComponent();

			_updateManager = updateManager;
			iconBox.Image = Properties.Resources.info;

			string productName = ProductManager.ProductName;
			Text = string.Format ( Str ( "Caption" ), productName );
			lVersion.Text = string.Format ( Str ( "NewVersion" ), productName, _updateManager.Version, _updateManager.GetCurrentVersion() );
			tbNotice.Text = _updateManager.Notice;
			cbUpdateAutomatically.Text = Str ( "UpdateAutomatically" );
			cbUpdateAutomatically.Checked = ProductManager.ConvertResourceStringToBoolean ( ProductManager.ReadResourceDefault ( "User/AutoUpdateEnable", "1" ) );
			cbDontRemind.Text = Str ( "DontRemind" );
			// Checked when the version stored as "don't remind" is the one now offered.
			cbDontRemind.Checked = _updateManager.DontRemindVersion() == _updateManager.Version;
			bUpdate.Text = Str ( "UpdateButton" );
			bCancel.Text = Str ( "CancelButton" );

			_updateManager.DownloadComplete += ( s, e ) => InvokeOnUi ( CloseMainApplication );
			_updateManager.DownloadFailed += ( s, e ) => InvokeOnUi ( () => ShowFailure ( "DownloadFailed" ) );
			_updateManager.ApplicationClosed += ( s, e ) => InvokeOnUi ( LaunchInstallation );
			_updateManager.CantCloseApplication += ( s, e ) => InvokeOnUi ( () => ShowFailure ( "CantClose" ) );
			_updateManager.InstallationFailed += ( s, e ) => InvokeOnUi ( () => ShowFailure ( "InstallationFailed" ) );
			_updateManager.InstallationComplete += ( s, exitCode ) => InvokeOnUi ( () =>
			{
				lStatus.Text = Str ( "InstallationComplete" );
				bCancel.Text = Str ( "CloseButton" );
			} );
		}
		#endregion Constructors

		#region Public function
		/// <summary>
		/// Флаг "Обновлять автоматически", изменённый в главном приложении.
		/// </summary>
		public void SetUpdateAutomaticallyFlag ( bool value )
		{
			InvokeOnUi ( () => cbUpdateAutomatically.Checked = value );
		}
		#endregion Public function

		#region Обновление и Установка

		private void bUpdate_Click ( object sender, EventArgs e )
		{
			// Stays disabled until a failure handler enables it again, which keeps a second click
			// from starting a parallel download or close.
			bUpdate.Enabled = false;
			if ( _msiDownloaded )
			{
				CloseMainApplication();
				return;
			}

			lStatus.Text = string.Format ( Str ( "Downloading" ), 0, 0 );
			_updateManager.StartDownloadMsi ( info => InvokeOnUi ( () =>
			{
				if ( info.FileSizeInBytes > 0 )
					progressBar.Value = (int)Math.Min ( 100, 100 * info.DownloadedInBytes / info.FileSizeInBytes );
				// Shows kilobytes; an unknown size appears as 0.
				lStatus.Text = string.Format ( Str ( "Downloading" ), info.DownloadedInBytes / 1024, Math.Max ( 0, info.FileSizeInBytes ) / 1024 );
			} ) );
		}

		private void CloseMainApplication()
		{
			_msiDownloaded = true;
			progressBar.Value = progressBar.Maximum;
			lStatus.Text = string.Format ( Str ( "Closing" ), ProductManager.ProductName );
			_updateManager.CloseMainApplication();
		}

		private void LaunchInstallation()
		{
			lStatus.Text = Str ( "Installing" );
			_updateManager.LaunchInstallation();
		}

		private void ShowFailure ( string text )
		{
			lStatus.Text = string.Format ( Str ( text ), ProductManager.ProductName );
			bUpdate.Enabled = true;
		}

		private void bCancel_Click ( object sender, EventArgs e )
		{
			Close();
		}

		private void UpdateForm_Load ( object sender, EventArgs e )
		{
			// Сообщения главного приложения ([ClosingSuccess], [RefreshAutoUpdateFlag]).
			_updateManager.StartInputeStream();
		}

		private void UpdateForm_FormClosing ( object sender, FormClosingEventArgs e )
		{
			string product = ProductManager.InternalProductHandle;
			XmlManager.ResourceSet ( product, "AutoUpdateEnable", cbUpdateAutomatically.Checked ? "1" : "0" );
			// Stores the offered version when "don't remind" is checked and an empty string
			// otherwise; the constructor compares against this value.
			XmlManager.ResourceSet ( product, "DontRemindVersion", cbDontRemind.Checked ? _updateManager.Version : "" );
			_updateManager.FormClose();
		}

		#endregion Обновление и Установка

		private static string Str ( string name )
		{
			return ProductManager.ReadResource ( StringsPath + name );
		}

		private void InvokeOnUi ( MethodInvoker action )
		{
			// Calls made after the form is disposed or before its window exists are dropped; from
			// other threads, BeginInvoke queues the action without waiting.
			if ( IsDisposed || !IsHandleCreated ) return;

			if ( InvokeRequired )
				BeginInvoke ( action );
			else
				action();
		}
	}
}
