/*
 * Wraps a OneDrive client to back up and restore game saves: it signs in, finds or creates folders
 * by name under a parent id, uploads zips and an options JSON, prunes old backups, lists backups,
 * and downloads a backup zip to extract into a local folder. Every drive call goes through the
 * shared oneDriveClient field. Authenticate sets that field, and Signout or a failed sign-in
 * clears it. Some methods return early or empty when it is null, but others call it directly, so
 * sign-in must succeed first. Folders are addressed by item id, which callers get from
 * GetDirectoryByParentAndName or CreateFolder.
 */
using GameSaveSyncerCore.Models;
using HandyControl.Controls;
using HtmlAgilityPack;
using Microsoft.OneDrive.Sdk;
using Microsoft.OneDrive.Sdk.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Game_Save_Syncer.BackupRestoreActions
{
    /// <summary>
    /// Many members block on .Result or .Wait() instead of awaiting, so the synchronous ones hold
    /// the calling thread for the whole network round trip.
    /// </summary>
    public sealed class OneDriveActions : IOneDriveActions, IActions
    {
        #region Fields

        /// <summary>
        /// Null means not signed in; IsAuthenticated and the early-return guards read only this
        /// field.
        /// </summary>
        private OneDriveClient oneDriveClient;
        /// <summary>
        /// Filled from the "name" field of the profile response during Authenticate and shown in
        /// the settings view model.
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// Only Authenticate checks this flag before updating SettingsViewModel; Signout updates it
        /// regardless.
        /// </summary>
        public bool fromUi { get; set; } = true;
        /// <summary>
        /// Kept so Signout can call SignOutAsync; it stays null until Authenticate has run, so
        /// Signout needs a prior Authenticate.
        /// </summary>
        private MsaAuthenticationProvider authenticationProvider;
        #endregion Fields

        #region Constructors

        public OneDriveActions() { }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Checks only that a client object exists, not that its token is still valid.
        /// </summary>
        public bool IsAuthenticated()
        {
            return oneDriveClient != null;
        }
        /// <summary>
        /// Signs in interactively, builds the client, then asks the profile service for the account
        /// name using the session's access token. Errors are logged and swallowed, so the returned
        /// task completes normally either way and callers must check IsAuthenticated.
        /// </summary>
        public async Task Authenticate()
        {
            try
            {
                authenticationProvider = new MsaAuthenticationProvider(
                                                                                                 "YOUR_ONEDRIVE_CLIENT_ID",
                                                                                                 "https://login.live.com/oauth20_desktop.srf",
                                                                                                 new string[] { "wl.signin", "onedrive.readwrite" });

                await authenticationProvider.AuthenticateUserAsync(null);

                // The client is assigned before the name lookup. If that lookup fails, the catch
                // below logs it and clears the client, so the user is not signed in.
                oneDriveClient = new OneDriveClient("https://api.onedrive.com/v1.0", authenticationProvider);
                string authToken = authenticationProvider.CurrentAccountSession.AccessToken;

                // The access token travels as a query parameter on the profile request rather than
                // in a header.
                Uri requestUri = new Uri("https://apis.live.net/v5.0/me?access_token=" + authToken);
                using HttpClient client = new HttpClient();

                using HttpResponseMessage response = await client.GetAsync(requestUri);
                string result = await response.Content.ReadAsStringAsync();

                if (result != null)
                {
                    // JObject.Parse throws on a body that is not JSON, and a body without a "name"
                    // key makes the indexer return null so ToString throws; both end in the catch.
                    JObject json = JObject.Parse(result);
                    username = json["name"].ToString();
                }
                if (fromUi)
                {
                    SettingsViewModel settingsViewModel = App.ServiceProvider.GetService<SettingsViewModel>();
                    if (settingsViewModel != null)
                    {
                        settingsViewModel.OneDriveAuthenticated = true;
                        settingsViewModel.OneDriveVerifiedEmail = username;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the client makes IsAuthenticated report false and makes
                // GetOneDriveService try again on its next call.
                oneDriveClient = null;
                Log.Error($"Signing in to OneDrive failed: {ex.Message}");
            }

        }
        public async Task<Item> GetRootDrive()
        {
            // Needs a signed-in client; with none this dereferences null.
            return await oneDriveClient.Drive.Root.Request().GetAsync();
        }
        public async Task GetOneDriveService()
        {
            // Authenticates only when no client exists, so repeated calls after a success make no
            // network request.
            if (oneDriveClient == null)
            {
                await Authenticate();
            }
        }
        /// <summary>
        /// Folders here are created by parent id and name through CreateFolder, so the path-based
        /// variant is not offered.
        /// </summary>
        public string CreateDirectory(string directory)
        {
            throw new NotSupportedException();
        }

        public void DeleteFile(string directory)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lists a game folder by id and deletes its oldest backups when the keep-only-N setting is
        /// on. The options JSON sits beside the backups and is left out of the count.
        /// </summary>
        public async Task DeleteGameSavesPastThreshold(string directoryToCheck)
        {
            IItemChildrenCollectionPage result = await oneDriveClient.Drive
                                               .Items[directoryToCheck].Children.Request().GetAsync();

            if (result != null && result.Count >= 1)
            {
                List<Item> backupFolders = result.Where(f => f.Name != "GameSaveOptions.json").ToList();

                if (backupFolders != null && Properties.Settings.Default.OnlyKeepANumberOfBackups)
                {
                    if (backupFolders.Count() > Properties.Settings.Default.BackupFoldersToKeep)
                    {
                        // Sorting oldest first and taking the surplus keeps the newest ones; with
                        // 7 backups and BackupFoldersToKeep of 5, Take(2) removes the two oldest.
                        IEnumerable<Item> ItemsToRemove = backupFolders.OrderBy(f => f.LastModifiedDateTime).Take(backupFolders.Count() - Properties.Settings.Default.BackupFoldersToKeep);

                        foreach (Item itemToRemove in ItemsToRemove)
                        {
                            // Each deletion is a separate request awaited in turn, so a failure
                            // partway leaves the earlier deletions done.
                            await oneDriveClient.Drive.Items[itemToRemove.Id].Request().DeleteAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id of the most recently modified backup item as a string boxed in object, or
        /// null when the folder holds only the options file or nothing.
        /// </summary>
        public object GetLatestBackup(string directory)
        {
            List<Item> result = oneDriveClient.Drive.Items[directory].Children.Request().GetAsync().Result.Where(f => f.Name != "GameSaveOptions.json").ToList();

            if (result.Count > 0)
            {
                return result.OrderByDescending(d => d.LastModifiedDateTime).FirstOrDefault().Id;
            }

            return null;
        }

        public List<GameSaveInformation> ReadJSONFile(string directory)
        {
            string fileName = "GameSaveOptions.json";
            List<GameSaveInformation> InformationToReturn = new List<GameSaveInformation>();
            // Looks for the options file among the folder's children by exact name; an absent file
            // yields an empty list rather than an error.
            Item optionsFile = oneDriveClient.Drive.Items[directory].Children.Request().GetAsync().Result.FirstOrDefault(f => f.Name == fileName);
            if (optionsFile is null)
            {
                return InformationToReturn;
            }

            // The content stream is read whole and deserialized as a list of GameSaveInformation.
            using (StreamReader reader = new StreamReader(oneDriveClient.Drive.Items[optionsFile.Id].Content.Request().GetAsync().Result))
            {
                InformationToReturn = JsonConvert.DeserializeObject<List<GameSaveInformation>>(reader.ReadToEnd());
            }

            return InformationToReturn;
        }

        /// <summary>
        /// Downloads the backup zip with the given id, extracts it to a temporary folder, copies
        /// its contents into the game's save location, then deletes the temporary files. The id
        /// must be a string, since the cast throws on any other type.
        /// </summary>
        public void RestoreGameSave(object latestBackup, UserGame game)
        {
            if (oneDriveClient == null)
            {
                return;
            }

            string latestBackupId = (string)latestBackup;

            if (string.IsNullOrWhiteSpace(latestBackupId))
            {
                return;
            }
            //we need to determine if we even need to restore a backup at all!

            UserGameOption userGameOptions = UserGameOptionJson.GetUserGameOptions(null, game.Game.Id);
            // The save folder is made when it is missing, so a new machine gets the backup too.
            FileInfo[] currentFilesInDir = Directory.CreateDirectory(game.UserExactSaveLocation).GetFiles();
            // Metadata for the backup item is fetched to compare its modified time with the last
            // recorded restore.
            Item latestBackupItem = oneDriveClient.Drive.Items[latestBackupId].Request().GetAsync().Result;
            if (latestBackupItem != null && latestBackupItem.LastModifiedDateTime.HasValue && userGameOptions.LastTimeBackupWasRestoredInUTC != null)
            {
                // Skips the restore only when the backup is older than the last restore and the
                // save folder already has files; for example a backup from 10:00 UTC, a restore
                // recorded at 12:00 UTC and 3 local files returns here, while an empty folder
                // would still be restored.
                if (latestBackupItem.LastModifiedDateTime.Value.UtcDateTime < userGameOptions.LastTimeBackupWasRestoredInUTC && currentFilesInDir.Count() >= 1)
                {
                    return;
                }
            }


            using Stream backupContent = oneDriveClient.Drive.Items[latestBackupId].Content.Request().GetAsync().Result;
            // The temporary zip is named after the item id inside tmpExtractions; FileStream
            // cannot create a file there unless that folder already exists.
            FileInfo zipPath = new FileInfo(Constants.TMPDirectory + "\\tmpExtractions\\" + latestBackupId + ".zip");
            Log.Information($"Succesfully downloaded file from one drive into memory");
            // FileMode.Create overwrites any leftover zip with the same id.
            using (FileStream fileStream = new FileStream(zipPath.FullName, FileMode.Create, FileAccess.ReadWrite))
            {
                backupContent.CopyTo(fileStream);
            }
            Log.Information("Saving one drive file to disk...");

            // The extraction folder is the zip path without its extension, so id ABC gives
            // tmpExtractions\ABC next to ABC.zip.
            DirectoryInfo localLatestDirectory = new DirectoryInfo(zipPath.FullName.Replace(".zip", ""));
            // ExtractToDirectory throws when a target file already exists, so any leftover
            // extraction of the same id is removed first.
            if (localLatestDirectory.Exists)
            {
                localLatestDirectory.Delete(true);
            }

            ZipFile.ExtractToDirectory(zipPath.FullName, localLatestDirectory.FullName);

            // Files go into the game's exact save location; CreateDirectory above ensured it
            // exists.
            FilesAndFolders.CopyFilesRecursively(localLatestDirectory.FullName, game.UserExactSaveLocation);

            // Both the extracted folder and the zip are removed after copying, so each restore
            // starts from a fresh download.
            DirectoryInfo localLatestDirectoryDelete = new DirectoryInfo(localLatestDirectory.FullName);
            if (localLatestDirectoryDelete.Exists)
            {
                localLatestDirectoryDelete.Delete(true);
            }

            if (zipPath != null)
            {
                zipPath.Delete();
            }


            Log.Information("Succesfully restored from one Drive");
        }

        /// <summary>
        /// Serializes the object to JSON in memory and uploads it as GameSaveOptions.json inside
        /// the folder with the given id, replacing any existing file of that name. Does nothing
        /// when not signed in.
        /// </summary>
        public async Task SaveJSONFile(object gameSaveInformation, string directory)
        {
            if (oneDriveClient == null)
            {
                return;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (var sw = new StreamWriter(stream))
                {
                    using (var jsonWriter = new JsonTextWriter(sw))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(jsonWriter, gameSaveInformation);
                        // Both writers buffer, so they are flushed before rewinding; otherwise the
                        // stream could hold only part of the JSON when uploaded.
                        jsonWriter.Flush();
                        sw.Flush();
                        // Rewinds so the upload reads the serialized bytes from the start.
                        stream.Seek(0, SeekOrigin.Begin);
                        await oneDriveClient.Drive.Items[directory].ItemWithPath("GameSaveOptions.json").Content.Request().PutAsync<Item>(stream);
                    }
                }
            }
        }

        public Task SaveZipFile(string directoryToSave, string destinationDirectory)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uploads synchronously by blocking on SaveZipFromFileStream; the file stream stays open
        /// until the upload finishes.
        /// </summary>
        public void UploadFile(FileInfo file, string destination)
        {
            // The destination is the id of the folder that gets the file under its own name.
            using (Stream stream = file.OpenRead())
            {
                SaveZipFromFileStream(destination, stream, file.Name).Wait();
            }
        }

        /// <summary>
        /// Returns the id of the first child whose name matches exactly, using ordinal,
        /// case-sensitive comparison. A blank parent means the drive root. No client, no children
        /// or no match all give an empty string. It awaits nothing, so it runs synchronously
        /// despite returning a task.
        /// </summary>
        public async Task<string> GetDirectoryByParentAndName(string parent, string directoryName)
        {
            if (oneDriveClient == null)
            {
                return string.Empty;
            }

            // This placeholder page is always replaced by one of the two requests below.
            IItemChildrenCollectionPage rootChildren = new ItemChildrenCollectionPage();
            if (string.IsNullOrWhiteSpace(parent))
            {
                rootChildren = oneDriveClient.Drive.Root.Children.Request().GetAsync().Result;
            }
            else
            {
                rootChildren = oneDriveClient.Drive.Items[parent].Children.Request().GetAsync().Result;
            }

            if (rootChildren.Count == 0)
            {
                return string.Empty;
            }

            Item matchingChild = rootChildren.FirstOrDefault(f => f.Name == directoryName);
            if (matchingChild != null)
            {
                return matchingChild.Id;
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns the existing folder's id when one with that name already exists under the
        /// parent, so repeated calls do not create duplicates. A blank parent creates at the root.
        /// Creating needs a signed-in client, since no null check guards the calls below.
        /// </summary>
        public async Task<string> CreateFolder(string parent, string directoryName)
        {
            string existingFolderId = await GetDirectoryByParentAndName(parent, directoryName);
            if (!string.IsNullOrWhiteSpace(existingFolderId))
            {
                return existingFolderId;
            }

            if (string.IsNullOrWhiteSpace(parent))
            {
                Item driveItem = await oneDriveClient.Drive.Root.Children.Request().AddAsync(new Item
                {
                    Name = directoryName,
                    Folder = new Folder()
                });
                return driveItem.Id;
            }
            else
            {
                Item driveItem = await oneDriveClient.Drive.Items[parent].Children.Request().AddAsync(new Item
                {
                    Name = directoryName,
                    Folder = new Folder()
                });
                return driveItem.Id;
            }
        }

        /// <summary>
        /// Zips the whole directory into memory before uploading, so memory use grows with the size
        /// of the save folder. The upload creates or replaces the named file under the destination
        /// folder id.
        /// </summary>
        public async Task SaveZipFile(string userDirectoryToBackup, string destinationDirectory, string zipName)
        {
            using (Stream memStream = new MemoryStream())
            {
                ZipFile.CreateFromDirectory(userDirectoryToBackup, memStream);
                memStream.Seek(0, SeekOrigin.Begin);
                // The stream was rewound above so the upload starts from the first byte of the
                // archive.
                await oneDriveClient.Drive.Items[destinationDirectory].ItemWithPath(zipName).Content.Request().PutAsync<Item>(memStream);
            }
        }

        /// <summary>
        /// The stream is sent from its current position, so callers must pass it positioned at the
        /// start.
        /// </summary>
        public async Task SaveZipFromFileStream(string parentFolderId, Stream memoryStream, string zipName)
        {
            await oneDriveClient.Drive.Items[parentFolderId].ItemWithPath(zipName).Content.Request().PutAsync<Item>(memoryStream);
        }

        /// <summary>
        /// Walks the backup tree: the folder named by the BackupLocation setting at the root, then
        /// one folder per game except "Custom Backups", then one folder per save id, then its
        /// files. It returns one entry per save-id folder that holds at least one file. It sleeps
        /// five seconds before starting, on every call.
        /// </summary>
        public List<GameBackup> GetGameBackupInfo()
        {
            Thread.Sleep(5000);
            //wait for the drive to be set up
            List<GameBackup> backups = new List<GameBackup>();

            if (oneDriveClient is null)
            {
                return backups;
            }

            //get gamesaves folder
            string gameSavesFolderId = GetDirectoryByParentAndName(string.Empty, Game_Save_Syncer.Properties.Settings.Default.BackupLocation).Result;
            // No backup folder yet means no backups.
            if (string.IsNullOrWhiteSpace(gameSavesFolderId))
            {
                return backups;
            }

            IItemChildrenCollectionPage userGames = oneDriveClient.Drive.Items[gameSavesFolderId].Children.Request().GetAsync().Result;
            //get all directories of user games:
            if (userGames is null || userGames.Count < 1)
            {
                return backups;
            }

            foreach (Item game in userGames.Where(f => f.Name != "Custom Backups"))
            {
                IItemChildrenCollectionPage backupFolders = oneDriveClient.Drive.Items[game.Id].Children.Request().GetAsync().Result;
                if (backupFolders != null && backupFolders.Count >= 1)
                {
                    //its fine if theres no backup folders found just continue on
                    foreach (Item backupFolder in backupFolders)
                    {
                        // Files are ordered newest first so the first one gives the last-backup
                        // time.
                        var backupInformation = oneDriveClient.Drive.Items[backupFolder.Id].Children.Request().GetAsync().Result.OrderByDescending(f => f.LastModifiedDateTime).ToList();

                        if (backupInformation != null && backupInformation.Count >= 1)
                        {
                            Item lastBackup = backupInformation.FirstOrDefault();
                            // Save-id folder names must parse as integers; any other name makes
                            // int.Parse throw and the whole listing fails. TotalSize is the sum of
                            // the folder's file sizes.
                            GameBackup gameBackup = new GameBackup
                            {
                                SaveId = int.Parse(backupFolder.Name),
                                GameName = DirectoryExtractor.RestoreFolderNameWithSpecialCharacters(game.Name),
                                TotalSize = backupInformation.Sum(z => z.Size) ?? 0,
                                LastBackup = lastBackup?.LastModifiedDateTime.Value.LocalDateTime
                            };

                            backups.Add(gameBackup);
                        }
                    }
                }
            }

            return backups;
        }
        /// <summary>
        /// Works like RestoreGameSave without its freshness check: it always downloads, extracts
        /// and copies the backup. For a single-file backup the target is the file's parent
        /// directory, so the extracted contents land beside the original file.
        /// </summary>
        public void RestoreCustomBackupSave(object latestBackup, CustomBackupLocation customBackup)
        {

            if (oneDriveClient == null)
            {
                return;
            }

            string latestBackupId = (string)latestBackup;

            if (string.IsNullOrWhiteSpace(latestBackupId))
            {
                return;
            }

            using Stream backupContent = oneDriveClient.Drive.Items[latestBackupId].Content.Request().GetAsync().Result;
            FileInfo zipPath = new FileInfo(Constants.TMPDirectory + "\\tmpExtractions\\" + latestBackupId + ".zip");
            Log.Information($"Succesfully downloaded file from one drive into memory");
            using (FileStream fileStream = new FileStream(zipPath.FullName, FileMode.Create, FileAccess.ReadWrite))
            {
                backupContent.CopyTo(fileStream);
            }
            Log.Information("Saving one drive file to disk...");

            DirectoryInfo localLatestDirectory = new DirectoryInfo(zipPath.FullName.Replace(".zip", ""));
            if (localLatestDirectory.Exists)
            {
                localLatestDirectory.Delete(true);
            }

            ZipFile.ExtractToDirectory(zipPath.FullName, localLatestDirectory.FullName);

            string fileDirectoryToRestoreTo = customBackup.FileOrDirectoryToBackup;
            if (customBackup.BackupType == CustomBackupTypes.File)
            {
                fileDirectoryToRestoreTo = new FileInfo(fileDirectoryToRestoreTo).Directory.FullName;
            }
            FilesAndFolders.CopyFilesRecursively(localLatestDirectory.FullName, fileDirectoryToRestoreTo);

            DirectoryInfo localLatestDirectoryDelete = new DirectoryInfo(localLatestDirectory.FullName);
            if (localLatestDirectoryDelete.Exists)
            {
                localLatestDirectoryDelete.Delete(true);
            }

            if (zipPath != null)
            {
                zipPath.Delete();
            }


            Log.Information("Succesfully restored from one Drive");
        }
        /// <summary>
        /// Signs out synchronously, drops the client so IsAuthenticated reports false, and clears
        /// the account shown in the settings view model.
        /// </summary>
        public void Signout()
        {
            authenticationProvider.SignOutAsync().Wait();
            oneDriveClient = null;
            SettingsViewModel settingsViewModel = App.ServiceProvider.GetService<SettingsViewModel>();
            if (settingsViewModel != null)
            {
                settingsViewModel.OneDriveVerifiedEmail = string.Empty;
                settingsViewModel.OneDriveAuthenticated = false;
            }
        }


        #endregion Methods
    }

}
