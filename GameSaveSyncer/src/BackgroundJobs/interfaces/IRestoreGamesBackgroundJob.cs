/*
 * Restore job contract: restore all games, restore a given list, or restore custom backup
 * locations, on top of IBackgroundJob's busy check and completion event.
 */
using GameSaveSyncerCore.Models;
using System.Collections.Generic;

namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface IRestoreGamesBackgroundJob : IBackgroundJob
    {
        void StartJob();
        void RestoreSpecificGames(List<UserGame> games, bool createFolderIfNotExistForSave = false);
        void RestoreCustomBackup(List<CustomBackupLocation> customBackups);

    }
}
