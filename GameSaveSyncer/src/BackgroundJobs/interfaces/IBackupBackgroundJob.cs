/*
 * Backup job contract: full backups, optionally flagged as coming from shutdown, backups of chosen
 * games, and backups of custom backup locations.
 */
using GameSaveSyncerCore.Models;
using System.Collections.Generic;

namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface IBackupBackgroundJob : IBackgroundJob
    {
        void StartBackup(bool isFromShuttingDown = false);
        void BackupSpecifiedGames(List<UserGame> userGames);
        void backupCustomBackupLocations(bool isFromShutDown, List<CustomBackupLocation> customBackupLocations = null);
    }
}
