/*
 * Presents the user's games and routes the context-menu commands to the repository and the
 * background jobs. Backup and Restore work on SelectedItem: each turns on the main window's
 * spinner, starts its job and subscribes a handler that turns the spinner off when the job raises
 * its completed event. Restoring a single save narrows the game's save locations to that one save
 * before handing it to the restore job. The repository, jobs and main window view model all come
 * through the constructor.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Game_Save_Syncer.ViewModels
{
    public class GameViewModel : BindableBase
    {
        /// <summary>
        /// Bound collection that this class never fills or changes.
        /// </summary>
        public ObservableCollection<UserGame> Games { get; set; }

        /// <summary>
        /// The selected game.
        /// </summary>
        private UserGame _selectedItem;
        public UserGame SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedItem)));
            }
        }

        private IDbRepository dbRepository { get; set; }
        private IBackupBackgroundJob backupBackgroundJob { get; set; }
        private IRestoreGamesBackgroundJob restoreGamesBackgroundJob { get; set; }

        public ICommand DeleteCommand
        {
            // The parameter is the clicked row object. DeleteGame ignores anything that is not a
            // Game.
            get => new DelegateCommand<object>((gameRow) => { DeleteGame(gameRow); });
        }

        public ICommand BackupCommand
        {
            get => new DelegateCommand(BackupGame);
        }

        public ICommand RestoreCommand
        {
            get => new DelegateCommand(RestoreGame);
        }

        public ICommand RestoreGameForSpecificSaveCommand
        {
            // The command parameter is cast directly to GameSaveLocation, so a parameter of any
            // other type throws an InvalidCastException.
            get => new DelegateCommand<object>((gameSave) => { RestoreGameForSpecificSave((GameSaveLocation)gameSave); });
        }

        private Visibility _advancedContextMenuVisibility { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// The setter ignores the assigned value and recomputes visibility from
        /// UseAdvancedRestoreOptions. Assigning any value therefore refreshes the menu after that
        /// setting changes.
        /// </summary>
        public Visibility AdvancedContextMenuVisibility
        {
            get => _advancedContextMenuVisibility;
            set
            {
                if (Properties.Settings.Default.UseAdvancedRestoreOptions)
                {
                    _advancedContextMenuVisibility = Visibility.Visible;

                }
                else
                {
                    _advancedContextMenuVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AdvancedContextMenuVisibility)));
            }
        }

        /// <summary>
        /// Every parameter defaults to null, so the object can be created without its dependencies.
        /// Any command that uses them then needs them to have been supplied.
        /// </summary>
        public GameViewModel(MainWindowViewModel mainWindowViewModel = null, IDbRepository dbRepo = null, IBackupBackgroundJob backupBackgroundJob = null, IRestoreGamesBackgroundJob restoreGamesBackgroundJob = null) 
        {
            this.dbRepository = dbRepo;
            this.backupBackgroundJob = backupBackgroundJob;
            this.restoreGamesBackgroundJob = restoreGamesBackgroundJob;

            // Same rule as the AdvancedContextMenuVisibility setter, but it writes the field
            // directly, so no notification is raised during construction.
            if (Properties.Settings.Default.UseAdvancedRestoreOptions)
            {
                _advancedContextMenuVisibility = Visibility.Visible;

            }
            else
            {
                _advancedContextMenuVisibility = Visibility.Collapsed;
            }
            _mainWindowViewModel = mainWindowViewModel;
        }

        public void UpdateGame(Game game)
        {
        }

        private void DeleteGame(object gameRow)
        {
            if (gameRow != null && gameRow is Game)
            {
                Game game = gameRow as Game;
                // Finds the user's game by matching the game Name, not the Id, and takes the first
                // match.
                UserGame? userGame = dbRepository.GetUserGames().FirstOrDefault(g => g.Game.Name == game.Name);
                dbRepository.RemoveUserGame(userGame);
            }
        }

        private MainWindowViewModel _mainWindowViewModel { get; set; }
        private void BackupGame()
        {
            if (this.SelectedItem != null && this.SelectedItem != null)
            {
                // The spinner is turned on before the job starts and turned off only by the
                // completed handler.
                _mainWindowViewModel.ShowSpinner = true;
                backupBackgroundJob.BackupSpecifiedGames(new List<UserGame> { SelectedItem });

                // The handler is removed before it is added, so repeated backups keep one
                // subscription to the job.
                backupBackgroundJob.BackgroundJobCompletedEventHandler -= BackupBackgroundJob_BackgroundJobCompletedEventHandler;
                backupBackgroundJob.BackgroundJobCompletedEventHandler += BackupBackgroundJob_BackgroundJobCompletedEventHandler;
            }
        }

        private void BackupBackgroundJob_BackgroundJobCompletedEventHandler(object? sender, EventArgs e)
        {
            _mainWindowViewModel.ShowSpinner = false;
        }

        private void RestoreGame()
        {
            if (this.SelectedItem != null && this.SelectedItem != null)
            {
                _mainWindowViewModel.ShowSpinner = true;
                restoreGamesBackgroundJob.RestoreSpecificGames(new List<UserGame> { SelectedItem }, false);
                // Same ordering and single subscription as in BackupGame; false is passed through
                // to RestoreSpecificGames.
                restoreGamesBackgroundJob.BackgroundJobCompletedEventHandler -= RestoreGamesBackgroundJob_BackgroundJobCompletedEventHandler;
                restoreGamesBackgroundJob.BackgroundJobCompletedEventHandler += RestoreGamesBackgroundJob_BackgroundJobCompletedEventHandler; ;
            }
        }

        private void RestoreGamesBackgroundJob_BackgroundJobCompletedEventHandler(object? sender, EventArgs e)
        {
            _mainWindowViewModel.ShowSpinner = false;
        }

        /// <summary>
        /// Restores one chosen save location instead of every save location the game has.
        /// </summary>
        private void RestoreGameForSpecificSave(GameSaveLocation gameSave)
        {
            
            Game game = dbRepository.FindGameById(gameSave.GameID);

            // Replaces the game's save locations with only this save, so the restore job sees just
            // this location.
            game.GameSaveLocations = new List<GameSaveLocation>();
            game.GameSaveLocations.Add(gameSave);

            // Both the game Id and the save location Id must match. If no user game uses this
            // save, nothing is restored.
            UserGame userGame = dbRepository.GetUserGames().FirstOrDefault(u => u.GameId == game.Id && u.SaveLocationId == gameSave.Id);
            if (userGame != null)
            {
                userGame.Game = game;
                // Calls RestoreSpecificGames without the extra false argument, and neither shows
                // the spinner nor subscribes to the completed event.
                restoreGamesBackgroundJob.RestoreSpecificGames(new List<UserGame> { userGame });
            }
        }
    }
}
