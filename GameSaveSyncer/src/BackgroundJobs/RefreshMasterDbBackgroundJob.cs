/*
 * Downloads the server's full game list and writes it into a new LiteDB file on a
 * BackgroundWorker. The file goes in a NewLiteDbDatabase folder next to the running assembly, and
 * the status bar shows progress until the worker finishes. The injected repository is stored but
 * not used by the shown steps.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.GameSaveSyncerRestAPI;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.DataAccessLayer;
using Serilog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using GameSaveSyncerCore.Models;
using System.IO;

using System.Reflection;
using static System.Net.WebRequestMethods;
using System.Net;
using Newtonsoft.Json;

namespace Game_Save_Syncer.BackgroundJobs
{
    public sealed class RefreshMasterDbBackgroundJob : IRefreshMasterDbBackgroundJob
    {
        static RefreshMasterDbBackgroundJob() { }

        private IDbRepository _dbRepository { get; set; }
        public BackgroundWorker refreshMasterDBBackgroundWorker = new BackgroundWorker();

        public RefreshMasterDbBackgroundJob(IDbRepository userDbRepository)
        {
            this.refreshMasterDBBackgroundWorker.DoWork += (sender, e) => RefreshMasterDBBackgroundWorker_DoWork(sender, e);
            this.refreshMasterDBBackgroundWorker.RunWorkerCompleted += this.RefreshMasterDBBackgroundWorker_RunWorkerCompleted;

            this._dbRepository = userDbRepository;
        }

        public void StartJob()
        {
            // A call while a refresh is running is ignored, so the status text is not set twice.
            if (!this.refreshMasterDBBackgroundWorker.IsBusy)
            {
                StatusBarInstanceObject.Instance.SetStatusText("Resfreshing Master DB Games...");
                StatusBarInstanceObject.Instance.SetVisibility(Visibility.Visible);
                refreshMasterDBBackgroundWorker.RunWorkerAsync();
            }
        }

        private void RefreshMasterDBBackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            try
            {
                //Getting games from server.
                var games = GameSaveSyncerRestAPIController.GetWindowsGames(DateTime.MinValue, "").Result;

                var currentFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var diNew = new DirectoryInfo(currentFolder + "\\NewLiteDbDatabase");
                // Any earlier folder is deleted with its contents, so each run writes a fresh
                // database file.
                if (diNew.Exists)
                {
                    diNew.Delete(true);
                }
                var newFolder = Directory.CreateDirectory(diNew.FullName);
                IDbRepository newDBRepo = new LiteDbRepository(newFolder.FullName + "\\GameSaveSyncerLiteDb.db", false);
                newDBRepo.AddGames(games);
            }
            catch (Exception ex)
            {
                // Any failure in fetching or writing is only logged; RunWorkerCompleted still runs
                // and hides the status bar.
                Log.Error(ex, "Could not fetch new games before backup.");
            }
        }

        private void RefreshMasterDBBackgroundWorker_RunWorkerCompleted(object? sender,
            RunWorkerCompletedEventArgs e)
        {
            // The text is set and the bar is then collapsed right away.
            StatusBarInstanceObject.Instance.SetStatusText("Resfreshing Master DB Games Completed!");
            StatusBarInstanceObject.Instance.SetVisibility(Visibility.Collapsed);
        }
    }
}
