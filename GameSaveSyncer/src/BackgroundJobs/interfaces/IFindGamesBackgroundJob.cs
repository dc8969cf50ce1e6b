/*
 * Contract for finding games, either all of them or one by name, and for registering a found game
 * with its save location and options as a UserGame.
 */
using GameSaveSyncerCore.Models;
using System.Collections.ObjectModel;

namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface IFindGamesBackgroundJob : IBackgroundJob
    {

        void StartJob();
        void FindSpecificGame(string name);

        UserGame AddUserGame(Game game, GameSaveLocation gameSaveLocation, ObservableCollection<UserGameOption> userGameOptions);
    }
}
