/*
 * Stores the games catalogue and the user's games in one LiteDB file opened at construction.
 * AddGameOrUpdate, used by both list methods, matches an incoming game by Id and then by name, so
 * repeated imports update records rather than duplicate them. It also stamps each save location
 * with the game's Id before upserting it. Platform filtering runs in memory over the whole
 * catalogue.
 */
using GameSaveSyncerCore.Models;
using LiteDB;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameSaveSyncerCore.DataAccessLayer
{
    /// <summary>
    /// Keeps the games catalogue ("Games", with each game's save locations also in
    /// "SaveLocations") and the user games ("UserGames") in one LiteDB file.
    /// </summary>
    public class LiteDbRepository : IDbRepository
    {
        private readonly LiteDatabase _database;
        private ILiteCollection<Game> Games => _database.GetCollection<Game>("Games");
        private ILiteCollection<GameSaveLocation> SaveLocations => _database.GetCollection<GameSaveLocation>("SaveLocations");
        private ILiteCollection<UserGame> UserGames => _database.GetCollection<UserGame>("UserGames");

        /// <param name="databasePath">The database file; by default the program's own under Constants.TMPDirectory.</param>
        /// <param name="readOnly">Opens the file for reading only; a new catalogue file is written, so it passes false.</param>
        public LiteDbRepository(string databasePath = null, bool readOnly = false)
        {
            if (databasePath == null)
            {
                Directory.CreateDirectory(Constants.TMPDirectory);
                databasePath = Constants.TMPDirectory + "\\GameSaveSyncerLiteDb.db";
            }
            _database = new LiteDatabase(new ConnectionString { Filename = databasePath, ReadOnly = readOnly });
        }

        public List<UserGame> GetUserGames()
        {
            // Include fills each user game's Game and GameSaveLocation references from their
            // collections, so callers get those objects loaded.
            return UserGames.Include(u => u.Game).Include(u => u.GameSaveLocation).FindAll().ToList();
        }

        public void AddUserGame(UserGame userGame)
        {
            UserGames.Insert(userGame);
        }

        public void UpdateUserGame(UserGame userGame)
        {
            UserGames.Update(userGame);
        }

        public void RemoveUserGame(UserGame userGame)
        {
            if (userGame != null)
                UserGames.Delete(userGame.Id);
        }

        public List<Game> GetAllGames()
        {
            return Games.FindAll().ToList();
        }

        public void AddGames(List<Game> games)
        {
            games.ForEach(AddGameOrUpdate);
        }

        public void UpsertGames(List<Game> games)
        {
            games.ForEach(AddGameOrUpdate);
        }

        public void AddGameOrUpdate(Game game)
        {
            // Example: an incoming game with Id 0 whose name is stored under Id 5 takes Id 5, and
            // the Update below overwrites record 5; with no match, Insert assigns a new Id before
            // the loop needs it.
            var existing = game.Id != 0 ? Games.FindById(game.Id) : null;
            existing ??= FindGameByName(game.Name);
            if (existing != null)
                game.Id = existing.Id;
            else
                Games.Insert(game);

            foreach (var saveLocation in game.GameSaveLocations)
            {
                // GameID is set only after the Id is settled; otherwise the locations of a new
                // game would point at 0.
                saveLocation.GameID = game.Id;
                SaveLocations.Upsert(saveLocation);
            }
            Games.Update(game);
        }

        public Game FindGameById(int id)
        {
            return Games.FindById(id);
        }

        public Game FindGameByName(string name)
        {
            return Games.FindOne(g => g.Name == name);
        }

        public IEnumerable<Game> GetGamesForPlatform(List<Platform> platforms)
        {
            // Only locations with a Platform set can match, so an empty platforms list yields no
            // games; the filter runs lazily when the result is enumerated.
            return GetAllGames().Where(g => g.GameSaveLocations.Any(l => l.Platform.HasValue && platforms.Contains(l.Platform.Value)));
        }
    }
}
