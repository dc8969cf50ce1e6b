/*
 * Hosts the main window and its tray behaviour, and tries to finish a game backup before the app
 * or the Windows session ends. The constructor upgrades stored user settings once and picks the
 * light or dark theme from a saved setting or from the Windows personalization registry value. It
 * also subscribes to session-ending events from both the WPF application and SystemEvents, and to
 * the shared tray notification object. Each shutdown path resolves the backup job from
 * App.ServiceProvider, starts it, and polls IsJobRunning through the dispatcher every 15 ms until
 * it stops. Depending on settings, minimizing or closing may only hide the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Themes;
using Serilog;
using Game_Save_Syncer.Properties;
using Microsoft.Win32;
using Microsoft.Extensions.DependencyInjection;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer.ViewModels;

namespace Game_Save_Syncer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Message Windows sends to top-level windows to ask whether the session may end.
        /// </summary>
        const int WM_QUERYENDSESSION = 0x0011;

        public MainWindow()
        {
            // Set before InitializeComponent; App.OnStartup applies the same 30% sizing again
            // after resolving the window.
            this.Height = (SystemParameters.PrimaryScreenHeight) * 0.3;
            this.Width = (SystemParameters.PrimaryScreenWidth) * 0.3;
            InitializeComponent();
            
            
            // Both this event and SystemEvents.SessionEnding below are handled, and each handler
            // starts a backup when the setting is on.
            Application.Current.SessionEnding += Current_SessionEnding;
            


            if(Settings.Default.UpgradeRequired)
            {
                // ApplicationSettingsBase.Upgrade brings forward user settings kept by a prior
                // install. Clearing and saving the flag stops it from running on later launches.
                Settings.Default.Upgrade();

                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            try
            {
                // Any value outside ApplicationThemeSetting leaves the current theme as it is.
                var themeSetting = (SettingsViewModel.ApplicationThemeSetting)Settings.Default.SelectedUserThemeSetting;
                if (themeSetting == SettingsViewModel.ApplicationThemeSetting.SystemDefault)
                {
                    // Registry.GetValue returns the -1 default when the value name is absent,
                    // which gives Light. If the key itself is missing it returns null, and the
                    // unboxing cast throws; a non-integer value throws too. The catch turns both
                    // of those cases into Light.
                    if ((int)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", -1) == 0)
                        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
                    else
                        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
                }
                if (themeSetting == SettingsViewModel.ApplicationThemeSetting.Dark)
                {
                    ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
                }
                if (themeSetting == SettingsViewModel.ApplicationThemeSetting.Light)
                {
                    ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
                }
            } 
            catch
            {
                ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
            }

            // Subscribed once for the window's lifetime.
            SystemEvents.SessionEnding += this.SystemEvents_SessionEnding;

            // A job sets the balloon's title, then its text; the text shows it.
            NotifyIconInstance.Instance.PropertyChanged += (sender, e) =>
            {
                // BeginInvoke queues the balloon on this window's dispatcher, so it is shown on
                // the UI thread without blocking whoever changed the property.
                if (e.PropertyName == nameof(NotifyIconInstance.BalloonTipText))
                    Dispatcher.BeginInvoke(() => ShowNotification(NotifyIconInstance.Instance.BalloonTipTitleText, NotifyIconInstance.Instance.BalloonTipText, NotifyIconInfoType.Info));
            };
        }

        /// <summary>
        /// Handles only the query-end-session message and returns zero with handled left false, so
        /// default processing still runs. If the job is not running right after StartBackup, it
        /// starts an immediate Windows shutdown instead of waiting.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_QUERYENDSESSION)
            {
                if (Settings.Default.BackupGamesWhenAppExits)
                {
                    var _backupBackgroundJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();
                    _backupBackgroundJob.StartBackup(true);
                    // Wrapping IsJobRunning in a StateChecker lets it be passed to
                    // Dispatcher.Invoke, which returns the bool boxed as an object.
                    StateChecker check = _backupBackgroundJob.IsJobRunning;
                    if (_backupBackgroundJob.IsJobRunning())
                    {
                        // Unlike the other handlers, this Invoke uses the default Send priority.
                        while ((bool)Dispatcher.Invoke(check))
                        {
                            Thread.Sleep(15);
                        }
                    }
                    else
                    {
                        // Runs "shutdown /s /t 0": a shutdown with zero delay and no console
                        // window.
                        ProcessStartInfo proc = new ProcessStartInfo()
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            FileName = "shutdown",
                            Arguments = "/s /t 0"
                        };
                        Process.Start(proc);
                    }

                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The same backup-and-wait as the other handlers, with no shutdown command afterwards.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (Settings.Default.BackupGamesWhenAppExits)
            {
                var _backupBackgroundJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();
                _backupBackgroundJob.StartBackup(true);
                StateChecker check = _backupBackgroundJob.IsJobRunning;
                if (_backupBackgroundJob.IsJobRunning())
                {
                    while ((bool)Dispatcher.Invoke(check, DispatcherPriority.Background))
                    {
                        Thread.Sleep(15);
                    }
                }
            }

        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (this.WindowState)
            {
                case WindowState.Minimized:
                    // A hidden window keeps its Minimized state; NotifyIcon_Click restores it.
                    if (Properties.Settings.Default.MinimizeToSystemTray == true)
                    {
                        this.Hide();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// With KeepAppRunningInBackgroundOnClose, the close is cancelled and the window only
        /// hides. Otherwise, when BackupGamesWhenAppExits is on, the close is held until the backup
        /// ends and then proceeds.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Properties.Settings.Default.KeepAppRunningInBackgroundOnClose == true)
            {
                Hide();
                e.Cancel = true;
            }
            else if (Properties.Settings.Default.BackupGamesWhenAppExits)
            {
                var _backupBackgroundJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();
                _backupBackgroundJob.StartBackup(true);
                StateChecker check = _backupBackgroundJob.IsJobRunning;
                if (_backupBackgroundJob.IsJobRunning())
                {
                    // Below Send priority the dispatcher runs the job's completion while it waits,
                    // which is what ends IsJobRunning.
                    while ((bool)Dispatcher.Invoke(check, DispatcherPriority.Background))
                    {
                        Thread.Sleep(15);
                    }
                }
                
            }
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is hidden right after loading, so it never stays visible on launch.
            if(Properties.Settings.Default.StartMinimized == true)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Shows and activates the window that the tray hid.
        /// </summary>
        private void NotifyIcon_Click(object sender, RoutedEventArgs e)
        {
            Show();
            // Needed because a window hidden by Window_StateChanged is still Minimized, and Show
            // alone would bring it back minimized.
            WindowState = WindowState.Normal;
            Activate();
        }

        public void ShowNotification(string title, string message, NotifyIconInfoType infoType)
        {
            // Called by the NotifyIconInstance handler in the constructor through the dispatcher.
            NotifyIcon.ShowBalloonTip(title, message, infoType);
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // e.Cancel is never set, so this handler waits for the backup but does not stop the
            // session from ending.
            if (e.ReasonSessionEnding == ReasonSessionEnding.Logoff || e.ReasonSessionEnding == ReasonSessionEnding.Shutdown)
            {
                if (Settings.Default.BackupGamesWhenAppExits)
                {
                    var _backupBackgroundJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();
                    _backupBackgroundJob.StartBackup(true);
                    StateChecker check = _backupBackgroundJob.IsJobRunning;
                    if (_backupBackgroundJob.IsJobRunning())
                    {
                        // Below Send priority the dispatcher runs the job's completion while it
                        // waits, which is what ends IsJobRunning.
                        while ((bool)Dispatcher.Invoke(check, DispatcherPriority.Background))
                        {
                            Thread.Sleep(15);
                        }
                    }
                    else if (e.ReasonSessionEnding == ReasonSessionEnding.Shutdown)
                    {
                        // Only a shutdown is carried on here; a logoff just ends the session.
                        ProcessStartInfo proc = new ProcessStartInfo()
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            FileName = "shutdown",
                            Arguments = "/s /t 0"
                        };
                        Process.Start(proc);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Matches IsJobRunning's signature, so the method can be handed to Dispatcher.Invoke as a
        /// Delegate.
        /// </summary>
        private delegate bool StateChecker();
    }
}
