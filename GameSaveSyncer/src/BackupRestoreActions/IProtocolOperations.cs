/*
 * Provider-neutral operations used by the background jobs: building backup paths for games and
 * custom locations, pruning past a threshold, JSON save metadata, zip saves from a directory or a
 * memory stream, and finding and restoring the latest backup. RestoreGamesBackgroundJob calls
 * GetGameNameOfFolderOrZipWithSaveId, then LastGameSaveBackup, and passes any non-null result to
 * RestoreLatestGameBackup.
 */
using GameSaveSyncerCore.Models;
using Google.Apis.Drive.v3.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public interface IProtocolOperations
    {
        string CreateDirectory(string parent, string folderName);

        /// <summary>
        /// Returns one directory string and hands back, through the out parameter, the directory
        /// that threshold pruning should check.
        /// </summary>
        string GetBackupGameDirectoryInformationForCustomBackups(CustomBackupLocation customBackupLocation, string backupTime, out string directoryToCheckForThreshold);

        Task DeleteGameSavesPastThreshold(string directoryToCheck);

        /// <summary>
        /// The three out parameters return related directory strings built from the game and
        /// backupTime.
        /// </summary>
        void GetBackupGameDirectoryInformationForGameBackups(UserGame userGame, string backupTime, out string gameDir, out string gameDirWithSaveId, out string gameDirectoryWithTime);

        List<GameSaveInformation> GetGameSaveInformationJSON(string directoryOfJSONFile);

        Task SaveZipFile(string directoryToSave, string destinationDirectory, string zipName);

        Task SaveJSONFile(object gameSaveInformation, string directory);

        String GetGameNameOfFolderOrZipWithSaveId(UserGame game);

        /// <summary>
        /// Null means no backup exists; the restore job records such a game as "No backups found".
        /// </summary>
        object LastGameSaveBackup(string directory, string gamename);

        void RestoreLatestGameBackup(object latestBackup, UserGame game);

        void FindGamesByInstall();

        List<GameBackup> GetGameBackupInfo();

        Task SaveZipFileFromMemoryStream(MemoryStream memoryStream, string destinationDirectory, string zipName);

        /// <summary>
        /// A null result makes RestoreCustomBackup skip that location; anything else is passed on
        /// to RestoreLatestCustomBackup.
        /// </summary>
        object GetLastBackupOfCustomBackup(string name, CustomBackupLocation customBackupLocation);

        void RestoreLatestCustomBackup(object latestBackup, CustomBackupLocation customBackup);

        void SignOut();
    }
}
