/*
 * Moves game save backups between this machine and an FTP server using FluentFTP. Every operation
 * builds a fresh FTPSettings from the application settings and unprotects the stored password with
 * its salt. It then opens its own client inside a using block, so no connection is shared between
 * calls. Remote paths are converted to forward slashes before they reach the server. A restore
 * runs GetLatestBackup to find the newest remote item, then RestoreSave, which downloads that zip,
 * extracts it to a temp folder, copies it into each existing save location and records the restore
 * time.
 */
using FluentFTP;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.Models;
using Serilog;
using System.IO;
using System.IO.Compression;
using static Game_Save_Syncer.Utilities.DataProtectionExtensions;
using static Game_Save_Syncer.Utilities.DirectoryExtractor;
using static Game_Save_Syncer.Utilities.FilesAndFolders;
using static Game_Save_Syncer.Utilities.UserGameOptionJson;

namespace Game_Save_Syncer.BackupRestoreActions
{


    public static class FTPActions
    {
        /// <summary>
        /// Directory to create should start with a \ and not end with one.
        /// Example: \megafolder\megafolder\megafolder
        /// </summary>
        /// <param name="directoryToCreate"></param>
        /// <returns></returns>
        public static async Task<string> CreateDirectory(string directoryToCreate)
        {
            // Returns the forward-slash path when the directory already exists or was just
            // created. Returns null when the client is not connected, when creation reports false,
            // or when an exception is caught and logged, so callers test for null instead of
            // catching.
            try
            {
                FTPSettings ftpSettings = new();
                // The summary's example \megafolder\megafolder becomes /megafolder/megafolder
                // here, and that is the form sent to the server.
                directoryToCreate = SwitchBackwardsSlashToForwards(directoryToCreate);

                using (FtpClient ftpClient = new(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt), ftpSettings.FTPPort))
                {
                    ftpClient.Connect();

                    if (ftpClient.IsConnected)
                    {
                        if (ftpClient.DirectoryExists(directoryToCreate))
                        {
                            return directoryToCreate;
                        }
                        else
                        {
                            if (ftpClient.CreateDirectory(directoryToCreate))
                            {
                                return directoryToCreate;
                            }
                        }
                    }
                    
                    ftpClient.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"FTPActions - CreateDirectory(): could not create {directoryToCreate}: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Unlike CreateDirectory, failures here are logged and then rethrown to the caller.
        /// </summary>
        public static async Task UploadDirectoryAsync(string directoryToUpload, string directoryUploadDestination)
        {
            try
            {
                // A new CancellationToken is never signaled, so the connect and the upload run
                // until they finish or throw.
                var token = new CancellationToken();
                FTPSettings ftpSettings = new();
                // Only the local source path is converted, so directoryUploadDestination must
                // already be in the server's form.
                directoryToUpload = SwitchBackwardsSlashToForwards(directoryToUpload);

                using (AsyncFtpClient client = new(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt), ftpSettings.FTPPort))
                {
                    await client.Connect(token);

                    // Update mode uploads missing files without removing extra remote files, and
                    // Skip leaves any file already on the server untouched.
                    await client.UploadDirectory(directoryToUpload, directoryUploadDestination,
                                    FtpFolderSyncMode.Update, FtpRemoteExists.Skip, token: token);

                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"FTPActions - UploadDirectoryAsync(): could not upload {directoryToUpload}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Copies on the local file system with File.Copy and no FTP client. The file keeps its
        /// name inside the destination directory, and File.Copy throws if a file of that name is
        /// already there.
        /// </summary>
        public static void UploadFile(FileInfo file, string destination)
        {
            File.Copy(file.FullName, destination + "\\" + file.Name);
        }

        /// <summary>
        /// Writes the stream to the remote file path held in directoryToUpload. Overwrite replaces
        /// an existing remote file, and the true argument lets FluentFTP create missing remote
        /// folders. Errors are logged and rethrown.
        /// </summary>
        public static async Task SaveFileStream(Stream memoryStream, string directoryToUpload)
        {
            try 
            {
                var token = new CancellationToken();

                FTPSettings ftpSettings = new();
                directoryToUpload = SwitchBackwardsSlashToForwards(directoryToUpload);

                using (AsyncFtpClient ftpClient = new(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt), 
                    ftpSettings.FTPPort))
                {
                    await ftpClient.Connect(token);

                    await ftpClient.UploadStream(memoryStream, directoryToUpload, FtpRemoteExists.Overwrite, true);

                    return;
                }
            }
            catch(Exception ex)
            {
                Log.Error($"FTPActions - SaveFileStream(): could not save {directoryToUpload}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Null or empty input yields an empty string, not null. For example, \Saves\Game becomes
        /// /Saves/Game.
        /// </summary>
        public static string SwitchBackwardsSlashToForwards(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            else
            {
                return path.Replace("\\", "/");
            }
        }

        /// <summary>
        /// Deletes the oldest remote items once their count passes the configured limit. The count
        /// covers files and directories found anywhere under the folder.
        /// </summary>
        public static async Task DeleteGameSavesPastThreshold(string directoryToCheck)
        {
            FTPSettings ftpSettings = new FTPSettings();
            directoryToCheck = SwitchBackwardsSlashToForwards(directoryToCheck);
            List<FtpListItem> FtpItems = new List<FtpListItem>();

            using (FtpClient client = new FtpClient(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt), ftpSettings.FTPPort))
            {
                client.Connect();

                // The recursive listing reaches every nested level, and only files and directories
                // are collected, so links and other entry types are ignored.
                foreach (FtpListItem item in client.GetListing(directoryToCheck, FtpListOption.Recursive))
                {
                    switch (item.Type)
                    {

                        case FtpObjectType.File:
                            FtpItems.Add(item);
                            break;
                        case FtpObjectType.Directory:
                            FtpItems.Add(item);
                            break;
                    }
                }

                // Pruning runs only when OnlyKeepANumberOfBackups is on. With BackupFoldersToKeep
                // at 5 and 8 collected items, Take(8 - 5) picks the 3 items with the earliest
                // Modified times.
                if (FtpItems != null && Properties.Settings.Default.OnlyKeepANumberOfBackups && FtpItems.Count() > Properties.Settings.Default.BackupFoldersToKeep)
                {
                    foreach (FtpListItem item in FtpItems.OrderBy(item => item.Modified).Take(FtpItems.Count() - Properties.Settings.Default.BackupFoldersToKeep))
                    {
                        if (item.Type == FtpObjectType.Directory)
                        {
                            // Directories and files need different FTP calls, so the item type
                            // chooses which delete to use.
                            client.DeleteDirectory(item.FullName);
                        }
                        else
                        {
                            client.DeleteFile(item.FullName);
                        }
                    }
                }
                client.Disconnect();
            }
        }

        /// <summary>
        /// Returns the most recently modified file or directory anywhere under the folder, typed as
        /// object so that RestoreSave can cast it back to FtpListItem. Returns null when nothing is
        /// listed.
        /// </summary>
        public static object GetLatestBackup(string directory)
        {
            FTPSettings ftpSettings = new FTPSettings();
            directory = SwitchBackwardsSlashToForwards(directory);
            List<FtpListItem> FtpItems = new List<FtpListItem>();

            using (FtpClient client = new FtpClient(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt), ftpSettings.FTPPort))
            {
                client.Connect();

                foreach (FtpListItem item in client.GetListing(directory, FtpListOption.Recursive))
                {
                    switch (item.Type)
                    {

                        case FtpObjectType.File:
                            FtpItems.Add(item);
                            break;
                        case FtpObjectType.Directory:
                            FtpItems.Add(item);
                            break;
                    }
                }
                client.Disconnect();
            }

            // OrderByDescending is a stable sort, so when two items share a Modified time the one
            // listed first wins.
            return FtpItems.Count() > 0 ? FtpItems.OrderByDescending(f => f.Modified).FirstOrDefault() : null;
        }

        public static void RestoreSave(object latestBackup, UserGame game)
        {
            // A null from GetLatestBackup means there is nothing to restore.
            if(latestBackup == null)
            {
                return;
            }

            var ftpLatestBackup = (FtpListItem)latestBackup;

            UserGameOption gameOptions = GetUserGameOptions(null, game.Game.Id);

            // A backup modified before the last recorded restore is skipped, so an unchanged
            // backup is not applied again. A backup with an equal time is still restored.
            if (ftpLatestBackup.Modified < gameOptions.LastTimeBackupWasRestoredInUTC)
            {
                return;
            }

            // Only a file backup is restored, and when the newest item is a directory nothing
            // happens.
            if (ftpLatestBackup.Type == FtpObjectType.File)
            {
                DirectoryInfo tempExtractLocation = new System.IO.DirectoryInfo(Constants.TMPDirectory + "\\tmpExtractions\\");
                // Each key of the returned map is used as a target save directory. A null or empty
                // map means no location exists, so nothing is restored and no restore time is
                // recorded.
                Dictionary<string, List<string>> existingSaveLocation = DoesDirectoryExists(game.UserExactSaveLocation);

                if(existingSaveLocation == null || existingSaveLocation.Count == 0)
                {
                    return;
                }

                foreach(var directory in existingSaveLocation.Keys)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(directory))
                        {
                            //Download everything into temp extracted directory
                            string downloadedZipPath = tempExtractLocation.FullName + ftpLatestBackup.Name;
                            // The zip is downloaded again for each target directory, because every
                            // pass deletes the temp folder at its end. For a backup named save.zip
                            // the file lands at the temp directory's tmpExtractions\save.zip.
                            DownloadFile(ftpLatestBackup, downloadedZipPath);
                            // Replace removes every ".zip" in the full path, not only the
                            // extension. So tmpExtractions\save.zip extracts into
                            // tmpExtractions\save.
                            FileInfo extractDirectory = new(downloadedZipPath.Replace(".zip", ""));

                            // This overload does not overwrite existing files, so the extraction
                            // folder must not hold files left from an earlier pass.
                            ZipFile.ExtractToDirectory(downloadedZipPath, extractDirectory.FullName);

                            //Copy contents of temp extracted location to
                            //user game location
                            CopyFilesRecursively(extractDirectory.FullName, directory);

                            //Clean up temp download directory
                            new FileInfo(downloadedZipPath).Delete();
                            foreach (FileInfo file in tempExtractLocation.GetFiles())
                            {
                                file.Delete();
                            }
                            // The recursive delete also removes the extracted folder, so the next
                            // target directory starts from a clean temp location.
                            tempExtractLocation?.Delete(true);
                        }

                        //Update game options so that it doesn't constantly download
                        //the save over and over, unless it's been updated
                        gameOptions.LastTimeBackupWasRestoredInUTC = DateTime.UtcNow;

                        // The restore time is saved after each pass, even one whose key was blank.
                        // An exception earlier in a pass skips this save and is logged, and the
                        // loop goes on to the next directory.
                        SaveToFile(gameOptions);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"FTPActions - RestoreSave(): Error extracting folder for" +
                            $" game: {game.Game.Name}, save location: {game.GameSaveLocation.SaveLocation}, exception: {ex.Message}", ex);
                    }
                }
            }
        }

        #region Downloads

        /// <summary>
        /// Resume continues a partial local file of the same name instead of starting over, and
        /// Retry downloads again when verification fails.
        /// </summary>
        private static void DownloadFile(FtpListItem ftpLatestBackup, string localFilePath)
        {
            FTPSettings ftpSettings = new FTPSettings();

            using (FtpClient client = new FtpClient(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt),
                ftpSettings.FTPPort))
            {
                client.Connect();

                client.DownloadFile(localFilePath, ftpLatestBackup.FullName, FtpLocalExists.Resume, FtpVerify.Retry);
                client.Disconnect();
            }
        }

        /// <summary>
        /// Copies the remote folder into the local folder. Update mode downloads without deleting
        /// extra local files, and Skip keeps any local file already present.
        /// </summary>
        public static void DownloadDirectory(string RemoteFolderPath, string localFolderPath)
        {
            FTPSettings ftpSettings = new();
            RemoteFolderPath = SwitchBackwardsSlashToForwards(RemoteFolderPath);

            using (FtpClient client = new(ftpSettings.FTPAddress, ftpSettings.FTPUserName, ftpSettings.FTPPassword.Unprotect(ftpSettings.FTPSalt),
                ftpSettings.FTPPort))
            {
                client.Connect();
                client.DownloadDirectory(localFolderPath, RemoteFolderPath, FtpFolderSyncMode.Update, FtpLocalExists.Skip);
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the FTP connection values copied from the application settings when it is constructed.
    /// Each action creates a new instance, so it always reads the current settings. FTPPassword
    /// stays in protected form and is unprotected with FTPSalt only when a client is built.
    /// </summary>
    public class FTPSettings
    {
        public string FTPAddress { get; set; }
        public string FTPUserName { get; set; }
        public string FTPPassword { get; set; }
        public int FTPPort { get; set; }
        public string FTPSalt { get; set; }

        public FTPSettings()
        {
            FTPAddress = Properties.Settings.Default.FTPAddress;
            FTPUserName = Properties.Settings.Default.FTPUsername;
            FTPPassword = Properties.Settings.Default.FTPPassword;
            FTPPort = Properties.Settings.Default.FTPPort;
            FTPSalt = Properties.Settings.Default.FTPSalt;
        }
    }
}
