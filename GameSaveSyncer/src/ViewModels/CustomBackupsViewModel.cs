/*
 * Shows the custom backups read from the JSON file and acts on the selected one. Delete removes it
 * from the list and writes the whole list back. Backup and restore each run the matching
 * background job on a new thread. BackupOrRestoring is true from the start of a job until the
 * job's completed event, which the constructor subscribes to. Add and modify share a single dialog
 * instance held in a field. When that dialog closes, the list is reloaded from the file and the
 * field is cleared.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer.Views;
using GameSaveSyncerCore.Models;
using Microsoft.Extensions.DependencyInjection;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;

namespace Game_Save_Syncer.ViewModels
{
    public class CustomBackupsViewModel : BindableBase
    {

        /// <summary>
        /// Null while no dialog is open. When it is non-null, open requests reuse the window
        /// instead of creating another.
        /// </summary>
        private AddCustomBackupDialog AddCustomDialogWindow;

        public ObservableCollection<CustomBackupLocation> CustomBackupLocations
        {
            get
            {
                return _customBackupLocations;
            }

            set
            {
                _customBackupLocations = value;
                OnPropertyChanged(nameof(CustomBackupLocations));
            }
        }
        private ObservableCollection<CustomBackupLocation> _customBackupLocations { get; set; } = new ObservableCollection<CustomBackupLocation>();

        /// <summary>
        /// Delete, backup and restore act on this entry and do nothing while it is null.
        /// </summary>
        public CustomBackupLocation SelectedItem { get; set; }

        public ICommand DeleteCommand
        {
            get
            {
                return new DelegateCommand(DeleteCustomBackup);
            }
        }

        public ICommand OpenCustomBackupDialogCommand
        {
            get
            {
                return new DelegateCommand(() => { OpenAddCustomBackupDialog(); });
            }
        }

        public ICommand ModifyCommand
        {
            get
            {
                // The command parameter is the entry to edit, which is handed to the dialog.
                return new DelegateCommand<CustomBackupLocation>(CustomBackupLocation =>
                {
                    OpenAddCustomBackupDialog(CustomBackupLocation);
                });
            }
        }

        public ICommand BackupCommand
        {
            get
            {
                return new DelegateCommand(BackupCustomBackup);
            }
        }

        public ICommand RestoreCommand
        {
            get
            {
                return new DelegateCommand(RestoreCustomBackup);
            }
        }

        /// <summary>
        /// Set to true just before a worker thread starts, and back to false by either completion
        /// handler.
        /// </summary>
        public bool BackupOrRestoring
        {
            get
            {
                return _backupOrRestoring;
            }

            set
            {
                _backupOrRestoring = value;
                OnPropertyChanged(nameof(BackupOrRestoring));
            }
        }

        private bool _backupOrRestoring = false;

        public CustomBackupsViewModel()
        {
            // Resolves both jobs so their completion events can be subscribed.
            var backupJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();
            var restoreJob = App.ServiceProvider.GetService<IRestoreGamesBackgroundJob>();

            CustomBackupLocations = CustomBackupJSON.ReadJsonFile();

            backupJob.BackgroundJobCompletedEventHandler += BackupJob_BackgroundJobCompletedEventHandler;
            restoreJob.BackgroundJobCompletedEventHandler += RestoreJob_BackgroundJobCompletedEventHandler;
        }

        /// <summary>
        /// The finalizer resolves the jobs again and removes both handlers.
        /// </summary>
        ~CustomBackupsViewModel()
        {
            var backupJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();
            var restoreJob = App.ServiceProvider.GetService<IRestoreGamesBackgroundJob>();

            backupJob.BackgroundJobCompletedEventHandler -= BackupJob_BackgroundJobCompletedEventHandler;
            restoreJob.BackgroundJobCompletedEventHandler -= RestoreJob_BackgroundJobCompletedEventHandler;
        }

        private void RestoreJob_BackgroundJobCompletedEventHandler(object sender, EventArgs e)
        {
            BackupOrRestoring = false;
        }

        private void RestoreCustomBackup()
        {
            if (SelectedItem != null)
            {
                var restoreJob = App.ServiceProvider.GetService<IRestoreGamesBackgroundJob>();

                // The lambda reads SelectedItem when the thread runs, not when the thread is
                // created.
                Thread thread = new Thread(() =>
                {
                    restoreJob.RestoreCustomBackup(new List<CustomBackupLocation> { SelectedItem });
                });

                // The flag is set before Start. If it were set afterwards, a job that finished
                // first would reset it to false, and this line would then leave it stuck at true.
                BackupOrRestoring = true;
                thread.Start();
            }
        }

        private void BackupCustomBackup()
        {
            if (SelectedItem != null)
            {
                var backupJob = App.ServiceProvider.GetService<IBackupBackgroundJob>();

                Thread thread = new Thread(() =>
                {
                    backupJob.backupCustomBackupLocations(false, new List<CustomBackupLocation> { SelectedItem });
                });

                BackupOrRestoring = true;
                thread.Start();
            }
        }

        private void BackupJob_BackgroundJobCompletedEventHandler(object sender, EventArgs e)
        {
            BackupOrRestoring = false;
        }

        private void DeleteCustomBackup()
        {
            if (SelectedItem != null)
            {
                // Removes the entry in memory, then writes the whole remaining list, so the file
                // matches what is shown.
                CustomBackupLocations.Remove(SelectedItem);
                CustomBackupJSON.SaveToFile(CustomBackupLocations);
                OnPropertyChanged(nameof(CustomBackupLocations));
            }
        }

        private void OpenAddCustomBackupDialog(CustomBackupLocation customBackupLocation = null)
        {
            // Only one dialog exists at a time. For example, choosing Modify on a second entry
            // while a dialog is open only brings the open one forward, and the passed entry is
            // ignored.
            if (AddCustomDialogWindow != null)
            {
                AddCustomDialogWindow.BringIntoView();
                return;
            }

            AddCustomDialogWindow = new AddCustomBackupDialog();

            if (customBackupLocation != null)
            {
                AddCustomDialogWindow.ModifyExistingCustomBackupLocation(customBackupLocation);
            }

            AddCustomDialogWindow.Show();
            AddCustomDialogWindow.BringIntoView();
            // The Closed handler is attached each time a new window is created, so every window
            // gets exactly one handler.
            AddCustomDialogWindow.Closed += AddCustomDialogWindow_Closed;
        }

        private void AddCustomDialogWindow_Closed(object sender, EventArgs e)
        {
            // Rereading the file picks up whatever the dialog saved. Assigning the property
            // replaces the collection and raises its change notice.
            CustomBackupLocations = CustomBackupJSON.ReadJsonFile();
            // Clearing the field lets the next open request build a fresh window.
            AddCustomDialogWindow = null;
        }

    }
}
