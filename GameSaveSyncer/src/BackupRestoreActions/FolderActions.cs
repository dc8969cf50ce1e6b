/*
 * Manages game-save backups kept in a local folder, where each backup is either a subfolder or a
 * top-level .zip file. DeleteGameSavesPastThreshold and GetLatestBackup both gather those two
 * kinds into one list ordered by LastWriteTimeUtc. Pruning removes the oldest entries, and
 * GetLatestBackup returns the newest one, which RestoreGameSave then copies into each folder key
 * that DirectoryExtractor returns for the game's save location. Zip backups are first extracted
 * into a temporary folder under Constants.TMPDirectory. A successful zip restore stores the
 * current UTC time in the game's options, and later restores are compared against that time.
 */
using GameSaveSyncerCore.Models;
using Serilog;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Directory = System.IO.Directory;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Game_Save_Syncer.BackupRestoreActions
{
    // Singleton
    public sealed class FolderActions : IFolderActions, IActions
    {
        /// <summary>
        /// Created when the type is first initialised, and returned by Instance.
        /// </summary>
        private static readonly FolderActions instance = new FolderActions();

        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so the
        /// instance field is set up just before the class is first used.
        /// </summary>
        static FolderActions() { }

        /// <summary>
        /// Being public, this lets callers build more instances than Instance; the class has no
        /// instance state, so every instance behaves the same.
        /// </summary>
        public FolderActions() { }

        public static FolderActions Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Runs only when OnlyKeepANumberOfBackups is set; with 7 backups and BackupFoldersToKeep
        /// of 5, the 2 oldest are deleted. Contains no await, so it runs synchronously.
        /// </summary>
        public async Task DeleteGameSavesPastThreshold(string directoryToCheck)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(directoryToCheck);
            DirectoryInfo[] subDirectories = dirInfo.GetDirectories();
            // Only zips directly in this folder count, so a zip inside a folder backup stays part of
            // that backup.
            FileInfo[] files = dirInfo.GetFiles("*.zip", SearchOption.TopDirectoryOnly);
            // A dynamic list lets DirectoryInfo and FileInfo entries be sorted together, with
            // LastWriteTimeUtc resolved at run time.
            List<dynamic> listOfAllBackups = new List<dynamic>();
            listOfAllBackups.AddRange(subDirectories);
            listOfAllBackups.AddRange(files);

            if (listOfAllBackups != null && Settings.Default.OnlyKeepANumberOfBackups && listOfAllBackups.Count() > Settings.Default.BackupFoldersToKeep)
            {
                // Ascending order puts the oldest first, so Take selects exactly the surplus.
                var valuesToDelete = listOfAllBackups.OrderBy(d => d.LastWriteTimeUtc).Take(listOfAllBackups.Count() - Settings.Default.BackupFoldersToKeep);
                foreach (dynamic backup in valuesToDelete)
                {
                    // Folder backups are deleted recursively with their contents; anything else is
                    // a zip file.
                    if (backup.GetType() == typeof(DirectoryInfo))
                    {
                        Directory.Delete(backup.FullName, true);
                    }
                    else
                    {
                        new FileInfo(backup.FullName).Delete();
                    }
                }
            }
        }

        public async Task SaveZipFile(string directoryToSave, string destinationDirectory)
        {
            // The second argument is the path of the zip file to create, and an existing file at
            // that path makes the call throw.
            ZipFile.CreateFromDirectory(directoryToSave, destinationDirectory);
        }

        public async Task SaveJSONFile(dynamic gameSaveInformation, string directory)
        {
            // CreateText overwrites any existing file at this path.
            using (StreamWriter writer = File.CreateText(directory))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(writer, gameSaveInformation);
            }
        }

        public List<GameSaveInformation> ReadJSONFile(string directory)
        {
            List<GameSaveInformation> gameSaves = new List<GameSaveInformation>();
            using (StreamReader reader = new StreamReader(directory))
            {
                // Replaces the empty list created above, so a file holding JSON null yields null.
                gameSaves = JsonConvert.DeserializeObject<List<GameSaveInformation>>(reader.ReadToEnd());
            }

            return gameSaves;
        }

        public string CreateDirectory(string directory)
        {
            // Returns the full path and does nothing if the folder already exists.
            return Directory.CreateDirectory(directory).FullName;
        }

        public void UploadFile(FileInfo file, string destination)
        {
            // The copy does not overwrite, so a file with the same name already in destination
            // throws.
            File.Copy(file.FullName, destination + "\\" + file.Name);
        }

        public dynamic GetLatestBackup(string directory)
        {
            // See if it's a .zip or folder that was used for storing the saves.
            if (!Directory.Exists(directory))
            {
                // Returns null when the folder is missing, and FirstOrDefault below also returns
                // null when it holds no backups.
                return null;
            }
            var dirs = Directory.GetDirectories(directory).Select(p => new DirectoryInfo(p));

            DirectoryInfo dirInfo = new DirectoryInfo(directory);
            FileInfo[] files = dirInfo.GetFiles("*.zip", SearchOption.TopDirectoryOnly);
            List<dynamic> listOfAllBackups = new List<dynamic>();
            listOfAllBackups.AddRange(dirs);
            listOfAllBackups.AddRange(files);
            // The result is a DirectoryInfo or a FileInfo, and RestoreGameSave branches on that
            // type.
            return listOfAllBackups.OrderByDescending(d => d.LastWriteTimeUtc).FirstOrDefault();
        }

        public void RestoreGameSave(dynamic latestBackup, UserGame game)
        {
            var gameOptions = UserGameOptionJson.GetUserGameOptions(null, game.Game.Id);
            // Zip backups take this branch; folder backups and null go to the else.
            if (latestBackup != null && latestBackup.GetType() == typeof(FileInfo))
            {
                FileInfo latestZipBackup = (FileInfo)latestBackup;

                // The save folder is made when it is missing, so a new machine gets the backup too.
                var currentFilesInDir = Directory.CreateDirectory(game.UserExactSaveLocation).GetFiles();
                // Skips the restore only if the zip is older than the last restore and the save
                // folder has files. With a restore at 10:00 and a zip written at 09:00, a folder
                // holding files is left alone, but an empty folder still receives the backup.
                if (latestZipBackup.LastWriteTimeUtc < gameOptions.LastTimeBackupWasRestoredInUTC && currentFilesInDir.Count() >= 1)
                    return;

                // The temporary folder is named after the zip without its extension.
                var tmpDirectory = new DirectoryInfo(Constants.TMPDirectory + @"\tmpExtractions\" + latestZipBackup.Name.Replace(".zip", ""));
                // Each key of the returned dictionary is used as a folder to restore into, and
                // getting no keys ends the restore.
                Dictionary<string, List<string>> usersDir = Utilities.DirectoryExtractor.DoesDirectoryExists(game.UserExactSaveLocation, "");
                if (usersDir == null || usersDir.Count == 0)
                    return;
                foreach (string folder in usersDir.Keys)
                {
                    try
                    {
                        if (!String.IsNullOrWhiteSpace(folder))
                        {
                            // Removes leftovers from an earlier extraction before extracting
                            // again.
                            if (tmpDirectory.Exists)
                                tmpDirectory.Delete(true);

                            ZipFile.ExtractToDirectory(latestZipBackup.FullName, tmpDirectory.FullName, true);

                            FilesAndFolders.CopyFilesRecursively(tmpDirectory.FullName, folder);

                            if (tmpDirectory.Exists)
                                tmpDirectory.Delete(true);
                        }

                        // Set after each key, including a blank key that copied nothing.
                        gameOptions.LastTimeBackupWasRestoredInUTC = DateTime.UtcNow;
                        UserGameOptionJson.SaveToFile(gameOptions);

                    }
                    catch (Exception e)
                    {
                        // Failures are logged and the loop goes on to the next folder.
                        Log.Error("Error restoring game: " + game.Game.Name + " Exception " + e.Message);
                    }
                    finally
                    {
                        // Clean up.
                        if (tmpDirectory != null && tmpDirectory.Exists)
                            tmpDirectory.Delete(true);
                    }
                }
            }
            else
            {
                if (latestBackup == null)
                    return;

                DirectoryInfo latestDirectoryBackup = (DirectoryInfo)latestBackup;
                // Unlike the zip branch, this check ignores whether the save folder already has
                // files, and this branch never records a restore time.
                if (latestDirectoryBackup.LastWriteTimeUtc < gameOptions.LastTimeBackupWasRestoredInUTC)
                    return;

                // If not a file, then it's a directory.
                if (!String.IsNullOrWhiteSpace(latestDirectoryBackup.FullName))
                {
                    Dictionary<string, List<string>> usersDir = Utilities.DirectoryExtractor.DoesDirectoryExists(game.UserExactSaveLocation, "");
                    if (usersDir == null || usersDir.Count == 0)
                        return;
                    foreach (string folder in usersDir.Keys)
                    {
                        if (!String.IsNullOrWhiteSpace(folder))
                            FilesAndFolders.CopyFilesRecursively(latestDirectoryBackup.FullName, folder);
                    }
                }
            }
        }

        public void DeleteFile(string directory)
        {
            // File.Delete does not throw when the file is missing.
            File.Delete(directory);
        }

        public List<GameBackup> GetGameBackupInfo()
        {
            // Delegates to FilesAndFolders.
            return FilesAndFolders.GetGameBackupInfo();
        }

        /// <summary>
        /// A local folder has nothing to sign out of.
        /// </summary>
        public void Signout()
        {
        }

        public async Task SaveZipFromFileStream(string parentFolderId, Stream memoryStream, string fileName)
        {
            // FileMode.Create creates fileName or truncates it, and the stream's bytes are then
            // buffered into an array sized to its Length and written out.
            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                byte[] bytes = new byte[memoryStream.Length];
                memoryStream.Read(bytes, 0, (int)memoryStream.Length);
                fileStream.Write(bytes, 0, bytes.Length);
            }
        }

        public void RestoreCustomBackupSave(dynamic latestBackup, CustomBackupLocation customBackup)
        {
            // Requires a zip FileInfo; a folder backup fails this cast before the try block, so it
            // is not logged.
            FileInfo latestZipBackup = (FileInfo)latestBackup;


            var tmpDirectory = new DirectoryInfo(Constants.TMPDirectory + @"\tmpExtractions\" + latestZipBackup.Name.Replace(".zip", ""));

            string locationToRestoreTo = customBackup.FileOrDirectoryToBackup;

            // A single-file backup is restored into the folder that contains that file.
            if (customBackup.BackupType == CustomBackupTypes.File)
            {
                locationToRestoreTo = new FileInfo(locationToRestoreTo).Directory.FullName;
            }
            try
            {
                if (!String.IsNullOrWhiteSpace(locationToRestoreTo))
                {
                    if (tmpDirectory.Exists)
                        tmpDirectory.Delete(true);

                    ZipFile.ExtractToDirectory(latestZipBackup.FullName, tmpDirectory.FullName, true);

                    FilesAndFolders.CopyFilesRecursively(tmpDirectory.FullName, locationToRestoreTo);

                    if (tmpDirectory.Exists)
                        tmpDirectory.Delete(true);
                }

            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, and the finally block still removes the
                // temporary folder.
                Log.Error("Error restoring game: " + customBackup.Name + " Exception " + e.Message);
            }
            finally
            {
                // Clean up.
                if (tmpDirectory != null && tmpDirectory.Exists)
                    tmpDirectory.Delete(true);
            }
        }
    }
}
