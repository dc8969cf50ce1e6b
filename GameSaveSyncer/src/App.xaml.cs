/*
 * Builds the dependency injection container when the application object is constructed and
 * configures the Serilog file logger there. The container holds the database context, the
 * repository, the windows, views and view models, the background jobs and the cloud and folder
 * backup actions; everything except the context is registered as a singleton. On startup the code
 * resolves those singletons, gives the game, custom-backup and settings views their view models,
 * and points the main window view model at the home view model. It then shows the main window,
 * sized to a fraction of the primary screen. On exit it starts one more backup and spins until the
 * backup job reports it has finished. Exceptions the UI dispatcher does not catch are only logged.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GameSaveSyncerCore.DataAccessLayer;
using Game_Save_Syncer.ViewModels;
using GameSaveSyncerCore.Models;
using Serilog;
using Serilog.Events;
using Microsoft.Extensions.DependencyInjection;
using Game_Save_Syncer.Views;
using Game_Save_Syncer.BackupRestoreActions;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.BackgroundJobs;

namespace Game_Save_Syncer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The handler is attached before the container is built. It leaves e.Handled false, so
            // after logging, WPF still treats the exception as unhandled.
            Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            var serviceCollection = new ServiceCollection();
            ConfigureServices(serviceCollection);
            // Static, so code outside this class, such as MainWindow, can resolve the backup job
            // through App.ServiceProvider.
            ServiceProvider = serviceCollection.BuildServiceProvider();
        }

        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error($"Error not catched: {e.Exception.Message} from source: {e.Exception.Source} at {e.Exception.StackTrace}", e);
        }

        public static ServiceProvider ServiceProvider { get; private set; }

        private void ConfigureServices(ServiceCollection services)
        {
            services.AddDbContext<MasterGameDbContext>();

            setUpGameSyncApplication(services);

            // Because the logger is set in the constructor, it exists before OnStartup runs. With
            // an Information minimum, Debug events like the startup message are not written. Files
            // roll daily or at 1,073,741,824 bytes (1 GiB), at most 31 are kept, and shared lets
            // more than one process write the same file.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File($"{Constants.TMPDirectory}\\Logs\\log.txt", LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1_073_741_824, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 31)
                .CreateLogger();
        }

        private void setUpGameSyncApplication(ServiceCollection services)
        {
            // Each type here is a singleton, so the instance OnStartup wires up is the same one
            // any later resolver gets for the life of the container.
            services.AddSingleton<IDbRepository, LiteDbRepository>();
            services.AddSingleton<MainWindow>();
            services.AddSingleton<MainWindowViewModel>();
            services.AddSingleton<GameViewModel>();
            services.AddSingleton<GameView>();
            services.AddSingleton<SettingsView>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<HomeView>();
            services.AddSingleton<HomeViewModel>();
            services.AddSingleton<LogsView>();
            services.AddSingleton<LogsViewModel>();
            services.AddSingleton<CustomBackup>();
            services.AddSingleton<CustomBackupsViewModel>();
            services.AddSingleton<FTPSettings>();
            services.AddSingleton<IBackupBackgroundJob, BackupBackgroundJob>();
            services.AddSingleton<IFindGamesBackgroundJob, FindGamesBackgroundJob>();
            services.AddSingleton<IRestoreGamesBackgroundJob, RestoreGamesBackgroundJob>();
            services.AddSingleton<IProcessExitedBackgroundJob, ProcessExitedBackgroundJob>();
            services.AddSingleton<IRefreshMasterDbBackgroundJob, RefreshMasterDbBackgroundJob>();
            services.AddSingleton<ICronRunnerBackgroundJob, CronRunnerBackgroundJob>();
            services.AddSingleton<IProtocolOperations, ProtocolOperations>();
            services.AddSingleton<IFolderActions, FolderActions>();
            services.AddSingleton<IGoogleDriveActions, GoogleDriveActions>();
            services.AddSingleton<IOneDriveActions, OneDriveActions>();
            services.AddSingleton<IDropboxActions, DropboxActions>();
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            Log.Logger.Debug($"Application Starting...");
            
            GameViewModel gameViewModel = ServiceProvider.GetService<GameViewModel>();
            GameView gameViewDependency = ServiceProvider.GetService<GameView>();
            gameViewDependency.DataContext = gameViewModel;

            CustomBackupsViewModel customBackupsViewModel = ServiceProvider.GetService<CustomBackupsViewModel>();
            CustomBackup customBackupViewDependency = ServiceProvider.GetService<CustomBackup>();
            customBackupViewDependency.DataContext = customBackupsViewModel;

            //Load home page after all page views have been initialized
            MainWindowViewModel mainWindowViewModel = ServiceProvider.GetService<MainWindowViewModel>();
            mainWindowViewModel.CurrentView = ServiceProvider.GetService<HomeViewModel>();

            // The window is the container's, which the jobs and view models resolve too. It is sized
            // to 30% of the primary screen, e.g. 1920x1080 gives 576 wide by 324 tall.
            MainWindow mainWindow = ServiceProvider.GetService<MainWindow>();
            // Resolves the same MainWindowViewModel instance that was given the home view model
            // above.
            mainWindow.DataContext = ServiceProvider.GetService<MainWindowViewModel>();
            mainWindow.Height = (SystemParameters.PrimaryScreenHeight) * 0.3;
            mainWindow.Width = (SystemParameters.PrimaryScreenWidth) * 0.3;
            mainWindow.Show();

            // The settings view gets its view model only after the window has been shown.
            SettingsViewModel settingsViewModel = ServiceProvider.GetService<SettingsViewModel>();
            SettingsView settingsView = ServiceProvider.GetService<SettingsView>();
            settingsView.DataContext = settingsViewModel;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            IBackupBackgroundJob _backupBackgroundJob = ServiceProvider.GetService<IBackupBackgroundJob>();
            _backupBackgroundJob.StartBackup(false);
            // The empty loop spins on the calling thread, with no pause, until IsJobRunning
            // returns false, so exit is held until the backup finishes.
            while (_backupBackgroundJob.IsJobRunning())
            {
            }
        }
    }
}
