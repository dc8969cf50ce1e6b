using GameSaveSyncerCore.Models;
using Serilog;
using System.Collections.ObjectModel;
using System.IO;

namespace Game_Save_Syncer.Utilities;

/// <summary>
/// Stores each game's user options (ignored saves, backup on shutdown, last restore) as a JSON
/// array in a fixed file beside the custom backup locations.
/// </summary>
public static class UserGameOptionJson
{
    public static string FileLocation = Constants.TMPDirectory + "\\userGameOptions.json";

    /// <summary>
    /// The game's entry in the given options (read from the file when null), else a new one with
    /// that GameId.
    /// </summary>
    public static UserGameOption GetUserGameOptions(ObservableCollection<UserGameOption> userGameOptions, int gameId)
    {
        userGameOptions ??= ReadJsonFile();
        return userGameOptions.FirstOrDefault(o => o.GameId == gameId) ?? new UserGameOption { GameId = gameId };
    }

    /// <summary>
    /// Replaces the entry with the same GameId, or adds it, then rewrites the whole list.
    /// </summary>
    public static void SaveToFile(UserGameOption userGameOption)
    {
        var currentUserGameOptions = ReadJsonFile();
        var existing = currentUserGameOptions.FirstOrDefault(o => o.GameId == userGameOption.GameId);
        if (existing != null)
        {
            currentUserGameOptions[currentUserGameOptions.IndexOf(existing)] = userGameOption;
        }
        else
        {
            currentUserGameOptions.Add(userGameOption);
        }

        SaveToFile(currentUserGameOptions);
    }

    /// <summary>
    /// Overwrites the file with exactly the given collection.
    /// </summary>
    public static void SaveToFile(ObservableCollection<UserGameOption> userGameOptions)
    {
        using (StreamWriter file = File.CreateText(FileLocation))
        {
            Newtonsoft.Json.JsonSerializer serializer = new();
            serializer.Serialize(file, userGameOptions);
        }
    }

    /// <summary>
    /// Returns an empty collection when the file is missing or cannot be read or parsed.
    /// </summary>
    public static ObservableCollection<UserGameOption> ReadJsonFile()
    {
        try
        {
            if (File.Exists(FileLocation))
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<UserGameOption>>(File.ReadAllText(FileLocation)) ?? new ObservableCollection<UserGameOption>();
            }
        }
        catch
        {
            Log.Error("Failed to read user game options json file.");
        }
        return new ObservableCollection<UserGameOption>();
    }
}
