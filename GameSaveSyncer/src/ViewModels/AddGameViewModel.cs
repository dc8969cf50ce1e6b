/*
 * Adds a game the user names. The AddGameData command runs AddGameDataToDatabase, which looks the
 * name up through HTMLExtractor and stores the result through the repository. When the lookup
 * finds no save locations, the user-entered SaveLocation is attached and the game is marked as
 * added manually. Finally the find-games background job is asked to search for that game by the
 * returned name.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using HandyControl.Controls;
using Microsoft.Extensions.DependencyInjection;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace Game_Save_Syncer.ViewModels
{
    class AddGameViewModel : BindableBase
    {
        public ICommand AddGameData { get; set; }

        public string GameName { get; set; }
        public string SaveLocation { get; set; }

        private IDbRepository dbRepository { get; set; }
        private IFindGamesBackgroundJob findGamesBackgroundJob { get; set; }


        public GameSaveLocation Game { get; set; } = new GameSaveLocation();

        /// <summary>
        /// Both dependencies default to null, but the command uses both. An instance needs them
        /// before the command runs.
        /// </summary>
        public AddGameViewModel(IDbRepository dbRepo = null, IFindGamesBackgroundJob findGamesBackgroundJob = null)
        {
            AddGameData = new DelegateCommand(AddGameDataToDatabase);
            this.dbRepository = dbRepo;
            this.findGamesBackgroundJob = findGamesBackgroundJob;
        }

        private void AddGameDataToDatabase()
        {
            // A null, empty or whitespace-only name makes the command do nothing.
            if (!string.IsNullOrWhiteSpace(GameName))
            {
                // .Result blocks the calling thread until the lookup task finishes.
                Game? gameData = HTMLExtractor.GetGameData(GameName).Result;
                // With no save locations found, the typed path becomes the single entry and takes
                // its GameID from the returned game.
                if (gameData == null || gameData.GameSaveLocations.Count == 0)
                {
                    gameData.GameSaveLocations.Add(new GameSaveLocation() { SaveLocation = SaveLocation, GameID = gameData.Id });
                    gameData.AddedManually = true;
                    dbRepository.AddGameOrUpdate(gameData);
                }
                else
                {
                    dbRepository.AddGameOrUpdate(gameData);
                }

                // Searches by the name in the returned data, which may differ from the typed
                // GameName.
                findGamesBackgroundJob.FindSpecificGame(gameData.Name);
            }
        }

    }
}
