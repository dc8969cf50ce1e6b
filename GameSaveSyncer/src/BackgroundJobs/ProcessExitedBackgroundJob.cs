/*
 * Backs up a user game's saves as soon as that game's process exits. When the user is an
 * administrator, the worker starts a WMI watcher on process starts. Each start is matched by
 * process name against the stored user games; a match gets an Exited handler and is added to a
 * shared watch list. When the process exits, it is removed from the list and that one game is
 * passed to BackupSpecifiedGames. StartBackgroundWorker and StopBackgroundWorker replace or tear
 * down the watcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.Principal;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.Properties;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Serilog;

namespace Game_Save_Syncer.BackgroundJobs
{
    public sealed class ProcessExitedBackgroundJob : IProcessExitedBackgroundJob
    {
        private IBackupBackgroundJob BackupBackgroundJob { get; set; }
        private IDbRepository dbRepository { get; set; }
        public System.ComponentModel.BackgroundWorker ProcessExitedBackgroundWorker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Processes being watched. WMI events and Exited handlers both reach this list from other
        /// threads, so every access takes its lock.
        /// </summary>
        private List<Process> processToWatchForStopping = new List<Process>();

        private ManagementEventWatcher WMIEwatcher;

        public ProcessExitedBackgroundJob(IBackupBackgroundJob backupBackgroundJob, IDbRepository dbRepo)
        {
            this.BackupBackgroundJob = backupBackgroundJob;

            this.ProcessExitedBackgroundWorker.DoWork += ProcessExitedBackgroundWorker_DoWork;
            this.ProcessExitedBackgroundWorker.WorkerSupportsCancellation = true;
            this.dbRepository = dbRepo;
        }

        private void ProcessExitedBackgroundWorker_DoWork(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The watcher is only started when the current user holds the Administrator role;
            // otherwise this method logs the fact and nothing is watched.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);

                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    // The watcher is kept in a field so StopBackgroundWorker can stop it; the DoWork
                    // method returns right after starting it.
                    WMIEwatcher = new ManagementEventWatcher("SELECT * FROM Win32_ProcessStartTrace");
                    WMIEwatcher.EventArrived += new EventArrivedEventHandler(processStartEvent_EventArrived);
                    WMIEwatcher.Start();
                }
                else
                {
                    Log.Information("processExitedBackgroundWorker - Not running as admin so will NOT listen for processes on exit");
                }
            }
        }

        void processStartEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var processName = "";
            try
            {
                if (e != null && e.NewEvent != null && e.NewEvent.Properties.Count >= 1 && e.NewEvent.Properties["ProcessName"] != null && !string.IsNullOrEmpty(e.NewEvent.Properties["ProcessName"].Value.ToString()))
                {
                    processName = e.NewEvent.Properties["ProcessName"].Value.ToString();
                    // Replace removes ".exe" anywhere in the name and is case-sensitive, so
                    // "game.exe" becomes "game" but "GAME.EXE" is left unchanged and matches
                    // nothing.
                    processName = processName.Replace(".exe", "");

                    if (!string.IsNullOrEmpty(processName))
                    {
                        // These frequent helper processes are dropped before the database is read.
                        if (processName == "WMIC" || processName == "conhost" || processName == "cmd" || processName == "msedgewebview2")
                            return;

                        // User games are read from the repository on every process start event.
                        List<UserGame> usergames = this.dbRepository.GetUserGames();
                        // The first user game whose process name matches exactly, case included,
                        // is chosen; later games with the same process name are not watched.
                        UserGame userGameToWatch = usergames.FirstOrDefault(g => !string.IsNullOrEmpty(g.Game.ProcessName) && g.Game.ProcessName == processName);

                        if (userGameToWatch != null)
                        {
                            Log.Information("processStartEvent_EventArrived - Found process to watch for: " + userGameToWatch.Game.Name);

                            // The instance WMI reported is picked by its id among the processes
                            // with the matching name.
                            Process processToWatchFor = Process.GetProcessesByName(processName).FirstOrDefault(p => p.Id == Convert.ToInt32(e.NewEvent.Properties["ProcessID"].Value));
                            // The process can be gone before this lookup runs; it is then not
                            // found, and nothing is watched for this start.
                            if (processToWatchFor != null)
                            {
                                // Exited only fires once EnableRaisingEvents is set.
                                processToWatchFor.EnableRaisingEvents = true;
                                // The lambda captures the matched user game, so the exit handler
                                // knows which game to back up.
                                processToWatchFor.Exited += (s, eArgs) => Process_Exited(s, eArgs, userGameToWatch);

                                lock (processToWatchForStopping)
                                    processToWatchForStopping.Add(processToWatchFor);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("processStartEvent_EventArrived - Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Exited runs on a thread-pool thread, so the watch list is used under its lock.
        /// </summary>
        void Process_Exited(object sender, EventArgs e, UserGame UserGame)
        {
            try
            {
                if (sender != null)
                {
                    if (sender is Process p)
                    {
                        lock (processToWatchForStopping)
                        {
                            if (processToWatchForStopping.Contains(p))
                            {
                                Log.Information("Process_Exited - Process " + p.ProcessName + " stopped. Backing up saved data now.");
                                processToWatchForStopping.Remove(p);
                            }
                        }

                        // The backup runs even if the process was not in the watch list.
                        // Exceptions are logged.
                        this.BackupBackgroundJob.BackupSpecifiedGames(new List<UserGame>() { UserGame });

                    }

                }
            }
            catch (Exception exc)
            {
                // A failed backup is only logged; the process has already been removed from the
                // watch list.
                Log.Error("Process_Exited - Backing up " + UserGame.Game.Name + " failed: " + exc.Message);
            }
            return;
        }

        public void StartBackgroundWorker()
        {
            if (Settings.Default.BackupGamesWhenGamesExits)
            {
                // An earlier watcher is stopped first, so a second start adds no second one.
                StopBackgroundWorker();
                ProcessExitedBackgroundWorker.RunWorkerAsync();
            }
        }

        public void StopBackgroundWorker()
        {
            // DoWork returns right after starting the watcher, so stopping the watcher is what
            // ends the listening; StartBackgroundWorker starts a new one.
            ProcessExitedBackgroundWorker.CancelAsync();
            WMIEwatcher?.Stop();
            WMIEwatcher?.Dispose();
            WMIEwatcher = null;
        }
    }
}
