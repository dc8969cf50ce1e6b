/*
 * Backs the settings screen. Each bindable value is loaded once from the saved application
 * settings, and its setter writes the new value back and saves at once, so every change persists
 * without a separate save step. Some setters also reach into other parts of the app: the
 * scheduling ones add or remove backup and restore jobs through the injected job runner, the
 * license and location setters refresh view models fetched from the service container, and the
 * theme setter switches the live theme. The constructor builds the drive checkboxes from the saved
 * selection. It also checks sign-in state for the cloud service currently chosen as the backup
 * target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.BackupRestoreActions;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.Models;
using HandyControl.Data;
using HandyControl.Themes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;

namespace Game_Save_Syncer.ViewModels;

public class SettingsViewModel : BindableBase
{
    /// <summary>
    /// Taken from the entry assembly, which is the running executable's version.
    /// </summary>
    public string Version { get; set; } = Assembly.GetEntryAssembly().GetName().Version.ToString() ?? "";

    /// <summary>
    /// Starts on the schedule page; ChangeCurrentView can swap it.
    /// </summary>
    private BindableBase _currentView = new ScheduleViewModel();

    private string _license = Settings.Default.License;

    private string _backupLocation = Settings.Default.BackupLocation;

    private bool _restoreFilesOnStartupIfNewer = Settings.Default.RestoreFilesIfNewerOnStartup;

    private bool _startMinimized = Settings.Default.StartMinimized;
    
    private bool _backupGamesWhenGamesExit = Settings.Default.BackupGamesWhenGamesExits;
    
    private bool _backupGamesWhenAppExit = Settings.Default.BackupGamesWhenAppExits;

    private bool _minimizeToSystemTray = Settings.Default.MinimizeToSystemTray;

    private bool _keepAppRunningInBackgroundOnClose = Settings.Default.KeepAppRunningInBackgroundOnClose;

    private int _numberOfBackupsToKeep = Settings.Default.BackupFoldersToKeep;

    private bool _zipBackups = Settings.Default.ZipBackups;

    /// <summary>
    /// Saved settings keep enums as ints, so this cast and the theme cast depend on the enum
    /// members keeping their order. Inserting a member before an existing one would shift what a
    /// saved number means.
    /// </summary>
    private UpdateFrequency _updateFrequency = (UpdateFrequency)Settings.Default.UpdateFrequency;

    private bool _onlyKeepANumberOfBackups = Settings.Default.OnlyKeepANumberOfBackups;

    private ApplicationThemeSetting _userThemeSetting = (ApplicationThemeSetting)Settings.Default.SelectedUserThemeSetting;

    private bool _useAdvancedRestoreOptions { get; set; } = Settings.Default.UseAdvancedRestoreOptions;

    /// <summary>
    /// Dropbox and FTP are left out of the choices offered.
    /// </summary>
    private List<BackupOptions> _backupOptions = Enum.GetValues<BackupOptions>()
        .Where(o => o != BackupOptions.FTP && o != BackupOptions.Dropbox).ToList();
    /// <summary>
    /// Holds the BackupOptions value as an int, matching how it is compared and saved below.
    /// </summary>
    private int _selectedBackupOption { get; set; } = Settings.Default.BackupOption;
    /// <summary>
    /// Read once at construction, so a drive attached later doesn't appear until a new instance is
    /// built.
    /// </summary>
    public List<DriveInfo> DrivesLocalOnComputer { get; } = DriveInfo.GetDrives().ToList();
    public ObservableCollection<CustomDriveInfoCheckbox> DrivesOnComputerCheckBoxes { get; set; } = new ObservableCollection<CustomDriveInfoCheckbox>();
    private bool _scheduleBackups = Settings.Default.ScheduleBackups;
    private string _cronJobScheduleString = Settings.Default.CronJobScheduleString;
    private bool _scheduleRestores = Settings.Default.ScheduleRestores;
    private string _cronJobRestoreScheduleString = Settings.Default.CronJobRestoreScheduleString;

    private bool _findGamesByInstallFolder = Settings.Default.FindGamesByInstallFolder;

    /// <summary>
    /// This is only the initial value; the License setter recomputes it after rechecking the
    /// license.
    /// </summary>
    private bool _hasAccessToFeatures = LicenseStatus.MyLicense != null && LicenseStatus.MyLicense.AccessToFeatures;

    private bool _googleDriveAuthenticated;
    private bool _DropboxAuthenticated;
    private bool _oneDriveAuthenticated;

    public SettingsViewModel(ICronRunnerBackgroundJob cronRunnerBackgroundJob, IGoogleDriveActions googleDriveActions, IOneDriveActions oneDriveActions, IDropboxActions dropboxActions, IProtocolOperations protocolOperations)
    {
        CronRunnerBackgroundJob = cronRunnerBackgroundJob;
        GoogleDriveActions = googleDriveActions;
        OneDriveActions = oneDriveActions;
        DropboxActions = dropboxActions;
        ProtocolOperations = protocolOperations;
        
        // The saved list is comma-separated drive names; a blank or whitespace setting gives an
        // empty list.
        List<string> drivesToFindInstalledGameIn = string.IsNullOrWhiteSpace(Settings.Default.DrivesToScanToFindInstalledGames) ? new List<string>() : Settings.Default.DrivesToScanToFindInstalledGames.Split(',').ToList();
        
        
        // With an empty saved list every drive starts ticked; otherwise all start unticked and the
        // loop below ticks the saved ones. For example, saved "C:\,E:\" on a machine with C, D and
        // E ticks C and E only.
        foreach(var drive in DrivesLocalOnComputer)
            DrivesOnComputerCheckBoxes.Add(new CustomDriveInfoCheckbox{DriveInfo = drive, IsSelected = drivesToFindInstalledGameIn.Count() < 1});
        
        if(drivesToFindInstalledGameIn is not null && drivesToFindInstalledGameIn.Count() >= 1)
            foreach (var drive in drivesToFindInstalledGameIn)
            {
                // Matching is an exact, case-sensitive comparison of drive names; a saved name
                // with no matching drive is ignored.
                var driveCheckBox = DrivesOnComputerCheckBoxes.FirstOrDefault(c => c.DriveInfo.Name.Equals(drive));
                if (driveCheckBox is not null)
                    driveCheckBox.IsSelected = true;
            }
        
        // Handlers are attached only after the initial ticking, so building the list doesn't
        // trigger a save.
        foreach (var item in DrivesOnComputerCheckBoxes)
        {
            item.PropertyChanged += Item_PropertyChanged;
        }
        
        // Only the cloud service currently chosen as the backup target is checked here.
        if (Settings.Default.BackupOption == (int)BackupOptions.GoogleDrive)
        {
            if (GoogleDriveActions.IsAuthenticated())
            {
                GoogleDriveAuthenticated = true;
                GoogleDriveVerifiedEmail = GoogleDriveActions.UserInfo.Email;
                VerifiedUserImage = GoogleDriveActions.UserInfo.Picture;
            }
            else if (!GoogleDriveActions.IsAuthenticated()  && GoogleDriveActions.TokenResponse is not null)
            {
                if(GoogleDriveActions.TokenResponse.ExpiresInSeconds.HasValue)
                    GoogleDriveActions.AuthenticateAndSetDriveService();
            }
        }

        if (Settings.Default.BackupOption == (int)BackupOptions.OneDrive)
        {           
            if (OneDriveActions.IsAuthenticated())
            {
                OneDriveAuthenticated = true;
            }
            else
            {
                OneDriveAuthenticated = false;
                
                // Task.Run only queues the authentication onto the UI dispatcher, so the Wait
                // returns once it is queued, not when sign-in ends. OneDriveAuthenticated stays
                // false on this path.
                Task.Run(async () => { return Application.Current.Dispatcher.BeginInvoke(async Task () => await OneDriveActions.Authenticate());}).Wait();
            }
        }
    }

    ~SettingsViewModel()
    {
        // Detaches the per-drive handlers that the constructor added.
        foreach (var item in DrivesOnComputerCheckBoxes)
        {
            item.PropertyChanged -= Item_PropertyChanged;
        }
    }

    private ICronRunnerBackgroundJob CronRunnerBackgroundJob { get; set; }
    private IGoogleDriveActions GoogleDriveActions { get; set; }
    private IOneDriveActions OneDriveActions { get; set; }
    private IDropboxActions DropboxActions { get; set; }
    private IProtocolOperations ProtocolOperations { get; set; }
    public BindableBase CurrentView
    {
        get => _currentView;
        set
        {
            _currentView = value;
            OnPropertyChanged();
        }
    }
    public string License
    {
        get => _license;
        set
        {
            // The field keeps the trimmed text, while the saved setting gets the value as entered.
            // The license check then runs on the saved data, and feature access is recomputed from
            // its result.
            _license = value.Trim();
            OnPropertyChanged();
            Settings.Default.License = value;
            Settings.Default.Save();
            LicenseStatus.CheckLicense();
            HasAccessToFeatures = LicenseStatus.MyLicense is not null && LicenseStatus.MyLicense.AccessToFeatures;
            // When the container can supply the main window's view model, it is told to refresh
            // its license state.
            MainWindowViewModel mainWindowViewModel = App.ServiceProvider.GetService<MainWindowViewModel>();
            if(mainWindowViewModel is not null)
                mainWindowViewModel.UpdateLicense();
        }
    }
    public string BackupLocation
    {
        get => _backupLocation;
        set
        {
            _backupLocation = value;
            OnPropertyChanged();
            Settings.Default.BackupLocation = value;
            Settings.Default.Save();
            // When the container supplies the home view model, its backup size figure is
            // recomputed for the new location.
            HomeViewModel homeVM = App.ServiceProvider.GetService<HomeViewModel>();
            if(homeVM is not null)
                homeVM.GetGameBackupSize();
        }
    }
    public bool RestoreFilesOnStartupIfNewer
    {
        get => _restoreFilesOnStartupIfNewer;
        set
        {
            _restoreFilesOnStartupIfNewer = value;
            OnPropertyChanged();
            Settings.Default.RestoreFilesIfNewerOnStartup = value;
            Settings.Default.Save();
        }
    }

    public bool StartMinimized
    {
        get => _startMinimized;
        set
        {
            _startMinimized = value;
            OnPropertyChanged();
            Settings.Default.StartMinimized = value;
            Settings.Default.Save();
        }
    }
    
    
    public bool BackupGamesWhenGamesExits
    {
        get => _backupGamesWhenGamesExit;
        set
        {
            _backupGamesWhenGamesExit = value;
            OnPropertyChanged();
            Settings.Default.BackupGamesWhenGamesExits = value;
            Settings.Default.Save();
        }
    }
    
    public bool BackupGamesWhenAppExits
    {
        get => _backupGamesWhenAppExit;
        set
        {
            _backupGamesWhenAppExit = value;
            OnPropertyChanged();
            Settings.Default.BackupGamesWhenAppExits = value;
            Settings.Default.Save();
        }
    }

    public bool MinimizeToSystemTray
    {
        get => _minimizeToSystemTray;
        set
        {
            _minimizeToSystemTray = value;
            OnPropertyChanged();
            Settings.Default.MinimizeToSystemTray = value;
            Settings.Default.Save();
        }
    }

    public bool KeepAppRunningInBackgroundOnClose
    {
        get => _keepAppRunningInBackgroundOnClose;
        set
        {
            _keepAppRunningInBackgroundOnClose = value;
            OnPropertyChanged();
            Settings.Default.KeepAppRunningInBackgroundOnClose = value;
            Settings.Default.Save();
        }
    }
    
    public int NumberOfBackupsToKeep
    {
        get => _numberOfBackupsToKeep;
        set
        {
            // Counts below one are raised to one, so 0 or -3 is stored as 1.
            if (value < 1)
                value = 1;
            _numberOfBackupsToKeep = value;
            OnPropertyChanged();
            Settings.Default.BackupFoldersToKeep = value;
            Settings.Default.Save();
        }
    }
    public bool ZipBackups
    {
        get => _zipBackups;
        set
        {
            _zipBackups = value;
            OnPropertyChanged();
            Settings.Default.ZipBackups = value;
            Settings.Default.Save();
        }
    }

    public string DonateParam => "https://www.patreon.com/c/MiravioSoftwareLLC";
    /// <summary>
    /// These are expression-bodied, so every read builds a new command object.
    /// </summary>
    public ICommand CheckForUpdate => new DelegateCommand(CheckForUpdateOnSite);
    public ICommand OpenFolderDialogCommand => new DelegateCommand(OpenFolderDialog);
    /// <summary>
    /// Lists every UpdateFrequency member in declaration order for the dropdown.
    /// </summary>
    public List<UpdateFrequency> DropdownUpdateFrequency => Enum.GetValues(typeof(UpdateFrequency)).Cast<UpdateFrequency>().ToList();

    public UpdateFrequency UpdateFrequencyValue
    {
        get => _updateFrequency;
        set
        {
            _updateFrequency = value;
            OnPropertyChanged();
            Settings.Default.UpdateFrequency = (int)value;
            Settings.Default.Save();
        }
    }

    public bool OnlyKeepANumberOfBackups
    {
        get => _onlyKeepANumberOfBackups;
        set
        {
            _onlyKeepANumberOfBackups = value;
            OnPropertyChanged();
            Settings.Default.OnlyKeepANumberOfBackups = value;
            Settings.Default.Save();
        }
    }
    
    public List<ApplicationThemeSetting> UserThemeSettings  => Enum.GetValues(typeof(ApplicationThemeSetting)).Cast<ApplicationThemeSetting>().ToList();

    public ApplicationThemeSetting SelectedUserThemeSetting
    {
        get => _userThemeSetting;
        set
        {
            _userThemeSetting = value;
            OnPropertyChanged();
            Settings.Default.SelectedUserThemeSetting = (int)value;
            Settings.Default.Save();
            MainWindow mainWindow = App.ServiceProvider.GetService<MainWindow>();
            // Read back from settings, which have just received the same value cast to int.
            ApplicationThemeSetting selectedTheme = (ApplicationThemeSetting)Settings.Default.SelectedUserThemeSetting;
            try
            {
                // For the system default, the Windows personalization value decides: 0 means apps
                // use the dark theme. Any other value, including the -1 default returned when the
                // value is absent, gives Light.
                if (selectedTheme == ApplicationThemeSetting.SystemDefault)
                {
                    if ((int)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", -1) == 0)
                    {
                        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
                    }
                    else
                    {
                        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
                    }
                }

                if (selectedTheme == ApplicationThemeSetting.Dark)
                {
                    ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
                }

                if (selectedTheme == ApplicationThemeSetting.Light)
                {
                    ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
                }
            }
            catch 
            {
                // Any failure falls back to Light. For example, a missing registry key makes
                // GetValue return null, which fails the int cast.
                ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
            }
        }
    }

    public bool UseAdvancedRestoreOptions
    {
        get => _useAdvancedRestoreOptions;
        set
        {
            _useAdvancedRestoreOptions = value;
            OnPropertyChanged();
            Settings.Default.UseAdvancedRestoreOptions = value;
            Settings.Default.Save();
        }
    }

    public List<BackupOptions> BackupOptionChoices => _backupOptions;

    public int SelectedBackupOption
    {
        get => _selectedBackupOption;
        set
        {
            _selectedBackupOption = value;
            // Cloud targets get a fixed folder name as the stored backup location. Only the saved
            // setting changes; _backupLocation and the bound BackupLocation keep their earlier
            // value.
            if (_selectedBackupOption == (int)BackupOptions.GoogleDrive ||
                _selectedBackupOption == (int)BackupOptions.OneDrive)
            {
                Settings.Default.BackupLocation = "Game Save Syncer";
            }
            Settings.Default.BackupOption = value;
            Settings.Default.Save();
            OnPropertyChanged();
        }
    }

    private string? _googleVerifiedEmail { get;  set; }
    public string? GoogleDriveVerifiedEmail
    {
        get => _googleVerifiedEmail;
        set
        {
            _googleVerifiedEmail = value;
            OnPropertyChanged();
        }
    }

    public string? _verifiedUserImage { get; set; }
    public string? VerifiedUserImage
    {
        get => _verifiedUserImage;
        set
        {
            _verifiedUserImage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Runs sign-in on its own thread because GoogleDriveAuthentication blocks until sign-in
    /// completes. The properties it sets raise change notices from that thread.
    /// </summary>
    public ICommand SignInToGoogleDriveCommand => new DelegateCommand(() =>
    {
        Thread thread = new(() =>
        {
            GoogleDriveAuthentication();
        });
        thread.Start();
    });

    public ICommand SignoutCommand => new DelegateCommand(() =>
    {
        ProtocolOperations.SignOut();
    });

    /// <summary>
    /// The returned task is not awaited, so the command returns at the first await.
    /// OneDriveAuthenticated updates only when sign-in finishes.
    /// </summary>
    public ICommand SignInToOneDriveCommand => new DelegateCommand(() =>
    {
        OneDriveAuthentication();
    });
    
    /// <summary>
    /// Follows the same pattern as OneDrive: the flag is set after the awaited sign-in finishes.
    /// </summary>
    public ICommand SignInToDropboxCommand => new DelegateCommand(() =>
    {
        DropboxAuthentication();
    });
    
    public bool GoogleDriveAuthenticated
    {
        get => _googleDriveAuthenticated;
        set
        {
            _googleDriveAuthenticated = value;
            OnPropertyChanged();
        }
    }

    public bool DropboxAuthenticated
    {
        get => _DropboxAuthenticated;
        set
        {
            _DropboxAuthenticated = value;
            OnPropertyChanged();
        }
    }
    
    private string? _DropboxVerifiedEmail { get; set; }
    public string? DropboxVerifiedEmail
    {
        get => _DropboxVerifiedEmail;
        set
        {
            _DropboxVerifiedEmail = value;
            OnPropertyChanged();
        }
    }

    public bool OneDriveAuthenticated
    {
        get => _oneDriveAuthenticated;
        set
        {
            _oneDriveAuthenticated = value;
            OnPropertyChanged();
        }
    }
    
    private string? _oneDriveVerifiedEmail { get; set; }
    public string? OneDriveVerifiedEmail
    {
        get => _oneDriveVerifiedEmail;
        set
        {
            _oneDriveVerifiedEmail = value;
            OnPropertyChanged();
        }
    }
    
    public bool ScheduleBackups
    {
        get => _scheduleBackups;
        set
        {
            _scheduleBackups = value;
            OnPropertyChanged();
            Settings.Default.ScheduleBackups = value;
            Settings.Default.Save();
            // Turning scheduling on starts the backup scheduler. Turning it off removes the backup
            // job by name and group, which must match the names the job runner registers it under.
            if (value)
            {
                CronRunnerBackgroundJob.StartBackupScheduler();
            }
            else
            {
                CronRunnerBackgroundJob.ClearSpecificJobs("QuartzBackupBackgroundJob", "QuartzBackgroundJobGroup");
            }

        }
    }

    public string CronJobScheduleString
    {
        get => _cronJobScheduleString;
        set
        {
            // Jobs are replaced only when the expression actually differs, and this happens
            // whether or not ScheduleBackups is on. An equal value is still written back and
            // saved.
            if (value != _cronJobScheduleString)
            {
                CronRunnerBackgroundJob.ClearSpecificJobs("QuartzBackupBackgroundJob", "QuartzBackgroundJobGroup");
                CronRunnerBackgroundJob.AddBackupCronJob(value);
            }
            _cronJobScheduleString = value;
            OnPropertyChanged();
            Settings.Default.CronJobScheduleString = value;
            Settings.Default.Save();
        }
    }

    public bool ScheduleRestores
    {
        get => _scheduleRestores;
        set
        {
            _scheduleRestores = value;
            OnPropertyChanged();
            Settings.Default.ScheduleRestores = value;
            Settings.Default.Save();
            // Mirrors ScheduleBackups for the restore job, which shares the same group but has its
            // own job name.
            if (value)
            {
                CronRunnerBackgroundJob.StartRestoreScheduler();
            }
            else
            {
                CronRunnerBackgroundJob.ClearSpecificJobs("QuartzRestoreBackgroundJob", "QuartzBackgroundJobGroup");
            }

        }
    }

    public string CronJobRestoreScheduleString
    {
        get => _cronJobRestoreScheduleString;
        set
        {
            // Applies the same replace-only-on-change rule as the backup schedule, here to the
            // restore job.
            if (value != _cronJobRestoreScheduleString)
            {
                CronRunnerBackgroundJob.ClearSpecificJobs("QuartzRestoreBackgroundJob", "QuartzBackgroundJobGroup");
                CronRunnerBackgroundJob.AddRestoreCronJob(value);
            }

            _cronJobRestoreScheduleString = value;
            OnPropertyChanged();
            Settings.Default.CronJobRestoreScheduleString = value;
            Settings.Default.Save();
        }
    }

    public bool FindGamesByInstallFolder
    {
        get => _findGamesByInstallFolder;
        set
        {
            _findGamesByInstallFolder = value;
            Settings.Default.FindGamesByInstallFolder = value;
            Settings.Default.Save();
            OnPropertyChanged();
        }
    }

    public bool HasAccessToFeatures
    {
        get => _hasAccessToFeatures;
        set { _hasAccessToFeatures = value; OnPropertyChanged(); }
    }
    
    private async Task DropboxAuthentication()
    {
        await DropboxActions.Authenticate();
        DropboxAuthenticated = DropboxActions.IsAuthenticated();
    }
    private void GoogleDriveAuthentication()
    {
        // Blocks until sign-in finishes, which is why it runs on a separate thread. UserInfo is
        // read right after, regardless of what IsAuthenticated reports.
        GoogleDriveActions.AuthenticateAndSetDriveService().Wait();
        GoogleDriveAuthenticated = GoogleDriveActions.IsAuthenticated();
        GoogleDriveVerifiedEmail = GoogleDriveActions.UserInfo.Email;
        VerifiedUserImage = GoogleDriveActions.UserInfo.Picture;
    }

    private async Task OneDriveAuthentication()
    {
        await OneDriveActions.Authenticate();
        OneDriveAuthenticated = OneDriveActions.IsAuthenticated();
    }

    /// <summary>
    /// "General" and unknown names leave the current view in place. "Schedule" always builds a
    /// fresh view model, discarding the old one's state.
    /// </summary>
    public void ChangeCurrentView(string name)
    {
        switch (name)
        {
            case "General":
                break;
            case "Schedule":
                CurrentView = new ScheduleViewModel();
                break;
        }
    }

    /// <summary>
    /// Any property change on any checkbox rewrites the whole saved list from the ticked drives;
    /// for example, C and E ticked gives "C:\,E:\". With none ticked the saved text is empty, which
    /// the constructor reads as every drive selected.
    /// </summary>
    private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        Settings.Default.DrivesToScanToFindInstalledGames = string.Join(',', DrivesOnComputerCheckBoxes.Where(d => d.IsSelected).Select(d => d.DriveInfo.Name).ToList());
        Settings.Default.Save();
    }
    
    
    
    
    private void CheckForUpdateOnSite()
    {
        HTMLExtractor.CheckForUpdate(true);
    }

    private void OpenFolderDialog()
    {
        // The notice is shown before every folder pick, and the path is applied only if the folder
        // dialog returns OK.
        var prompt = System.Windows.MessageBox.Show(
            "You will need to choose a folder that is in a location where all computers have access to. Please choose this same folder for Game Save Syncer on all computers running it. This way all computers will have access to the same data for backups and restoration.",
            "Please Read", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.Yes);

        if (prompt == MessageBoxResult.OK)
        {
            using var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select a folder ",
                UseDescriptionForTitle = true, 
                ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Going through the property saves the path and refreshes the home view's backup
                // size.
                BackupLocation = folderBrowserDialog.SelectedPath;
            }
        }
    }


    /// <summary>
    /// Stored in settings by member position: SystemDefault 0, Light 1, Dark 2.
    /// </summary>
    public enum ApplicationThemeSetting
    {
        SystemDefault,
        Light,
        Dark
    }

    /// <summary>
    /// Also stored by position: None 0, Daily 1, Weekly 2.
    /// </summary>
    public enum UpdateFrequency
    {
        None,
        Daily,
        Weekly
    }
}
