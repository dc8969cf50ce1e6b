/*
 * Backs up game saves, and any custom files or folders the user has listed, on background threads,
 * and reports the outcome through toasts, logs and an event. One worker runs a full backup: every
 * game from the repository, filtered to opted-in games when shutting down, then the custom
 * locations. A second worker backs up a chosen list of games and hands that list back so its busy
 * flags and menu actions can be reset. Both paths call backupGames, which keeps only the newest of
 * any duplicated game, updates the save-information JSON, writes a timestamped zip and prunes old
 * backups, all through ProtocolOperations.
 */
using Game_Save_Syncer.BackupRestoreActions;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Game_Save_Syncer.Utilities;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.ViewModels;
using ZipFile = System.IO.Compression.ZipFile;

namespace Game_Save_Syncer.BackgroundJobs
{
    public sealed class BackupBackgroundJob : IBackupBackgroundJob
    {
        #region events

        /// <summary>
        /// A full run raises this once from backupCustomBackupLocations and again from the
        /// completion handler. A chosen-games run raises it from its completion handler, passing
        /// the worker's completion args.
        /// </summary>
        public event EventHandler? BackgroundJobCompletedEventHandler;
        #endregion

        #region Properties

        /// <summary>
        /// Source of the game list for full runs only; chosen-games runs use the list they are
        /// given.
        /// </summary>
        private IDbRepository UserDbRepository { set; get; }
        /// <summary>
        /// Supplies backup paths, zip writing, save-information reading and pruning of old backups.
        /// </summary>
        private IProtocolOperations ProtocolOperations { get; set; }

        #endregion

        #region background workers

        /// <summary>
        /// Full-backup worker; its argument is the shutdown flag, and IsJobRunning reports only
        /// this worker.
        /// </summary>
        public BackgroundWorker backupBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Chosen-games worker; its argument is a List&lt;UserGame&gt;, and its result is that same
        /// list.
        /// </summary>
        private BackgroundWorker backupSingGameBackgroundWorker = new BackgroundWorker();

        #endregion

        #region Constructor

        public BackupBackgroundJob(IDbRepository userDbRepository,
            IProtocolOperations protocolOperations)
        {
            // Handlers are attached once, and both workers are reused for every run.
            // RunWorkerAsync throws if a worker is still busy, which is why each start method
            // checks IsBusy first.
            backupBackgroundWorker.DoWork += (sender, e) => backupBackgroundWorker_DoWork(sender, e);
            backupBackgroundWorker.RunWorkerCompleted += BackupBackgroundWorker_RunWorkerCompleted;

            backupSingGameBackgroundWorker.DoWork += (sender, e) => BackupSingGameBackgroundWorker_DoWork(sender, e);
            backupSingGameBackgroundWorker.RunWorkerCompleted += (sender, e) => BackupSingGameBackgroundWorker_RunWorkerCompleted(sender, e);

            UserDbRepository = userDbRepository;
            ProtocolOperations = protocolOperations;
            backupBackgroundWorker.WorkerReportsProgress = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// BackgroundWorker raises this even when DoWork threw, so the last backup time is stamped
        /// and saved whether or not the run succeeded.
        /// </summary>
        private void BackupBackgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            Properties.Settings.Default.LastBackupDateTime = DateTime.Now;
            Properties.Settings.Default.Save();
            BackgroundJobCompletedEventHandler?.Invoke(this, e);
            Log.Information($"Backing up games complete");
        }

        #endregion

        #region Methods
        public bool IsJobRunning()
        {
            return backupBackgroundWorker.IsBusy;
        }

        /// <summary>
        /// Passing true limits the run to games and custom locations that opted in to shutdown
        /// backups. A call made while a run is in progress only shows a warning; it is not queued.
        /// </summary>
        public void StartBackup(bool isFromShuttingDown = false)
        {
            if (!backupBackgroundWorker.IsBusy)
            {
                backupBackgroundWorker.RunWorkerAsync(isFromShuttingDown);
            }
            else
            {
                Growl.Warning("Back up is already started...", "");
            }
        }

        /// <summary>
        /// The caller's list instance is passed through, so the completion handler resets flags on
        /// the same objects the caller holds.
        /// </summary>
        public void BackupSpecifiedGames(List<UserGame> userGames)
        {
            if (!backupSingGameBackgroundWorker.IsBusy)
            {
                backupSingGameBackgroundWorker.RunWorkerAsync(userGames);
            }
            else
            {
                Growl.Info("Back up task is currently busy. Please wait a moment.", "");
            }

        }

        /// <summary>
        /// RunWorkerCompleted runs on the thread that started the worker when that thread has a
        /// synchronization context, such as the WPF UI thread, which lets this handler touch the
        /// view model directly.
        /// </summary>
        private void BackupSingGameBackgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundJobCompletedEventHandler?.Invoke(this, e);
            App.ServiceProvider.GetService<HomeViewModel>()!.ButtonsEnabled = true;
            // Result is only set when the argument was exactly a List<UserGame>. The exact-type
            // comparison means a derived list type would not match, and its flags would not be
            // reset.
            if (e.Result != null && e.Result.GetType() == typeof(List<UserGame>))
            {
                foreach (var item in (List<UserGame>)e.Result)
                {
                    // Clears each game's busy flag and re-enables all of its context-menu actions.
                    item.GameBeingBackedUp = false;
                    if (item.GameContextMenuActions.Count >= 1)
                    {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                        item.GameContextMenuActions.ForEach(c => c.IsEnabled = true);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                    }
                }
            }
        }

        private void BackupSingGameBackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            if (e.Argument.GetType() == typeof(List<UserGame>))
            {
                // This is the list given to BackupSpecifiedGames.
                List<UserGame> gamesToBackup = (List<UserGame>)e.Argument;
                if (gamesToBackup != null || gamesToBackup.Count >= 1)
                {
                    backupGames(gamesToBackup).Wait();
                }
                // Returning the list hands it to the completion handler.
                e.Result = gamesToBackup;
            }
        }

        private void backupBackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            // A full run starts from every game stored in the repository.
            var gamesToBackup = UserDbRepository.GetUserGames().ToList();
            bool onlyGetBackupOnSystemShutdowns = false;
            if (e.Argument != null)
            {
                // The argument is the bool from StartBackup; a null argument leaves the flag
                // false.
                onlyGetBackupOnSystemShutdowns = (bool)e.Argument;
            }
            if (onlyGetBackupOnSystemShutdowns)
            {
                // On shutdown only games that opted in to shutdown backups are kept. The repository
                // does not store the options, so they are read from their file.
                gamesToBackup = gamesToBackup.Where(g => UserGameOptionJson.GetUserGameOptions(null, g.Game.Id).BackupOnSystemShutdown == true).ToList();
            }
            // Wait blocks the worker thread until every game is done. Custom locations run
            // afterwards with the same shutdown flag.
            backupGames(gamesToBackup).Wait();
            backupCustomBackupLocations(onlyGetBackupOnSystemShutdowns);
        }

        /// <summary>
        /// The workers wait for the returned task, so a run ends only after every game's zip and
        /// pruning have finished.
        /// </summary>
        private async Task backupGames(List<UserGame> userGames)
        {
            Log.Information($"Attempting to backup games");
            // Collects successful games and a message for each failed game; only the errors decide
            // which summary is shown.
            BackupGamesWithErrorMessage response = new();

            try
            {
                // Each group of entries with the same game name is reduced to the one with the
                // most recently written save folder.
                userGames = GetLatestFromDuplicateGameSaves(userGames);

                foreach (var userGame in userGames)
                {
                    try
                    {
                        var directoryInfo = new DirectoryInfo(userGame.UserExactSaveLocation);
                        // Files in all subfolders are counted. A folder with none is recorded as
                        // an error and skipped before any paths are built, so no pruning happens
                        // for it. A missing folder throws here and is caught by the per-game
                        // catch.
                        if (directoryInfo.GetFiles("*.*", SearchOption.AllDirectories).Count() == 0)
                        {
                            response.ErrorBackingUpGames.Add(userGame, $"Did not backup because there was nothing to backup.");
                            continue;
                        }
                        string gamesBackupDirectory = string.Empty;
                        string gameDirectoryWithSaveId = string.Empty;
                        string gameDirectoryWithTime = string.Empty;
                        // Each slash, space and colon in the current culture's date-time text
                        // becomes an underscore, so the text can be used as a zip and folder name.
                        // Other separator characters stay as they are.
                        var now = DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_");

                        // The save-id directory holds the save-information JSON and is the one
                        // pruned; the time directory receives the zip.
                        ProtocolOperations.GetBackupGameDirectoryInformationForGameBackups(userGame, now, out  gamesBackupDirectory, out gameDirectoryWithSaveId, out gameDirectoryWithTime);

                        try
                        {
                            // A blank save location skips both the JSON update and the zip, yet
                            // the game is still added to the successes below.
                            if (!String.IsNullOrWhiteSpace(userGame.UserExactSaveLocation))
                            {
                                // Each key maps to a list that is stored as UserIds; keys with an
                                // empty list leave the JSON untouched.
                                Dictionary<string, List<string>> directoriesToSave = DirectoryExtractor.ExtractSpecialFolder(userGame.GameSaveLocation.SaveLocation, userGame.Game.InstallFolderHint ?? string.Empty);

                                foreach (var userDirectory in directoriesToSave.Keys)
                                {
                                    if (directoriesToSave[userDirectory].Count > 0)
                                    {
                                        // The JSON is reread and rewritten once per key, so later
                                        // keys see entries that earlier keys added.
                                        var gameSaveInformationJSON = ProtocolOperations.GetGameSaveInformationJSON(gameDirectoryWithSaveId);
                                        if (gameSaveInformationJSON != null && gameSaveInformationJSON.Count >= 1)
                                        {

                                            // This takes the first stored entry whose ids all
                                            // appear in the new list. For example, a stored [a]
                                            // against new [a,b] matches and is widened to [a,b],
                                            // while a stored [a,c] does not match, so a new entry
                                            // is added. A stored entry with no ids matches any
                                            // list.
                                            var existing = gameSaveInformationJSON.FirstOrDefault(j => j.UserIds.All(i => directoriesToSave[userDirectory].Contains(i)));
                                            if (existing != null)
                                            {
                                                existing.UserIds = directoriesToSave[userDirectory];
                                            }
                                            else
                                            {
                                                var newGameSaveInformation = new GameSaveInformation()
                                                {
                                                    UserIds = directoriesToSave[userDirectory],
                                                    SaveLocationId = userGame.GameSaveLocation.Id
                                                };
                                                gameSaveInformationJSON.Add(newGameSaveInformation);
                                            }
                                        }
                                        else
                                        {
                                            // When the stored list is empty, this entry becomes
                                            // its first.
                                            var newGameSaveInformation = new GameSaveInformation()
                                            {
                                                UserIds = directoriesToSave[userDirectory],
                                                SaveLocationId = userGame.GameSaveLocation.Id
                                            };
                                            gameSaveInformationJSON.Add(newGameSaveInformation);
                                        }
                                        GameSaveInformationJSON.SaveToFile(gameSaveInformationJSON, gameDirectoryWithSaveId);
                                    }
                                }

                                Log.Information($"Copying files for game: {userGame.Game.Name} with save: {userGame.GameSaveLocation.SaveLocation}");
                                // The zip is awaited before pruning runs, so pruning sees the new
                                // backup.
                                await ProtocolOperations.SaveZipFile(userGame.UserExactSaveLocation, gameDirectoryWithTime, now + ".zip");
                                Log.Information($"Finished copying files for game: {userGame.Game.Name} with save: {userGame.GameSaveLocation.SaveLocation}");
                            }
                            // A game counts as successful only once this block completes without
                            // throwing.
                            response.SuccesfullyBackupGames.Add(userGame);
                        }
                        catch (Exception ex)
                        {
                            response.ErrorBackingUpGames.Add(userGame, $"Did not backup {userGame.Game.Name} because {ex.Message}");
                            Log.Error($"Backup Job Failed for game {userGame.Game.Name} to save backup location {userGame.GameSaveLocation.SaveLocation}: {ex.Message}");
                        }


                        // Pruning runs whether the zip block succeeded or failed. It is skipped
                        // only when an earlier step, such as the empty check or building the
                        // paths, throws or continues.
                        await ProtocolOperations.DeleteGameSavesPastThreshold(gameDirectoryWithSaveId);



                    }
                    catch (Exception ex)
                    {
                        response.ErrorBackingUpGames.Add(userGame, $"Did not backup {userGame.Game.Name} because {ex.Message}");
                        Log.Error($"Backup Job Failed for game {userGame.Game.Name}: {ex.Message}");

                    }
                }
                // Counts the list after duplicates were removed, so two entries for one game still
                // get the single-game messages.
                if (userGames.Count == 1)
                {
                    if (response.ErrorBackingUpGames.Count == 0)
                    {
                        Log.Information($"Finished backing up {userGames[0].Game.Name}");
                        Growl.Success($"Finished backing up {userGames[0].Game.Name}");
                        // The tray notification must be shown on the UI thread, so it is
                        // dispatched there, and awaiting the operation waits until it has run.
                        await Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            MainWindow? mainWindow = App.ServiceProvider.GetService<MainWindow>();
                            if (mainWindow != null)
                            {
                                mainWindow.ShowNotification("Backup Complet", $"{userGames[0].Game.Name} was succesfully backed up", HandyControl.Data.NotifyIconInfoType.Info);
                            }
                        });
                    }
                    else
                    {

                        // Builds one line of "game name: reason" pairs separated by commas.
                        var joined = string.Join(", ", response.ErrorBackingUpGames.Select(g => $"{g.Key.Game.Name}: {g.Value}"));
                        Log.Information($"Finished backup up job but with errors: {joined}");
                        Growl.Info(joined);
                    }

                }
                else
                {
                    if (response.ErrorBackingUpGames.Count == 0)
                    {
                        Log.Information($"Games succesfully backed up.");
                        Growl.Success("Games succesfully backed up.");
                    }
                    else
                    {
                        var joined = string.Join(", ", response.ErrorBackingUpGames.Select(g => $"{g.Key.Game.Name}: {g.Value}"));
                        Log.Information($"Finished backup up job but with errors: {joined}");
                        Growl.Info($"Games restored succesfully except for {joined}");
                    }
                }

            }
            catch (Exception ex)
            {
                // Only failures outside the per-game catches reach this point, such as errors
                // while resolving duplicates or showing notifications.
                Log.Error($"Backup Games Job Failed: {ex.Message}", ex);
                Growl.Error($"Backup Games Job Failed: {ex.Message}");
            }
        }

        /// <summary>
        /// For each entry, the other entries with the same game name but a different save folder
        /// are compared by the newest top-level file time. The newest is kept when the current
        /// entry is older. Example: A written at t1 and B at t2, with t2 later. Visiting A finds B
        /// newest, and A's t1 is earlier, so B is added. Visiting B finds A, and B's t2 is not
        /// earlier than t1, so nothing is added. The result is [B]. Games with no duplicates pass
        /// through unchanged.
        /// </summary>
        private List<UserGame> GetLatestFromDuplicateGameSaves(List<UserGame> userGames)
        {
            //Gets most recently saved games for duplicate game saves
            var gamesToKeep = new List<UserGame>();
            foreach (var userGame in userGames)
            {
                // Entries with the same name and the same exact folder are not counted as
                // duplicates of each other.
                var duplicatedSavedGames = userGames.Where(u => u.Game.Name == userGame.Game.Name && u.UserExactSaveLocation != userGame.UserExactSaveLocation).ToList();
                if (duplicatedSavedGames != null && duplicatedSavedGames.Count >= 1)
                {
                    var mostRecentDate = DateTime.MinValue;
                    UserGame mostRecentGame = null;
                    foreach (var duplicatedSavedGame in duplicatedSavedGames)
                    {
                        if (!string.IsNullOrEmpty(duplicatedSavedGame.UserExactSaveLocation))
                        {
                            // Only top-level files are checked, not subfolders. A folder with no
                            // files at that level counts as the oldest.
                            var date = new DirectoryInfo(duplicatedSavedGame.UserExactSaveLocation).GetFiles().Select(f => f.LastWriteTime).DefaultIfEmpty().Max();
                            // A strict comparison, so on equal times the first duplicate found
                            // stays.
                            if (mostRecentDate < date)
                            {
                                mostRecentDate = date;
                                mostRecentGame = duplicatedSavedGame;
                            }
                        }
                    }

                    // Each older save points at the same newest one, which is kept once.
                    if (new DirectoryInfo(userGame.UserExactSaveLocation).GetFiles().Select(f => f.LastWriteTime).DefaultIfEmpty().Max() < mostRecentDate && !gamesToKeep.Contains(mostRecentGame))
                    {
                        gamesToKeep.Add(mostRecentGame);
                    }
                }
                else
                {
                    // Entries without duplicates are kept as they are.
                    gamesToKeep.Add(userGame);
                }
            }
            return gamesToKeep;
        }

        /// <summary>
        /// Backs up the given custom locations, or the ones in the JSON file when none are given.
        /// Each location is zipped, saved and pruned in turn.
        /// </summary>
        public void backupCustomBackupLocations(bool isFromShutDown, List<CustomBackupLocation>? customBackupLocations = null)
        {
            try
            {
                if (customBackupLocations == null || customBackupLocations.Count == 0)
                {
                    customBackupLocations = CustomBackupJSON.ReadJsonFile().ToList();
                }
                foreach (var customBackupLocation in customBackupLocations)
                {
                    // On shutdown, only locations that opted in are backed up; the rest are logged
                    // and skipped.
                    if(isFromShutDown && !customBackupLocation.BackupOnSystemShutdown)
                    {
                        Log.Information($"Not backing up {customBackupLocation.Name} because we are shutting down and Backup on System Shutdown is set to false.");
                    }
                    else
                    {
                        // Locations with no file or directory to back up are always skipped. A
                        // blank backup location also skips a location when the backup option is
                        // Local.
                        if ((BackupOptions)Properties.Settings.Default.BackupOption == BackupOptions.Local && string.IsNullOrWhiteSpace(customBackupLocation.BackupLocation) || string.IsNullOrEmpty(customBackupLocation.FileOrDirectoryToBackup))
                        {
                            Log.Information($"Not backing up {customBackupLocation.Name} because backup location or backup file directory is null or empty");
                            continue;
                        }
                        var now = DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_");
                        string directoryToCheckForThreshold = string.Empty;
                        // Returns the zip name and fills in the directory the zip is saved to,
                        // which is also the directory pruned afterwards.
                        var zipName = ProtocolOperations.GetBackupGameDirectoryInformationForCustomBackups(customBackupLocation, now, out directoryToCheckForThreshold);

                        // A single file is zipped in memory under its own file name; a directory
                        // is zipped by SaveZipFile.
                        if (customBackupLocation.BackupType == CustomBackupTypes.File)
                        {
                            FileInfo fi = new FileInfo(customBackupLocation.FileOrDirectoryToBackup);

                            using (var ms = new MemoryStream())
                            {
                                using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
                                {
                                    zip.CreateEntryFromFile(customBackupLocation.FileOrDirectoryToBackup, fi.Name);
                                    zip.Dispose();
                                }

                                // The archive has already been disposed, which writes its central
                                // directory. leaveOpen keeps the stream usable, and rewinding
                                // makes the save read from the start.
                                ms.Position = 0;

                                ProtocolOperations.SaveZipFileFromMemoryStream(ms, directoryToCheckForThreshold, zipName).Wait();
                                ms.Dispose();
                            }

                        }
                        else
                        {
                            ProtocolOperations.SaveZipFile(customBackupLocation.FileOrDirectoryToBackup, directoryToCheckForThreshold, zipName).Wait();
                        }
                        // Wait blocks this thread until the save and the pruning finish, so
                        // locations are processed one after another.
                        ProtocolOperations.DeleteGameSavesPastThreshold(directoryToCheckForThreshold).Wait();
                    }
                 
                }
                // Reached only after every location has been handled without throwing.
                BackgroundJobCompletedEventHandler?.Invoke(this, new EventArgs());
                Growl.Success("Custom Backup Locations succesfully backed up.", "");
            }
            catch (Exception ex)
            {
                // The catch wraps the whole loop, so one failing location stops the ones after it,
                // and the completion event is not raised.
                Log.Error($"Custom Backup Job Failed: {ex.Message}", ex);
                Growl.Error($"Custom Backup Job Failed: {ex.Message}", "");
            }
        }
        #endregion

    }
}
