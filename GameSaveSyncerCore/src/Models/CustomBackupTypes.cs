namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// What a custom backup copies: a whole folder or a single file.
    /// </summary>
    public enum CustomBackupTypes
    {
        Folder,
        File
    }
}
