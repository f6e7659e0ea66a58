/*
 * Main window of the tray application. Closing it only minimizes it, and minimizing moves it from
 * the taskbar to the tray icon. Double-clicking the tray icon restores the last visible state.
 * When the app asks to restart, the window cancels that request and runs its own 30-second
 * countdown on a timer. When the view model asks for a connector token, or the window loads
 * without a token or login, the window opens the connector settings dialog if the broker is not
 * logged in. The state shared across handlers is the countdown timer and counter, the single
 * logger window, and the last visible window state.
 */
using log4net;
using TelteRo.Logging;
using TelteRo.Properties;
using TelteRo.Settings;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using H.NotifyIcon;
using TelteRo.MVVM;
using System.Timers;

namespace TelteRo
{
    using Timer = System.Timers.Timer;

    public partial class MainWindow : Window
    {
        #region Constructors
        public MainWindow()
        {
            InitializeComponent();
            Title = this.ComposeWindowTitle();
            btnRestartCancelCountdown.Click += BtnRestartCancelCountdown_Click;
            Loaded += this.MainWindow_Loaded;
            Unloaded += this.MainWindow_Unloaded;
            Closing += this.MainWindow_Closing;
            DataContextChanged += this.MainWindow_DataContextChanged;
            this.RehookDependencyPropertyChangedEvent(Window.WindowStateProperty, MainWindow_WindowStateChanged);
        }
        #endregion

        #region Methods
        #region Events

        /// <summary>
        /// The old view model is unhooked before the new one is hooked, so the window listens to at
        /// most the view model it shows. The as casts give null for any data context that is not a
        /// MainWindowViewModel.
        /// </summary>
        private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldDataContext = e.OldValue as MainWindowViewModel;
            this.UnhookDataContext(oldDataContext);

            var newDataContext = e.NewValue as MainWindowViewModel;
            this.HookDataContext(newDataContext);
        }

        private void HookDataContext(MainWindowViewModel dataContext)
        {
            dataContext.IfDefined(c => c.ConnectorTokenRequested += this.DataContext_ConnectorTokenRequested);
        }

        private void UnhookDataContext(MainWindowViewModel dataContext)
        {
            dataContext.IfDefined(c => c.ConnectorTokenRequested -= this.DataContext_ConnectorTokenRequested);
        }

        /// <summary>
        /// The view model's token request opens the settings dialog only while the broker is not
        /// logged in.
        /// </summary>
        private void DataContext_ConnectorTokenRequested(object sender, EventArgs e)
        {
            this.TryLoginWithNewConnectorToken();
        }

        /// <summary>
        /// Disabling the timer stops further ticks but leaves the counter where it was. The next
        /// restart request starts again at 30, because StartAppRestartCountdown resets the counter.
        /// </summary>
        private void BtnRestartCancelCountdown_Click(object sender, RoutedEventArgs e)
        {
            this.restartCountdownTimer.IfDefined(t => t.Enabled = false);
            this.pnlRestartCountdown.Visibility = Visibility.Collapsed;
        }

        private string ComposeWindowTitle()
        {
            string version = this.GetType().Assembly.GetCustomAttributes(false)
                .OfType<System.Reflection.AssemblyFileVersionAttribute>()
                .Select(x => " v" + x.Version)
                .FirstOrDefault();
            return "TelteRo" + version;
        }

        /// <summary>
        /// The window takes over a restart request that no other handler has cancelled: it cancels
        /// it and starts the countdown instead. A request that arrives already cancelled is left
        /// alone.
        /// </summary>
        private void CurrentApp_RestartApplicationRequested(object sender, CancelEventArgs e)
        {
            if (e.Cancel == false)
            {
                e.Cancel = true;
                this.StartAppRestartCountdown();
            }
        }

        /// <summary>
        /// A minimized window is off the taskbar, so this is how it returns, in the state
        /// remembered by MainWindow_WindowStateChanged.
        /// </summary>
        private void IcoNotification_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = this.lastVisibleWindowState;
            }
            Show();
            Activate();
        }

        /// <summary>
        /// The window never closes here. Closing is cancelled and the window is minimized into the
        /// tray. Quitting goes through Close_Click, which shuts the application down.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// This runs only at runtime. An empty or whitespace token alone opens nothing while the
        /// broker is logged in, because TryLoginWithNewConnectorToken checks IsLoggedIn again.
        /// Nothing opens either while the window is minimized.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                App.CurrentApp.RestartApplicationRequested += this.CurrentApp_RestartApplicationRequested;

                this.icoNotification.Icon = MainAppResources.App_16x16;
                this.icoNotification.TrayMouseDoubleClick += this.IcoNotification_TrayMouseDoubleClick;


                if (ConnectorSettings.Instance.ConnectorToken.IsEmptyOrWhitespace() || App.CurrentApp.Broker.IsLoggedIn == false)
                {
                    TryLoginWithNewConnectorTokenIfCan();
                }
            }
        }

        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the app-level subscription stops the application from keeping this window
            // as a restart handler after unload.
            App.CurrentApp.IfDefined(a => a.RestartApplicationRequested -= CurrentApp_RestartApplicationRequested);
        }

        private void MainWindow_WindowStateChanged(object sender, EventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // A minimized window leaves the taskbar for the tray; the tray restores the last
            // state that showed it.
            var newWindowState = this.WindowState;
            this.ShowInTaskbar = newWindowState != WindowState.Minimized;
            if (newWindowState != WindowState.Minimized)
                lastVisibleWindowState = newWindowState;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so UI changes are marshalled
        /// through GuiSync.SyncCall. Starting from 30, the first tick shows "29 seconds". The
        /// thirtieth tick reaches 0 and restarts the app without updating the panel.
        /// </summary>
        private void RestartCountdownTimer_Elapsed(Object source, ElapsedEventArgs e)
        {
            restartCountdown--;

            if (restartCountdown < 1)
            {
                TelteRo.App.CurrentApp.RestartSync();
            }
            else
                TelteRo.GuiSync.SyncCall(() =>
                {
                    this.pnlRestartCountdown.Visibility = Visibility.Visible;
                    this.txtRestartCountdown.Text = "Application will restart in '{0}' seconds.".ToCurrentUIFormat(this.restartCountdown);
                });
        }

        /// <summary>
        /// The dialog is built and shown through GuiSync.SyncCall. Only a true dialog result
        /// reloads the broker settings and logs in again. Cancel, or a dialog closed without a
        /// result, leaves the broker untouched.
        /// </summary>
        private void ChangeConnectorSettings()
        {
            GuiSync.SyncCall(() =>
            {
                var settingsDialog = new ConnectorSettingsDialog();
                if (settingsDialog.ShowDialog(this) == true)
                {
                    App.CurrentApp.Broker.ReloadSettings();
                    App.CurrentApp.Broker.Login();
                }
            });
        }

        /// <summary>
        /// The lock keeps concurrent restart requests from creating two timers or resetting a
        /// running countdown. An enabled timer makes the call return at once. The timer is created
        /// once with a one-second interval, and its Elapsed handler is attached only at creation,
        /// so reuse never doubles the ticks.
        /// </summary>
        private void StartAppRestartCountdown()
        {
            lock (this.countdownLocker)
            {
                if (this.restartCountdownTimer != null && this.restartCountdownTimer.Enabled)
                {
                    return;
                }

                if (this.restartCountdownTimer == null)
                {
                    this.restartCountdownTimer = new Timer(1.Seconds().TotalMilliseconds);
                    this.restartCountdownTimer.Elapsed += RestartCountdownTimer_Elapsed;
                }

                this.restartCountdown = 30;
                this.restartCountdownTimer.Enabled = true;
            }
        }

        private void TryLoginWithNewConnectorTokenIfCan()
        {
            // Prompting is skipped while the window is minimized, so a window that loads minimized
            // does not open the dialog.
            if (this.WindowState != WindowState.Minimized)
            {
                this.TryLoginWithNewConnectorToken();
            }
        }

        private void TryLoginWithNewConnectorToken()
        {
            if (App.CurrentApp.Broker.IsLoggedIn == false)
            {
                this.ChangeConnectorSettings();
            }
        }

        private void ConnectorSettings_Click(object sender, RoutedEventArgs e)
        {
            ChangeConnectorSettings();
        }

        private void Logs_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLoggerWindow();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // A left click on the settings button opens its context menu.
            this.btn_Settings.ContextMenu.IsOpen = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.Shutdown();
        }

        private void Restart_Click(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.Restart();
        }

        private void Logger_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLoggerWindow();
        }

        private void Dev_Click(object sender, RoutedEventArgs e)
        {
            new DEV.DevWindow { Owner = this }.Show();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            this.OpenHelp();
        }

        /// <summary>
        /// Any failure to launch the help page is turned into a message box instead of an unhandled
        /// exception.
        /// </summary>
        private void OpenHelp()
        {
            try
            {
                Process.Start("https://help.example/guide/integrations/device-bridge.html");
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot open help");
            }
        }

        /// <summary>
        /// At most one logger window is kept. A second request restores and activates the existing
        /// one. The Closed handler clears the field only if it still holds this window, so a late
        /// close cannot drop a newer window. The logger view model is null when the data context is
        /// not a MainWindowViewModel.
        /// </summary>
        private void ShowLoggerWindow()
        {
            var logWindow = this.loggerWindow;
            if (logWindow == null)
            {
                logWindow = new CustomLoggerWindow();
                logWindow.DataContext = this.FromViewModel(x => x.CustomLoggerViewModel);
                logWindow.Closed += (sender, args) =>
                {
                    if (logWindow == this.loggerWindow)
                    {
                        this.loggerWindow = null;
                    }
                };
                this.loggerWindow = logWindow;
                logWindow.Show();
            }
            else
            {
                logWindow.RestoreIfRequiredAndActivate();
            }
        }
        #endregion
        #endregion
        #region Fields
        /// <summary>
        /// Guards the start check and timer creation in StartAppRestartCountdown.
        /// </summary>
        private readonly object countdownLocker = new object();
        #endregion

        #region Properties
        /// <summary>
        /// Seconds left before restart; each timer tick decrements it.
        /// </summary>
        private int restartCountdown;
        private CustomLoggerWindow loggerWindow;
        private Timer restartCountdownTimer;


        /// <summary>
        /// Returns default(T) for a null selector or a data context that is not a
        /// MainWindowViewModel.
        /// </summary>
        private T FromViewModel<T>(Func<MainWindowViewModel, T> func)
        {
            if (func == null)
            {
                return default(T);
            }

            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel == null)
            {
                return default(T);
            }

            return func(viewModel);
        }


        /// <summary>
        /// Starts as Normal, so a window that was minimized before any other state was seen
        /// restores to Normal.
        /// </summary>
        private WindowState lastVisibleWindowState = WindowState.Normal;
        #endregion
    }
}
