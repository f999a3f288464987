/*
 * Checks an update feed on a server for a newer build of the main application and, when there is
 * one, drives the update: download the MSI, close the running application, run msiexec silently,
 * and restart the application afterwards. Start validates the command line, initializes
 * ProductManager, opens standard input and output as a message channel to the main application,
 * reads the feed and compares versions, then blocks in Application.Run while UpdateForm is shown.
 * The form calls StartDownloadMsi, CloseMainApplication and LaunchInstallation, each of which runs
 * on a background thread or timer and reports back through events. Version and MsiPath are set by
 * GetXmlFile and read later. The input thread and the timer share flags with the other methods,
 * and _cancelAllOperations, set by FormClose, stops every later event.
 */
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using UiCommon.src;

namespace AutoUpdater
{
	public class UpdateManager
	{
		#region Private Members

		/// <summary>
		/// Assigned only in ShowUpdateForm; the input thread forwards a refreshed auto-update flag
		/// to it only when it is non-null.
		/// </summary>
		private UpdateForm _updateForm;
		/// <summary>
		/// Set by FormClose and read by the download, timer and install threads, so none of them
		/// raises an event after the form has been closed.
		/// </summary>
		private bool _cancelAllOperations;
		/// <summary>
		/// Static and null until InitializeStreams runs, so OutputStream and InputeStream do
		/// nothing before then or when auto-update is disabled.
		/// </summary>
		private static StreamWriter _streamWriter;
		private static StreamReader _streamReader;

		/// <summary>
		/// Polls once per second for the main application to exit. The starting count of 3 means
		/// CantCloseApplication fires on the third tick with no success, about three seconds after
		/// "[Close]" is sent.
		/// </summary>
		private System.Threading.Timer _waitClosingTimer;
		private const int WaitClosingTimerTickPeriod = 1000;
        private int _waitClosingTimerTicksCount = 3;

		/// <summary>
		/// Set by the input thread when the main application answers "[ClosingSuccess]"; the timer
		/// reads it.
		/// </summary>
		private bool _closingSuccessFlag;
        /// <summary>
        /// Set only when a close request was actually sent. It is copied into
        /// _launchMainApplicationAfterInstall once the application is gone, so the application is
        /// restarted only if it was running when the update began.
        /// </summary>
        private bool _haveLaunchedMainApplication;
        private bool _launchMainApplicationAfterInstall;
        private bool _cantCloseApplication;

		/// <summary>
		/// Passed to msiexec to turn off Windows Installer Restart Manager handling, because
		/// closing the application is done here instead.
		/// </summary>
		private const string MsiRestartManagerControlProp = "MSIRESTARTMANAGERCONTROL=\"Disable\"";

		/// <summary>
		/// The folder of the running updater executable; the downloaded MSI and msi.log are kept
		/// there.
		/// </summary>
		private string TempFolderPath
		{
			get
			{
				return Path.GetDirectoryName(Application.ExecutablePath);
			}
		}

		private string TempMsiFilePath
		{
			get
			{
				// For an MsiPath ending in "/pkg/setup.msi", the result is "setup.msi" placed in
				// TempFolderPath. Valid only after GetXmlFile has set MsiPath.
				return Path.Combine(TempFolderPath, Path.GetFileName(MsiPath));
			}
		}

		private string MsiLogPath
		{
			get
			{
				return Path.Combine(TempFolderPath, "msi.log");
			}
		}
		#endregion Private Members

		#region Constructors
		public UpdateManager () { }
		#endregion Constructors

		#region Public propeties
		/// <summary>
		/// Filled by GetXmlFile from the children of BuildInfo. Version is compared with the
		/// installed build, MsiPath is the download source and Notice is optional.
		/// </summary>
		public string Version;
        public string Notice;
        public string MsiPath; 
        #endregion Public propeties

		#region Public events
		/// <summary>
		/// msiexec exit codes that are treated as a successful install: 3010 means a reboot is
		/// required and 1641 means a reboot was started.
		/// </summary>
		public enum MsiexecExitCodes : int
		{
			Success = 0,
			SuccessRebootRequired = 3010,
			SuccessRebootInitiated = 1641
		}
		/// <summary>
		/// Carries the raw exit code so handlers can tell the two reboot cases apart from plain
		/// success.
		/// </summary>
		public delegate void InstallationCompleteDeleg ( object sender, int exitCode );
		public event InstallationCompleteDeleg InstallationComplete;
		public event EventHandler DownloadComplete;
		public event EventHandler DownloadFailed;
		public event EventHandler ApplicationClosed;
        public event EventHandler CantCloseApplication;
		public event EventHandler InstallationFailed;
        #endregion Public events

		#region Public function
		/// <summary>
		/// Start
		/// </summary>
		/// <returns>0 - Свежая версия. 1 - Есть обновления. 2 - update.exe запущен не через MainApp. 3 - ошибка в коде. 4 - Сервер недоступен.</returns>
		public int Start ()
		{
			try
			{
				// Without command-line parameters, the updater does not check for updates; it
				// relaunches itself and reports RestartInDifferentDir.
				if ( CommandLineParser.NoParams )
				{
					CopyAndStartFromTempDir();
					return (int)AutoUpdateCommonResources.UpdaterMode.RestartInDifferentDir;
				}

				if ( !CheckParameters() ) return (int)AutoUpdateCommonResources.UpdaterMode.WrongCommandLineParameters;

				// Инициализация модуля работы с ресурсами программы.
				ProductManager.InitializeUpdater ( Path.Combine ( CommandLineParser.MainModuleLocation, CommandLineParser.MainModuleName + ".exe" ), Path.GetDirectoryName ( Application.ExecutablePath ), CommandLineParser.MainModuleName );

                // Checked before InitializeStreams, so no pipes are opened when updates are
                // switched off for the product.
                if ( !ProductManager.AutoUpdatesEnable )
                {
					Log ( LogType.Info, "AutoUpdatesEnable - false." );

					return (int)AutoUpdateCommonResources.UpdaterMode.AutoUpdateDisabled;
                }

				// Инициализация потоков ввода\вывода для обмена сообщениями с Главным приложением.
				InitializeStreams();

				// Проверка параметра управления обновлением из файла user.config.
				if ( !ProductManager.ConvertResourceStringToBoolean ( ProductManager.ReadResourceDefault ( "User/AutoUpdateEnable", "1" ) )
					&& !CommandLineParser.IgnoreDontRemindAndUpdateDisableFlag )
				{
					// Reached only when the user setting is off (a missing setting reads as "1",
					// meaning on) and the command line did not ask to ignore it.
					Log ( LogType.Info, "Auto-update disable." );
					Logger.FlushXml();
					return (int)AutoUpdateCommonResources.UpdaterMode.AutoUpdateDisabled;
				}

				// Получения xml файла обновлений с сервера.
				if ( !GetXmlFile() )
				{
					Log ( LogType.Info, "Can't get server xml info file." );
					Logger.FlushXml();
					// A feed that cannot be read or parsed is reported as Normal, not as an error.
					// A WebException is the exception: GetXmlFile rethrows it to the catch below.
					return (int)AutoUpdateCommonResources.UpdaterMode.Normal;
				}

				// Проверка версии.
				if ( CheckIsNewVersion ( GetCurrentVersion(), Version ) )
				{
					// The stored don't-remind version must equal the server version string exactly
					// to suppress the form, and the ignore flag overrides it.
					if ( !CheckDontRemindVersion ( Version ) || CommandLineParser.IgnoreDontRemindAndUpdateDisableFlag )
					{
						Log ( LogType.Info, "Show update form." );

						// Отображение UpdateForm.
						ShowUpdateForm();
						// ShowUpdateForm blocks inside Application.Run, so this value is returned
						// only after the whole UI session, including any install, has ended.
						return (int)AutoUpdateCommonResources.UpdaterMode.ShowWarningWindow;
					}

					return (int)AutoUpdateCommonResources.UpdaterMode.DoseNotRemindAboutThisVersion;
				}
				else
				{
					Log ( LogType.Info, "No update available." );
					Logger.FlushXml();
					return (int)AutoUpdateCommonResources.UpdaterMode.Normal;
				}
			}
			catch ( WebException we )
			{
				Log ( LogType.Error, "Start WebException: " + we.Message + " " + we.StackTrace );

				// The remote server returned an error: (404) File not found.
				if ( we.Status == WebExceptionStatus.ProtocolError )
				{
					// ProtocolError means the server answered with an HTTP error: 404 maps to
					// FileNotFound, 503 to ServerNotAvailable and any other status to Error.
					// Timeouts and connection failures fall through to Error.
					HttpWebResponse response = we.Response as HttpWebResponse;

					if ( response != null )
					{
						switch ( response.StatusCode )
						{
							case HttpStatusCode.NotFound:
								{
									return (int)AutoUpdateCommonResources.UpdaterMode.FileNotFound;
								}
							case HttpStatusCode.ServiceUnavailable:
								{
									return (int)AutoUpdateCommonResources.UpdaterMode.ServerNotAvailable;
								}
							default:
								{
									return (int)AutoUpdateCommonResources.UpdaterMode.Error;
								}
						}
					}
				}

				// Сервер не доступен.
				return (int)AutoUpdateCommonResources.UpdaterMode.Error;
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "Start error: " + ex.Message + " " + ex.StackTrace );
				return (int)AutoUpdateCommonResources.UpdaterMode.ExceptionInUpdater;
			}
		}
		#endregion Public function

		#region Инициализация

		private void Log(LogType type, string text)
		{
			try
			{
				// Logging failures are swallowed so that a broken logger never throws out of the
				// catch blocks that call Log.
				Logger.Log(type, string.Format("[UpdateManager]{0}", text), true);
			}
			catch { }
		}

		/// <summary>
		/// После перемещения update.exe в папку Temp, я предполагаю, что произошло обновление из самого приложения, что означает отсутствие 
		/// параметров командной строки и обновленный update.exe не будет запущен с тестовой средой. Итак запускаем update с параметром /NoValidation.
		/// </summary>
		private void CopyAndStartFromTempDir()
		{
			try
			{
                // Clears the launched-from-main-app marker before the updater relaunches itself.
                AutoUpdateCommonResources.LauchedFromMainApp = false;

				AutoUpdateCommonResources.LaunchUpdateProcessManually();
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "CopyAndStartFromTempDir error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Проверка параметров командной строки. 
		/// </summary>
		/// <returns></returns>
		private bool CheckParameters()
		{
			try
			{
				// Both values are required because they build the main executable path, the
				// process name to look for and the InstallationPath passed to msiexec.
				if ( string.IsNullOrEmpty ( CommandLineParser.MainModuleName ) ) return false;

				if ( string.IsNullOrEmpty ( CommandLineParser.MainModuleLocation ) || !Directory.Exists ( CommandLineParser.MainModuleLocation ) ) return false;

				return true;
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "CheckParameters error: " + ex.Message + " " + ex.StackTrace );
			}
			return false;
		}

		/// <summary>
		/// Инициализация потоков ввода\вывода.
		/// </summary>
		private void InitializeStreams()
		{
			try
			{
				// Messages travel over the updater's own stdout and stdin, which the main
				// application reads and writes line by line.
				_streamWriter = new StreamWriter ( Console.OpenStandardOutput() );
				_streamReader = new StreamReader ( Console.OpenStandardInput() );
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "InitializeStreams error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Запуск потока ввода.
		/// </summary>
		public void StartInputeStream()
		{
			try
			{
				// Background thread, so a blocked ReadLine does not keep the updater alive after
				// the form closes.
				Thread InputeStreamThread = new Thread ( InputeStream );
				InputeStreamThread.Name = "InputeStream";
				InputeStreamThread.IsBackground = true;
				InputeStreamThread.SetApartmentState ( ApartmentState.STA );
				InputeStreamThread.Start();
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "StartInputeStream error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Поток ожидания сообщений от главного приложения.
		/// </summary>
		private void InputeStream()
		{
			try
			{
				if ( _streamReader != null )
				{
					// Reads block until a line arrives. The loop ends only when the main
					// application closes its end of stdin.
					while ( !_streamReader.EndOfStream )
					{
						string line = _streamReader.ReadLine();
						if ( !string.IsNullOrEmpty ( line ) )
						{
							// Exact whole-line tags; any other line is ignored.
							if ( line == "[ClosingSuccess]" )
							{
								_closingSuccessFlag = true;
							}
                            else if ( line == "[CantClose]" )
                            {
                                _cantCloseApplication = true;
                            }
							else if ( line.StartsWith ( "[RefreshAutoUpdateFlag]" ) && line.Length > "[RefreshAutoUpdateFlag]".Length )
							{
								string param = line.Substring ( "[RefreshAutoUpdateFlag]".Length );
								// Обновляем настройку.
								if ( _updateForm != null ) _updateForm.SetUpdateAutomaticallyFlag ( param == "1" );
							}
						}
					}
				}
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "InputeStream error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Сообщение в поток.
		/// </summary>
		/// <param name="line"></param>
		public void OutputStream ( string line )
		{
			try
			{
				if ( _streamWriter != null )
				{
					_streamWriter.WriteLine ( line );
					// Flushed after every line so the main application receives each message
					// immediately instead of when a buffer fills.
					_streamWriter.Flush();
				}
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "OutputStream error: " + ex.Message + " " + ex.StackTrace );
			}
		}
		#endregion Инициализация

		#region Обновление и Установка

		/// <summary>
		/// Получение xml файла обновлений с сервера.
		/// </summary>
		/// <returns></returns>
		private bool GetXmlFile()
		{
			try
			{
				// Путь до xml файла.
                Log ( LogType.Info, "Try to get server xml file." );
                string updateUrl;
				// With no UpdateUrl configured, the method returns false and Start reports Normal.
				if ( !ProductManager.ReadResource ( "Common/UpdateUrl", out updateUrl ) )
				{
					Log ( LogType.Info, "UpdateUrl missing." );
					return false;
				}

				// Получаем xml документ.
				string xmlString = Downloader.GetUpdatesFeed ( updateUrl );
                Log ( LogType.Info, "Server xml file received." );

                XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml ( xmlString );

				// Matches BuildInfo only as the root element. Only its direct children are
				// examined, and a repeated child overwrites the earlier value.
				XmlNode xnod = xmlDoc.SelectSingleNode ( "BuildInfo" );

                if ( xnod == null ) return false;

                foreach ( XmlNode xn in xnod.ChildNodes )
                {
                    if ( xn.Name == "Version" )
                    {
                        Version = xn.InnerText;
                        Log ( LogType.Info, $"Server xml file msi version: {Version}." );
                    }

                    if ( xn.Name == "Notice" )
                    {
                        Notice = xn.InnerText; 
                    }

					if ( xn.Name == "MsiPath" )
					{
                        MsiPath = xn.InnerText;
                        Log ( LogType.Info, $"Server xml file msi path: {MsiPath}." );
                    }
                }

				// Version and MsiPath are both required for an update; Notice may be missing.
				if ( string.IsNullOrEmpty ( Version ) || string.IsNullOrEmpty ( MsiPath ) ) return false;

				return true;
			}
			catch ( WebException )
			{
				// Rethrown so Start can map the HTTP status to a result code. Every other failure
				// is logged and gives false.
				throw;
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "GetXmlFile error: " + ex.Message + " " + ex.StackTrace );
			}
			return false;
		}

		/// <summary>
		/// Получает текущую версию установленной программы.
		/// </summary>
		/// <returns></returns>
		public string GetCurrentVersion ()
		{
			return ProductManager.ReadBuildVersion();
		}

		/// <summary>
		/// Если версия сервера больше установленной, то доступно обновление.
		/// </summary>
		/// <param name="xmlVer"></param>
		/// <returns></returns>
		private bool CheckIsNewVersion ( string current, string xmlVer )
		{
			try
			{
				Log ( LogType.Info, $"Check build version. Current: {current}, server: {xmlVer}." );

                // If the installed version cannot be read, an update is always offered.
                if (string.IsNullOrEmpty(current)) 
                {
					Log ( LogType.Info, "New version: true. Current version missing." );
					return true; 
                }

                char[] delim = { '.' };
				string[] currentArr = current.Split(delim);
				string[] fromServerArr = xmlVer.Split(delim);

				// Compares numerically, segment by segment, treating missing segments as 0. Server
				// "1.2.1" against current "1.2": segments 0 and 1 are equal, then 1 > 0 gives
				// true. "1.10" against "1.9" is newer because 10 > 9. Identical versions leave the
				// loop and give false.
				for ( int i = 0; i < Math.Max ( currentArr.Length, fromServerArr.Length ); i++ )
				{
					// The server segment is passed first, so a positive result means the server
					// version is newer.
					int result = CompareStrings ( i < fromServerArr.Length ? fromServerArr[i] : "0", i < currentArr.Length ? currentArr[i] : "0" );

					if ( result < 0 )
                    {
                        Log ( LogType.Info, "New version: false." );
                        return false;
                    }
                    else if ( result > 0 )
                    {
                        Log ( LogType.Info, "New version: true." );
                        return true;
                    }
				}
			}
			catch ( Exception ex )
			{
				// A non-numeric or oversized segment makes int.Parse throw, and the version is
				// reported as not new.
				Log ( LogType.Error, "CheckIsNewVersion error: " + ex.Message + " " + ex.StackTrace );
			}

            Log ( LogType.Info, "New version*: false." );
            return false;
		}

		/// <summary>
		/// Возвращает 1 если первая строка больше и -1 если меньше, при равенстве - 0.
		/// </summary>
		/// <param name="str1"></param>
		/// <param name="str2"></param>
		/// <returns></returns>
		private int CompareStrings ( string str1, string str2 )
		{
			// Throws on non-digit text or values beyond int range; the caller's catch turns this
			// into "no update".
			int i1 = int.Parse ( str1 );
			int i2 = int.Parse ( str2 );

			if ( i1 > i2 ) return 1;

			if ( i1 < i2 ) return -1;

			return 0;
		}

		/// <summary>
		/// Проверяет, что флаг 'Больше не напоминать' стоит на текущей версии из xml файла.
		/// Если да, то не в старт.
		/// </summary>
		/// <returns></returns>
		private bool CheckDontRemindVersion ( string version )
		{
			try
			{
                string dontRemind = DontRemindVersion();

				Log ( LogType.Info, "Don't remind version: " + dontRemind );

                // Plain string equality, so "1.2" and "1.2.0" count as different versions and the
                // form is shown again.
                if ( DontRemindVersion() == version )
				{
					Log ( LogType.Info, "Don't remind version is equal to current version." );
					return true;
				}
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "CheckDontRemindVersion error: " + ex.Message + " " + ex.StackTrace );
			}
			return false;
		}

        /// <summary>
        /// Get 'don't remind version' from user.config.
        /// </summary>
        /// <returns></returns>
        public string DontRemindVersion()
        {
            return ProductManager.ReadResourceDefault ( "User/DontRemindVersion", "" );
        }

        /// <summary>
        /// Отображение UpdateForm.
        /// </summary>
        private void ShowUpdateForm()
		{
			try
			{
				// The form receives this manager so it can call the public methods.
				// Application.Run blocks the calling thread until the form closes.
				_updateForm = new UpdateForm ( this );
				Application.Run ( _updateForm );
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "ShowUpdateForm error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Скачка msi-файла с обновлениями с сервера.
		/// </summary>
		public void StartDownloadMsi ( Downloader.ReportProgressDelegate onProgress )
		{
			try
			{
				// The progress callback is passed as the thread start argument and cast back in
				// DownloadThread.
				Thread tdownloadThread = new Thread ( DownloadThread );
				tdownloadThread.Name = "downloadThread";
				tdownloadThread.IsBackground = true;
				tdownloadThread.SetApartmentState ( ApartmentState.STA );
				tdownloadThread.Start ( onProgress );
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "StartDownloadMsi error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		private void DownloadThread ( object obj )
		{
			try
			{
				Downloader.ReportProgressDelegate reportProgress = (Downloader.ReportProgressDelegate)obj;

				// The MSI is saved beside the updater, at TempMsiFilePath.
				Downloader.DownloadToFile(MsiPath, TempMsiFilePath, reportProgress);

				// Events are raised on this worker thread, not on the UI thread.
				if ( DownloadComplete != null && !_cancelAllOperations )
				{
					DownloadComplete ( this, EventArgs.Empty );
				}
			}
			catch ( Exception ex )
			{
				if ( DownloadFailed != null && !_cancelAllOperations )
				{
					DownloadFailed ( this, EventArgs.Empty );
				}

				Log ( LogType.Error, "DownloadThread error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Закрывает главное приложение перед установкой.
		/// </summary>
		public void CloseMainApplication()
		{
			try
			{
                // If no process is running and a handler exists, the application is reported
                // closed at once and the restart flag stays false. Without a handler, a close
                // request is still sent.
                if ( HaventMainApplicationProcesses() && ApplicationClosed != null )
                {
					ApplicationClosed ( this, EventArgs.Empty );
                    return;
                }

                _haveLaunchedMainApplication = true;
                // The first tick comes 1000 ms after creation and then every 1000 ms. The timer is
                // created before "[Close]" is written, so an early reply is still seen.
                _waitClosingTimer = new System.Threading.Timer ( _waitClosingTimer_Tick, 0, WaitClosingTimerTickPeriod, WaitClosingTimerTickPeriod );
                OutputStream ( "[Close]" );
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "CloseMainApplication error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		private void _waitClosingTimer_Tick ( object state )
		{
			try
			{
				if ( _cancelAllOperations )
				{
					StopTimer();
					return;
				}

				// Either an acknowledgement from the main application or no matching processes
				// counts as closed. One more second passes before CloseMainProcess and
				// ApplicationClosed.
				if ( _closingSuccessFlag || HaventMainApplicationProcesses() )
				{
					StopTimer();
					Thread.Sleep ( WaitClosingTimerTickPeriod );
					CloseMainProcess();
					_launchMainApplicationAfterInstall = _haveLaunchedMainApplication;

                    if ( ApplicationClosed != null )
					{
						ApplicationClosed ( this, EventArgs.Empty );
					}
					return;
				}

				_waitClosingTimerTicksCount--;

				if ( _waitClosingTimerTicksCount == 0 )
				{
					StopTimer();

                    if ( CantCloseApplication != null )
					{
                        CantCloseApplication( this, EventArgs.Empty );
					}
				}
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "_waitClosingTimer_Tick error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		private void StopTimer()
		{
			// Stopping the period and then disposing prevents further callbacks; a callback
			// already queued can still run.
			_waitClosingTimer.Change ( Timeout.Infinite, Timeout.Infinite );
			_waitClosingTimer.Dispose();
		}

		public bool HaventMainApplicationProcesses()
		{
			int procCount = 0;
			try
			{
				// Process names are matched without ".exe", which is why MainModuleName is passed
				// as it is. On error the count stays 0 and the method reports no processes.
				Process[] localAll = Process.GetProcessesByName ( CommandLineParser.MainModuleName );
				procCount = localAll.Length;
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "ProcessCount error: " + ex.Message + " " + ex.StackTrace );
			}

			if ( procCount == 0 ) return true;

			return false;
		}

		private void CloseMainProcess()
		{
			try
			{
				foreach ( Process proc in Process.GetProcessesByName ( CommandLineParser.MainModuleName ) )
				{
					proc.Close();
				}
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "CloseMainProcess error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Запуск установки.
		/// </summary>
		public void LaunchInstallation()
		{
			try
			{
				// The install runs on its own thread so that WaitForExit does not block the form.
				Thread tinstallationThread = new Thread ( LaunchInstallationThread );
				tinstallationThread.Name = "LaunchInstallation";
				tinstallationThread.IsBackground = true;
				tinstallationThread.SetApartmentState ( ApartmentState.STA );
				tinstallationThread.Start();
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "LaunchInstallation error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		private void LaunchInstallationThread()
		{
			try
			{
				// If the downloaded file is missing, the method only logs and returns; neither
				// InstallationComplete nor InstallationFailed is raised.
				if ( !File.Exists ( TempMsiFilePath ) )
				{
					Log ( LogType.Info, $"Installation. File not found: {(string.IsNullOrEmpty ( TempMsiFilePath ) ? "null" : TempMsiFilePath)}." );
					return;
				}

				Log ( LogType.Info, "LaunchInstallation. Msi path: " + TempMsiFilePath );

				Process msiexecProcess = new Process();
				msiexecProcess.StartInfo.FileName = "msiexec";
				// Builds, for example, /i "<dir>\setup.msi" InstallationPath="<main location>" /qb
				// /L* "<dir>\msi.log" MSIRESTARTMANAGERCONTROL="Disable": install with basic UI,
				// log everything to msi.log, and install into the main application's folder.
				msiexecProcess.StartInfo.Arguments = string.Format ( "/i \"{0}\" InstallationPath=\"{1}\" /qb /L* \"{2}\" {3}",
					TempMsiFilePath,
					CommandLineParser.MainModuleLocation,
					MsiLogPath,
					MsiRestartManagerControlProp );
				msiexecProcess.Start();
				msiexecProcess.WaitForExit();
				int exitCode = msiexecProcess.ExitCode;

				Log ( LogType.Info, $"Installation exit code: {exitCode}." );

				// After FormClose the exit code is still logged, but no event is raised and
				// nothing is restarted.
				if ( !_cancelAllOperations )
				{
					switch ( exitCode )
					{
						case (int)MsiexecExitCodes.Success:
						case (int)MsiexecExitCodes.SuccessRebootRequired:
						case (int)MsiexecExitCodes.SuccessRebootInitiated:
							{
								if ( InstallationComplete != null )
								{
									InstallationComplete ( this, exitCode );
								}

								// Если главное приложение было закрыто для установки, то запускаем его снова.
								if ( _launchMainApplicationAfterInstall )
								{
									// No restart when the exit code is 1641, because Windows is
									// already rebooting.
									if ( exitCode != (int)MsiexecExitCodes.SuccessRebootInitiated )
										LaunchMainApplication();
								}
								break;
							}
						// Any other exit code, including a cancel inside msiexec, is reported as a
						// failure.
						default:
							{
								if ( InstallationFailed != null )
								{
									InstallationFailed ( this, EventArgs.Empty );
								}
								break;
							}
					}
				}
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "LaunchInstallationThread error: " + ex.Message + " " + ex.StackTrace );
				// Unlike the normal path, this failure event is raised even after cancellation.
				if ( InstallationFailed != null )
				{
					InstallationFailed ( this, EventArgs.Empty );
				}
			}
		}

		private void LaunchMainApplication()
		{
			try
			{
				// Укажем флаг, чтобы главное приложение перезапускалось только один раз.
				_launchMainApplicationAfterInstall = false;

				// Starts the main executable again, passing along the original arguments when
				// there were any.
				Process appLauncher = new Process()
				{
					StartInfo =
					{
						FileName = Path.Combine ( CommandLineParser.MainModuleLocation, CommandLineParser.MainModuleName + ".exe" )
					}
				};
				if ( !string.IsNullOrEmpty ( CommandLineParser.MainApplicationArgs ) )
				{
					appLauncher.StartInfo.Arguments = CommandLineParser.MainApplicationArgs;
				}
				appLauncher.Start();
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "LaunchMainApplication error: " + ex.Message + " " + ex.StackTrace );
			}
		}

		/// <summary>
		/// Закрывает все операции в апдейтере.
		/// </summary>
		public void FormClose()
		{
			try
			{
				// Закрыть все операции.
				_cancelAllOperations = true;
				Downloader.ShouldStop = true;

				// If the application was closed for the update and has not been restarted yet, for
				// example after a failed install, it is restarted when the form closes.
				if ( _launchMainApplicationAfterInstall )
				{
					LaunchMainApplication();
				}

				Logger.FlushXml();
			}
			catch ( Exception ex )
			{
				Log ( LogType.Error, "FormClose error: " + ex.Message + " " + ex.StackTrace );
			}
		}
		#endregion Обновление и Установка
	}
}
