namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// Where backups are stored; the int value is the BackupOption user setting.
    /// </summary>
    public enum BackupOptions
    {
        Local,
        GoogleDrive,
        OneDrive,
        Dropbox,
        FTP
    }
}
