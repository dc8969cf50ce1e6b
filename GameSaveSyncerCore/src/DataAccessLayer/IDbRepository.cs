using GameSaveSyncerCore.Models;
using System.Collections.Generic;

namespace GameSaveSyncerCore.DataAccessLayer
{
    /// <summary>
    /// The games catalogue and the user's registered game saves.
    /// </summary>
    public interface IDbRepository
    {
        /// <summary>
        /// Every user game, each with its Game and GameSaveLocation loaded.
        /// </summary>
        List<UserGame> GetUserGames();
        void AddUserGame(UserGame userGame);
        void UpdateUserGame(UserGame userGame);
        /// <summary>
        /// A null user game does nothing.
        /// </summary>
        void RemoveUserGame(UserGame userGame);

        List<Game> GetAllGames();
        void AddGames(List<Game> games);
        void UpsertGames(List<Game> games);
        /// <summary>
        /// A new game (id 0) and its new save locations get ids; an existing game, found by id or
        /// else by name, is updated.
        /// </summary>
        void AddGameOrUpdate(Game game);
        Game FindGameById(int id);
        Game FindGameByName(string name);
        /// <summary>
        /// The games with a save location on one of the given platforms.
        /// </summary>
        IEnumerable<Game> GetGamesForPlatform(List<Platform> platforms);
    }
}
