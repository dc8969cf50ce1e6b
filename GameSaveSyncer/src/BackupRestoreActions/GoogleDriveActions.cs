/*
 * Backs up and restores game saves through Google Drive. It signs in with OAuth, keeps one
 * DriveService for the run, and uses it to list, create, upload, delete and download files under a
 * backup root folder named by Settings.BackupLocation. Every public method first goes through
 * Service(), which may sign in once from a stored token; when it returns null, the method returns
 * an empty or failed result instead. Uploads replace a same-named file in place. Restores download
 * a zip to a temp folder, extract it and copy it over the save folder. FindGamesByInstall walks
 * the game and save-id folders to register found games, then hands them to the restore job.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer.ViewModels;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Oauth2.v2;
using Google.Apis.Oauth2.v2.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DriveFile = Google.Apis.Drive.v3.Data.File;
using Settings = Game_Save_Syncer.Properties.Settings;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public sealed class GoogleDriveActions : IGoogleDriveActions, IActions
    {
        /// <summary>
        /// Drive's MIME type for folders. Queries filter on it to tell folders from files, and
        /// CreateFolder sets it on new folders.
        /// </summary>
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        /// <summary>
        /// The JSON file in a save-id folder that ReadJSONFile and FindGamesByInstall read to get
        /// the stored user ids.
        /// </summary>
        private const string OptionsFileName = "GameSaveOptions.json";
        /// <summary>
        /// The key the token is stored under. The browser flow and the silent flow both use it, so
        /// a token saved by one is loaded by the other.
        /// </summary>
        private const string User = "user";

        /// <summary>
        /// OAuth client credentials. Both the browser sign-in and the token flow used for silent
        /// sign-in send them.
        /// </summary>
        private static readonly ClientSecrets Secrets = new ClientSecrets { ClientId = "YOUR_GOOGLE_CLIENT_ID", ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET" };
        // drive.file: the app sees the folders and files it made, which is all it reads.
        private static readonly string[] Scopes = { DriveService.Scope.DriveFile, Oauth2Service.Scope.UserinfoEmail, Oauth2Service.Scope.UserinfoProfile };

        /// <summary>
        /// FileDataStore directory for the OAuth token; the true argument makes it a full path.
        /// Service() only tries a silent sign-in when this folder holds a file.
        /// </summary>
        private static readonly string TokenFolder = Constants.TMPDirectory + "\\GoogleDriveToken";
        /// <summary>
        /// Scratch folder for restores. The trailing separator lets RestoreInto append a file id
        /// directly, e.g. tmpExtractions\abc.zip.
        /// </summary>
        private static readonly string TmpExtractions = Constants.TMPDirectory + "\\tmpExtractions\\";

        /// <summary>
        /// Guards the one-time silent sign-in in Service(), so two threads can't both start it.
        /// </summary>
        private readonly object signInLock = new object();
        /// <summary>
        /// Set before the silent attempt runs and never reset. A stored token is therefore tried at
        /// most once per instance, even after Signout; later sign-ins must go through
        /// AuthenticateAndSetDriveService.
        /// </summary>
        private bool silentSignInTried;
        /// <summary>
        /// Null until SetServices succeeds, and null again after Signout. IsAuthenticated and
        /// Service() treat null as signed out.
        /// </summary>
        private DriveService driveService;
        /// <summary>
        /// Kept so Signout can revoke it. It is null until a sign-in succeeds in this instance.
        /// </summary>
        private UserCredential credential;

        /// <summary>
        /// When true, SetServices pushes the account into the SettingsViewModel. Only SetServices
        /// reads it.
        /// </summary>
        public bool fromUi { get; set; } = true;

        // Never null, so the settings page can read Email and Picture after a failed sign-in.
        public Userinfo UserInfo { get; set; } = new Userinfo();
        /// <summary>
        /// The token from the last successful sign-in, or null after Signout.
        /// </summary>
        public TokenResponse TokenResponse { get; set; }

        /// <summary>
        /// Only reports state. Unlike Service(), it never tries a silent sign-in, so it stays false
        /// before the first Drive call even when a stored token exists.
        /// </summary>
        public bool IsAuthenticated() => driveService != null;

        /// <summary>
        /// Returns the DriveService, or null when authorization or the account lookup throws. The
        /// exception is logged and never rethrown.
        /// </summary>
        public async Task<DriveService> AuthenticateAndSetDriveService()
        {
            try
            {
                // Opens the browser unless a usable token is already stored in the token folder.
                UserCredential userCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(Secrets, Scopes, User,
                    CancellationToken.None, new FileDataStore(TokenFolder, true));
                // A failure inside SetServices also lands in the catch. Because the assignments
                // there come after the userinfo call, the previous service and account fields stay
                // as they were.
                return await SetServices(userCredential);
            }
            catch (Exception e)
            {
                Log.Error("Google Drive sign-in failed: " + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// One initializer serves both the userinfo and the Drive service, so both send requests
        /// with the same credential.
        /// </summary>
        private async Task<DriveService> SetServices(UserCredential userCredential)
        {
            BaseClientService.Initializer initializer = new BaseClientService.Initializer { HttpClientInitializer = userCredential, ApplicationName = "Game Save Syncer" };

            // The account is read first; the service is kept only once that worked.
            Userinfo userinfo = await new Oauth2Service(initializer).Userinfo.Get().ExecuteAsync();
            credential = userCredential;
            UserInfo = userinfo;
            TokenResponse = userCredential.Token;
            driveService = new DriveService(initializer);
            Log.Information("Signed in to Google Drive as " + userinfo.Email);

            // Callers without a UI set fromUi to false so that settings state is left untouched.
            if (fromUi)
            {
                // The null-conditional lets this run when the provider isn't built yet. A missing
                // view model is simply skipped.
                SettingsViewModel settingsViewModel = App.ServiceProvider?.GetService<SettingsViewModel>();
                if (settingsViewModel != null)
                {
                    settingsViewModel.GoogleDriveAuthenticated = true;
                    settingsViewModel.GoogleDriveVerifiedEmail = userinfo.Email;
                    settingsViewModel.VerifiedUserImage = userinfo.Picture;
                }
            }

            return driveService;
        }

        /// <summary>
        /// The service, signing in once per run from a stored token when there is one. This never
        /// opens a browser: a token that no longer refreshes just leaves the service unset.
        /// </summary>
        private DriveService Service()
        {
            // The check, the flag and the awaited sign-in all happen while the lock is held. A
            // second caller therefore waits and then sees the result, instead of starting another
            // attempt.
            lock (signInLock)
            {
                // Nothing is built when the token folder is missing or empty. For example, a fresh
                // install goes straight to returning null with no network call.
                if (driveService == null && !silentSignInTried && Directory.Exists(TokenFolder) && Directory.EnumerateFiles(TokenFolder).Any())
                {
                    silentSignInTried = true;
                    // Run on the thread pool so a caller on the UI thread cannot deadlock.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Uses the same client, scopes and store as the browser flow, so
                            // LoadTokenAsync finds the token AuthorizeAsync saved under User.
                            GoogleAuthorizationCodeFlow flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer { ClientSecrets = Secrets, Scopes = Scopes, DataStore = new FileDataStore(TokenFolder, true) });
                            TokenResponse token = await flow.LoadTokenAsync(User, CancellationToken.None);
                            // A null token means nothing is stored under that key, and the service
                            // stays null. Any other token goes to SetServices, where a failing
                            // userinfo call throws into the catch.
                            if (token != null)
                            {
                                await SetServices(new UserCredential(flow, User, token));
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("Google Drive sign-in from the stored token failed: " + e.Message, e);
                        }
                    }).GetAwaiter().GetResult();
                }
            }

            // Read outside the lock; by this point any silent attempt has already finished.
            if (driveService == null)
            {
                Log.Warning("Google Drive: not signed in");
            }
            return driveService;
        }

        /// <summary>
        /// Always ends signed out locally, even when revoking fails. That failure is only logged.
        /// </summary>
        public void Signout()
        {
            try
            {
                // Revoking also deletes the stored token; the store is cleared in case there was
                // no credential in this run.
                Task.Run(async () =>
                {
                    // Null when no sign-in happened in this instance. In that case only the store
                    // is cleared.
                    if (credential != null)
                    {
                        await credential.RevokeTokenAsync(CancellationToken.None);
                    }
                    await new FileDataStore(TokenFolder, true).ClearAsync();
                }).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Log.Error("Google Drive sign-out could not revoke the token: " + e.Message, e);
            }

            // These resets come after the try, so they run whether or not revocation succeeded.
            credential = null;
            driveService = null;
            UserInfo = new Userinfo();
            TokenResponse = null;

            // The settings view is reset so the UI shows the signed-out state.
            SettingsViewModel settingsViewModel = App.ServiceProvider.GetService<SettingsViewModel>();
            if (settingsViewModel != null)
            {
                settingsViewModel.GoogleDriveAuthenticated = false;
                settingsViewModel.GoogleDriveVerifiedEmail = string.Empty;
                settingsViewModel.VerifiedUserImage = string.Empty;
            }
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted Drive query literal, e.g. O'Brien becomes
        /// O\'Brien. Backslashes are doubled first; swapping the order would double the backslash
        /// just added before each quote.
        /// </summary>
        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("'", "\\'");

        /// <summary>
        /// Returned instead of null, so callers can read .Files without checks.
        /// </summary>
        private static FileList EmptyList() => new FileList { Files = new List<DriveFile>() };

        /// <summary>
        /// Every page of the query's results; the service must be set.
        /// </summary>
        private FileList ListFiles(string query, string orderBy = null)
        {
            // Pages are collected until NextPageToken is empty. For example, 2,500 matches at 1000
            // per page take three requests.
            List<DriveFile> files = new List<DriveFile>();
            string pageToken = null;
            do
            {
                FilesResource.ListRequest request = driveService.Files.List();
                request.Q = query;
                request.OrderBy = orderBy;
                // Limits results to the user's Drive space.
                request.Spaces = "drive";
                request.PageSize = 1000;
                request.PageToken = pageToken;
                // Only these fields are fetched, so any other property on the returned files, such
                // as Parents, stays null. Callers use only Id, Name, MimeType, ModifiedTime and
                // Size.
                request.Fields = "nextPageToken, files(id, name, mimeType, modifiedTime, size)";
                // Synchronous. A failed request throws out of ListFiles to whichever caller is
                // above.
                FileList page = request.Execute();
                // A page with no Files list counts as empty.
                files.AddRange(page.Files ?? new List<DriveFile>());
                pageToken = page.NextPageToken;
            }
            while (!string.IsNullOrEmpty(pageToken));

            return new FileList { Files = files };
        }

        /// <summary>
        /// The first child of that name (only folders when folderOnly), or null.
        /// </summary>
        private DriveFile FindChild(string parent, string name, bool folderOnly)
        {
            // A blank parent means the Drive root. Both the parent and the name are escaped before
            // going into the query, and trashed items never match.
            string query = $"'{Escape(string.IsNullOrWhiteSpace(parent) ? "root" : parent)}' in parents and name = '{Escape(name)}' and trashed = false";
            if (folderOnly)
            {
                query += $" and mimeType = '{FolderMimeType}'";
            }
            // Several children can share a name; only the first one returned is used.
            return ListFiles(query).Files.FirstOrDefault();
        }

        public FileList GetFilesInFolder(string folder)
        {
            // Not signed in or a blank folder gives an empty list, rather than a query for a blank
            // parent.
            if (Service() == null || string.IsNullOrWhiteSpace(folder))
            {
                return EmptyList();
            }
            return ListFiles($"'{Escape(folder)}' in parents and trashed = false");
        }

        /// <summary>
        /// orderby goes to Drive unchanged; for example, "modifiedTime desc" puts the newest zip
        /// first.
        /// </summary>
        public FileList GetFilesByTypeInDirectoryFrom(string folderId, string orderby, string mimeType = "application/zip")
        {
            if (Service() == null || string.IsNullOrWhiteSpace(folderId))
            {
                return EmptyList();
            }
            return ListFiles($"'{Escape(folderId)}' in parents and mimeType = '{Escape(mimeType)}' and trashed = false", orderby);
        }

        // Unused: names repeat across the drive (a game and a custom backup may share one), so
        // GetLatestBackupFromGameSaveId looks in every folder of that name instead.
        public string GetExistingFolderOrFile(string folderOrFileName) => throw new NotSupportedException();

        /// <summary>
        /// Returns the folder id, or an empty string when not signed in or when Drive throws. A
        /// blank parent creates the folder under the root.
        /// </summary>
        public string CreateFolder(string parent, string folderName)
        {
            if (Service() == null)
            {
                return string.Empty;
            }

            string parentId = string.IsNullOrWhiteSpace(parent) ? "root" : parent;
            try
            {
                // Reuses an existing folder so repeated calls never create duplicates.
                DriveFile existing = FindChild(parentId, folderName, true);
                if (existing != null)
                {
                    return existing.Id;
                }

                FilesResource.CreateRequest request = driveService.Files.Create(new DriveFile { Name = folderName, MimeType = FolderMimeType, Parents = new List<string> { parentId } });
                // Only the id is requested back, since that is all the caller receives.
                request.Fields = "id";
                return request.Execute().Id;
            }
            catch (Exception e)
            {
                Log.Error($"Could not create Google Drive folder {folderName}: {e.Message}", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the newest zip's file id, or null when not signed in, saveId is blank, or no
        /// folder of that name holds a zip.
        /// </summary>
        public string GetLatestBackupFromGameSaveId(string saveId)
        {
            if (Service() == null || string.IsNullOrWhiteSpace(saveId))
            {
                return null;
            }

            // The newest zip across every folder of that name (a save id, or a custom backup's name).
            DriveFile latest = ListFiles($"name = '{Escape(saveId)}' and mimeType = '{FolderMimeType}' and trashed = false").Files
                .Select(folder => GetFilesByTypeInDirectoryFrom(folder.Id, "modifiedTime desc").Files.FirstOrDefault())
                .Where(zip => zip != null)
                .OrderByDescending(zip => zip.ModifiedTimeDateTimeOffset)
                .FirstOrDefault();

            // For example, two folders whose newest zips were modified Monday and Tuesday yield
            // Tuesday's id. The restore methods take this string as latestBackup.
            return latest?.Id;
        }

        // Nothing calls these for Google Drive: ProtocolOperations uses GetLatestBackupFromGameSaveId
        // and CreateFolder, serializes the JSON and zips into memory itself, then calls SaveFileStream.
        public object GetLatestBackup(string directory) => throw new NotSupportedException();

        public string CreateDirectory(string directory) => throw new NotSupportedException();

        public void DeleteFile(string directory) => throw new NotSupportedException();

        public Task SaveJSONFile(object gameSaveInformation, string directory) => throw new NotSupportedException();

        public Task SaveZipFile(string directoryToSave, string destinationDirectory) => throw new NotSupportedException();

        /// <summary>
        /// Returns true only when the upload completes. Not signed in, an incomplete upload or any
        /// exception gives false, and failures are logged.
        /// </summary>
        public async Task<bool> SaveFileStream(string parentFolderId, Stream memoryStream, string fileName, string mimeType = null)
        {
            if (Service() == null)
            {
                return false;
            }

            try
            {
                // A blank mimeType means a zip, which SaveZipFromFileStream relies on by passing
                // none.
                string contentType = string.IsNullOrWhiteSpace(mimeType) ? "application/zip" : mimeType;
                string parentId = string.IsNullOrWhiteSpace(parentFolderId) ? "root" : parentFolderId;
                // Rewinds a seekable stream the caller just wrote into. A non-seekable stream
                // uploads from its current position.
                if (memoryStream.CanSeek)
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                }

                // A file of that name in the folder is replaced in place, else a new one is made.
                DriveFile existing = FindChild(parentId, fileName, false);
                IUploadProgress progress;
                if (existing != null)
                {
                    // The empty metadata object leaves the name and parents as they are and
                    // replaces only the content.
                    progress = await driveService.Files.Update(new DriveFile(), existing.Id, memoryStream, contentType).UploadAsync();
                }
                else
                {
                    DriveFile newFile = new DriveFile { Name = fileName, Parents = new List<string> { parentId } };
                    progress = await driveService.Files.Create(newFile, memoryStream, contentType).UploadAsync();
                }

                // UploadAsync reports failure through its status rather than by throwing, so the
                // failure is turned into an exception here to reach the catch.
                if (progress.Status != UploadStatus.Completed)
                {
                    throw progress.Exception ?? new IOException("The upload did not complete");
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Upload of {fileName} to Google Drive failed: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// The bool result is wrapped in a plain Task, so callers of this method can't see whether
        /// the upload succeeded.
        /// </summary>
        public Task SaveZipFromFileStream(string parentFolderId, Stream memoryStream, string fileName) => SaveFileStream(parentFolderId, memoryStream, fileName);

        /// <summary>
        /// Blocks until the upload ends, and the stream stays open until then because the wait sits
        /// inside the using. Any extension other than .zip uploads as octet-stream.
        /// </summary>
        public void UploadFile(FileInfo file, string destination)
        {
            string mimeType = file.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase) ? "application/zip" : "application/octet-stream";
            using (FileStream stream = file.OpenRead())
            {
                // Running on the thread pool keeps the blocking wait from deadlocking a caller on
                // the UI thread. The bool result is dropped.
                Task.Run(() => SaveFileStream(destination, stream, file.Name, mimeType)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Does nothing unless the keep-a-number setting is on and the service is set. A Drive
        /// error during a delete is not caught here.
        /// </summary>
        public async Task DeleteGameSavesPastThreshold(string directoryToCheck)
        {
            if (!Settings.Default.OnlyKeepANumberOfBackups || Service() == null)
            {
                return;
            }

            // The options file sits next to the backups, so it is never counted or deleted.
            List<DriveFile> backups = GetFilesInFolder(directoryToCheck).Files.Where(f => f.Name != OptionsFileName).ToList();
            // For example, with BackupFoldersToKeep at 5 and 8 backups, 8 - 5 = 3 of the oldest
            // are taken below.
            if (backups.Count <= Settings.Default.BackupFoldersToKeep)
            {
                return;
            }

            // The oldest are removed until only BackupFoldersToKeep remain.
            foreach (DriveFile backup in backups.OrderBy(f => f.ModifiedTimeDateTimeOffset).Take(backups.Count - Settings.Default.BackupFoldersToKeep))
            {
                // Deletes one backup per request. If one fails, the exception stops the loop and
                // the remaining ones stay.
                await driveService.Files.Delete(backup.Id).ExecuteAsync();
            }
        }

        /// <summary>
        /// Reads and deserializes the named JSON file from parentId. Not signed in, a blank parent
        /// or no such file yields an empty list.
        /// </summary>
        public List<GameSaveInformation> ReadGameSaveInformation(string parentId, string fileName)
        {
            // A missing folder or file yields an empty list, not null.
            List<GameSaveInformation> information = new List<GameSaveInformation>();
            DriveFile file = Service() == null || string.IsNullOrWhiteSpace(parentId) ? null : FindChild(parentId, fileName, false);
            if (file == null)
            {
                return information;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // Download leaves the stream positioned at its end, hence the seek back before
                // reading.
                driveService.Files.Get(file.Id).Download(stream);
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(stream))
                {
                    // A JSON null deserializes to null, which is replaced by the empty list.
                    return JsonConvert.DeserializeObject<List<GameSaveInformation>>(reader.ReadToEnd()) ?? information;
                }
            }
        }

        public List<GameSaveInformation> ReadJSONFile(string directory) => ReadGameSaveInformation(directory, OptionsFileName);

        /// <summary>
        /// Restores the given backup file id into the game's exact save location and records the
        /// restore time that later calls compare against.
        /// </summary>
        public void RestoreGameSave(object latestBackup, UserGame game)
        {
            // Anything other than a non-blank string, such as null, makes this a no-op.
            string fileId = latestBackup as string;
            if (string.IsNullOrWhiteSpace(fileId) || Service() == null)
            {
                return;
            }

            // The folder must already exist; AddFoundUserGames creates it for games found by
            // install.
            DirectoryInfo saveFolder = new DirectoryInfo(game.UserExactSaveLocation);
            if (!saveFolder.Exists)
            {
                Log.Warning($"Not restoring {game.Game.Name}: {saveFolder.FullName} does not exist");
                return;
            }

            // Skipped only when the backup is older than the last recorded restore and the save
            // folder already holds files; an empty save folder is always refilled.
            UserGameOption gameOptions = UserGameOptionJson.GetUserGameOptions(null, game.Game.Id);
            // Only modifiedTime is needed for the check below.
            FilesResource.GetRequest request = driveService.Files.Get(fileId);
            request.Fields = "id, name, modifiedTime";
            DriveFile backup = request.Execute();
            // For example, a backup modified at 10:00 UTC, a last restore at 12:00 UTC and one
            // file in the folder means this restore is skipped. A backup with no modified time is
            // never skipped.
            if (backup.ModifiedTimeDateTimeOffset.HasValue && backup.ModifiedTimeDateTimeOffset.Value.UtcDateTime < gameOptions.LastTimeBackupWasRestoredInUTC
                && saveFolder.GetFiles().Length >= 1)
            {
                return;
            }

            RestoreInto(fileId, saveFolder.FullName);

            // Set only after RestoreInto returns. RestoreInto rethrows on failure, so a failed
            // restore keeps the previous time.
            gameOptions.LastTimeBackupWasRestoredInUTC = DateTime.UtcNow;
            UserGameOptionJson.SaveToFile(gameOptions);
        }

        /// <summary>
        /// Unlike RestoreGameSave, there is no timestamp check here; the backup is always copied
        /// over the target.
        /// </summary>
        public void RestoreCustomBackupSave(object latestBackup, CustomBackupLocation customBackup)
        {
            string fileId = latestBackup as string;
            if (string.IsNullOrWhiteSpace(fileId) || Service() == null)
            {
                return;
            }

            // A single-file backup is restored into the file's containing folder.
            string target = customBackup.FileOrDirectoryToBackup;
            if (customBackup.BackupType == CustomBackupTypes.File)
            {
                // For example, a backup of C:\Saves\a.sav restores into C:\Saves.
                target = new FileInfo(target).Directory.FullName;
            }
            // Creates the target when missing so the copy has somewhere to land; it does nothing
            // when the target exists.
            Directory.CreateDirectory(target);

            RestoreInto(fileId, target);
        }

        /// <summary>
        /// Downloads the zip into the temp folder, extracts it beside it, copies the content over
        /// the target, then removes both temp copies.
        /// </summary>
        private void RestoreInto(string fileId, string target)
        {
            // Temp paths are keyed by file id, so restores of different backups use separate
            // files.
            Directory.CreateDirectory(TmpExtractions);
            string zipPath = TmpExtractions + fileId + ".zip";
            string extractDirectory = TmpExtractions + fileId;
            try
            {
                // FileMode.Create truncates a zip left from an earlier run. The stream closes at
                // the end of this block, before extraction opens the file.
                using (FileStream fileStream = new FileStream(zipPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    IDownloadProgress progress = driveService.Files.Get(fileId).DownloadWithStatus(fileStream);
                    if (progress.Status != DownloadStatus.Completed)
                    {
                        // Turns an incomplete download into an exception, which the catch below
                        // logs and rethrows.
                        throw progress.Exception ?? new IOException("Download of " + fileId + " did not complete");
                    }
                }

                // Leftovers are removed first, because extraction fails on existing files.
                if (Directory.Exists(extractDirectory))
                {
                    Directory.Delete(extractDirectory, true);
                }
                ZipFile.ExtractToDirectory(zipPath, extractDirectory);
                FilesAndFolders.CopyFilesRecursively(extractDirectory, target);
                Log.Information("Succesfully restored " + target + " from Google Drive");
            }
            catch (Exception e)
            {
                Log.Error($"Restoring {target} from Google Drive failed: {e.Message}", e);
                // Rethrown so callers see the failure; RestoreGameSave then skips recording the
                // restore time.
                throw;
            }
            finally
            {
                if (Directory.Exists(extractDirectory))
                {
                    Directory.Delete(extractDirectory, true);
                }
                // File.Delete does not throw when the zip was never written.
                System.IO.File.Delete(zipPath);
            }
        }

        /// <summary>
        /// The game folders (not "Custom Backups") under the backup root, or none.
        /// </summary>
        private List<DriveFile> GetGameFolders()
        {
            // Finds the backup root by the BackupLocation name directly under the Drive root. If
            // several folders share that name, only the first is used.
            DriveFile backupRoot = FindChild("root", Settings.Default.BackupLocation, true);
            return backupRoot == null ? new List<DriveFile>() : GetFilesInFolder(backupRoot.Id).Files.Where(f => f.MimeType == FolderMimeType && f.Name != "Custom Backups").ToList();
        }

        /// <summary>
        /// Summarizes each save-id folder as one GameBackup. Not signed in gives an empty list, and
        /// an error stops the scan but keeps the entries gathered so far.
        /// </summary>
        public List<GameBackup> GetGameBackupInfo()
        {
            List<GameBackup> backups = new List<GameBackup>();
            if (Service() == null)
            {
                return backups;
            }

            try
            {
                foreach (DriveFile game in GetGameFolders())
                {
                    // Each save-id folder with at least one file gives one entry; newest first.
                    foreach (DriveFile backupFolder in GetFilesInFolder(game.Id).Files.Where(f => f.MimeType == FolderMimeType))
                    {
                        List<DriveFile> backupFiles = GetFilesInFolder(backupFolder.Id).Files.OrderByDescending(f => f.ModifiedTimeDateTimeOffset).ToList();
                        // Folders whose names aren't integers are skipped; for example, "12" is
                        // kept but "old" is not.
                        if (backupFiles.Count < 1 || !int.TryParse(backupFolder.Name, out int saveId))
                        {
                            continue;
                        }

                        // TotalSize sums every file in the folder, the options JSON included,
                        // counting files with no size as 0. LastBackup is the newest file's time,
                        // converted to local time.
                        backups.Add(new GameBackup
                        {
                            SaveId = saveId,
                            GameName = DirectoryExtractor.RestoreFolderNameWithSpecialCharacters(game.Name),
                            TotalSize = backupFiles.Sum(f => f.Size ?? 0),
                            LastBackup = backupFiles[0].ModifiedTimeDateTimeOffset?.LocalDateTime
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error getting Google Drive backup info: " + e.Message, e);
            }

            return backups;
        }

        /// <summary>
        /// FilesAndFolders.FindGamesByInstall, reading the game and save-id folders from Google Drive.
        /// </summary>
        public void FindGamesByInstall()
        {
            if (Service() == null)
            {
                return;
            }

            // Both services come from the app's provider, which these calls assume is built.
            IDbRepository dbAccess = App.ServiceProvider.GetService<IDbRepository>();
            IFindGamesBackgroundJob findGamesBackgroundJob = App.ServiceProvider.GetService<IFindGamesBackgroundJob>();
            // Loaded once and shared by every AddFoundUserGames call in this pass.
            ObservableCollection<UserGameOption> userGameOptions = UserGameOptionJson.ReadJsonFile();
            List<UserGame> userGamesToBeAdded = new List<UserGame>();

            try
            {
                List<Game> gamesFromDb = dbAccess.GetAllGames();
                List<UserGame> currentUserGames = dbAccess.GetUserGames();

                foreach (DriveFile backupGameFolder in GetGameFolders())
                {
                    // A Drive folder matches a game when its name equals the game name after
                    // ReplaceSpecialCharactersInFolderName.
                    Game gameToBackup = gamesFromDb.FirstOrDefault(g => DirectoryExtractor.ReplaceSpecialCharactersInFolderName(g.Name) == backupGameFolder.Name);
                    if (gameToBackup == null)
                    {
                        continue;
                    }

                    // Searches by the install-folder hint when one is set, otherwise by the game
                    // name with colons removed; for example, "Game: Two" is searched as "Game
                    // Two".
                    DirectoryInfo gameInstallLocation = FilesAndFolders.FindGameDirectory(!string.IsNullOrWhiteSpace(gameToBackup.InstallFolderHint)
                        ? gameToBackup.InstallFolderHint : gameToBackup.Name.Replace(":", ""));
                    if (gameInstallLocation == null)
                    {
                        Log.Information(gameToBackup.Name + " was not found by install path.");
                        continue;
                    }

                    foreach (DriveFile saveIdFolder in GetFilesInFolder(backupGameFolder.Id).Files.Where(f => f.MimeType == FolderMimeType))
                    {
                        // Folder names are compared to save location ids as strings; for example,
                        // folder "7" matches Id 7.
                        GameSaveLocation gameSaveLocation = gameToBackup.GameSaveLocations.FirstOrDefault(s => s.Id.ToString() == saveIdFolder.Name);
                        // Save locations already linked to a user game are skipped.
                        if (gameSaveLocation == null || currentUserGames.Any(g => DirectoryExtractor.ReplaceSpecialCharactersInFolderName(g.Game.Name) == backupGameFolder.Name
                            && g.GameSaveLocation.Id == gameSaveLocation.Id))
                        {
                            continue;
                        }

                        // A folder without the options file gives an empty list and takes the else
                        // branch with the save location as stored.
                        List<GameSaveInformation> gameSaveInformation = ReadGameSaveInformation(saveIdFolder.Id, OptionsFileName);
                        if (gameSaveInformation != null && gameSaveInformation.Count >= 1)
                        {
                            // The stored user ids fill the "<user-id>" placeholders in order, and
                            // only when there are as many ids as placeholders.
                            foreach (GameSaveInformation saveInfo in gameSaveInformation)
                            {
                                // Counts the positions where "<user-id>" starts. For example,
                                // "C:\<user-id>\Saves" gives 1, and a location without it gives 0.
                                int countOfKeywords = gameSaveLocation.SaveLocation.Select((c, i) => gameSaveLocation.SaveLocation.Substring(i)).Count(sub => sub.StartsWith("<user-id>"));
                                if (countOfKeywords == 0 || saveInfo != null && saveInfo.UserIds != null && saveInfo.UserIds.Count == countOfKeywords)
                                {
                                    string appendedSaveLocation = gameSaveLocation.SaveLocation;
                                    for (int i = 0; i < countOfKeywords; i++)
                                    {
                                        appendedSaveLocation = appendedSaveLocation.Replace("<user-id>", saveInfo.UserIds[i]);
                                        appendedSaveLocation = appendedSaveLocation.Replace("<Epic account hexadecimal number>", saveInfo.UserIds[i]);
                                    }
                                    AddFoundUserGames(gameToBackup, gameSaveLocation, appendedSaveLocation, userGameOptions, userGamesToBeAdded, findGamesBackgroundJob, true);
                                }
                            }
                        }
                        else
                        {
                            // Reached when the options file is missing or empty, so the unresolved
                            // save location is passed on.
                            AddFoundUserGames(gameToBackup, gameSaveLocation, gameSaveLocation.SaveLocation, userGameOptions, userGamesToBeAdded, findGamesBackgroundJob, false);
                        }
                        // Logged for every save-id folder that got this far, whether or not any
                        // user game was added.
                        Log.Information("Adding Game by install path " + gameToBackup.Name);
                    }
                }

                // Restores every user game collected above in one call, then refreshes the home list.
                App.ServiceProvider.GetService<IRestoreGamesBackgroundJob>().RestoreSpecificGames(userGamesToBeAdded, false);
                App.ServiceProvider.GetService<HomeViewModel>()!.UpdateGameList();
            }
            catch (Exception e)
            {
                // An exception anywhere in the scan lands here, so games collected before it are
                // not restored either.
                Log.Error("Exception trying to find games by install: " + e.ToString(), e);
            }
        }

        /// <summary>
        /// Creates each folder the save location resolves to and adds a user game for it. As in
        /// FilesAndFolders, the ignore list applies only when the location came with user ids.
        /// </summary>
        private static void AddFoundUserGames(Game game, GameSaveLocation gameSaveLocation, string saveLocation, ObservableCollection<UserGameOption> userGameOptions,
            List<UserGame> userGamesToBeAdded, IFindGamesBackgroundJob findGamesBackgroundJob, bool checkIgnored)
        {
            // The keys are the resolved folder paths. A null result means nothing is added for
            // this location.
            Dictionary<string, List<string>> folders = DirectoryExtractor.ExtractSpecialFolder(saveLocation);
            if (folders == null)
            {
                return;
            }

            foreach (string folder in folders.Keys)
            {
                // A folder is skipped when any game's options list it, not only this game's.
                if (checkIgnored && userGameOptions.Any(o => o.GameSavesToIgnore.Contains(folder)))
                {
                    Log.Information("Ignoring game save " + folder + " because its on the list to be ignored from user");
                    continue;
                }

                // Created so that RestoreGameSave, which returns early on a missing folder, has a
                // target.
                Directory.CreateDirectory(folder);
                // The same GameSaveLocation object is updated on each pass, so AddUserGame sees
                // this folder at the time of its call.
                gameSaveLocation.UserExactSaveLocation = folder;
                userGamesToBeAdded.Add(findGamesBackgroundJob.AddUserGame(game, gameSaveLocation, userGameOptions));
            }
        }
    }
}
