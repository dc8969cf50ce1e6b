/*
 * Routes each backup, restore and lookup operation to one of four storage back ends (local
 * folders, FTP, Google Drive or OneDrive), chosen by the saved BackupOption setting that
 * GetProtocol reads again on every call. For game backups the folders nest as backup root, then
 * cleaned game name, then save location id. Local and FTP join these into backslash path strings,
 * while the cloud back ends create each level through the provider and pass the returned value on
 * as the parent of the next level. The path helpers produce a destination, SaveZipFile or
 * SaveZipFileFromMemoryStream writes the archive there, and DeleteGameSavesPastThreshold prunes
 * that folder. The backup object from a lookup method is passed untyped to the matching Restore
 * method, so it only fits the back end that was selected when it was looked up. Several branches
 * block on async provider calls with .Result.
 */
using Game_Save_Syncer.Utilities;
using Game_Save_Syncer;
using GameSaveSyncerCore.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using static Game_Save_Syncer.Properties.Settings;

namespace Game_Save_Syncer.BackupRestoreActions;

/// <summary>
/// Holds no state of its own besides the three injected back ends. FTP calls go to the static
/// FTPActions type and game discovery for Local and FTP goes to FilesAndFolders, so neither has a
/// field here.
/// </summary>
public sealed class ProtocolOperations : IProtocolOperations
{
    private IFolderActions FolderActions { get; set; }
    private IGoogleDriveActions GoogleDriveActions { get; set; }
    private IOneDriveActions OneDriveActions { get; set; }

    public ProtocolOperations(IFolderActions folderAction, IGoogleDriveActions googleDriveActions, IOneDriveActions oneDriveActions)
    {
        FolderActions = folderAction;
        GoogleDriveActions = googleDriveActions;
        OneDriveActions = oneDriveActions;
    }

    /// <summary>
    /// Returns whatever the selected back end hands back for the new folder: the value from
    /// FolderActions or FTPActions for Local and FTP, or the provider's folder value for the cloud
    /// back ends. Other methods here chain calls by passing that result as the next call's parent.
    /// </summary>
    public string CreateDirectory(string parent, string folderName)
    {
        var protocol = GetProtocol();
        var gameSaveDirectory = string.Empty;
        var totalDirectoryDefault = folderName;
        // A null or empty parent leaves just the folder name. For example, parent "D:\Backups" and
        // folderName "Halo" give "D:\Backups\Halo".
        if (!string.IsNullOrEmpty(parent)) totalDirectoryDefault = $"{parent}\\{folderName}";

        switch (protocol)
        {
            case BackupOptions.Local:
                gameSaveDirectory = FolderActions.CreateDirectory(totalDirectoryDefault);
                break;
            case BackupOptions.FTP:
                // Blocks on the async call, so any failure surfaces wrapped in an
                // AggregateException.
                gameSaveDirectory = FTPActions.CreateDirectory(totalDirectoryDefault).Result;
                break;
            case BackupOptions.GoogleDrive:
                // Cloud back ends take parent and name separately rather than the joined path,
                // because the parent here is the value returned by an earlier CreateFolder call,
                // not a path.
                gameSaveDirectory = GoogleDriveActions.CreateFolder(parent, folderName);
                break;
            case BackupOptions.OneDrive:
                gameSaveDirectory = OneDriveActions.CreateFolder(parent, folderName).Result;
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }

        return gameSaveDirectory;
    }

    /// <summary>
    /// Finds the newest backup of a custom backup for later use by RestoreLatestCustomBackup. Local
    /// looks in the configured BackupLocation and ignores name. Google Drive looks the name up as
    /// if it were a game save id. OneDrive walks root, then "Custom Backups", then name. FTP
    /// throws.
    /// </summary>
    public object GetLastBackupOfCustomBackup(string name, CustomBackupLocation customBackupLocation)
    {
        object latestBackup = null;
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                var directoryToCheck = customBackupLocation.BackupLocation;
                latestBackup = FolderActions.GetLatestBackup(directoryToCheck);
                break;
            case BackupOptions.FTP:
                throw new Exception("Not implemented!");
            case BackupOptions.GoogleDrive:
                latestBackup = GoogleDriveActions.GetLatestBackupFromGameSaveId(name);
                break;
            case BackupOptions.OneDrive:
                // Rebuilds the OneDrive chain level by level: an empty parent for the root
                // setting, then each returned value becomes the parent of the next CreateFolder
                // call.
                var backupRootId = OneDriveActions.CreateFolder("", Game_Save_Syncer.Properties.Settings.Default.BackupLocation).Result;
                var parentFolder = OneDriveActions.CreateFolder(backupRootId, "Custom Backups").Result;
                parentFolder = OneDriveActions.CreateFolder(parentFolder, name).Result;
                latestBackup = OneDriveActions.GetLatestBackup(parentFolder);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
        return latestBackup;
    }

    /// <summary>
    /// Signs out of the selected back end. FTP throws instead of doing anything.
    /// </summary>
    public void SignOut()
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                FolderActions.Signout();
                break;
            case BackupOptions.FTP:
                throw new Exception("Not implemented!");
            case BackupOptions.GoogleDrive:
                GoogleDriveActions.Signout();
                break;
            case BackupOptions.OneDrive:
                OneDriveActions.Signout();
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// Expects the object returned by GetLastBackupOfCustomBackup under the same back end; FTP
    /// throws.
    /// </summary>
    public void RestoreLatestCustomBackup(object latestBackup, CustomBackupLocation customBackup)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                FolderActions.RestoreCustomBackupSave(latestBackup, customBackup);
                break;
            case BackupOptions.FTP:
                throw new Exception("Not implemented!");
            case BackupOptions.GoogleDrive:
                GoogleDriveActions.RestoreCustomBackupSave(latestBackup, customBackup);
                break;
            case BackupOptions.OneDrive:
                OneDriveActions.RestoreCustomBackupSave(latestBackup, customBackup);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        };
    }

    /// <summary>
    /// directoryToUploadTo is a path for Local and FTP and a provider folder value for the cloud
    /// back ends.
    /// </summary>
    public void UploadFile(FileInfo file, string directoryToUploadTo)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                FolderActions.UploadFile(file, directoryToUploadTo);
                break;
            case BackupOptions.FTP:
                FTPActions.UploadFile(file, directoryToUploadTo);
                break;
            case BackupOptions.GoogleDrive:
                GoogleDriveActions.UploadFile(file, directoryToUploadTo);
                break;
            case BackupOptions.OneDrive:
                OneDriveActions.UploadFile(file, directoryToUploadTo);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// gameSaveId is used differently per back end. Local and FTP treat it as the directory to
    /// search, so it must already be a full path such as the one GetGameNameOfFolderOrZipWithSaveId
    /// returns. Google Drive looks it up directly. OneDrive uses it as the last folder name in a
    /// rebuilt chain.
    /// </summary>
    public object LastGameSaveBackup(string gameSaveId, string gameName)
    {
        var backupOption = GetProtocol();
        switch (backupOption)
        {
            case BackupOptions.Local:
                return FolderActions.GetLatestBackup(gameSaveId);
            case BackupOptions.FTP:
                return FTPActions.GetLatestBackup(gameSaveId);
            case BackupOptions.GoogleDrive:
                return GoogleDriveActions.GetLatestBackupFromGameSaveId(gameSaveId);
            case BackupOptions.OneDrive:

                // With a null parent this reaches OneDriveActions.CreateFolder(null, root
                // setting). An empty or whitespace result is treated as a failed sign-in or
                // missing permission.
                var parent = CreateDirectory(null, Game_Save_Syncer.Properties.Settings.Default.BackupLocation);
                if (string.IsNullOrWhiteSpace(parent))
                {
                    Log.Error("Could not create parent folder in one drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                    throw new Exception("Could not create parent folder in one drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                }
                var gameFolderName = DirectoryExtractor.ReplaceSpecialCharactersInFolderName(gameName);
                // Each CreateDirectory call returns the OneDrive value of the folder it made or
                // found, which becomes the parent of the next level: root, then game name, then
                // save id.
                string parentGameLocation = CreateDirectory(parent, gameFolderName);
                string subfolder = CreateDirectory(parentGameLocation, gameSaveId);

                return OneDriveActions.GetLatestBackup(subfolder);
        }
        // An unrecognised option returns null here instead of throwing as the other dispatchers
        // do, so callers have to handle a null backup.
        return null;
    }

    /// <summary>
    /// FTP gets only the stream and destinationDirectory, so zipName is not passed to it; Google
    /// Drive gets a null MIME type.
    /// </summary>
    public async Task SaveZipFileFromMemoryStream(MemoryStream memoryStream, string destinationDirectory, string zipName)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                await FolderActions.SaveZipFromFileStream(destinationDirectory, memoryStream, zipName);
                break;
            case BackupOptions.FTP:
                await FTPActions.SaveFileStream(memoryStream, destinationDirectory);
                break;
            case BackupOptions.GoogleDrive:
                await GoogleDriveActions.SaveFileStream(destinationDirectory, memoryStream, zipName, null);
                break;
            case BackupOptions.OneDrive:
                await OneDriveActions.SaveZipFromFileStream(destinationDirectory, memoryStream, zipName);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// Zips the directoryToSave folder into the destination. Local and OneDrive do the zipping
    /// inside their own back end, while FTP and Google Drive build the archive in memory here
    /// first.
    /// </summary>
    public async Task SaveZipFile(string directoryToSave, string destinationDirectory, string zipName)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                // Game backups pass the zip's full path as the destination; custom backups pass
                // their folder, with the zip's full path as its name.
                await FolderActions.SaveZipFile(directoryToSave, Directory.Exists(destinationDirectory) ? zipName : destinationDirectory);
                break;
            case BackupOptions.FTP:
                // ZipFile.CreateFromDirectory writes the whole archive into the memory stream. The
                // stream is disposed only after the upload has been awaited.
                using (var memoryStream = new MemoryStream())
                {
                    ZipFile.CreateFromDirectory(directoryToSave, memoryStream);
                    await FTPActions.SaveFileStream(memoryStream, destinationDirectory);
                }

                break;
            case BackupOptions.GoogleDrive:
                using (var memoryStream = new MemoryStream())
                {
                    ZipFile.CreateFromDirectory(directoryToSave, memoryStream);
                    await GoogleDriveActions.SaveFileStream(destinationDirectory, memoryStream, zipName, null);
                }

                break;
            case BackupOptions.OneDrive:
                await OneDriveActions.SaveZipFile(directoryToSave, destinationDirectory, zipName);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// directoryToCheck is a path for Local and FTP and a folder value for the cloud back ends,
    /// such as the directoryToCheckForThreshold out value of
    /// GetBackupGameDirectoryInformationForCustomBackups. The threshold rule itself lives in each
    /// back end.
    /// </summary>
    public async Task DeleteGameSavesPastThreshold(string directoryToCheck)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                await FolderActions.DeleteGameSavesPastThreshold(directoryToCheck);
                break;
            case BackupOptions.FTP:
                await FTPActions.DeleteGameSavesPastThreshold(directoryToCheck);
                break;
            case BackupOptions.GoogleDrive:
                await GoogleDriveActions.DeleteGameSavesPastThreshold(directoryToCheck);
                break;
            case BackupOptions.OneDrive:
                await OneDriveActions.DeleteGameSavesPastThreshold(directoryToCheck);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// Always writes under the fixed name GameSaveOptions.json. Local and FTP append
    /// "/GameSaveOptions.json" to the directory, Google Drive gets folder and name separately with
    /// an application/json type, and OneDrive gets the bare directory.
    /// </summary>
    public async Task SaveJSONFile(object gameSaveInformation, string directory)
    {
        var fileName = "GameSaveOptions.json";
        var directoryToSave = directory;
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                directoryToSave = directoryToSave + "/" + fileName;
                await FolderActions.SaveJSONFile(gameSaveInformation, directoryToSave);
                break;
            case BackupOptions.FTP:
                directoryToSave = directoryToSave + "/" + fileName;
                using (var memoryStream = new MemoryStream())
                {
                    // Serialises into memory. Both writers are flushed so the JSON bytes actually
                    // reach the stream, and the stream is rewound to position 0 so the upload
                    // reads from the start instead of finding nothing left to read.
                    var streamWriter = new StreamWriter(memoryStream);
                    var jsonWriter = new JsonTextWriter(streamWriter);
                    var serializer = new JsonSerializer();
                    serializer.Serialize(jsonWriter, gameSaveInformation);
                    jsonWriter.Flush();
                    streamWriter.Flush();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    await FTPActions.SaveFileStream(memoryStream, directoryToSave);
                }

                break;
            case BackupOptions.GoogleDrive:
                // The nested using blocks dispose the JSON writer, stream writer and stream
                // together, but only after the awaited upload has finished.
                using (var memoryStream = new MemoryStream())
                using (var streamWriter = new StreamWriter(memoryStream))
                using (var jsonWriter = new JsonTextWriter(streamWriter))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(jsonWriter, gameSaveInformation);
                    jsonWriter.Flush();
                    streamWriter.Flush();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    await GoogleDriveActions.SaveFileStream(directoryToSave, memoryStream, fileName, "application/json");
                }

                break;
            case BackupOptions.OneDrive:
                await OneDriveActions.SaveJSONFile(gameSaveInformation, directory);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// Reads back the list written by SaveJSONFile. Local and FTP both read a local path through
    /// FolderActions, joined with a backslash. Google Drive and OneDrive get the directory value
    /// and look the file up themselves.
    /// </summary>
    public List<GameSaveInformation> GetGameSaveInformationJSON(string directoryOfJSONFile)
    {
        var fileName = "GameSaveOptions.json";
        var directory = directoryOfJSONFile + "\\" + fileName;
        var saveOption = GetProtocol();
        List<GameSaveInformation> gameSaveInformation = new();
        // Any failure, including a missing file or an invalid option, ends in the catch below and
        // returns an empty list. Callers cannot tell "no file" apart from "no entries"; failures
        // other than a missing file are logged.
        try
        {
            switch (saveOption)
            {
                case BackupOptions.Local:
                    gameSaveInformation = FolderActions.ReadJSONFile(directory);
                    break;
                case BackupOptions.FTP:
                    gameSaveInformation = FolderActions.ReadJSONFile(directory);
                    break;
                case BackupOptions.GoogleDrive:
                    gameSaveInformation = GoogleDriveActions.ReadGameSaveInformation(directoryOfJSONFile, fileName);
                    break;
                case BackupOptions.OneDrive:
                    gameSaveInformation = OneDriveActions.ReadJSONFile(directoryOfJSONFile);
                    break;
                default: throw new Exception("Invalid Backup Option selected");
            }
        }
        catch (Exception ex)
        {
            // A missing file ends in an empty list without a log entry.
            if (ex is not FileNotFoundException)
                Log.Error($"Could not read {directory}: {ex.Message}");
        }


        return gameSaveInformation;
    }

    /// <summary>
    /// Casts the stored integer setting to the enum. Because it is read on every call, a settings
    /// change takes effect on the next operation. A number that matches no member falls into each
    /// switch's default branch.
    /// </summary>
    public static BackupOptions GetProtocol()
    {
        return (BackupOptions)Default.BackupOption;
    }

    /// <summary>
    /// latestBackup must come from LastGameSaveBackup under the same back end.
    /// </summary>
    public void RestoreLatestGameBackup(object latestBackup, UserGame game)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                FolderActions.RestoreGameSave(latestBackup, game);
                break;
            case BackupOptions.FTP:
                FTPActions.RestoreSave(latestBackup, game);
                break;
            case BackupOptions.GoogleDrive:
                // Google Drive needs a string here, since any other object type fails the cast
                // with an InvalidCastException.
                GoogleDriveActions.RestoreGameSave((string)latestBackup, game);
                break;
            case BackupOptions.OneDrive:
                OneDriveActions.RestoreGameSave(latestBackup, game);
                break;
            default: throw new Exception("Invalid Backup Option selected");
        };
    }

    /// <summary>
    /// Local and FTP return root, cleaned game name and save id joined with backslashes; for
    /// example, root "D:\Backups", game "Halo" and id 42 give "D:\Backups\Halo\42". Cloud back ends
    /// return only "42". That matches the shape LastGameSaveBackup takes as gameSaveId for each
    /// back end.
    /// </summary>
    public string GetGameNameOfFolderOrZipWithSaveId(UserGame game)
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                return Game_Save_Syncer.Properties.Settings.Default.BackupLocation + "\\" + DirectoryExtractor.ReplaceSpecialCharactersInFolderName(game.Game.Name) + "\\" + game.SaveLocationId.ToString();
            case BackupOptions.FTP:
                return Game_Save_Syncer.Properties.Settings.Default.BackupLocation + "\\" + DirectoryExtractor.ReplaceSpecialCharactersInFolderName(game.Game.Name) + "\\" + game.SaveLocationId.ToString();
            case BackupOptions.GoogleDrive:
                return game.SaveLocationId.ToString();
            case BackupOptions.OneDrive:
                return game.SaveLocationId.ToString();
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// Creates the game and save-id folders and reports them through the out values. All three
    /// start empty so every path that doesn't throw assigns them.
    /// </summary>
    public void GetBackupGameDirectoryInformationForGameBackups(UserGame userGame, string backupTime,
        out string gameDir, out string gameDirWithSaveId, out string gameDirectoryWithTime)
    {
        gameDir = string.Empty;
        gameDirWithSaveId = string.Empty;
        gameDirectoryWithTime = string.Empty;
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                gameDir = this.CreateDirectory(Game_Save_Syncer.Properties.Settings.Default.BackupLocation, DirectoryExtractor.ReplaceSpecialCharactersInFolderName(userGame.Game.Name));
                gameDirWithSaveId = this.CreateDirectory(gameDir, userGame.SaveLocationId.ToString());
                // For Local and FTP, the archive target is the save-id folder plus backupTime and
                // ".zip"; backupTime "t1" gives "<save-id folder>\t1.zip".
                gameDirectoryWithTime = $"{gameDirWithSaveId}\\{backupTime}.zip";
                break;
            case BackupOptions.FTP:
                gameDir = this.CreateDirectory(Game_Save_Syncer.Properties.Settings.Default.BackupLocation, DirectoryExtractor.ReplaceSpecialCharactersInFolderName(userGame.Game.Name));
                gameDirWithSaveId = this.CreateDirectory(gameDir, userGame.SaveLocationId.ToString());
                gameDirectoryWithTime = $"{gameDirWithSaveId}\\{backupTime}.zip";
                break;
            case BackupOptions.GoogleDrive:
                string gameSaveSyncerDirectory = CreateDirectory(null, Game_Save_Syncer.Properties.Settings.Default.BackupLocation);
                // An empty or whitespace root value stops the backup here, before any game folder
                // is created under it.
                if (string.IsNullOrWhiteSpace(gameSaveSyncerDirectory))
                {
                    Log.Error("Could not create parent folder in google drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                    throw new Exception("Could not create parent folder in google drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                }
                var gameFolderName = DirectoryExtractor.ReplaceSpecialCharactersInFolderName(userGame.Game.Name);
                gameDir = this.CreateDirectory(gameSaveSyncerDirectory, gameFolderName);
                gameDirWithSaveId = this.CreateDirectory(gameDir, userGame.SaveLocationId.ToString());
                // Cloud back ends get the folder value itself, because the zip name is passed
                // separately when the file is saved.
                gameDirectoryWithTime = gameDirWithSaveId;
                break;
            case BackupOptions.OneDrive:
                var currentBackupLocation = CreateDirectory(null, Game_Save_Syncer.Properties.Settings.Default.BackupLocation);
                if (string.IsNullOrWhiteSpace(currentBackupLocation))
                {
                    Log.Error("Could not create parent folder in one drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                    throw new Exception("Could not create parent folder in one drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                }
                var oneDriveGameFolderName = DirectoryExtractor.ReplaceSpecialCharactersInFolderName(userGame.Game.Name);
                gameDir = this.CreateDirectory(currentBackupLocation, oneDriveGameFolderName);
                gameDirWithSaveId = this.CreateDirectory(gameDir, userGame.SaveLocationId.ToString());
                gameDirectoryWithTime = gameDirWithSaveId;
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }

    /// <summary>
    /// Returns the zip name and outputs the folder to prune afterwards. Local and FTP return a full
    /// path under the custom BackupLocation and prune that location. The cloud back ends return a
    /// bare file name and prune the custom backup's own folder.
    /// </summary>
    public string GetBackupGameDirectoryInformationForCustomBackups(CustomBackupLocation customBackupLocation, string backupTime, out string directoryToCheckForThreshold)
    {
        string zipName = string.Empty;
        directoryToCheckForThreshold = string.Empty;
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                directoryToCheckForThreshold = customBackupLocation.BackupLocation;
                // DateTime.Now.ToString() follows the current culture. '/', ' ' and ':' become
                // '_', so "a/b c:d" turns into "a_b_c_d"; any other characters the format contains
                // are kept.
                zipName = $"{customBackupLocation.BackupLocation}\\{DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_")}.zip";
                break;
            case BackupOptions.FTP:
                directoryToCheckForThreshold = customBackupLocation.BackupLocation;
                zipName = $"{customBackupLocation.BackupLocation}\\{DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_")}.zip";

                break;
            case BackupOptions.GoogleDrive:
                // Google Drive builds its chain under the literal name "Game Save Syncer" rather
                // than the BackupLocation setting, then "Custom Backups", then the custom backup's
                // name.
                string parentFolder = GoogleDriveActions.CreateFolder("", "Game Save Syncer");
                string backupFolder = GoogleDriveActions.CreateFolder(parentFolder, "Custom Backups");
                string customBackupFolder = GoogleDriveActions.CreateFolder(backupFolder, customBackupLocation.Name);

                directoryToCheckForThreshold = customBackupFolder;
                zipName = $"{DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_")}.zip";
                break;
            case BackupOptions.OneDrive:
                string gameSaveSyncerDirectory = CreateDirectory(null, Game_Save_Syncer.Properties.Settings.Default.BackupLocation);
                if (string.IsNullOrWhiteSpace(gameSaveSyncerDirectory))
                {
                    Log.Error("Could not create parent folder in one drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                    throw new Exception("Could not create parent folder in one drive. Please make sure you are authenticated and gave Game Save Syncer correct permissions");
                }
                // parentFolder and customBackupFolder were declared in the Google Drive section.
                // Switch sections share one scope, so this section assigns them without declaring
                // them again.
                parentFolder = OneDriveActions.CreateFolder(gameSaveSyncerDirectory, "Custom Backups").Result;
                customBackupFolder = OneDriveActions.CreateFolder(parentFolder, customBackupLocation.Name).Result;

                directoryToCheckForThreshold = customBackupFolder;
                zipName = $"{DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_")}.zip";
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }

        return zipName;
    }

    /// <summary>
    /// Local and FTP both read backup information through FilesAndFolders. An invalid option is
    /// only logged, so the caller gets an empty list rather than an exception.
    /// </summary>
    public List<GameBackup> GetGameBackupInfo()
    {
        List<GameBackup> gameBackups = new();
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                gameBackups = FilesAndFolders.GetGameBackupInfo();
                break;
            case BackupOptions.FTP:
                gameBackups = FilesAndFolders.GetGameBackupInfo();
                break;
            case BackupOptions.GoogleDrive:
                gameBackups = this.GoogleDriveActions.GetGameBackupInfo();
                break;
            case BackupOptions.OneDrive:
                gameBackups = this.OneDriveActions.GetGameBackupInfo();
                break;
            default: Log.Error("Invalid Backup Option selected"); break;
        }
        return gameBackups;
    }

    /// <summary>
    /// Only Local, FTP and Google Drive have cases here, so OneDrive falls into the default branch
    /// and throws.
    /// </summary>
    public void FindGamesByInstall()
    {
        var protocol = GetProtocol();
        switch (protocol)
        {
            case BackupOptions.Local:
                FilesAndFolders.FindGamesByInstall();
                break;
            case BackupOptions.FTP:
                FilesAndFolders.FindGamesByInstall();
                break;
            case BackupOptions.GoogleDrive:
                this.GoogleDriveActions.FindGamesByInstall();
                break;
            default: throw new Exception("Invalid Backup Option selected");
        }
    }
}
