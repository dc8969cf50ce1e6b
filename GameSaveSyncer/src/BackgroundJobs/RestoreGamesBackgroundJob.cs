/*
 * Restores game save backups off the UI thread using two BackgroundWorkers. One restores every
 * user game from the repository and then each custom backup location; the other restores a list
 * passed in by the caller. Both go through RestoreGames, which asks IProtocolOperations for each
 * game's latest backup, restores it and records the outcome in a RestoreGamesWithErrorMessage. The
 * completion handlers clear each game's GameBeingRestored flag, re-enable its context menu
 * actions, show Growl notifications, write logs and then raise BackgroundJobCompletedEventHandler.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using HandyControl.Data;
using HandyControl.Tools.Extension;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Growl = HandyControl.Controls.Growl;
using Game_Save_Syncer.Utilities;
using Serilog.Filters;
using Game_Save_Syncer.BackupRestoreActions;
using Microsoft.Extensions.DependencyInjection;
using Game_Save_Syncer.ViewModels;
using System.Windows;
using System.IO;


namespace Game_Save_Syncer.BackgroundJobs
{
    public sealed class RestoreGamesBackgroundJob : IRestoreGamesBackgroundJob
    {
        /// <summary>
        /// Storage and restore operations come from the constructor and are shared by both workers.
        /// </summary>
        IDbRepository dbRepository { get; set; }
        IProtocolOperations ProtocolOperations { get; set; }

        public event EventHandler BackgroundJobCompletedEventHandler;

        /// <summary>
        /// A BackgroundWorker allows one run at a time, so full restores and list restores each get
        /// their own worker and can overlap.
        /// </summary>
        BackgroundWorker restoreGamesBackgroundWorker = new BackgroundWorker();
        BackgroundWorker restoreSingGameBackgroundWorker = new BackgroundWorker();

        public RestoreGamesBackgroundJob(IDbRepository dbRepo, IProtocolOperations protocolOperations)
        {
            // Handlers are attached once, here, so repeated runs never stack duplicate
            // subscriptions.
            restoreGamesBackgroundWorker.DoWork += new DoWorkEventHandler(restoreGamesBackgroundWorker_DoWork);
            restoreGamesBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(restoreGamesBackgroundWorker_RunWorkerCompleted);
            restoreSingGameBackgroundWorker.DoWork += (sender, e) => RestoreSingGameBackgroundWorker_DoWork(sender, e);
            restoreSingGameBackgroundWorker.RunWorkerCompleted += (sender, e) => RestoreSingGameBackgroundWorker_RunWorkerCompleted(sender, e);
           
            dbRepository = dbRepo;
            ProtocolOperations = protocolOperations;
        }

        private void restoreGamesBackgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Error is checked first because reading Result on a faulted
            // RunWorkerCompletedEventArgs throws; a failed run skips straight to hiding the status
            // bar.
            if (e.Error == null && e.Result != null && e.Result.GetType() == typeof(RestoreGamesWithErrorMessage))
            {
                RestoreGamesWithErrorMessage result = (RestoreGamesWithErrorMessage)e.Result;

                // Successful and failed games are merged so every attempted game gets its
                // restoring flag cleared, whatever its outcome.
                var games = result.SuccesfullyRestoredGames.Concat(result.ErrorRestoringGames.Select(d => d.Key));

                foreach(var ur in games)
                {
                    ur.GameBeingRestored = false;
                    if(ur.GameContextMenuActions != null && ur.GameContextMenuActions.Count >= 1)
                    ur.GameContextMenuActions.ForEach((c) => { c.IsEnabled = true; });
                }

                // Only mixed outcomes and complete success produce a Growl here; if every game
                // failed, no notification is shown. For example, 2 restored and 1 with "No backups
                // found" gives a success Growl plus an info Growl naming the failed game.
                if (result.SuccesfullyRestoredGames.Count >= 1 && result.ErrorRestoringGames.Count >= 1)
                {
                    Growl.Success("Succesfully restored some games");

                    var gameNames = String.Join(", ", result.SuccesfullyRestoredGames.Select(g => g.Game.Name));

                    Log.Information("Succesfully restored " + gameNames);

                    var gameErrorNames = String.Join(", ", result.ErrorRestoringGames.Select(g => g.Key.Game.Name));

                    // Messages are de-duplicated, so three games that all report "No backups
                    // found" log that text once.
                    var gameErrors = result.ErrorRestoringGames.Select(o => o.Value).Distinct().ToList();

                    if (!String.IsNullOrEmpty(gameErrorNames))
                    {

                        Log.Error("Could not restore " + gameErrorNames + " because one or more errors occured: " + String.Join(", ", gameErrors));
                        Growl.Info("Could not restore " + gameErrorNames);
                    }
                }

                else if(result.SuccesfullyRestoredGames.Count >= 1 && result.ErrorRestoringGames.Count == 0)
                {
                    Growl.Success("Succesfully restored all games");
                }
            }
            // The status bar shown by StartJob is hidden whether or not the run succeeded.
            StatusBarInstanceObject.Instance.SetVisibility(Visibility.Collapsed);
            BackgroundJobCompletedEventHandler?.Invoke(this, e);
        }

        public void StartJob()
        {
            // A call made while a full restore is already running is silently ignored.
            if (!restoreGamesBackgroundWorker.IsBusy)
            {
                StatusBarInstanceObject.Instance.SetStatusText("Restoring game backups...");
                StatusBarInstanceObject.Instance.SetVisibility(Visibility.Visible);
                restoreGamesBackgroundWorker.RunWorkerAsync();
            }
        }
      
        /// <summary>
        /// createFolderIfNotExistForSave is not forwarded. There is no IsBusy check here, so a
        /// second call during a running list restore makes BackgroundWorker throw
        /// InvalidOperationException.
        /// </summary>
        public void RestoreSpecificGames(List<UserGame> games, bool createFolderIfNotExistForSave = false)
        {
            Log.Information("Running restore background job for specific games");


            restoreSingGameBackgroundWorker.RunWorkerAsync(games);


        }

        private void RestoreSingGameBackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
     
            // The argument must be exactly List<UserGame>. An empty list leaves Result null, so
            // the completion handler only re-enables buttons and raises the event.
            if (e.Argument != null && e.Argument.GetType() == typeof(List<UserGame>))
            {
                List<UserGame> games = (List<UserGame>)e.Argument;

                if (games.Count == 0)
                {
                    return;
                }


                e.Result = RestoreGames(games);
            }
        }

        private void RestoreSingGameBackgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
         
            // HomeViewModel is resolved from the app's service provider so its buttons can be
            // re-enabled once the list restore ends.
            HomeViewModel homeViewModel = App.ServiceProvider.GetService<HomeViewModel>();

            homeViewModel.ButtonsEnabled = true;

            if (e.Result != null && e.Result.GetType() == typeof(RestoreGamesWithErrorMessage))
            {
                RestoreGamesWithErrorMessage result = (RestoreGamesWithErrorMessage)e.Result;

                var games = result.SuccesfullyRestoredGames.Concat(result.ErrorRestoringGames.Select(d => d.Key));

                foreach(var ur in games)
                {
                    ur.GameBeingRestored = false;

                    if (ur.GameContextMenuActions.Count >= 1)
                    {
                        ur.GameContextMenuActions.ForEach((c) => { c.IsEnabled = true; });
                    }

                }
;

                // gameNames is empty when nothing succeeded, which suppresses the success Growl
                // and the log entry.
                var gameNames = String.Join(", ", result.SuccesfullyRestoredGames.Select(g => g.Game.Name));

                if (!String.IsNullOrEmpty(gameNames))
                {
                    Growl.Success("Succesfully restored " + gameNames);
                    Log.Information("Succesfully restored " + gameNames);

                }

                var gameErrorNames = String.Join(", ", result.ErrorRestoringGames.Select(g => g.Key.Game.Name));
                if (!String.IsNullOrEmpty(gameErrorNames))
                {
                    Growl.Error("Could not restore " + gameErrorNames);
                    Log.Error("Could not restore " + gameErrorNames);

                }

            }

            // Completion is reported for list restores too, through the same event used by full
            // restores.
            BackgroundJobCompletedEventHandler?.Invoke(this, e); ;
        }

        private void restoreGamesBackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
           

            Log.Information("Running restore background job");

            // The full run restores every game the repository returns.
            var games = dbRepository.GetUserGames().ToList();

            // Games are restored before custom backups, and only the game outcomes go into the
            // result; custom backup failures are only logged.
            RestoreGamesWithErrorMessage message = RestoreGames(games);

            //Restore custom backups
            List<CustomBackupLocation> customBackups = (CustomBackupJSON.ReadJsonFile()).ToList();

            RestoreCustomBackup(customBackups);

            e.Result = message;
         
        }

      
        /// <summary>
        /// Each game has its own try/catch, so one failure is recorded and the loop moves on. A
        /// game lands in exactly one of the two collections: the success list when a backup was
        /// found and restored, otherwise the error dictionary with a reason.
        /// </summary>
        private RestoreGamesWithErrorMessage RestoreGames(List<UserGame> games, bool createFolderIfNotExistForSave = false)
        {

            RestoreGamesWithErrorMessage message = new RestoreGamesWithErrorMessage();


            foreach (UserGame userGame in games)
            {
               try { 

                // The backup parent is resolved from the game's save id and passed to
                // LastGameSaveBackup together with the game name.
                var backupParent = ProtocolOperations.GetGameNameOfFolderOrZipWithSaveId(userGame);


                var latestBackup = ProtocolOperations.LastGameSaveBackup(backupParent, userGame.Game.Name);

                // A null latest backup means nothing to restore, which is recorded as an error
                // rather than thrown.
                if(latestBackup != null)
                {
                    ProtocolOperations.RestoreLatestGameBackup(latestBackup, userGame);


                    message.SuccesfullyRestoredGames.Add(userGame);
                }

                else
                {
                    message.ErrorRestoringGames.Add(userGame, "No backups found");
                }
              

                }catch(Exception ex)
                {

                    // The exception is logged with the game name before the game is recorded as
                    // failed.
                    Log.Error("Restoring Game Background job failed for game " + userGame.Game.Name + ": " + ex.Message, ex);
                    message.ErrorRestoringGames.Add(userGame, ex.Message ?? "");
                }


            }

            return message;

        }

        /// <summary>
        /// Only the full-restore worker is reported; a running list restore does not count as busy.
        /// </summary>
        public bool IsJobRunning()
        {
            return restoreGamesBackgroundWorker.IsBusy;
        }



        /// <summary>
        /// Called from the full-restore worker, and public through the interface. Locations with no
        /// backup are skipped, and a failing location is logged without stopping the rest.
        /// </summary>
        public void RestoreCustomBackup(List<CustomBackupLocation> customBackups)
        {
            foreach(var cb in customBackups)
            {
                try { 
                var latestBackup = ProtocolOperations.GetLastBackupOfCustomBackup(cb.Name, cb);

                if (latestBackup == null) continue;

                ProtocolOperations.RestoreLatestCustomBackup(latestBackup, cb);
                // The completion event is raised after each custom backup is restored, on
                // whichever thread runs this loop.
                BackgroundJobCompletedEventHandler?.Invoke(this, new EventArgs());

                }catch(Exception ex)
                {
                    Log.Error("Restoring custom backup for " + cb.Name + " failed because: " + ex.Message, ex);
                }
            }
        }


        /// <summary>
        /// Gets latest backup from game backup directories
        /// </summary>
        /// <param name="gameBackupDirectories"></param>
        /// <returns></returns>
        private DirectoryInfo GetLatestGameBackupFile(IEnumerable<DirectoryInfo> gameBackupDirectories)
        {
            // Keeps the directory with the greatest LastWriteTime. On a tie the earlier one stays,
            // and an empty sequence returns null.
            DirectoryInfo latestBackup = null;

            foreach (var backup in gameBackupDirectories)
            {
                if (latestBackup == null)
                {
                    latestBackup = backup;
                }

                else if (backup.LastWriteTime > latestBackup.LastWriteTime)
                {
                    latestBackup = backup;
                }

            }

            return latestBackup;
        }




    }

    /// <summary>
    /// Outcome of one restore run: games restored, and failed games mapped to their error message.
    /// Games are dictionary keys, so each game can appear only once among the failures.
    /// </summary>
    public class RestoreGamesWithErrorMessage
    {
        public List<UserGame> SuccesfullyRestoredGames = new List<UserGame>();
        public Dictionary<UserGame, string> ErrorRestoringGames = new Dictionary<UserGame, string>();
    }
}
