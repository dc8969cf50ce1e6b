/*
 * Backs the home screen by loading the user's games from the repository, attaching per-game
 * options read from a JSON file, and keeping name-sorted collections of found and ignored saves
 * for the view to bind to. Most commands start a background job (find, backup, restore, master DB
 * refresh); each start clears ButtonsEnabled and shows the main window spinner, and the completion
 * handlers subscribed in the constructor undo that. Ignoring a save moves it from Games to
 * GameSavesIgnored and records its path in the options file. Unignoring removes the path and asks
 * the find job to look for that game again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Serilog;
using HandyControl.Tools.Extension;
using HandyControl.Controls;
using LiveChartsCore.Measure;
using Prism.Commands;
using Prism.Mvvm;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.BackupRestoreActions;
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Views;

namespace Game_Save_Syncer.ViewModels;

public class HomeViewModel : BindableBase
{
    private readonly IBackupBackgroundJob _backupBackgroundJob;
    private readonly IFindGamesBackgroundJob _findGamesBackgroundJob;
    private readonly IRestoreGamesBackgroundJob _restoreGamesBackgroundJob;
    private readonly IRefreshMasterDbBackgroundJob _refreshMasterDbBackgroundJob;
    private readonly IDbRepository _dbRepository;
    private readonly IProtocolOperations _protocolOperations;
    private readonly MainWindowViewModel _mainWindowViewModel;
    /// <summary>
    /// Read once from settings at construction and refreshed only by Default_SettingsSaving.
    /// </summary>
    private DateTime _lastBackupDateTime { get; set; } = Settings.Default.LastBackupDateTime;
    public Margin Margin { get; set; } = new(-530);
    /// <summary>
    /// These properties are expression-bodied, so each read creates a new DelegateCommand; the
    /// context menu entries built later keep whichever instance they read.
    /// </summary>
    public ICommand StartBackupCommand => new DelegateCommand(StartBackup);
    public ICommand FindGamesCommand => new DelegateCommand(StartFindGames);
    public ICommand RestoreGameDataCommand => new DelegateCommand(RestoreGameData);
    public ICommand AddGameCommand => new DelegateCommand(AddGame);
    public ICommand RefreshMasterDbCommand => new DelegateCommand(RefreshMasterDb);
    public ICommand IgnoreGameCommand => new DelegateCommand<UserGame>((game) => { IgnoreGame(game); });
    /// <summary>
    /// Assigned once, to Collapsed, in the constructor, and raises no change notification.
    /// </summary>
    public Visibility ShowRefreshMasterDb { get; private set; }
    public bool IsElevated { get; set; }

    /// <summary>
    /// DateTime.MinValue means no backup has been recorded, which shows as "N/A"; any other value
    /// uses the current culture's ToString.
    /// </summary>
    public string LastBackupDateTime => _lastBackupDateTime != DateTime.MinValue ? _lastBackupDateTime.ToString() : "N/A";

    public List<GameBackup> GameBackups { get; private set; }

    private ObservableCollection<UserGame> _games { get; set; }
    public ObservableCollection<UserGame> Games
    {
        get => _games;
        set
        {
            _games = value;
            OnPropertyChanged(nameof(Games));
        }
    }

    private ObservableCollection<UserGame> _filteredUserGames { get; set; }
    public ObservableCollection<UserGame> FilteredUserGames
    {
        get => _filteredUserGames;
        set
        {
            _filteredUserGames = value;
            OnPropertyChanged(nameof(FilteredUserGames));
        }
    }

    private ObservableCollection<UserGame> _filteredIgnoredGames { get; set; }
    public ObservableCollection<UserGame> FilteredIgnoredGames
    {
        get => _filteredIgnoredGames;
        set
        {
            _filteredIgnoredGames = value;
            OnPropertyChanged(nameof(FilteredIgnoredGames));
        }
    }
    public MainWindowViewModel MainWindowViewModel => _mainWindowViewModel;

    public bool _buttonsEnabled = true;
    /// <summary>
    /// One flag shared by every job: each start method sets it false and each completion handler
    /// sets it true, so overlapping jobs re-enable the buttons when the first of them finishes.
    /// </summary>
    public bool ButtonsEnabled
    {
        get { return _buttonsEnabled; }
        set { _buttonsEnabled = value; OnPropertyChanged(nameof(ButtonsEnabled)); }
    }

    /// <summary>
    /// Per-job progress flags for the view, each set in its start method and cleared in the
    /// matching completion handler; the single-game BackupGame and RestoreGame paths leave them
    /// untouched.
    /// </summary>
    private bool _findingGames = false;
    public bool FindingGames
    {
        get { return _findingGames; }
        set { _findingGames = value; OnPropertyChanged(nameof(FindingGames)); }
    }

    private bool _restoringGames = false;
    public bool RestoringGames
    {
        get { return _restoringGames; }
        set { _restoringGames = value; OnPropertyChanged(nameof(RestoringGames)); }
    }

    private bool _backingUpGames = false;
    public bool BackingUpGames
    {
        get { return _backingUpGames; }
        set { _backingUpGames = value; OnPropertyChanged(nameof(BackingUpGames)); }
    }

    public ICommand BackupCommand => new DelegateCommand<UserGame>((game) => { BackupGame(game); });

    public ICommand RestoreCommand => new DelegateCommand<UserGame>((game) => { RestoreGame(game); });

    public ICommand CopyGameSaveLocationToClipBoardCommand => new DelegateCommand<string>((copyText) =>
    {
        Clipboard.SetText(copyText);
        Growl.Info(copyText + " copied to clip board");
    });

    public ICommand EditGameCommand => new DelegateCommand<UserGame>((game) => { EditGame(game); });

    public ICommand SaveUserGameCommand => new DelegateCommand<UserGame>((game) => { SaveUserGame(game); });

    /// <summary>
    /// Going through the SearchGameText setter rebuilds both filtered lists unfiltered, rather than
    /// only blanking the text.
    /// </summary>
    public ICommand ClearSearchTextCommand => new DelegateCommand(() => SearchGameText = string.Empty);

    /// <summary>
    /// Takes the raw save path, as stored in the ignored entries' context menu Parameter.
    /// </summary>
    public ICommand UnignoreGameCommand => new DelegateCommand<string>((userGameSave) => UnignoreGameSave(userGameSave));

    /// <summary>
    /// Takes a UserGame and first checks that some option actually lists its save path.
    /// </summary>
    public ICommand UnignoreUserGameCommand => new DelegateCommand<UserGame>((game) => UnignoreUserGameSave(game));

    private string _searchGameText { get; set; } = string.Empty;
    public string SearchGameText
    {
        get
        {
            return _searchGameText;
        }
        set
        {
            _searchGameText = value;
            // Matching is a case-insensitive substring test on Game.Name, and results are sorted
            // by name; for example "ha" keeps "Hades" and "Alpha". A null or empty value restores
            // the full lists, still sorted. Both branches create new collections, so the filtered
            // lists stop sharing instances with Games and GameSavesIgnored.
            if (!string.IsNullOrEmpty(value))
            {
                FilteredUserGames = new ObservableCollection<UserGame>(Games.Where(g => g.Game.Name.ToLower().Contains(value.ToLower())).OrderBy(g => g.Game.Name));
                FilteredIgnoredGames = new ObservableCollection<UserGame>(GameSavesIgnored.Where(g => g.Game.Name.ToLower().Contains(value.ToLower())).OrderBy(g => g.Game.Name));
            }
            else
            {
                FilteredUserGames = new ObservableCollection<UserGame>(Games.OrderBy(g => g.Game.Name));
                FilteredIgnoredGames = new ObservableCollection<UserGame>(GameSavesIgnored.OrderBy(g => g.Game.Name));
            }
            OnPropertyChanged(nameof(SearchGameText));
        }
    }


    public ObservableCollection<ContextMenuActions> GameContextMenuActions { get; private set; }

    private ObservableCollection<UserGame> _gameSavesIgnored = new();
    /// <summary>
    /// The setter raises no change notification; the view-facing list is FilteredIgnoredGames,
    /// which is reassigned after every change to this one.
    /// </summary>
    public ObservableCollection<UserGame> GameSavesIgnored
    {
        get => _gameSavesIgnored;
        set
        {
            _gameSavesIgnored = value;
        }
    }

    /// <summary>
    /// All parameters default to null, yet the three job subscriptions and the repository are
    /// dereferenced here unconditionally. The process-exited job is used only when its setting is
    /// on, and the protocol operations are used on the backup-size thread.
    /// </summary>
    public HomeViewModel(MainWindowViewModel mainWindowViewModel = null, IBackupBackgroundJob backupBackgroundJob = null, 
        IFindGamesBackgroundJob findGamesBackgroundJob = null, IRestoreGamesBackgroundJob restoreGamesBackgroundJob = null,
        IRefreshMasterDbBackgroundJob refreshMasterDbBackgroundJob = null, IDbRepository dbRepository = null, IProcessExitedBackgroundJob processExitedBackgroundJob = null, IProtocolOperations protocolOperations = null)
    {
        _backupBackgroundJob = backupBackgroundJob;
        _findGamesBackgroundJob = findGamesBackgroundJob;
        _restoreGamesBackgroundJob = restoreGamesBackgroundJob;
        _refreshMasterDbBackgroundJob = refreshMasterDbBackgroundJob;
        _dbRepository = dbRepository;
        _mainWindowViewModel = mainWindowViewModel;
        _protocolOperations = protocolOperations;

        _backupBackgroundJob.BackgroundJobCompletedEventHandler += _backupBackgroundJob_BackgroundJobCompletedEventHandler;
        _findGamesBackgroundJob.BackgroundJobCompletedEventHandler += _findGamesBackgroundJob_BackgroundJobCompletedEventHandler;
        _restoreGamesBackgroundJob.BackgroundJobCompletedEventHandler += _restoreGamesBackgroundJob_BackgroundJobCompletedEventHandler;
        Settings.Default.SettingsSaving += Default_SettingsSaving;

        // The license check runs on the thread pool, and ContinueWith calls UpdateLicense whether
        // the check completes or faults.
        Task.Run(() => LicenseStatus.CheckLicense()).ContinueWith(_ => _mainWindowViewModel.UpdateLicense());

        // Only in this branch is the process-exited job touched, so it may be null when the
        // setting is off.
        if (Settings.Default.BackupGamesWhenGamesExits)
        {
            processExitedBackgroundJob.StartBackgroundWorker();
        }

        ShowRefreshMasterDb = Visibility.Collapsed;

        // Runs synchronously, before the find job starts.
        CheckForUpdates();

        // Starts before Games is loaded below; its completion handler rebuilds Games and
        // FilteredUserGames from the repository anyway.
        StartFindGames();

        // Elevation is taken from the current process token's membership in the built-in
        // Administrators role; the using block disposes the identity.
        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
        {
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            IsElevated = principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        // Each game gets its options by matching Game.Id against the JSON entries, and three
        // context menu entries whose Parameter is the game itself.
        Games = new ObservableCollection<UserGame>(_dbRepository.GetUserGames().OrderBy(d => d.Game.Name).ToList());
        var userGameOptions = UserGameOptionJson.ReadJsonFile();
        Games.ForEach(g =>
        {
            g.UserGameOption = UserGameOptionJson.GetUserGameOptions(userGameOptions, g.Game.Id);

            g.GameContextMenuActions = new ObservableCollection<ContextMenuActions>
            {
                new ContextMenuActions { Name = "Backup Game Save", Command = BackupCommand, Parameter = g },
                new ContextMenuActions { Name = "Restore Game Save", Command = RestoreCommand, Parameter = g },
                new ContextMenuActions { Name = "Ignore Game Save", Command = IgnoreGameCommand, Parameter = g },
            };
        });

        // Built from a second read of the options file, with one UserGame per ignored path per
        // option and its Game looked up by GameId. For example, an option for game 7 with two
        // ignored paths yields two entries that share game 7, each with a single unignore action
        // whose Parameter is its path. Unlike Games, this list is not sorted.
        GameSavesIgnored = new ObservableCollection<UserGame>(UserGameOptionJson.ReadJsonFile()
            .Where(ug => ug.GameSavesToIgnore.Count >= 1).SelectMany(ug => ug.GameSavesToIgnore
            .Select(s => new UserGame
            {
                Game = _dbRepository.FindGameById(ug.GameId),
                GameContextMenuActions = new ObservableCollection<ContextMenuActions>
                {
                    new() { Name = "Unignore and move to found saves.", Parameter = s, Command = UnignoreGameCommand }
                },
                GameId = ug.GameId,
                UserExactSaveLocation = s
            })).ToList());

        // Until the search text changes, the filtered lists are the same instances as Games and
        // GameSavesIgnored, so an add or remove on one shows in the other.
        FilteredUserGames = Games;
        FilteredIgnoredGames = GameSavesIgnored;

        GetGameBackupSize();
    }

    /// <summary>
    /// Fires on any settings save, not only after a backup, and re-reads the date each time.
    /// </summary>
    private void Default_SettingsSaving(object sender, CancelEventArgs e)
    {
        _lastBackupDateTime = Settings.Default.LastBackupDateTime;
        OnPropertyChanged(nameof(LastBackupDateTime));
    }

    /// <summary>
    /// Reloads games in repository order, without options, context menus or a FilteredUserGames
    /// update, unlike the constructor and the find completion handler.
    /// </summary>
    public void UpdateGameList()
    {
        Games = new ObservableCollection<UserGame>(_dbRepository.GetUserGames());
    }

    /// <summary>
    /// Everything runs synchronously on the caller's thread. The database update comes before
    /// leaving edit mode, and the options file is written last. A null game only toggles
    /// ButtonsEnabled.
    /// </summary>
    private void SaveUserGame(UserGame userGame)    
    {
        ButtonsEnabled = false;
        if (userGame != null)
        {
            userGame.GameBeingSaved = true;
            _dbRepository.UpdateUserGame(userGame);
            userGame.IsEditing = false;
            userGame.GameBeingSaved = false;
            UserGameOptionJson.SaveToFile(userGame.UserGameOption);
        }
        ButtonsEnabled = true;
    }

    /// <summary>
    /// The flag is cleared again by SaveUserGame.
    /// </summary>
    private static void EditGame(UserGame game)
    {
        game.IsEditing = true;
    }

    /// <summary>
    /// Disables this game's menu entries and the global buttons, then passes a one-element
    /// collection expression; completion arrives through the same handler as a full backup.
    /// </summary>
    private void BackupGame(UserGame userGame)
    {
        ButtonsEnabled = false;
        userGame.GameBeingBackedUp = true;
        userGame.GameContextMenuActions.ForEach(c => c.IsEnabled = false);
        _mainWindowViewModel.ShowSpinner = true;
        _backupBackgroundJob.BackupSpecifiedGames([userGame]);
    }

    /// <summary>
    /// Mirrors BackupGame for a single restore, which completes through the full-restore handler.
    /// </summary>
    private void RestoreGame(UserGame userGame)
    {
        ButtonsEnabled = false;
        userGame.GameBeingRestored = true;
        userGame.GameContextMenuActions.ForEach(c => c.IsEnabled = false);
        _mainWindowViewModel.ShowSpinner = true;
        _restoreGamesBackgroundJob.RestoreSpecificGames([userGame]);
    }

    private void StartBackup()
    {
        ButtonsEnabled = false;
        _mainWindowViewModel.ShowSpinner = true;
        BackingUpGames = true;
        _backupBackgroundJob.StartBackup();
    }
    /// <summary>
    /// Backup sizes are refreshed first; GetGameBackupSize only starts its own thread, so the flags
    /// reset right after.
    /// </summary>
    private void _backupBackgroundJob_BackgroundJobCompletedEventHandler(object sender, EventArgs e)
    {
        GetGameBackupSize();

        ButtonsEnabled = true;
        BackingUpGames = false;
        _mainWindowViewModel.ShowSpinner = false;
    }

    private void StartFindGames()
    {
        ButtonsEnabled = false;
        _mainWindowViewModel.ShowSpinner = true;
        FindingGames = true;
        _findGamesBackgroundJob.StartJob();
    }

    /// <summary>
    /// Rebuilds Games the same way as the constructor and points FilteredUserGames back at it. Any
    /// search text still shown therefore stops filtering the found list, while the ignored list
    /// keeps its filter.
    /// </summary>
    private void _findGamesBackgroundJob_BackgroundJobCompletedEventHandler(object sender, EventArgs e)
    {
        ButtonsEnabled = true;
        FindingGames = false;
        var userGameOptions = UserGameOptionJson.ReadJsonFile();
        Games = new ObservableCollection<UserGame>(_dbRepository.GetUserGames().OrderBy(d => d.Game.Name).ToList());
        Games.ForEach(g =>
        {
            g.UserGameOption = UserGameOptionJson.GetUserGameOptions(userGameOptions, g.Game.Id);

            g.GameContextMenuActions = new ObservableCollection<ContextMenuActions>
            {
                new ContextMenuActions { Name = "Backup Game Save", Command = BackupCommand, Parameter = g },
                new ContextMenuActions { Name = "Restore Game Save", Command = RestoreCommand, Parameter = g },
                new ContextMenuActions { Name = "Ignore Game Save", Command = IgnoreGameCommand, Parameter = g },
            };
        });
        FilteredUserGames = Games;
        GetGameBackupSize();
        _mainWindowViewModel.ShowSpinner = false;

        // Checked each time this event fires, not only once at startup.
        if(Settings.Default.RestoreFilesIfNewerOnStartup)
        {
            RestoreGameData();
        }
    }

    /// <summary>
    /// Returns at once; a dedicated thread fetches backup info and writes GameBackups and each
    /// game's BackupData from that thread.
    /// </summary>
    public void GetGameBackupSize()
    {
        Thread getGameBackupSizeThread = new(() =>
        {
            GameBackups = _protocolOperations.GetGameBackupInfo();

            // Only the games in FilteredUserGames are updated, so games hidden by an active search
            // keep their previous BackupData until the next call with no filter. A copy is walked,
            // so ignoring a game meanwhile does not break the loop.
            foreach (var game in FilteredUserGames.ToList())
            {
                // When the fetch returns null, no game's BackupData is touched.
                if (GameBackups != null)
                {
                    // A backup matches when both the game name and its SaveId equal the game's
                    // SaveLocationId. A game with no match gets an empty record with TotalSize 0,
                    // so a game whose backup was deleted shows zero rather than its old size.
                    var gameBackup = GameBackups.FirstOrDefault(g => g.GameName == game.Game.Name && g.SaveId == game.SaveLocationId);
                    if (gameBackup != null)
                    {
                        game.BackupData = gameBackup;
                    }
                    else
                    {
                        game.BackupData = new GameBackup()
                        {
                            TotalSize = 0
                        };
                    }
                }
            }
        });
        getGameBackupSizeThread.Start();
    }

    private void RestoreGameData()
    {
        RestoringGames = true;
        ButtonsEnabled = false;
        _mainWindowViewModel.ShowSpinner = true;
        _restoreGamesBackgroundJob.StartJob();
    }
    /// <summary>
    /// Only the shared flags and the spinner are reset here; backup sizes are not refreshed after a
    /// restore.
    /// </summary>
    private void _restoreGamesBackgroundJob_BackgroundJobCompletedEventHandler(object sender, EventArgs e)
    {
        RestoringGames = false;
        ButtonsEnabled = true;
        _mainWindowViewModel.ShowSpinner = false;
    }

    /// <summary>
    /// The repository removal comes first, so if it throws nothing else changes and an error toast
    /// is shown. The save path is appended to the game's existing option, or to a new option for
    /// that GameId, and the file is written last. A failure in that final write leaves the
    /// in-memory lists already updated.
    /// </summary>
    public void IgnoreGame(UserGame game)
    {
        if (game == null) return;
        try
        {
            _dbRepository.RemoveUserGame(game);
            Games.Remove(game);
            // When no search is active this is the same collection as Games, so the second Remove
            // finds nothing.
            FilteredUserGames.Remove(game);
            var userGameOptions = UserGameOptionJson.ReadJsonFile();
            var userGameOption = userGameOptions.FirstOrDefault(g => g.GameId == game.GameId);
            if (userGameOption != null)
            {
                userGameOption.GameSavesToIgnore.Add(game.UserExactSaveLocation);
            }
            else
            {
                UserGameOption newUserGameOption = new()
                {
                    GameId = game.GameId
                };
                newUserGameOption.GameSavesToIgnore.Add(game.UserExactSaveLocation);
                userGameOptions.Add(newUserGameOption);
            }
            // The three found-game actions are replaced with a single unignore action keyed by
            // save path, matching the entries built in the constructor.
            game.GameContextMenuActions = new ObservableCollection<ContextMenuActions>
            {
                new ContextMenuActions { Name = "Unignore and move to found saves.", Parameter = game.UserExactSaveLocation, Command = UnignoreGameCommand }
            };
            GameSavesIgnored.Add(game);
            // Reassigning drops any search filter on the ignored list and raises the notification
            // that Add alone does not.
            FilteredIgnoredGames = GameSavesIgnored;
            UserGameOptionJson.SaveToFile(userGameOptions);
        }
        catch (Exception e)
        {
            Growl.Error("Error occured during removal of game " + game.Game.Name + ": " + e.Message);
        }
    }

    /// <summary>
    /// Exceptions are only logged, not shown to the user; the options file is read here and again
    /// inside UnignoreGameSave.
    /// </summary>
    private void UnignoreUserGameSave(UserGame game)
    {
        try
        {

            var userGameOptions = UserGameOptionJson.ReadJsonFile();
            if (userGameOptions != null && userGameOptions.Count > 0 && userGameOptions.Any(ugo => ugo.GameSavesToIgnore.Any(s => s == game.UserExactSaveLocation)))
            {
                UnignoreGameSave(game.UserExactSaveLocation);
            }
        }
        catch (Exception)
        {
            Log.Error("Error unignoring save game for " + game.Game.Name + " save id: " + game.UserExactSaveLocation);
        }
    }

    /// <summary>
    /// The path is removed from every option that lists it, and its entry is removed from the
    /// ignored list. The file is written back even when nothing matched. A find for the game's name
    /// is requested only when an entry was found; Games itself is not changed here.
    /// </summary>
    private void UnignoreGameSave(string userGameSave)
    {
        var userGameOptions = UserGameOptionJson.ReadJsonFile();

        UserGame unignoredGame = null;
        if (userGameOptions != null)
        {
            foreach (var userGameOption in userGameOptions)
            {
                // A save path is removed from every option that lists it; when several match,
                // unignoredGame stays the first match found in GameSavesIgnored.
                if (userGameOption.GameSavesToIgnore.Contains(userGameSave))
                {
                    userGameOption.GameSavesToIgnore.Remove(userGameSave);

                    unignoredGame = GameSavesIgnored.FirstOrDefault(ug => ug.UserExactSaveLocation == userGameSave) ?? unignoredGame;
                    if (unignoredGame != null)
                    {
                        GameSavesIgnored.Remove(unignoredGame);
                        FilteredIgnoredGames = GameSavesIgnored;
                    }
                }
            }
        }

        UserGameOptionJson.SaveToFile(userGameOptions);

        if (unignoredGame != null)
            _findGamesBackgroundJob.FindSpecificGame(unignoredGame.Game.Name);
    }

    /// <summary>
    /// Unlike the other jobs, this one changes no flags and shows no spinner.
    /// </summary>
    private void RefreshMasterDb()
    {
       _refreshMasterDbBackgroundJob.StartJob();
    }

    private void AddGame()
    {
        // The window is modeless and shares this view model's repository and find job.
        AddGameView addGameView = new(_dbRepository, _findGamesBackgroundJob);
        addGameView.Show();
    }

    /// <summary>
    /// Daily checks whenever the last check falls before today's UTC date. Weekly checks when it
    /// falls before UTC today minus 6 days: on day 10 the cutoff is day 4, so a check from late on
    /// day 3 triggers one and a check early on day 4 does not. None and unrecognised values never
    /// check.
    /// </summary>
    private void CheckForUpdates()
    {
        switch ((SettingsViewModel.UpdateFrequency)Settings.Default.UpdateFrequency)
        {
            case SettingsViewModel.UpdateFrequency.Daily:
                if (Settings.Default.LastUpdateCheck == DateTime.MinValue || Settings.Default.LastUpdateCheck < DateTime.UtcNow.Date)
                {
                    HTMLExtractor.CheckForUpdate();
                }
                break;
            case SettingsViewModel.UpdateFrequency.Weekly:
                if (Settings.Default.LastUpdateCheck == DateTime.MinValue || Settings.Default.LastUpdateCheck < DateTime.UtcNow.Date.AddDays(-6))
                {
                    HTMLExtractor.CheckForUpdate();
                }
                break;
            case SettingsViewModel.UpdateFrequency.None:
                break;
            default:
                break;
        }
    }
}
