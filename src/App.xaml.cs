/*
 * Runs the WPF application's lifetime. The constructor loads connector settings, sets up logging
 * and error reporting, exits early when another copy already runs from the same folder, and hooks
 * the startup, exit and unhandled-exception handlers. On startup the UI dispatcher is handed to
 * GuiSync, auto-update polling begins, a watcher process is watched or launched, the IPC server is
 * connected in the background, plugins are loaded into the broker and the main window is shown.
 * Restart requests from an installed update or an IPC message go through RequestRestart, which
 * lets subscribers cancel before the app shuts down with exit code 1.
 */
namespace TelteRo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    using TelteRo.Autoupdate;
    using TelteRo.Collections;
    using TelteRo.Linq;
    using TelteRo.MainApp.IPC;
    using TelteRo.Modules.CardReaderModules.Payworks;
    using TelteRo.Modules.FiscalMachineModules;
    using TelteRo.Modules.KeyCutterModules;
    using TelteRo.Modules.PrintingModule;
    using TelteRo.Modularity;
    using TelteRo.Modularity.Reporters.LogEntries;

    using log4net;
    using log4net.Config;

    public partial class App : Application
    {
        private const string ConnectorTokenKey = "ConnectorToken";

        /// <summary>
        /// Win32 ShowWindow command that restores a minimized window to its previous size and
        /// position; it is used when bringing an already running copy to the front.
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Keeps a separate watcher process running while this app runs; it is started from
        /// OnAppStartup.
        /// </summary>
        private readonly AppWatcherManager appWatcher = new AppWatcherManager();
        private readonly AutoUpdateManager autoUpdate = new AutoUpdateManager();
        private readonly Broker broker = new Broker();
        private readonly IPCServerConnector ipcServer = new IPCServerConnector();
        private readonly PluginManager plugins = new PluginManager();


        /// <summary>
        /// Set only by the /dev flag; it shows the developer controls in the main window and skips
        /// the Run-key registration at startup.
        /// </summary>
        private bool devControlsEnabled;
        /// <summary>
        /// Filled by plugin discovery in InitConnector; each entry is logged and startup then
        /// carries on.
        /// </summary>
        private IList<Exception> pluginLoadExceptions;


        public App()
        {
            // Set before any other setup, so requests made later in this process through
            // ServicePointManager use only TLS 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // With /debug, the debugger prompt is launched only when no debugger is attached yet,
            // so startup can be stepped from here on.
            if (CmdHelper.HasFlag("/debug") == true)
            {
                if (Debugger.IsAttached == false)
                {
                    Debugger.Launch();
                }
            }

            if (CmdHelper.HasFlag("/dev") == true)
            {
                this.devControlsEnabled = true;
            }


            // Settings must be loaded before logging, because the error reporter built in
            // InitializeLoging reads the connector token and platform address from them.
            ConnectorSettings.Instance.LoadOrReset();

            this.InitializeLoging();

            // Checked after logging is set up so the result can be logged; a second copy exits
            // with code 1 before any handler or window exists.
            if (this.IsAlreadyRunning() == true)
            {
                this.Log.LogDebug("Application is already running.");
                Environment.Exit(1);
            }

            this.Startup += this.OnAppStartup;
            this.Exit += this.OnAppExit;

            this.DispatcherUnhandledException += this.App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

            // Called for its side effect of loading the plugin assemblies; the returned array is
            // not kept.
            this.TouchReferencedAssemblies();
        }


        public event EventHandler<CancelEventArgs> RestartApplicationRequested;


        #region Properties

        public static App CurrentApp
        {
            // Casts Application.Current, so AppWatcherManager and the update handler can reach
            // this instance.
            get { return (App)Current; }
        }

        public Broker Broker
        {
            get { return this.broker; }
        }

        public bool DevControlsEnabled
        {
            get { return this.devControlsEnabled; }
        }

        public ILog Log
        {
            // Asks log4net for a logger named after the runtime type on each access instead of
            // holding one in a field.
            get { return LogManager.GetLogger(this.GetType()); }
        }

        /// <summary>
        /// Gets the auto update used in main app. 
        /// </summary>
        internal AutoUpdateManager AutoUpdate
        {
            get { return this.autoUpdate; }
        }


        #endregion Properties

        #region Public Methods

        public Version FindCurrentVersion()
        {
            var versionAttribute = this.GetType()
                .Assembly.GetCustomAttributes(false)
                .OfType<AssemblyFileVersionAttribute>()
                .FirstOrDefault();

            if (versionAttribute != null)
            {
                Version version;
                Version.TryParse(versionAttribute.Version, out version);
                return version;
            }

            return null;
        }

        public string GetStartDirPath()
        {
            // Directory of the entry executable; AppWatcherManager uses it to find the watcher exe
            // and the install flag, and IsAlreadyRunning uses it to match copies.
            var location = Assembly.GetEntryAssembly().Location;
            return System.IO.Path.GetDirectoryName(location);
        }


        /// <summary>
        /// Runs <see cref="Restart"/> but before that sends a cancel request to all pages/windows. If a handler cancels the event then <see cref="Restart"/> is NOT called which cannot cause data loss.
        /// </summary>
        /// <returns>True - application WILL BE restarted; False - event was cancelled by any handler.</returns>
        public bool RequestRestart()
        {
            var args = new CancelEventArgs();
            this.OnRestartApplicationRequested(args);

            if (args.Cancel == true) return false;

            // Off the UI thread, RestartSync only queues the shutdown, so true means the shutdown
            // is scheduled, not that it has happened.
            this.RestartSync();
            return true;
        }

        /// <summary>
        /// Restarts application and shutdown current instance.
        /// </summary>
        public void Restart()
        {
            this.Log.LogDebug("Restarting application.");

            // This only sets exit code 1 and shuts down; no new process is launched here, and
            // OnAppExit then stops the auto-update tasks.
            this.Shutdown(1);
        }

        /// <summary>
        /// Restarts application but syncronously on main application thread.
        /// </summary>
        public void RestartSync()
        {
            // On the UI thread this shuts down at once; from any other thread it is queued on the
            // GUI dispatcher, because Application.Shutdown has to be called on the dispatcher's
            // thread.
            GuiSync.SyncCall(() => this.Restart());
        }
        
        #endregion Public Methods

        #region Protected Methods

        protected virtual void OnRestartApplicationRequested(CancelEventArgs args)
        {
            // RequestRestart reads Cancel as soon as this returns, so a handler's veto has to be
            // set before it returns.
            this.RestartApplicationRequested.Raise(this, args);
        }
        
        #endregion Protected Methods

        #region Private Methods

        private string AddPathQuotationIfRequired(string path)
        {
            // Strips any quotes already at either end and wraps the path in one pair, so a path
            // with spaces stays a single command token and an already quoted path does not end up
            // with doubled quotes.
            return ("\"" + path.Trim('"') + "\"").ToInvariantFormat();
        }

        private void AddStartupKeyToRegistry(string launcherFilePath, string cmdArguments)
        {
            var launcherFilePathWithQuotation = this.AddPathQuotationIfRequired(launcherFilePath);
            if (string.IsNullOrWhiteSpace(launcherFilePathWithQuotation))
            {
                return;
            }

            var finalValue = launcherFilePathWithQuotation;

            // Arguments follow the quoted path after one space, giving the quoted launcher path
            // followed by " /startup".
            if (cmdArguments.IsEmptyOrWhitespace() == false)
            {
                finalValue += " " + cmdArguments;
            }

            const string Path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Windows runs each command in the current user's Run key at logon; the value named
            // TelteRo is overwritten on every startup, so repeated launches keep a single entry.
            RegistryHelper.AccessCurrentUserNodeForWrite(Path, node => node.SetValue("TelteRo", finalValue));
        }

        private void EnsureApplicationStartOnSystemStartup()
        {
            var location = Assembly.GetEntryAssembly().Location;
            var mainAppDir = System.IO.Path.GetDirectoryName(location);
            // GetDirectoryName returns null at a drive root, and in that case nothing is
            // registered.
            if (mainAppDir != null)
            {
                // The launcher is expected one folder above the main app folder, for example
                // Root\TelteRoLauncher.exe beside Root\App\.
                var launcherDir = System.IO.Path.GetDirectoryName(mainAppDir);
                if (launcherDir != null)
                {
                    var launcherExePath = System.IO.Path.Combine(launcherDir, "TelteRoLauncher.exe");

                    this.AddStartupKeyToRegistry(launcherExePath, "/startup");
                }
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only exceptions not already marked handled are logged. Handled stays false here, and
            // the shutdown goes straight through RestartSync, so RestartApplicationRequested
            // subscribers get no chance to cancel it.
            if (e.Handled == false)
            {
                this.Log.LogError(e.Exception, "[App] Unhandled exception occurred.");
                this.RestartSync();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; such objects are ignored instead of
            // logged.
            var exception = e.FromNotNull(x => x.ExceptionObject as Exception);

            if (exception.IsNull())
            {
                return;
            }

            this.Log.LogError(exception, "[App] Unhandled exception.");
        }

        private void OnAppExit(object sender, ExitEventArgs e)
        {
            // Runs when the application exits for any reason, including the Shutdown(1) in
            // Restart.
            this.StopsOtherTasks();
        }

        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            // The dispatcher and the UI-thread mark come first, so every later GuiSync call, such
            // as a restart requested from a background thread, is routed to this thread.
            GuiSync.ChangeGuiDispatcher(this.Dispatcher);
            GuiSync.MarkThisThreadAsUI();

            this.StartAutoUpdate();

            // Set before watching starts, so an exit of the watcher right after launch already
            // triggers a relaunch.
            this.appWatcher.AutoStartProcessAfterExit = true;
            if (this.appWatcher.TryWatchOrStart() == false)
            {
                this.Log.LogWarning("App watcher can not be watched nor started.");
            }

            // Handlers are attached before connecting, so messages and errors from the first
            // connection reach them.
            this.RehookIpcServer();
            // The task is created unstarted and started here; its bool result is not observed, and
            // the retries and sleeps run on a pool thread instead of blocking startup.
            this.TryConnectIpcServerAsync().Start();

            this.InitConnector();

            // Developer runs with /dev do not register the launcher in the Run key.
            if (DevControlsEnabled == false)
            {
                this.EnsureApplicationStartOnSystemStartup();
            }
        }
        private void OnAutoUpdateInstallerInstallEnded(object sender, UpdatePackageInstallResultEventArgs e)
        {
            var result = e.Result;

            if (result.IsNull())
            {
                CurrentApp.Log.LogWarning("Installing ended but has NULL result.");
                return;
            }

            if (result.Succeeded == false)
            {
                CurrentApp.Log.LogWarning("Installing package '{0}' failed.".ToInvariantFormat(result.PackageVersion));
                return;
            }

            CurrentApp.Log.LogDebug("Installing package '{0}' finished.".ToInvariantFormat(result.PackageVersion));

            var installedVersion = VersionHelper.FindNewestInstalledVersion();
            if (installedVersion == null)
            {
                CurrentApp.Log.LogWarning("After install ended the newest installed version was found. Installed package version: '{0}'".ToInvariantFormat(result.PackageVersion));
                return;
            }

            var appVersion = FindCurrentVersion();
            if (appVersion == null)
            {
                CurrentApp.Log.LogWarning("After install ended the currently running version was found. Installed package version: '{0}'".ToInvariantFormat(result.PackageVersion));
                return;
            }

            if (appVersion < installedVersion)
            {
                this.RequestRestart();
            }
        }

        private void OnIpcServerErrorOccured(object sender, ExceptionEventArgs e)
        {
            this.Log.LogError(e.Exception, "[App] IPC error occurred.");
        }

        private void OnIpcServerMessageReceived(object sender, ValueEventArgs<string> e)
        {
            // Exact, case-sensitive match; any other message text is ignored.
            if (e.Value == "RestartApplication")
            {
                this.RequestRestart();
            }
        }


        private void InitConnector()
        {
            // Plugins are discovered before the broker receives them, so Broker.Init runs with the
            // loaded set.
            this.plugins.DiscoverAndLoadAllPlugins(out this.pluginLoadExceptions);

            if ((this.pluginLoadExceptions != null) && (this.pluginLoadExceptions.Count > 0))
            {
                foreach (var ex in this.pluginLoadExceptions)
                {
                    this.Log.LogError(ex, "[App] Pluging could not be loaded.");
                }
            }

            this.broker.Plugins = this.plugins;
            // Each successful login rebuilds the error reporter, which takes the connector token
            // and platform address as they stand in the settings at that moment.
            this.broker.LoginSucceeded += this.Broker_LoginSucceeded;
            this.broker.Init();

            var mainWindowViewModel = new MainWindowViewModel(this.plugins, this.broker);
            mainWindowViewModel.DevControlsVisible = this.DevControlsEnabled;

            var mainWindow = new MainWindow
            {
                DataContext = mainWindowViewModel
            };

            // This is the same flag the Run-key entry gives the launcher; with it the window opens
            // minimized.
            if (CmdHelper.HasFlag("/startup"))
            {
                mainWindow.WindowState = WindowState.Minimized;
            }

            mainWindow.Show();
        }

        private void Broker_LoginSucceeded(object sender, ValueEventArgs<LoginData> e)
        {
            this.InitLogEntriesReporter();
        }

        private void InitializeLoging()
        {
            // The reporter is created before log4net is configured, and AppVersion goes into the
            // global context first so configured layouts can print it; it may be null.
            this.InitLogEntriesReporter();

            GlobalContext.Properties["AppVersion"] = this.FindCurrentVersion();
            XmlConfigurator.Configure();
        }

        private void InitLogEntriesReporter()
        {
            var connectorToken = ConnectorSettings.Instance.ConnectorToken;
            var platformAddress = ConnectorSettings.Instance.PlatformAddress;

            // The testing endpoint is used when the platform address is one of
            // GlobalConstants.TestingEnvironments or begins with the localhost prefix; any other
            // address uses the production endpoint.
            var isTestingEnv = GlobalConstants.TestingEnvironments.Contains(platformAddress) || platformAddress.StartsWith("http://localhost");
            
            
            var endpoint = isTestingEnv.Match(_ => "https://webhook.logentries.com/noformat/logs/TESTING_LOG_TOKEN",
                                              _ => "https://webhook.logentries.com/noformat/logs/PRODUCTION_LOG_TOKEN");

            // Replaces the shared reporter; this runs once during construction and again after
            // each successful login.
            ErrorReporter.Instance = new LogEntriesReporter(endpoint: endpoint, connectorToken: connectorToken);
        }

        private void RehookAutoUpdate()
        {
            // Removing before adding keeps exactly one subscription, however often this runs.
            this.autoUpdate.Installer.InstallEnded -= this.OnAutoUpdateInstallerInstallEnded;
            this.autoUpdate.Installer.InstallEnded += this.OnAutoUpdateInstallerInstallEnded;
        }

        private void RehookIpcServer()
        {
            this.ipcServer.MessageReceived -= this.OnIpcServerMessageReceived;
            this.ipcServer.MessageReceived += this.OnIpcServerMessageReceived;

            this.ipcServer.ErrorOccured -= this.OnIpcServerErrorOccured;
            this.ipcServer.ErrorOccured += this.OnIpcServerErrorOccured;
        }

        private void StartAutoUpdate()
        {
            this.RehookAutoUpdate();

            // The installer paths are set before the timer starts and before the first check.
            this.autoUpdate.Installer.ApplicationRootDirectoryPath = InstallationDirectory.GetExplicitApplicationRootDirectory();
            this.autoUpdate.Installer.DownloadDirectoryPath = IO.IOHelper.GetTempPath("TelteRo", "AutoUpdate", "Download");
            // One hour expressed in milliseconds, 3,600,000, which is the unit the timer interval
            // takes.
            this.autoUpdate.PollingTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
            this.autoUpdate.PollingTimer.Start();

            // Runs one check right away on a pool thread instead of waiting for the first timer
            // tick.
            Task.Run(() => autoUpdate.FeedDownloader.RequestCheckForUpdate());
        }
        
        private void StopsOtherTasks()
        {
            this.autoUpdate.StopTasks();
        }

        private Assembly[] TouchReferencedAssemblies()
        {
            // Naming each plugin type makes the runtime load its assembly when this method runs.
            var referencedTypes = new[]
                                      {
                                          typeof(PrintingPlugin), 
                                          typeof(KeyCutterPlugin), 
                                          typeof(FiscalMachinePlugin), 
                                          typeof(PayworkPlugin)
                                      };

            return referencedTypes.Select(t => t.Assembly).ToArray();
        }

        private bool TryConnectIpcServer()
        {
            return this.TryConnectIpcServer(10, TimeSpan.FromSeconds(5));
        }

        private bool TryConnectIpcServer(int maxAttempts, TimeSpan sleepTime)
        {
            // Each failure is logged and followed by a sleep, the last one included. With the
            // defaults of 10 attempts and 5 seconds, the method gives up after ten failed connects
            // and 50 seconds of sleeping.
            for (var attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    this.ipcServer.Connect();
                    return true;
                }
                catch (Exception ex)
                {
                    this.Log.LogWarning("[App] Could not connected to IPC server.", new { Exception = ex });
                }

                Thread.Sleep(sleepTime);
            }

            this.Log.LogWarning("TryConnectIPCServer failed.");
            return false;
        }
        private Task TryConnectIpcServerAsync()
        {
            // Returned unstarted, so the caller must call Start, as OnAppStartup does.
            return new Task<bool>(this.TryConnectIpcServer);
        }
        private bool IsAlreadyRunning()
        {
            try
            {
                // WMI supplies each process's ExecutablePath, and the join on process id pairs
                // each WMI row with its Process object.
                using (var mos = new ManagementObjectSearcher(queryString: "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var moc = mos.Get())
                {
                    // A process counts as a copy when its executable path contains this start
                    // directory (case-insensitive) and its process name equals this one's; the
                    // list includes this process, so more than one entry means another copy
                    // exists.
                    var currentDirectory = this.GetStartDirPath();
                    var currentProcess = Process.GetCurrentProcess();

                    // WMI query returns a Name of a process, not a ProcessName!!!
                    var runningCopies = moc.Cast<ManagementObject>()
                        .Join(inner: Process.GetProcesses(),
                              outerKeySelector: mo => (uint)mo["ProcessId"],
                              innerKeySelector: p => (uint)p.Id,
                              resultSelector: (mo, p) => new { Process = p, ManagementObject = mo })
                        .Select(j => new
                                         {
                                             Process = j.Process,
                                             Path = (string)j.ManagementObject["ExecutablePath"]
                                         })
                        .Where(p => p.Path.NonEmpty() && p.Path.ToLowerInvariant().Contains(currentDirectory.ToLowerInvariant()) && p.Process.ProcessName.ToLowerInvariant().SafeEquals(currentProcess.ProcessName.ToLowerInvariant()))
                        .ToList();

                    if (runningCopies.IsMultiple())
                    {
                        // The first match that is not this process is brought to the front instead
                        // of this one opening a window.
                        var otherProcess = runningCopies.First(p => p.Process.Id != currentProcess.Id);

                        try
                        {
                            var mainWindowHandle = otherProcess.Process.MainWindowHandle;

                            // A minimized window is restored first, because SetForegroundWindow on
                            // its own leaves it minimized.
                            if (IsIconic(mainWindowHandle))
                            {
                                ShowWindowAsync(mainWindowHandle, SW_RESTORE);
                            }

                            SetForegroundWindow(mainWindowHandle);
                        }
                        catch (Exception ex)
                        {
                            this.Log.LogError(ex);
                            // If the window cannot be activated, the user is told instead; this
                            // still counts as already running.
                            MessageBox.Show("Application is already running.");
                        }
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure in the query is logged and treated as not running, so startup
                // continues.
                this.Log.LogError(ex);
            }

            return false;
        }

        #endregion Private Methods

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
    }
}
