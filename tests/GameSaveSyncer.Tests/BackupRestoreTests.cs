/*
 * Exercises local and OneDrive backup and restore through ProtocolOperations and the background
 * jobs, on files under a per-test folder. The constructor resets the shared settings and the two
 * JSON file locations before each test, Folder builds save folders with files, and UserGame builds
 * a game with id 3 and save location id 7, which the expected paths and lookups depend on. Local
 * tests zip, prune and restore on disk. The OneDrive test signs in, sets OneDriveActions' private
 * client by reflection, and then runs the same calls against the drive client.
 */
using System.IO.Compression;
using System.Reflection;
using Microsoft.OneDrive.Sdk;
using Microsoft.OneDrive.Sdk.Authentication;
using Game_Save_Syncer.BackgroundJobs;
using Game_Save_Syncer.BackupRestoreActions;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Xunit;

namespace GameSaveSyncer.Tests
{
    public class BackupRestoreTests
    {
        private readonly string _folder = TestEnvironment.NewFolder();

        /// <summary>
        /// Settings.Default and the two FileLocation fields are static, so each test sets them
        /// again here. The pruning and OneDrive tests change the backup option, location and
        /// pruning flag, and this reset stops those changes from carrying into the next test.
        /// </summary>
        public BackupRestoreTests()
        {
            Settings.Default.BackupOption = (int)BackupOptions.Local;
            Settings.Default.BackupLocation = Path.Combine(_folder, "backups");
            Settings.Default.OnlyKeepANumberOfBackups = false;
            UserGameOptionJson.FileLocation = Path.Combine(_folder, "userGameOptions.json");
            CustomBackupJSON.FileLocation = Path.Combine(_folder, "customBackupLocations.json");
        }

        /// <summary>
        /// Nested names such as "kept/f4" also work, because CreateDirectory makes any missing
        /// parent folders; the return value is the full path.
        /// </summary>
        private string Folder(string name, params (string file, string text)[] files)
        {
            var path = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
            foreach (var (file, text) in files)
                File.WriteAllText(Path.Combine(path, file), text);
            return path;
        }

        /// <summary>
        /// The colon in the name matters for the sizes test, which expects the game's backup folder
        /// to be called "Alpha_ Beta".
        /// </summary>
        private static UserGame UserGame(string saveLocation) => new UserGame
        {
            GameId = 3,
            Game = new Game { Id = 3, Name = "Alpha: Beta" },
            SaveLocationId = 7,
            GameSaveLocation = new GameSaveLocation { Id = 7, GameID = 3, SaveLocation = saveLocation },
            UserExactSaveLocation = saveLocation
        };

        [Fact]
        public async Task LocalBackupWritesTheZipAndKeepsOnlyTheNewestBackups()
        {
            var operations = new ProtocolOperations(new FolderActions(), null, null);
            var save = Folder("save", ("slot1.sav", "one"));

            // Only the third out value, the full path of the zip for the backup called "now", is
            // used here.
            operations.GetBackupGameDirectoryInformationForGameBackups(UserGame(save), "now", out _, out _, out var zipPath);
            await operations.SaveZipFile(save, zipPath, "now.zip");
            // Reading slot1.sav back checks that the save's files are stored at the root of the
            // archive under their own names.
            Assert.Equal("one", new StreamReader(ZipFile.OpenRead(zipPath).GetEntry("slot1.sav")!.Open()).ReadToEnd());

            var backups = Folder("kept");
            // The zips b0 to b3 get write times one day apart, so b3 is the newest zip and b0 the
            // oldest.
            for (int i = 0; i < 4; i++)
            {
                var zip = Path.Combine(backups, $"b{i}.zip");
                await operations.SaveZipFile(save, zip, $"b{i}.zip");
                File.SetLastWriteTimeUtc(zip, new DateTime(2020, 1, 1).AddDays(i));
            }
            // The newest backup is a folder whose save data holds an old zip of its own.
            var folderBackup = Folder("kept/f4", ("inner.zip", "save data"));
            // inner.zip is older than every zip; pruning that looked inside backup folders would
            // delete it first.
            File.SetLastWriteTimeUtc(Path.Combine(folderBackup, "inner.zip"), new DateTime(2019, 1, 1));
            // The folder's time is one day after b3's, so f4 is the newest of the five backups.
            Directory.SetLastWriteTimeUtc(folderBackup, new DateTime(2020, 1, 5));
            Settings.Default.BackupFoldersToKeep = 2;
            await operations.DeleteGameSavesPastThreshold(backups);
            // A keep count of 2 has no effect while OnlyKeepANumberOfBackups is false, so all four
            // zips remain.
            Assert.Equal(4, Directory.GetFiles(backups).Length);

            Settings.Default.OnlyKeepANumberOfBackups = true;
            await operations.DeleteGameSavesPastThreshold(backups);
            // With pruning on, the two newest backups, f4 and b3, are kept, and b0, b1 and b2 are
            // deleted. The kept folder's contents are left untouched.
            Assert.Equal(new[] { "b3.zip" }, Directory.GetFiles(backups).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(folderBackup, "inner.zip")));
        }

        [Fact]
        public void OfSeveralSavesOfAGameTheNewestIsBackedUpAlsoBesideOneWithFilesOnlyInSubfolders()
        {
            var newest = Folder("newest", ("slot1.sav", "newest"));
            // Both saves belong to game 3. nested has no file at its top level, and its only file,
            // in slots, is written after newest's file, yet newest is expected to be the one kept.
            var nested = Folder("nested");
            Folder("nested/slots", ("slot1.sav", "nested"));

            // The full backup runs this before it zips; the rest of that worker needs WPF.
            var saves = typeof(BackupBackgroundJob).GetMethod("GetLatestFromDuplicateGameSaves", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(new BackupBackgroundJob(null, null), new object[] { new List<UserGame> { UserGame(newest), UserGame(nested) } });

            // Single requires that exactly one of the two saves is left.
            Assert.Equal(newest, Assert.Single((List<UserGame>)saves!).UserExactSaveLocation);
        }

        [Fact]
        public void StoppingTheGameExitWatcherIsAllowed()
        {
            // There is no assertion: the test passes if stopping a job that was built with nulls
            // and never started throws nothing.
            new ProcessExitedBackgroundJob(null, null).StopBackgroundWorker();
        }

        [Fact]
        public async Task LocalRestorePutsTheLatestZipIntoTheSaveFolderButNotAnOlderOneOverFiles()
        {
            var operations = new ProtocolOperations(new FolderActions(), null, null);
            // A relative save folder: the restore resolves it as a template, which turns '/' into '\'.
            var save = "Saves\\Alpha";
            // A relative path resolves against the working directory, so this save folder is not
            // under the test folder.
            Directory.CreateDirectory(save);
            var userGame = UserGame(save);
            var backupFolder = operations.GetGameNameOfFolderOrZipWithSaveId(userGame);
            Directory.CreateDirectory(backupFolder);
            var zip = Path.Combine(backupFolder, "first.zip");
            await operations.SaveZipFile(Folder("backup1", ("slot1.sav", "backed up")), zip, "first.zip");

            // Restoring the latest backup is expected to unzip slot1.sav into the save folder and
            // to record a restore time in game 3's options.
            operations.RestoreLatestGameBackup(operations.LastGameSaveBackup(backupFolder, userGame.Game.Name), userGame);
            Assert.Equal("backed up", File.ReadAllText(Path.Combine(save, "slot1.sav")));
            Assert.NotNull(UserGameOptionJson.GetUserGameOptions(null, 3).LastTimeBackupWasRestoredInUTC);

            File.WriteAllText(Path.Combine(save, "slot1.sav"), "played");
            File.SetLastWriteTimeUtc(Path.Combine(save, "slot1.sav"), new DateTime(2000, 1, 1));
            File.Delete(zip);
            var older = Path.Combine(backupFolder, "older.zip");
            await operations.SaveZipFile(Folder("backup2", ("slot1.sav", "older backup")), older, "older.zip");
            // older.zip is now the only backup. Its time falls after the edited save file's time
            // but before the restore recorded above, and the played file is still expected to
            // survive.
            File.SetLastWriteTimeUtc(older, new DateTime(2001, 1, 1));

            operations.RestoreLatestGameBackup(operations.LastGameSaveBackup(backupFolder, userGame.Game.Name), userGame);
            Assert.Equal("played", File.ReadAllText(Path.Combine(save, "slot1.sav")));
        }

        [Fact]
        public void BackupSizesGiveEachSaveItsTotalSizeAndLastBackup()
        {
            // The backup layout is location, then game folder, then save id, and GetGameBackupInfo
            // is expected to map that layout back to "Alpha: Beta" and 7.
            var saveFolder = Directory.CreateDirectory(Path.Combine(Settings.Default.BackupLocation, "Alpha_ Beta", "7")).FullName;
            File.WriteAllBytes(Path.Combine(saveFolder, "old.zip"), new byte[1500]);
            File.WriteAllBytes(Path.Combine(saveFolder, "new.zip"), new byte[1500]);
            File.WriteAllText(Path.Combine(saveFolder, "GameSaveOptions.json"), "[]");
            File.SetLastWriteTime(Path.Combine(saveFolder, "old.zip"), new DateTime(2020, 1, 1));
            File.SetLastWriteTime(Path.Combine(saveFolder, "new.zip"), new DateTime(2021, 1, 1));
            File.SetLastWriteTime(Path.Combine(saveFolder, "GameSaveOptions.json"), new DateTime(2022, 1, 1));

            var backup = Assert.Single(new ProtocolOperations(new FolderActions(), null, null).GetGameBackupInfo());

            Assert.Equal(("Alpha: Beta", 7), (backup.GameName, backup.SaveId));
            // 1500 + 1500 + 2 bytes for "[]" gives 3002, so the options file counts toward the
            // total.
            Assert.Equal(3002, backup.TotalSize);
            // 3002 bytes is about 2.93 KB in units of 1024, so the string is expected to drop the
            // fraction rather than round.
            Assert.Equal("2 KB", backup.TotalSizeString);
            // The options file is the newest file, but the last backup is new.zip's time, so only
            // the zips count here.
            Assert.Equal(new DateTime(2021, 1, 1), backup.LastBackup);
        }

        [Fact]
        public void CustomBackupOfAFolderIsZippedIntoItsBackupLocation()
        {
            var operations = new ProtocolOperations(new FolderActions(), null, null);
            var store = Folder("store");
            var customBackup = new CustomBackupLocation { Name = "Docs", FileOrDirectoryToBackup = Folder("docs", ("a.txt", "A")), BackupLocation = store };
            var unset = new CustomBackupLocation { Name = "Unset", FileOrDirectoryToBackup = "", BackupLocation = store };

            // A location with nothing to back up is skipped, and the next one is still backed up.
            new BackupBackgroundJob(null, operations).backupCustomBackupLocations(false, new List<CustomBackupLocation> { unset, customBackup });

            // The zip's path is the backup location joined with a backslash.
            var zip = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(store + "\\backup.zip")!), f => f.StartsWith(store + "\\") && f.EndsWith(".zip"));
            Assert.Equal("A", new StreamReader(ZipFile.OpenRead(zip).GetEntry("a.txt")!.Open()).ReadToEnd());
        }

        [Fact]
        public void CustomBackupRestoresItsLatestZipAndAnEditIsKept()
        {
            var operations = new ProtocolOperations(new FolderActions(), null, null);
            var backups = Folder("custom");
            ZipFile.CreateFromDirectory(Folder("v1", ("notes.txt", "old")), Path.Combine(backups, "v1.zip"));
            // v1 is dated back and v2 keeps its creation time, so v2 is the latest backup and its
            // "new" text is expected in the target.
            File.SetLastWriteTimeUtc(Path.Combine(backups, "v1.zip"), new DateTime(2020, 1, 1));
            ZipFile.CreateFromDirectory(Folder("v2", ("notes.txt", "new")), Path.Combine(backups, "v2.zip"));
            var target = Folder("target");
            var customBackup = new CustomBackupLocation { Name = "Notes", BackupLocation = backups, FileOrDirectoryToBackup = target };

            new RestoreGamesBackgroundJob(null, operations).RestoreCustomBackup(new List<CustomBackupLocation> { customBackup });
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "notes.txt")));

            CustomBackupJSON.SaveToFile(customBackup);
            // The second save reuses the first entry's Id. One entry named Renamed is expected, so
            // saving with an existing Id replaces that entry instead of adding another.
            CustomBackupJSON.SaveToFile(new CustomBackupLocation { Id = customBackup.Id, Name = "Renamed", BackupLocation = backups, FileOrDirectoryToBackup = target });
            Assert.Equal("Renamed", Assert.Single(CustomBackupJSON.ReadJsonFile()).Name);
        }

        [Fact]
        public async Task OneDriveStoresAndRestoresThroughTheDriveClient()
        {
            Settings.Default.BackupOption = (int)BackupOptions.OneDrive;
            // In OneDrive mode the backup location is a folder name inside the drive.
            Settings.Default.BackupLocation = "Game Save Syncer";
            // Authenticate also updates the settings page through App, which needs WPF, so the test
            // hands the signed-in client to OneDriveActions as Authenticate does.
            var oneDrive = new OneDriveActions();
            var signIn = new MsaAuthenticationProvider("client", "https://login.live.com/oauth20_desktop.srf", new[] { "onedrive.readwrite" });
            await signIn.AuthenticateUserAsync(null);
            var client = new OneDriveClient("https://api.onedrive.com/v1.0", signIn);
            // This sets the same private field that Authenticate would set.
            typeof(OneDriveActions).GetField("oneDriveClient", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(oneDrive, client);
            var operations = new ProtocolOperations(new FolderActions(), null, oneDrive);
            // The save folder does not exist yet, as on a new machine.
            var userGame = UserGame(Path.Combine(_folder, "onedrive-save"));

            // Before the first backup there is no backup folder in the drive.
            Assert.Empty(oneDrive.GetGameBackupInfo());

            operations.GetBackupGameDirectoryInformationForGameBackups(userGame, "now", out var gameFolder, out var saveFolder, out var zipFolder);
            // In OneDrive mode the zip goes straight into the save folder, which differs from the
            // game folder.
            Assert.Equal(saveFolder, zipFolder);
            Assert.NotEqual(gameFolder, saveFolder);
            await operations.SaveZipFile(Folder("onedrive-source", ("slot1.sav", "cloud")), zipFolder, "now.zip");

            var latest = operations.LastGameSaveBackup(operations.GetGameNameOfFolderOrZipWithSaveId(userGame), userGame.Game.Name);
            Assert.NotNull(latest);
            operations.RestoreLatestGameBackup(latest, userGame);
            // The save folder did not exist; the restore is expected to create it along with
            // slot1.sav.
            Assert.Equal("cloud", File.ReadAllText(Path.Combine(userGame.UserExactSaveLocation, "slot1.sav")));

            operations.UploadFile(new FileInfo(Path.Combine(Folder("upload", ("notes.txt", "N")), "notes.txt")), saveFolder);
            // saveFolder is used as a drive item id, so the uploaded file is looked up among that
            // item's children.
            Assert.Contains(await client.Drive.Items[saveFolder].Children.Request().GetAsync(), item => item.Name == "notes.txt");
        }
    }
}
