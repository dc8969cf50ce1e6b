/*
 * Tests how FindGamesBackgroundJob discovers saves and how AddGameViewModel adds games, against a
 * LiteDB repository in a per-test folder. Each test creates catalogue games with %LOCALAPPDATA%
 * save templates, creates matching real folders under TestEnvironment.LocalAppData, runs the job
 * through TestEnvironment.WaitFor, and checks the user games the repository then holds. Dispose
 * restores the static wiki URL, which one test points at a local HttpListener.
 */
using System.Net;
using System.Reflection;
using System.Text;
using Game_Save_Syncer.BackgroundJobs;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer.ViewModels;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Xunit;

namespace GameSaveSyncer.Tests
{
    public class FindAndAddGameTests : IDisposable
    {
        private readonly string _folder = TestEnvironment.NewFolder();
        private readonly LiteDbRepository _repository;
        private readonly FindGamesBackgroundJob _findGames;

        public FindAndAddGameTests()
        {
            _repository = new LiteDbRepository(Path.Combine(_folder, "games.db"));
            _findGames = new FindGamesBackgroundJob(_repository, null);
            // FileLocation is static, so each test points it at its own folder, where ignored
            // saves are read from.
            UserGameOptionJson.FileLocation = Path.Combine(_folder, "userGameOptions.json");
        }

        public void Dispose()
        {
            // gameUrl is static and the wiki test redirects it; resetting it after each test stops
            // later tests from using the test listener.
            HTMLExtractor.gameUrl = $"{HTMLExtractor.baseURL}/wiki/";
        }

        private void FindSpecificGame(string name) => TestEnvironment.WaitFor(_findGames, () => _findGames.FindSpecificGame(name));

        /// <summary>
        /// A catalogue game whose save folder, a %LOCALAPPDATA% template, exists with a file in it.
        /// </summary>
        private string CatalogueGameWithSaveFolder(int id, string name)
        {
            var template = $"%LOCALAPPDATA%\\{name}\\Saves";
            // The found path is compared with this folder, so the template's %LOCALAPPDATA% is
            // expected to expand to TestEnvironment.LocalAppData.
            var folder = Directory.CreateDirectory(TestEnvironment.LocalAppData + $"\\{name}\\Saves").FullName;
            File.WriteAllText(Path.Combine(folder, "slot1.sav"), "save");
            // The save location id is id * 10, so game 1's save has id 10, as the first test
            // asserts.
            _repository.AddGames(new List<Game> { new Game { Id = id, Name = name, GameSaveLocations = { new GameSaveLocation { Id = id * 10, GameID = id, SaveLocation = template, Platform = Platform.Windows } } } });
            return folder;
        }

        [Fact]
        public void FindSpecificGameRegistersAFoundSaveAndSkipsAnIgnoredOne()
        {
            var found = CatalogueGameWithSaveFolder(1, "Found Game");
            var ignored = CatalogueGameWithSaveFolder(2, "Ignored Game");
            var option = new UserGameOption { GameId = 2 };
            // The ignored game's own save folder is listed in its options, so finding that game is
            // expected to register nothing.
            option.GameSavesToIgnore.Add(ignored);
            UserGameOptionJson.SaveToFile(option);

            FindSpecificGame("Found Game");
            FindSpecificGame("Ignored Game");

            var userGame = Assert.Single(_repository.GetUserGames());
            Assert.Equal(found, userGame.UserExactSaveLocation);
            Assert.Equal("Found Game", userGame.Game.Name);
            Assert.Equal(10, userGame.GameSaveLocation.Id);
        }

        [Fact]
        public void FindSpecificGameAddsEverySaveOfAGameWhoseCoverCannotBeFetched()
        {
            // No listener is started on this URL, so fetching the cover fails, yet both saves, 40
            // and 41, are expected to be added.
            var game = new Game { Id = 4, Name = "Cover Game", CoverURL = TestEnvironment.FreeLoopbackUrl() + "/cover.png" };
            foreach (var (id, folder) in new[] { (40, "Saves"), (41, "Profiles") })
            {
                var path = Directory.CreateDirectory(TestEnvironment.LocalAppData + $"\\Cover Game\\{folder}").FullName;
                File.WriteAllText(Path.Combine(path, "slot1.sav"), "save");
                game.GameSaveLocations.Add(new GameSaveLocation { Id = id, GameID = 4, SaveLocation = $"%LOCALAPPDATA%\\Cover Game\\{folder}", Platform = Platform.Windows });
            }
            _repository.AddGames(new List<Game> { game });

            FindSpecificGame("Cover Game");

            Assert.Equal(new[] { 40, 41 }, _repository.GetUserGames().Select(g => g.SaveLocationId).Order());
        }

        [Fact]
        public void FindGamesWithAKeyOnFreshSettingsStillSearchesTheCatalogue()
        {
            var found = CatalogueGameWithSaveFolder(3, "Scanned Game");
            Settings.Default.GameSaveSyncerServerUrl = TestEnvironment.FreeLoopbackUrl();
            // LastUpdateFromGameSyncServer goes back to its declared default, as on fresh
            // settings, and nothing is started on the server URL.
            Settings.Default.LastUpdateFromGameSyncServer = DateTime.Parse((string)Settings.Default.Properties[nameof(Settings.LastUpdateFromGameSyncServer)]!.DefaultValue);
            Settings.Default.License = "SOME-KEY";
            try
            {
                // StartJob's worker runs FindGames; its completion needs the WPF application.
                typeof(FindGamesBackgroundJob).GetMethod("FindGames", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(_findGames, null);
            }
            finally
            {
                // The license is cleared even when the run fails, because Settings.Default is
                // shared by the tests.
                Settings.Default.License = "";
            }

            Assert.Equal(found, Assert.Single(_repository.GetUserGames()).UserExactSaveLocation);
        }

        [Fact]
        public void UserIdRuleFindsOnlyDigitNamedFolders()
        {
            var parent = TestEnvironment.LocalAppData + "\\Launcher\\";
            foreach (var name in new[] { "123", "456", "abc" })
                Directory.CreateDirectory(Path.Combine(parent, name));

            // Only the parent\id folders exist and not "remote", yet the keys are expected to list
            // parent\id\remote for each digit-named id, leaving out "abc".
            var folders = DirectoryExtractor.ExtractSpecialFolder("%LOCALAPPDATA%\\Launcher\\<user-id>\\remote");

            Assert.Equal(new[] { "123", "456" }, folders!.Values.SelectMany(ids => ids).Order());
            Assert.Equal(new[] { "123", "456" }.Select(id => Path.Combine(parent, id) + "\\remote"), folders.Keys.Order());
        }

        [Fact]
        public void AddGameStoresTheWikiSaveLocationsOrElseTheTypedOne()
        {
            var prefix = TestEnvironment.FreeLoopbackUrl() + "/";
            using var wiki = new HttpListener();
            wiki.Prefixes.Add(prefix);
            wiki.Start();
            _ = Task.Run(() =>
            {
                while (wiki.IsListening)
                {
                    var context = wiki.GetContext();
                    // Only the page for Wiki Game, with its space turned into an underscore in the
                    // path, is served; its Windows row holds the two locations checked below. Any
                    // other path gets a 404 with the text "missing".
                    var page = context.Request.Url!.AbsolutePath == "/wiki/Wiki_Game"
                        ? "<html><body><table id=\"table-gamedata\"><tr class=\"table-gamedata-body-row\"><th scope=\"row\">Windows</th><td><span class=\"template-infotable-monospace\">%LOCALAPPDATA%\\Wiki Game\\Saves</span><span class=\"template-infotable-monospace\">%APPDATA%\\Wiki Game</span></td></tr></table></body></html>"
                        : null;
                    context.Response.StatusCode = page == null ? 404 : 200;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(page ?? "missing"));
                    context.Response.Close();
                }
            });
            HTMLExtractor.gameUrl = prefix + "wiki/";

            // Wiki Game's typed location is expected to be ignored in favour of the wiki's.
            // Unknown Game gets a 404, so its typed location is stored and it is marked as added
            // manually.
            foreach (var (name, typed) in new[] { ("Wiki Game", "C:\\Typed"), ("Unknown Game", "C:\\Typed\\Saves") })
            {
                var viewModel = new AddGameViewModel(_repository, _findGames) { GameName = name, SaveLocation = typed };
                TestEnvironment.WaitFor(_findGames, () => viewModel.AddGameData.Execute(null));
            }

            var wikiGame = _repository.FindGameByName("Wiki Game");
            // The locations are expected in the same order as on the page.
            Assert.Equal(new[] { "%LOCALAPPDATA%\\Wiki Game\\Saves", "%APPDATA%\\Wiki Game" }, wikiGame.GameSaveLocations.Select(l => l.SaveLocation));
            Assert.All(wikiGame.GameSaveLocations, l => Assert.Equal(Platform.Windows, l.Platform));
            Assert.All(wikiGame.GameSaveLocations, l => Assert.Equal(wikiGame.Id, l.GameID));
            var unknown = _repository.FindGameByName("Unknown Game");
            Assert.True(unknown.AddedManually);
            Assert.Equal("C:\\Typed\\Saves", Assert.Single(unknown.GameSaveLocations).SaveLocation);
            wiki.Stop();
        }
    }
}
