/*
 * File-system helpers for backups and for finding installed games. CopyFilesRecursively mirrors a
 * backup tree onto a target. FindGameDirectory does a shallow drive scan for an install folder,
 * which FindExeFile and DirectoryExtractor build on. GetGameBackupInfo summarises the backup root,
 * laid out as game-name folders that each hold one numeric folder per save location.
 * FindGamesByInstall ties these together: for each backed-up game whose install folder is found,
 * it resolves save locations on this machine, registers user games through the background job,
 * then restores them and refreshes the home view.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GameSaveSyncerCore.DataAccessLayer;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using GameSaveSyncerCore.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Game_Save_Syncer.Utilities;

public static class FilesAndFolders
{
    /// <summary>
    /// Directories are created first so every file copy below finds its parent folder. Each target
    /// path is made by replacing sourcePath with targetPath in the full source path.
    /// </summary>
    public static void CopyFilesRecursively(string sourcePath, string targetPath)
    {
        //Now Create all of the directories
        foreach (string dirPath in Directory.GetDirectories(sourcePath, "*",
            SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
        }

        //Copy all the files & Replaces any files with the same name
        foreach (string newPath in Directory.GetFiles(sourcePath, "*.*",
            SearchOption.AllDirectories))
        {
            var replacementPath = newPath.Replace(sourcePath, targetPath);
            // An existing target file is kept when its name contains "settings" or "dotnetzip" in
            // any case, or when it is at least as new as the source, so only strictly newer
            // sources overwrite. Example: a target written at 10:00 is kept against a 09:00 source
            // and replaced by an 11:00 one.
            if (File.Exists(replacementPath))
            {
                FileInfo fileInfo = new(replacementPath);
                if (fileInfo.Name.ToLower().Contains("settings") ||
                    fileInfo.Name.ToLower().Contains("dotnetzip") ||
                    fileInfo.LastWriteTime >= new FileInfo(newPath).LastWriteTime)
                {
                    continue;
                }
            }

            File.Copy(newPath, replacementPath, true);
        }
    }

    /// <summary>
    /// Attempt to find the exe file of a given game. May not always return the true exe file.
    /// </summary>
    /// <param name="gameName"> The game to look for the .exe file to.</param>
    /// <returns> The exe filename or string empty if nothing was found.</returns>
    public static string FindExeFile(string gameName)
    {
        try
        {
            var gameInstallFolder = FindGameDirectory(gameName);
            if (gameInstallFolder == null)
            {
                return string.Empty;
            }

            // When there is exactly one exe anywhere under the install folder, up to 200 levels
            // down with inaccessible folders skipped, that exe is returned. With several, the
            // first whose name contains the game name's first word wins; "Dark Game II" matches
            // any exe with "dark" in its name. No match, no install folder or any exception gives
            // an empty string.
            var enumOptions = new EnumerationOptions { IgnoreInaccessible = true, RecurseSubdirectories = true, MaxRecursionDepth = 200, MatchCasing = MatchCasing.CaseInsensitive };
            var fileinfos = gameInstallFolder.GetFiles("*.exe", enumOptions);
            if (fileinfos.Length == 1)
            {
                return fileinfos[0].Name;
            }
            else if (fileinfos.Length > 0)
            {
                string[] nameToLookFor = gameName.Split(" ");
                var correctFile = fileinfos.FirstOrDefault(f => f.Name.ToLower().Contains(nameToLookFor[0].ToLower()));
                if (correctFile != null)
                {
                    return correctFile.Name;
                }
            }
        }
        catch (Exception)
        {

        }

        return string.Empty;
    }

    public static DirectoryInfo? FindGameDirectory(string gameInstallPathHint)
    {
        // The setting is a comma-separated list of drive roots, and an empty setting means every
        // drive. Entries must equal DriveInfo.Name exactly, such as "D:\".
        var selectedDrives = string.IsNullOrWhiteSpace(Game_Save_Syncer.Properties.Settings.Default.DrivesToScanToFindInstalledGames) ? new() : Game_Save_Syncer.Properties.Settings.Default.DrivesToScanToFindInstalledGames.Split(',').ToList();

        var drives = selectedDrives.Count < 1 ? DriveInfo.GetDrives() : DriveInfo.GetDrives().Where(d => selectedDrives.Contains(d.Name));

        foreach (var oDrive in drives)
        {
            try
            {
                DirectoryInfo startDir = new(oDrive.Name);

                // The search goes at most 5 levels below each drive root, ignores case, and skips
                // folders carrying any of the attributes listed.
                var enumOptions = new EnumerationOptions
                {
                    IgnoreInaccessible = true,
                    RecurseSubdirectories = true,
                    MaxRecursionDepth = 5,
                    MatchCasing = MatchCasing.CaseInsensitive,
                    // Set the attributes to skip to avoid files with these attributes.
                    AttributesToSkip = FileAttributes.ReadOnly |
                 FileAttributes.Hidden |
                 FileAttributes.System |
                 FileAttributes.Archive |
                 FileAttributes.Temporary |
                 FileAttributes.SparseFile |
                 FileAttributes.Compressed |
                 FileAttributes.Encrypted |
                 FileAttributes.IntegrityStream |
                 FileAttributes.NoScrubData
                };

                // The wildcard collects candidates whose names contain the hint, and only an
                // exact, case-sensitive name match is then kept. The first match on the first
                // drive that has one is returned. An error on one drive, such as a drive that is
                // not ready, moves the scan on to the next drive.
                var items = startDir.GetDirectories("*" + gameInstallPathHint + "*", enumOptions);

                var listofItems = items.Where(d => d.Name.Equals(gameInstallPathHint)).ToList();

                if (listofItems.Count() > 0)
                {
                    return listofItems[0];
                }
            }
            catch (Exception)
            {

            }
        }

        return null;
    }

    public static List<GameBackup> GetGameBackupInfo()
    {
        List<GameBackup> gamebackupInfo = new();

        // Each game folder's subfolders are save locations whose names must parse as an int.
        // Otherwise int.Parse throws, the error is logged, and the rest of that game's folders are
        // skipped.
        var gameFolders = new DirectoryInfo(Properties.Settings.Default.BackupLocation);
        if (gameFolders != null && gameFolders.Exists)
        {
            foreach (var dir in gameFolders.GetDirectories())
            {
                try
                {
                    DirectoryInfo topDirectory = new DirectoryInfo(dir.FullName);

                    foreach (var directory in topDirectory.GetDirectories())
                    {
                        GameBackup gb = new();
                        // LastBackup is the write time of the newest file directly in the folder,
                        // ignoring the options JSON. With no such file it stays null.
                        var newestFile = directory.GetFiles().Where(f => !f.Name.Contains("GameSaveOptions.json")).OrderByDescending(s => s.LastWriteTime);
                        FileInfo? file = newestFile != null && newestFile.Count() >= 1 ? newestFile.FirstOrDefault() : null;
                        long size = directory.GetDirectorySize();
                        gb.GameName = DirectoryExtractor.RestoreFolderNameWithSpecialCharacters(dir.Name);
                        gb.TotalSize = size;
                        gb.LastBackup = file?.LastWriteTime;
                        gb.SaveId = int.Parse(directory.Name);
                        gamebackupInfo.Add(gb);
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error("Error getting Game Backup Info: " + ex.Message, ex);
                }
            }
        }
        return gamebackupInfo;
    }

    /// <summary>
    /// Files in this folder are summed first, then each subfolder is sized by its own recursive
    /// call, run in parallel. Interlocked.Add keeps the shared total correct when those callbacks
    /// add at the same time. A null or missing folder counts as 0.
    /// </summary>
    public static long GetDirectorySize(this DirectoryInfo directoryInfo, bool recursive = true)
    {
        var startDirectorySize = default(long);
        if (directoryInfo == null || !directoryInfo.Exists)
            return startDirectorySize; //Return 0 while Directory does not exist.

        //Add size of files in the Current Directory to main size.
        foreach (var fileInfo in directoryInfo.GetFiles())
            Interlocked.Add(ref startDirectorySize, fileInfo.Length);

        //Add Sizes of the Files present in Sub Folder to main size.
        if (recursive)
            Parallel.ForEach(directoryInfo.GetDirectories(), (subDirectory) =>
                Interlocked.Add(ref startDirectorySize, GetDirectorySize(subDirectory, recursive)));

        return startDirectorySize;  //Return full Size of this Directory.
    }

    public static void FindGamesByInstall()
    {
        // Locate games by searching for the game install directory instead of the save location. This can be used when the backups do not hold save location data.

        IDbRepository _dbAccess = App.ServiceProvider.GetService<IDbRepository>();
        IFindGamesBackgroundJob _findGamesBackgroundJob = App.ServiceProvider.GetService<IFindGamesBackgroundJob>();

        DirectoryInfo backupLocation = new(Properties.Settings.Default.BackupLocation);

        var userGameOptions = UserGameOptionJson.ReadJsonFile();
        var userGamesToBeAdded = new List<UserGame>();
        // All games and current user games are loaded once here and then used for lookups in the
        // loops below.
        var gamesFromDb = _dbAccess.GetAllGames();
        var currentUserGames = _dbAccess.GetUserGames();

        try
        {
            var backupDirectories = backupLocation.GetDirectories();
            foreach (var backupGameDirectory in backupDirectories)
            {
                // Backup folders are matched to database games by the folder-safe game name.
                // Folders with no matching game are passed over.
                var gameToBackup = gamesFromDb.FirstOrDefault(g => DirectoryExtractor.ReplaceSpecialCharactersInFolderName(g.Name) == backupGameDirectory.Name);
                if (gameToBackup != null)
                {
                    DirectoryInfo? gameInstallLocation = null;
                    // InstallFolderHint takes precedence. Without it, the game name with colons
                    // removed is searched for instead.
                    if (!string.IsNullOrWhiteSpace(gameToBackup.InstallFolderHint))
                    {
                        gameInstallLocation = FindGameDirectory(gameToBackup.InstallFolderHint);
                    }
                    else
                    {
                        gameInstallLocation = FindGameDirectory(gameToBackup.Name.Replace(":", ""));
                    }

                    // Ensure the game install location is valid.
                    if (gameInstallLocation != null)
                    {
                        var backupDirectorySaveLocations = backupGameDirectory.GetDirectories();
                        foreach (var gameSaveLocationBackupDirectory in backupDirectorySaveLocations)
                        {
                            // Save-location folders are matched to the game's save locations by
                            // Id. Unknown ones are skipped, and so are ones already registered as
                            // a user game for this game.
                            var gameSaveLocation = gameToBackup.GameSaveLocations.FirstOrDefault(s => s.Id.ToString() == gameSaveLocationBackupDirectory.Name);
                            if (gameSaveLocation == null)
                            {
                                continue;
                            }

                            var userGame = currentUserGames.FirstOrDefault(g => DirectoryExtractor.ReplaceSpecialCharactersInFolderName(g.Game.Name) == backupGameDirectory.Name && g.GameSaveLocation.Id == gameSaveLocation.Id);
                            if (userGame != null)
                            {
                                continue;
                            }
                            // Reads the options data stored in this backup folder through the
                            // protocol operations service. Its entries carry the user ids used
                            // below to fill the template's tokens.
                            var gameSaveInformation = App.ServiceProvider.GetService<Game_Save_Syncer.BackupRestoreActions.IProtocolOperations>().GetGameSaveInformationJSON(gameSaveLocationBackupDirectory.FullName);

                            // A save location could be specific to a user directory or have multiple user directories and the files that need
                            // to be backup are in sub folders. Example: 'APPDATA/GAMENAME' may be the only folder in the backup, but the save location has more depth to it'
                            // Example: 'APPDATA/GAMENAME/<user-id>/REAL_SAVE_LOCATION'. This would cause an Unathorized acess exception. So we need to check for this and find the
                            // full directory of the save location.
                            if (gameSaveInformation != null && gameSaveInformation.Count >= 1)
                            {
                                foreach (GameSaveInformation saveInfo in gameSaveInformation)
                                {
                                    // Counts the <user-id> tokens in the template by testing every
                                    // suffix, so "%APPDATA%\G\<user-id>\<user-id>\s" gives 2. An
                                    // entry is used only when the template has no token or the
                                    // entry has exactly that many ids.
                                    var countofKeywords = gameSaveLocation.SaveLocation.Select((c, i) => gameSaveLocation.SaveLocation.Substring(i)).Count(sub => sub.StartsWith("<user-id>"));
                                    if (countofKeywords == 0 || saveInfo != null && saveInfo.UserIds != null && saveInfo.UserIds.Count == countofKeywords)
                                    {
                                        var appendedSaveLocation = gameSaveLocation.SaveLocation;
                                        for (int i = 0; i < countofKeywords; i++)
                                        {
                                            var userId = saveInfo.UserIds[i];
                                            // Each pass fills the leftmost remaining <user-id>
                                            // with the next id in order. The account-number token
                                            // is replaced with the same id on every pass.
                                            appendedSaveLocation = new System.Text.RegularExpressions.Regex("<user-id>").Replace(appendedSaveLocation, userId.ToString(), 1);
                                            appendedSaveLocation = appendedSaveLocation.Replace("<Epic account hexadecimal number>", userId.ToString());

                                        }
                                        // The filled template is resolved by ExtractSpecialFolder,
                                        // which does not check that folders exist. Each folder is
                                        // then created before it is registered for restore.
                                        var tempFolders = DirectoryExtractor.ExtractSpecialFolder(appendedSaveLocation);
                                        if (tempFolders != null)
                                        {
                                            foreach (string folder in tempFolders.Keys)
                                            {
                                                // If we need to ignore this game save location based off of the user's apps to ignore then ignore it.
                                                if (userGameOptions.Any(o => o.GameSavesToIgnore.Contains(folder)))
                                                {
                                                    Serilog.Log.Information("Ignoring game save " + folder + " because its on the list to be ignored from user");
                                                    continue;
                                                }

                                                Directory.CreateDirectory(folder);
                                                // UserExactSaveLocation is set just before
                                                // AddUserGame, so the call sees this folder.
                                                gameSaveLocation.UserExactSaveLocation = folder;
                                                var ug = _findGamesBackgroundJob.AddUserGame(gameToBackup, gameSaveLocation, userGameOptions);
                                                userGamesToBeAdded.Add(ug);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without saved user-id data, the raw template is resolved and any
                                // <user-id> tokens are filled from numeric folders found on disk.
                                // The user's ignore list is not consulted on this path.
                                var tempFolders = DirectoryExtractor.ExtractSpecialFolder(gameSaveLocation.SaveLocation);
                                if (tempFolders == null)
                                {
                                    continue;
                                }

                                foreach (string folder in tempFolders.Keys)
                                {
                                    Directory.CreateDirectory(folder);
                                    gameSaveLocation.UserExactSaveLocation = folder;
                                    var ug = _findGamesBackgroundJob.AddUserGame(gameToBackup, gameSaveLocation, userGameOptions);
                                    userGamesToBeAdded.Add(ug);
                                }
                            }
                            Serilog.Log.Information("Adding Game by install path " + gameToBackup.Name);
                        }
                    }
                    else
                    {
                        Serilog.Log.Information(gameToBackup.Name + " was not found by install path.");
                    }
                }
            }
            // The collected user games are restored in one call, and the home game list refreshed,
            // only after every backup folder is processed. An exception anywhere earlier skips
            // both and is only logged.
            var restoreGamesBackgroundJob = App.ServiceProvider.GetService<IRestoreGamesBackgroundJob>();
            restoreGamesBackgroundJob.RestoreSpecificGames(userGamesToBeAdded, false);
            var instance = App.ServiceProvider.GetService<Game_Save_Syncer.ViewModels.HomeViewModel>();
            instance!.UpdateGameList();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Exception trying to find games by install: " + ex.ToString(), ex);
        }
    }
}
