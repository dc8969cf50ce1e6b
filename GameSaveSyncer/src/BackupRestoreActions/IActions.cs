/*
 * Storage operations shared by the Dropbox, Google Drive and OneDrive action interfaces: creating
 * folders, uploading files, saving zips and JSON save metadata, finding and restoring the latest
 * backup, pruning old saves and signing out.
 */
using Google.Apis.Drive.v3.Data;
using System.Collections.Generic;
using System.IO;
using GameSaveSyncerCore.Models;
using System.Threading.Tasks;
using Google.Apis.Drive.v3;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public interface IActions
    {
        public Task DeleteGameSavesPastThreshold(string directoryToCheck);

        public List<GameSaveInformation> ReadJSONFile(string directory);

        public string CreateDirectory(string directory);

        public void UploadFile(FileInfo file, string destination);

        /// <summary>
        /// The backup is typed as object, and the same value is handed back to RestoreGameSave or
        /// RestoreCustomBackupSave, so each provider can use its own backup type.
        /// </summary>
        object GetLatestBackup(string directory);

        public void RestoreGameSave(object latestBackup, UserGame game);

        public Task SaveJSONFile(object gameSaveInformation, string directory);

        public Task SaveZipFile(string directoryToSave, string destinationDirectory);

        void DeleteFile(string directory);

        public Task SaveZipFromFileStream(string parentFolderId, Stream memoryStream, string fileName);

        public List<GameBackup> GetGameBackupInfo();

        public void RestoreCustomBackupSave(object latestBackup, CustomBackupLocation customBackup);

        public void Signout();
    }
}
