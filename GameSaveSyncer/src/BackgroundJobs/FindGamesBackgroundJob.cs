/*
 * Scans the disk for the save folders of known games and records each folder found as a user game.
 * Two BackgroundWorkers drive it: StartJob runs a full scan, which can first upsert the game list
 * from the server and then checks every game of six platforms, while FindSpecificGame checks one
 * game looked up by name. Both scans share one path: FindGameSaveLocations expands each stored
 * save location into real folders, FindGamesByGameMasterDb drops ignored ones, and AddUserGame
 * stores the new ones and fetches their cover. NewFoundGames is shared state; the full scan resets
 * it and its completion handler reports it.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.BackupRestoreActions;
using Game_Save_Syncer.GameSaveSyncerRestAPI;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Game_Save_Syncer.BackgroundJobs
{
    public class FindGamesBackgroundJobEventHandler : EventArgs
    {
        public FindGamesBackgroundJobEventHandler()
        {
        }
    }

    public sealed class FindGamesBackgroundJob : IFindGamesBackgroundJob
    {
        /// <summary>
        /// Full-scan worker; StartJob guards it with IsBusy, and its completion handler notifies
        /// the user before raising BackgroundJobCompletedEventHandler.
        /// </summary>
        public BackgroundWorker FindGamesBackgroundWorker = new BackgroundWorker();
        public event EventHandler BackgroundJobCompletedEventHandler;
        /// <summary>
        /// Single-game worker; its completion raises BackgroundJobCompletedEventHandler with no
        /// notification.
        /// </summary>
        public BackgroundWorker FindSpecificGameBackgroundWorker = new BackgroundWorker();
        private int DirectoriesInSystem;
        private int Progress;
        /// <summary>
        /// Count of user games added to the repository. It is set to zero only at the start of a
        /// full scan, raised in AddUserGame, and shown by the full-scan completion handler.
        /// </summary>
        private int NewFoundGames;
        private IDbRepository _dbRepository;
        private IProtocolOperations _protocolOperations;
        /// <summary>
        /// Cover images are written here as "&lt;game id&gt;.png", scaled to 200 pixels wide.
        /// </summary>
        private string fileDirectoryToSaveImagesTo = Constants.TMPDirectory + "\\covers\\";
        public FindGamesBackgroundJob(IDbRepository dbRepository, IProtocolOperations protocolOperations)
        {
            FindGamesBackgroundWorker.DoWork += findGamesBackgroundWorker_DoWork;
            FindGamesBackgroundWorker.RunWorkerCompleted += FindGamesBackgroundWorker_RunWorkerCompleted; ;

            FindSpecificGameBackgroundWorker.DoWork += FindSpecificGameBackgroundWorker_DoWork;
            FindSpecificGameBackgroundWorker.RunWorkerCompleted += FindSpecificGameBackgroundWorker_RunWorkerCompleted;

            this._dbRepository = dbRepository;
            this._protocolOperations = protocolOperations;

            // Creating the folder up front means a cover save never fails for a missing folder;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(this.fileDirectoryToSaveImagesTo);
        }

        private void FindSpecificGameBackgroundWorker_RunWorkerCompleted(object? sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.BackgroundJobCompletedEventHandler?.Invoke(this, e);
        }

        private void FindGamesBackgroundWorker_RunWorkerCompleted(object? sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The main window comes from the service provider, and the tray notification is posted
            // through the WPF dispatcher. When no window is registered, only the Growl message is
            // shown.
            var mainWindow = App.ServiceProvider.GetService<MainWindow>();

            if (mainWindow != null)
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    mainWindow.ShowNotification("Find Games by save completed", $"Found {NewFoundGames} new games to backup", HandyControl.Data.NotifyIconInfoType.Info);                    
                });

            HandyControl.Controls.Growl.Success($"Found {NewFoundGames} new games to backup");


            this.BackgroundJobCompletedEventHandler?.Invoke(this, e);

            // The install-folder search runs on its own thread after a 30-second sleep, so this
            // handler returns at once.
            if (Settings.Default.FindGamesByInstallFolder)
            {
                Thread thread = new Thread(() =>
                {
                    Thread.Sleep(new TimeSpan(0, 0, 30));
                    this._protocolOperations.FindGamesByInstall();
                });

                thread.Start();
            }
        }

        public void StartJob()
        {
            // A call while a full scan is running is ignored.
            if (!this.FindGamesBackgroundWorker.IsBusy)
            {
                NotifyIconInstance.Instance.BalloonTipTitleText = "Process Started";
                NotifyIconInstance.Instance.BalloonTipText = "Finding new games...";
                FindGamesBackgroundWorker.RunWorkerAsync();
            }
        }

        public void FindSpecificGame(string name)
        {
            // There is no IsBusy check here, so a call while a single-game scan is still running
            // makes RunWorkerAsync throw InvalidOperationException.
            this.FindSpecificGameBackgroundWorker.RunWorkerAsync(name);
        }

        private void FindSpecificGameBackgroundWorker_DoWork(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // An unknown name returns null and the worker ends without scanning.
            var game = this._dbRepository.FindGameByName(e.Argument.ToString());

            if (game != null)
                this.FindGamesByGameMasterDb(new List<Game>() { game });
        }

        private void findGamesBackgroundWorker_DoWork(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Log.Information("Starting background worker to find installed games");

            NewFoundGames = 0;
            FindGames();
            
            Log.Information("Find installed games finished");
        }

        private void FindGames()
        {
            // The server is only asked when today is the 1st or a non-blank license is set. For
            // example, on the 15th with a blank license the call is skipped, a warning is shown
            // and logged, and the scan uses the games already stored. The request passes the last
            // update time moved back seven days. .Result blocks this worker thread until the reply
            // arrives.
            if (DateTime.Now.Day == 1 || !String.IsNullOrWhiteSpace(Settings.Default.License))
            {
                var games = GameSaveSyncerRestAPIController.GetWindowsGames(Settings.Default.LastUpdateFromGameSyncServer.AddDays(-7), Settings.Default.License).Result;
                // An empty reply leaves the stored games as they are.
                if (games.Count > 0)
                    this._dbRepository.UpsertGames(games);
            }   
            else
            {
                HandyControl.Controls.Growl.Warning("Skipping getting latest game info from server because its not the 1st of the month or no product key is entered or product key is invalid. Please consider supporting development on patreon to get game updates as soon as they are available.");
                Serilog.Log.Warning("Skipping getting latest game info from server because its not the 1st of the month or no product key is entered or product key is invalid. Please consider supporting development on patreon to get game updates as soon as they are available.");
            }

            List<Platform> platforms = new List<Platform>() { Platform.Windows, Platform.PlayStation2, Platform.PlayStation3, Platform.WindowsPcGamePass, Platform.WindowsPcSteam, Platform.PlayStation5 };
            var platformGames = this._dbRepository.GetGamesForPlatform(platforms).ToList();
            FindGamesByGameMasterDb(platformGames);
        }

        private void GetDirectories(string path, bool recursive)
        {
            if (recursive == true)
            {
                try
                {
                    foreach (string directory in Directory.GetDirectories(path))
                    {
                        string ignore = directory + "\\";
                        GetDirectories(directory, recursive);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    Console.WriteLine(string.Format("You don't have permission to view subdirectories of {0}", path));
                }
            }
        }

        private void FindGamesByGameMasterDb(List<Game> games)
        {
            // Each game is handled in turn. An exception for one game is logged and the loop moves
            // on to the next game.
            Log.Information($"Got {games.Count()} to search for.");

            // The user options are read once per scan and shared by every game in it.
            var userGameOptions = UserGameOptionJson.ReadJsonFile();

            foreach (var game in games)
            {
                try
                {
                    Log.Information("Attempting to find " + game.Name + " save files.");

                    foreach (var gameSaveLocation in FindGameSaveLocations(game))
                    {
                        // A folder is skipped when any game's option lists its exact path, not
                        // just this game's option.
                        if (userGameOptions.Any(o => o.GameSavesToIgnore.Contains(gameSaveLocation.UserExactSaveLocation)))
                        {
                            Log.Information("Ignoring game save " + gameSaveLocation.UserExactSaveLocation +
                                            " because its on the list to be ignored from user");
                            continue;
                        }

                        AddUserGame(game, gameSaveLocation, userGameOptions);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error("" + game.Name + " threw exception: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Builds one GameSaveLocation per real folder. Each copy keeps the Id, GameID, pattern and
        /// platform of the stored location it came from, and adds the exact path found.
        /// </summary>
        private List<GameSaveLocation> FindGameSaveLocations(Game game)
        {
            var GameSaveLocationList = new List<GameSaveLocation>();

            foreach (var gameSaveLocation in game.GameSaveLocations)
            {
                // The stored path is expanded into existing folders, using the install-folder hint
                // when one is set (null becomes ""). The keys of the returned dictionary are the
                // real folders; a null result adds nothing.
                var directoriesNeededToBackup = DirectoryExtractor.DoesDirectoryExists(gameSaveLocation.SaveLocation, game.InstallFolderHint ?? string.Empty);

                if (directoriesNeededToBackup != null)
                {
                    foreach (var userExactDir in directoriesNeededToBackup.Keys)
                    {
                        if (userExactDir.ToLower().Contains("\\userdata\\0\\"))
                            continue;

                        try
                        {
                            GameSaveLocation gameSaveLocationObj = new GameSaveLocation();

                            if (string.IsNullOrWhiteSpace(userExactDir))
                            {
                                Log.Information(game.Name + " was not found by game save location.");
                                continue;
                            }

                            var dir = new DirectoryInfo(userExactDir);
                            // Files are counted in all subfolders, so a folder that holds only
                            // empty subfolders counts as empty and is skipped. An exception here,
                            // such as denied access, is caught below and drops only this folder.
                            int fileCount = dir.GetFiles("*.*", SearchOption.AllDirectories).Count();
                            if (fileCount == 0)
                            {
                                Log.Information(game.Name + "'s " + userExactDir + " was empty. Therefore, no need to add it.");
                                continue;
                            }

                            gameSaveLocationObj.GameID = gameSaveLocation.GameID;
                            gameSaveLocationObj.SaveLocation = gameSaveLocation.SaveLocation;
                            gameSaveLocationObj.UserExactSaveLocation = userExactDir;
                            gameSaveLocationObj.Id = gameSaveLocation.Id;
                            gameSaveLocationObj.Platform = gameSaveLocation.Platform;
                            GameSaveLocationList.Add(gameSaveLocationObj);
                        }
                        catch (Exception e)
                        {
                            Serilog.Log.Error("Could not add save location: " + userExactDir + " because: " + e.Message, e);
                        }
                    }
                }
            }

            return GameSaveLocationList;
        }

        public bool IsJobRunning()
        {
            // Reports only the full-scan worker; a running single-game scan is not counted.
            return FindGamesBackgroundWorker.IsBusy;
        }

        /// <summary>
        /// A user game is stored only when no existing user game has the same exact save path, and
        /// only then is NewFoundGames raised. The cover is fetched whenever the local cover file is
        /// missing and the game has a cover URL, even for a game that was already known. The built
        /// UserGame is returned in both cases.
        /// </summary>
        public UserGame AddUserGame(Game game, GameSaveLocation gameSaveLocation, System.Collections.ObjectModel.ObservableCollection<UserGameOption> userGameOptions)
        {
            UserGame userGame = new UserGame
                { GameId = game.Id, SaveLocationId = gameSaveLocation.Id, UserExactSaveLocation = gameSaveLocation.UserExactSaveLocation, UserGameOption = UserGameOptionJson.GetUserGameOptions(userGameOptions, game.Id), GameSaveLocation = gameSaveLocation, Game = game };
            userGame.Game = game;

            // The full list of user games is read on every call to check for a duplicate path.
            var userGames = _dbRepository.GetUserGames();
            if (userGames.Count == 0 || !userGames.Any(g => g.UserExactSaveLocation == gameSaveLocation.UserExactSaveLocation))
            {
                _dbRepository.AddUserGame(userGame);
                NewFoundGames++;
            }


            //Download image to cover images folder
            if (!new FileInfo(userGame.LocalCoverSaveLocation).Exists && !string.IsNullOrEmpty(userGame.Game.CoverURL))
            {
                // A cover that cannot be fetched is logged and skipped; the game stays added.
                try
                {
                    using WebClient webClient = new WebClient();

                    // The file is named after the game id, so every save folder of one game shares
                    // one cover.
                    var fileLocation = this.fileDirectoryToSaveImagesTo + "\\" + userGame.Game.Id.ToString() + ".png";
                    byte[] bytes = webClient.DownloadData(userGame.Game.CoverURL);

                    // set image stream
                    using Stream stm = new MemoryStream(bytes);

                    // Convert byte[] to Image
                    using Bitmap originalImage = new Bitmap(stm, true);

                    // Width is fixed at 200 and height keeps the aspect ratio. For example,
                    // 600x900 gives scale 3.0 and height 300; a 100x150 image gives scale 0.5 and
                    // is enlarged to 200x300.
                    int destWidth = 200;
                    float scale = (float)originalImage.Width / destWidth;
                    int destHeight = (int)(originalImage.Height / scale);

                    using Bitmap resizedImage = ImageUtilities.ResizeBitmap(originalImage, destWidth, destHeight);
                    resizedImage.Save(fileLocation, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch (Exception e)
                {
                    Log.Error("Could not get the cover of " + game.Name + ": " + e.Message);
                }
            }
            return userGame;
        }

    }
}
