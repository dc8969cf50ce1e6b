/*
 * Tests the LiteDB repository on a database file in a fresh temporary folder. Each test seeds
 * games through CatalogueGame, reads them back through the repository's find and list methods, and
 * asserts what was stored, updated or removed.
 */
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Xunit;

namespace GameSaveSyncer.Tests
{
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and
        /// database; Dispose deletes it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly LiteDbRepository _repository;

        public RepositoryTests()
        {
            _repository = new LiteDbRepository(Path.Combine(_folder, "test.db"));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Each game gets one save location with ten times its Id, so game 1 gets location 10, the
        /// SaveLocationId used below.
        /// </summary>
        private static Game CatalogueGame(int id, string name, Platform platform) => new Game
        {
            Id = id,
            Name = name,
            GameSaveLocations = { new GameSaveLocation { Id = id * 10, GameID = id, SaveLocation = "%LOCALAPPDATA%\\" + name, Platform = platform } }
        };

        [Fact]
        public void UserGameIsStoredWithItsGameAndSaveLocationThenUpdatedAndRemoved()
        {
            _repository.AddGames(new List<Game> { CatalogueGame(1, "Alpha", Platform.Windows), CatalogueGame(2, "Beta", Platform.PlayStation3) });
            var game = _repository.FindGameByName("Alpha");
            _repository.AddUserGame(new UserGame { GameId = 1, Game = game, SaveLocationId = 10, GameSaveLocation = game.GameSaveLocations[0], UserExactSaveLocation = "C:\\Saves\\Alpha" });

            var userGame = Assert.Single(_repository.GetUserGames());
            Assert.Equal("Alpha", userGame.Game.Name);
            Assert.Equal("%LOCALAPPDATA%\\Alpha", userGame.GameSaveLocation.SaveLocation);

            userGame.UserExactSaveLocation = "D:\\Saves\\Alpha";
            _repository.UpdateUserGame(userGame);
            Assert.Equal("D:\\Saves\\Alpha", Assert.Single(_repository.GetUserGames()).UserExactSaveLocation);

            // Removing null must not throw.
            _repository.RemoveUserGame(null);
            _repository.RemoveUserGame(userGame);
            Assert.Empty(_repository.GetUserGames());
        }

        [Fact]
        public void PlatformFilterKeepsGamesWithASaveLocationOnThosePlatforms()
        {
            _repository.AddGames(new List<Game> { CatalogueGame(1, "Alpha", Platform.Windows), CatalogueGame(2, "Beta", Platform.PlayStation3), CatalogueGame(3, "Gamma", Platform.WindowsPcSteam) });

            var names = _repository.GetGamesForPlatform(new List<Platform> { Platform.Windows, Platform.WindowsPcSteam }).Select(g => g.Name);

            // Beta drops out because its only location is on PlayStation3. Names are sorted
            // because the result order is not asserted.
            Assert.Equal(new[] { "Alpha", "Gamma" }, names.OrderBy(n => n));
        }

        [Fact]
        public void AddGameOrUpdateGivesANewGameIdsAndUpdatesAnExistingOne()
        {
            // Neither the game nor its location has an Id, so the asserts expect the repository to
            // assign nonzero ids and link GameID.
            var added = new Game { Name = "Manual", AddedManually = true, GameSaveLocations = { new GameSaveLocation { SaveLocation = "C:\\Manual" } } };
            _repository.AddGameOrUpdate(added);

            var stored = _repository.FindGameByName("Manual");
            Assert.NotEqual(0, stored.Id);
            var location = Assert.Single(stored.GameSaveLocations);
            Assert.NotEqual(0, location.Id);
            Assert.Equal(stored.Id, location.GameID);

            // A matching name with no Id leaves one game with the first Id, so this updates by
            // name rather than adding.
            _repository.AddGameOrUpdate(new Game { Name = "Manual", ProcessName = "manual.exe" });

            var game = Assert.Single(_repository.GetAllGames());
            Assert.Equal(stored.Id, game.Id);
            Assert.Equal("manual.exe", game.ProcessName);
        }
    }
}
