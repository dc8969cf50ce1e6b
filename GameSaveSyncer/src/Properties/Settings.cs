/*
 * Typed access to the user's persisted preferences. Each property reads or writes one named entry
 * of ApplicationSettingsBase through its string indexer and casts the stored object to the
 * declared type. All entries are user-scoped, so values are kept per Windows user, and changes
 * last across runs only once Save is called. Other code reaches every entry through the shared
 * Default instance; for example, GoogleDriveActions reads BackupLocation, OnlyKeepANumberOfBackups
 * and BackupFoldersToKeep from it.
 */
namespace Game_Save_Syncer.Properties {
    
    
    /// <summary>
    /// Generated from the settings designer; edit the settings definition rather than this file, or
    /// the next generation discards the changes.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized returns a wrapper that serializes reads and writes across threads, and
        /// every caller in the process shares this one wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Always returns the same instance, so a value set through Default is seen by every later
        /// read in the process.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The default is True, so this reads true whenever no user value has been stored yet.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                // The key string must match the setting's name, because the indexer looks the
                // setting up by that name.
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                // Setting through the indexer raises SettingChanging and then PropertyChanged. The
                // value stays in memory until Save is called.
                this["UpgradeRequired"] = value;
            }
        }
        
        /// <summary>
        /// An int whose default is 0. The meaning of each number is decided by the code that reads
        /// it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedUserThemeSetting {
            get {
                return ((int)(this["SelectedUserThemeSetting"]));
            }
            set {
                this["SelectedUserThemeSetting"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False until the user turns it on.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BackupGamesWhenAppExits {
            get {
                return ((bool)(this["BackupGamesWhenAppExits"]));
            }
            set {
                this["BackupGamesWhenAppExits"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MinimizeToSystemTray {
            get {
                return ((bool)(this["MinimizeToSystemTray"]));
            }
            set {
                this["MinimizeToSystemTray"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KeepAppRunningInBackgroundOnClose {
            get {
                return ((bool)(this["KeepAppRunningInBackgroundOnClose"]));
            }
            set {
                this["KeepAppRunningInBackgroundOnClose"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartMinimized {
            get {
                return ((bool)(this["StartMinimized"]));
            }
            set {
                this["StartMinimized"] = value;
            }
        }
        
        /// <summary>
        /// The attribute's default parses to DateTime.MinValue, so until a value is stored it is
        /// earlier than any real time.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01T00:00:00")]
        public global::System.DateTime LastBackupDateTime {
            get {
                return ((global::System.DateTime)(this["LastBackupDateTime"]));
            }
            set {
                this["LastBackupDateTime"] = value;
            }
        }
        
        /// <summary>
        /// Stored as a plain int with default 0, so any int can be set here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BackupOption {
            get {
                return ((int)(this["BackupOption"]));
            }
            set {
                this["BackupOption"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ScheduleBackups {
            get {
                return ((bool)(this["ScheduleBackups"]));
            }
            set {
                this["ScheduleBackups"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to an empty string rather than null, so readers get a string even before a
        /// schedule is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CronJobScheduleString {
            get {
                return ((string)(this["CronJobScheduleString"]));
            }
            set {
                this["CronJobScheduleString"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ScheduleRestores {
            get {
                return ((bool)(this["ScheduleRestores"]));
            }
            set {
                this["ScheduleRestores"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to an empty string, like CronJobScheduleString.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CronJobRestoreScheduleString {
            get {
                return ((string)(this["CronJobRestoreScheduleString"]));
            }
            set {
                this["CronJobRestoreScheduleString"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BackupGamesWhenGamesExits {
            get {
                return ((bool)(this["BackupGamesWhenGamesExits"]));
            }
            set {
                this["BackupGamesWhenGamesExits"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string License {
            get {
                return ((string)(this["License"]));
            }
            set {
                this["License"] = value;
            }
        }
        
        /// <summary>
        /// Unlike the other DateTime entries, its default is not DateTime.MinValue. The attribute
        /// string is parsed on the first read when no value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01T00:00:00")]
        public global::System.DateTime LastUpdateFromGameSyncServer {
            get {
                return ((global::System.DateTime)(this["LastUpdateFromGameSyncServer"]));
            }
            set {
                this["LastUpdateFromGameSyncServer"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FindGamesByInstallFolder {
            get {
                return ((bool)(this["FindGamesByInstallFolder"]));
            }
            set {
                this["FindGamesByInstallFolder"] = value;
            }
        }
        
        /// <summary>
        /// Read by GoogleDriveActions.DeleteGameSavesPastThreshold, which does nothing while this
        /// is False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OnlyKeepANumberOfBackups {
            get {
                return ((bool)(this["OnlyKeepANumberOfBackups"]));
            }
            set {
                this["OnlyKeepANumberOfBackups"] = value;
            }
        }
        
        /// <summary>
        /// How many backups DeleteGameSavesPastThreshold keeps, 5 by default. For example, 7
        /// backups with 5 kept means the 2 oldest are deleted.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int BackupFoldersToKeep {
            get {
                return ((int)(this["BackupFoldersToKeep"]));
            }
            set {
                this["BackupFoldersToKeep"] = value;
            }
        }
        
        /// <summary>
        /// The name of the backup root folder. GoogleDriveActions looks for a folder with this name
        /// directly under the Drive root.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Game Save Syncer")]
        public string BackupLocation {
            get {
                return ((string)(this["BackupLocation"]));
            }
            set {
                this["BackupLocation"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FTPAddress {
            get {
                return ((string)(this["FTPAddress"]));
            }
            set {
                this["FTPAddress"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FTPUsername {
            get {
                return ((string)(this["FTPUsername"]));
            }
            set {
                this["FTPUsername"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FTPPassword {
            get {
                return ((string)(this["FTPPassword"]));
            }
            set {
                this["FTPPassword"] = value;
            }
        }
        
        /// <summary>
        /// An int that defaults to 21, the standard FTP control port.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("21")]
        public int FTPPort {
            get {
                return ((int)(this["FTPPort"]));
            }
            set {
                this["FTPPort"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FTPSalt {
            get {
                return ((string)(this["FTPSalt"]));
            }
            set {
                this["FTPSalt"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OneDriveAccessToken {
            get {
                return ((string)(this["OneDriveAccessToken"]));
            }
            set {
                this["OneDriveAccessToken"] = value;
            }
        }
        
        /// <summary>
        /// A string that is empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OneDriveRefreshToken {
            get {
                return ((string)(this["OneDriveRefreshToken"]));
            }
            set {
                this["OneDriveRefreshToken"] = value;
            }
        }
        
        /// <summary>
        /// A single string that is empty by default. Its format is whatever the code that parses it
        /// expects.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DrivesToScanToFindInstalledGames {
            get {
                return ((string)(this["DrivesToScanToFindInstalledGames"]));
            }
            set {
                this["DrivesToScanToFindInstalledGames"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to DateTime.MinValue until a value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01T00:00:00")]
        public global::System.DateTime LastPullFromWiki {
            get {
                return ((global::System.DateTime)(this["LastPullFromWiki"]));
            }
            set {
                this["LastPullFromWiki"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to DateTime.MinValue until a value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01T00:00:00")]
        public global::System.DateTime LastUpdateCheck {
            get {
                return ((global::System.DateTime)(this["LastUpdateCheck"]));
            }
            set {
                this["LastUpdateCheck"] = value;
            }
        }
        
        /// <summary>
        /// An int whose default is 0. The meaning of each number is decided by the code that reads
        /// it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int UpdateFrequency {
            get {
                return ((int)(this["UpdateFrequency"]));
            }
            set {
                this["UpdateFrequency"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RestoreFilesIfNewerOnStartup {
            get {
                return ((bool)(this["RestoreFilesIfNewerOnStartup"]));
            }
            set {
                this["RestoreFilesIfNewerOnStartup"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ZipBackups {
            get {
                return ((bool)(this["ZipBackups"]));
            }
            set {
                this["ZipBackups"] = value;
            }
        }
        
        /// <summary>
        /// A bool flag, False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseAdvancedRestoreOptions {
            get {
                return ((bool)(this["UseAdvancedRestoreOptions"]));
            }
            set {
                this["UseAdvancedRestoreOptions"] = value;
            }
        }
        
        /// <summary>
        /// The attribute supplies a default string, which a stored user value replaces.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://gamesavesyncerrestapi.example")]
        public string GameSaveSyncerServerUrl {
            get {
                // The cast yields the stored string, or the attribute default when nothing is
                // stored.
                return ((string)(this["GameSaveSyncerServerUrl"]));
            }
            set {
                this["GameSaveSyncerServerUrl"] = value;
            }
        }
    }
}
