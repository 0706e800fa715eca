using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using System.Reflection;
using System.Diagnostics;
using System.IO;

using ObreVel;
using ObreVel.Core;
using ObreVel.Managers;
using ObreVel.Utilities;
using ObreVel.Windows;
using ObreVel.Pages;

using SlingSDK.Core;

namespace SelleVan
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private const string MAIN_WINDOW_TITLE = "SelleVan";
		private const string MAIN_WINDOW_ICON = "pack://application:,,,/main.ico";
		private const string ASSEMBLY_PATH = "Bin";
		private SkinManager _skinManager;
		private SettingsManager _settingsManager;
		private string _absolutePath;
		private SplashWindow _splashWindow;
		private StatisticsWindow _statisticsWindow;
		private ResourceDictionary _playerDictionary;
		private bool _isInitialized;

		private event EventHandler ResourcesInitComplete;

		public App()
			: base()
		{
			CheckForOtherInstance();

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			this.InitializeComponent();

			// Insert code required on object creation below this point.

			_playerDictionary = new ResourceDictionary();

			// Get current exe file path
			_absolutePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Utils.Instance.SDKPath = _absolutePath;

			// For the first installation, copy resources from program file to local app data
			CheckResources();

			_skinManager = new SkinManager();
			LoadGlobalOptions();

			// Create the splash window
			_splashWindow = new SplashWindow();

			// Let's wait until the splash window is closed to show the main window
			_splashWindow.Closed += new EventHandler(SplashWindow_Closed);
			ResourcesInitComplete += new EventHandler(OnInitDone);


			// Load whether we should or not show the splash window
			_splashWindow.ShowIntro = _splashWindow.ShowIntroNewValue = SelleVanSettings.Default.ShowIntro;


			// Create the statistics window
			_statisticsWindow = new StatisticsWindow();
			MainWindow = new SelleVanWindow();
			MainWindow.Closed += new EventHandler(MainWindow_Closed);

			// set the window icon
			MainWindow.Icon = BitmapFrame.Create(new Uri(MAIN_WINDOW_ICON, UriKind.RelativeOrAbsolute));

			PrepareInputsHandling();

			// Open splash window on screen
			OpenSplashWindow();

			// Let's do all the heavy lifting after the splash window is opened
			StartResourcesInit();
		}

		private void CheckResources()
		{
			// Check if this is the first use. Then copy resources from Program Files to Local Application Data.
			string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DefinedValues.APP_NAME_PATH + DefinedValues.GLOBAL_SETTINGS_FILE;
			if (!File.Exists(settingsPath))
			{
				//Copy necessary files from Program Files to Local Application Data
				string sourceDirName = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + DefinedValues.INIT_DATA_PATH;
				string destDirName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DefinedValues.APP_NAME_PATH;
				DirectoryCopy(sourceDirName, destDirName, true);
			}
		}

		private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			if (!Directory.Exists(sourceDirName))
				return;

			DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = dir.GetDirectories();

			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
				if (!Directory.Exists(destDirName))
					return;
			}

			FileInfo[] files = dir.GetFiles();
			foreach(FileInfo file in files)
			{
				string temppath = Path.Combine(destDirName, file.Name);
				if (!File.Exists(temppath))
					file.CopyTo(temppath, false);
			}

			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string temppath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy(subdir.FullName, temppath, copySubDirs);
				}
			}
		}

		private void OpenSplashWindow()
		{
			// set the splash window skin
			_skinManager.SetSkin(_absolutePath + "\\skin\\", "SplashConfig");

			// bring the splash window up
			_splashWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			_splashWindow.Icon = BitmapFrame.Create(new Uri(MAIN_WINDOW_ICON, UriKind.RelativeOrAbsolute));
			_splashWindow.Show();
		}


		private void SplashWindow_Closed(object sender, System.EventArgs e)
		{
			SelleVanSettings.Default.ShowIntro = _splashWindow.ShowIntroNewValue;

			ShowPlayer();
		}


		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Utils.TraceInformation("Unhandled exception: " + e.ExceptionObject.ToString());
		}

		private void MainWindow_Closed(object sender, System.EventArgs e)
		{
			// Main window closed
			this.Shutdown();
		}

		private void OnInitDone(object sender, System.EventArgs e)
		{
			_splashWindow.SetCloseButtonEnabled();
			
			// Resources init is done
			_isInitialized = true;

			if (!_splashWindow.IsIntroActive())
				_splashWindow.Close();
			else
				_splashWindow.AutoClose();
		}

		private void ShowPlayer()
		{
			// Open main window
			this.MainWindow.ShowDialog();
		}

		private void StartResourcesInit()
		{
			// Lets do the app init here
			try
			{
				this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new TaskDelegate(() =>
				{
					InitializeResources();

					// Done
					if (ResourcesInitComplete != null)
						ResourcesInitComplete(this, new EventArgs());
				}));
			}
			catch (Exception ex)
			{
				Utils.TraceException(ex);

				// Done all the same, so that the splash window closes or can be closed
				if (!_isInitialized && ResourcesInitComplete != null)
					ResourcesInitComplete(this, new EventArgs());
			}
		}

		private void InitializeResources()
		{
			string DEFAULT = "[empty]";

			// Create the singleton for the Sling Core API
			string sSlingINIPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DefinedValues.APP_NAME_PATH + DefinedValues.SBCORE_INI;
			SlingDirectoryXAML.SlingCore = new SlingCore(sSlingINIPath);

			// Setting the address.
			if (String.IsNullOrEmpty(SlingDirectoryXAML.SlingCore.SrsAddress) || SlingDirectoryXAML.SlingCore.SrsAddress == DEFAULT)
				SlingDirectoryXAML.SlingCore.SrsAddress = "srs.relay.example";

			// Network settings
			if (!SelleVanSettings.Default.IsDirectConnection)
			{
				SelleVanSettings settings = SelleVanSettings.Default;

				SlingDirectoryXAML.SlingCore.NetworkSettings.ConnectionType = SlingCore.NetworkConnectionType.Proxy;
				SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Port = settings.ProxyPort;
				SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.ServerURL = settings.ProxyAddress;
				SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.UserID = settings.ProxyUsername;
				SlingDirectoryXAML.SlingCore.NetworkSettings.ProxySettings.Password = ObreVel.Utilities.EncDec.Decrypt(settings.ProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
			}


			// Set the skin
			_skinManager.SetSkin(_absolutePath + "\\skin\\", "SkinConfig");

			// Get the privolor object
			SlingDirectoryXAML slingDir = (SlingDirectoryXAML)this.Resources["IxdarelDirectory"];
			if (slingDir != null)
			{
				slingDir.IxdarelList.IxdarelAutoUpdateProperties = true;
				SlingDirectoryXAML.SlingCore.Ixdareles.LANAutoRefreshInterval = DefinedValues.DISCOVERY_INTERVAL; // 3 Seconds
				SlingDirectoryXAML.SlingCore.Ixdareles.LANDiscoveryTimeout = DefinedValues.DISCOVERY_TIMEOUT; // 1 second of inactivity, then port knocking stops
				SlingDirectoryXAML.SlingCore.Ixdareles.LANAutoRefreshEnabled = true;
			}
			Utils.ProcessEvents();
			
			// Load all external files
			string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DefinedValues.APP_NAME_PATH + DefinedValues.GLOBAL_SETTINGS_FILE;
			_settingsManager = new SettingsManager(settingsPath);
			Utils.ProcessEvents();

			// Get the privolor object
			PrivoLor account = (PrivoLor)this.Resources["PrivoLor"];
			if (account != null)
			{
				account.AssignSettingsManager(_settingsManager);
			}
			Utils.ProcessEvents();

			// Assign the SettingsManager to the setup wizard
			PageSetupWizard.setupWizard.AssignSettingsManager(_settingsManager);
			PageAccountsUnderSetupWizard.setupWizard.AssignSettingsManager(_settingsManager);
			PageWelcome.welcomePageSettings.AssignSettingsManager(_settingsManager);

			// Load the configurations
			_settingsManager.LoadFromFile();

			// Update a nonstatic information
			SlingCore slingCore = SlingDirectoryXAML.SlingCore;
			if (slingCore != null)
			{
				ConfigSet configSet = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
				if (configSet != null)
				{
					slingCore.RelayServerUrl = configSet.RelayRequestURL;
				}
			}
		}

		private void CheckForOtherInstance()
		{
			Process current = Process.GetCurrentProcess();
			foreach (Process p in Process.GetProcessesByName(current.ProcessName))
			{
				if (current.Id != p.Id)
				{
					IntPtr wh = p.MainWindowHandle;
					if (wh != IntPtr.Zero)
					{
						NativeMethods.SetForegroundWindow(wh);
					}

					current.Kill();
				}
			}
		}

		private void LoadGlobalOptions()
		{
			// Load all external files
			string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DefinedValues.APP_NAME_PATH + DefinedValues.GLOBAL_SETTINGS_FILE;			
			_settingsManager = new SettingsManager(settingsPath);

			ConfigSet configSet = (ConfigSet)this.Resources["ConfigSet"];
			if (configSet != null)
				configSet.ConfigSettings.AssignSettingsManager(_settingsManager);
			
			// Load the configurations
			_settingsManager.LoadFromFile();

			// Update the configurations
			configSet.Update();
		}


		protected override void OnExit(ExitEventArgs e)
		{
			// Save the settings
			SlingDirectoryXAML slingDir = (SlingDirectoryXAML)this.Resources["IxdarelDirectory"];
			slingDir.CurrentIxdarel = null;
			slingDir.SelectIxdarel = null;

			// Save settings
			try
			{
				SelleVanSettings.Default.Save();
			}
			catch { }

			try
			{
				if (_statisticsWindow != null)
					_statisticsWindow.Close();
			}
			catch { }

			// This will take care of saving all the settings to a file
			try
			{
				_settingsManager.SaveToFile();
			}
			catch { }

			// This will take care of disposing all the players
			try
			{
				Utils.TraceInformation("Disposing Players ...");
				PagePlayVideo.PlayersManager.DisposePlayers();
				Utils.TraceInformation("Disposing Players Done");
			}
			catch (Exception ex)
			{
				Utils.TraceException(ex);
			}

			// Save user preferences
			try
			{
				PrivoLor privoLor = (PrivoLor)this.Resources["PrivoLor"];
				if (privoLor != null)
					privoLor.SaveIxdareles();
			}
			catch { }

			// Dispose all resources
			try
			{
				Utils.TraceInformation("Disposing Resources ...");
				slingDir.DisposeManagedResources();
				Utils.TraceInformation("Disposing Resources Done");
				SlingDirectoryXAML.SlingCore.Dispose();
				SlingDirectoryXAML.SlingCore = null;
			}
			catch (Exception ex)
			{
				Utils.TraceException(ex);
			}
			
			// Restore any possible screensaver changes
			ScreenSaverUtils.RestoreScreenSave();

			Utils.TraceInformation("base.OnExit ...");
			base.OnExit(e);
			Utils.TraceInformation("base.OnExit Done");
		}

		private void PrepareInputsHandling()
		{
			Mouse.Synchronize();

			Keyboard.AddKeyDownHandler(MainWindow, new KeyEventHandler(OnKeyDown));
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			bool isAltPressed = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
			bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

			if (e.SystemKey == Key.I)
			{
				if (isAltPressed)
				{
					if (isShiftPressed)
					{
						ToggleStatisticsWindow();
					}
				}
			}

			if (e.Key == Key.Back)
			{
				// Go back
				GoBack();
			}
		}

		private void GoBack()
		{
			((SelleVanWindow)(MainWindow)).GoBack();
		}

		private void ToggleStatisticsWindow()
		{
			if (_statisticsWindow.IsVisible)
			{
				_statisticsWindow.Close();

				return;
			}

			_statisticsWindow = new StatisticsWindow();
			Keyboard.AddKeyDownHandler(_statisticsWindow, new KeyEventHandler(OnKeyDown));
			_statisticsWindow.Show();
		}

		/// <summary>
		/// Subscribe to Assemble Resolve event to enable loading resources in if they are not in the default
		/// location.
		/// </summary>
		private void SubscribeAssemblyResolve()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			domain.AssemblyResolve += new System.ResolveEventHandler(currentDomain_AssemblyResolve);

		}

		/// <summary>
		/// This handler will be called if an assembly failed to be found.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Let's try to find the assemble in the bin folder.
			string path = ASSEMBLY_PATH;

			// Load this assembly
			Assembly thisExe;
			thisExe = System.Reflection.Assembly.GetExecutingAssembly();

			// Load all assemblies names
			AssemblyName[] nameArray = thisExe.GetReferencedAssemblies();

			// See if the resource is a known resource
			foreach (AssemblyName name in nameArray)
			{
				if (name.FullName.Substring(0, name.FullName.IndexOf(",")) == args.Name.Substring(0, args.Name.IndexOf(",")))
				{
					// Found it, let's see which dll we need to load
					path = Path.Combine(path, args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll");
					break;
				}
			}


			// Load assembly itself
			Assembly thisAssembly = Assembly.LoadFrom(path);

			// Return the assembly
			return thisAssembly;
		}

		private delegate void TaskDelegate();
	}
}
