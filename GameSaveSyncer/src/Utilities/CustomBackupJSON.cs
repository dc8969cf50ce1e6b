using GameSaveSyncerCore.Models;
using Serilog;
using System.Collections.ObjectModel;
using System.IO;

namespace Game_Save_Syncer.Utilities;

/// <summary>
/// Stores user-defined backup locations as a JSON array in a fixed file under the local application
/// data folder.
/// </summary>
public static class CustomBackupJSON
{
    public static string FileLocation = Constants.TMPDirectory + "\\customBackupLocations.json";

    /// <summary>
    /// Replaces the entry with the same Id, or adds the location when there is none; the whole list
    /// is rewritten either way.
    /// </summary>
    public static void SaveToFile(CustomBackupLocation newCustomBackupLocation)
    {
        // A file that cannot be read throws here, so it is not replaced by the new entry alone.
        var currentCustomBackupLocations = ReadJsonFile(throwOnError: true);
        var existing = currentCustomBackupLocations.FirstOrDefault(c => c.Id == newCustomBackupLocation.Id);
        if (existing != null)
        {
            currentCustomBackupLocations[currentCustomBackupLocations.IndexOf(existing)] = newCustomBackupLocation;
        }
        else
        {
            currentCustomBackupLocations.Add(newCustomBackupLocation);
        }

        // File.CreateText truncates the existing file, so the list read above must be complete
        // before this point.
        using (StreamWriter file = File.CreateText(FileLocation))
        {
            Newtonsoft.Json.JsonSerializer serializer = new();
            serializer.Serialize(file, currentCustomBackupLocations);
        }
    }

    /// <summary>
    /// Overwrites the file with exactly the given collection, so any entry not in it is dropped.
    /// </summary>
    public static void SaveToFile(ObservableCollection<CustomBackupLocation> newCustomBackupLocations)
    {
        using (StreamWriter file = File.CreateText(FileLocation))
        {
            Newtonsoft.Json.JsonSerializer serializer = new();
            serializer.Serialize(file, newCustomBackupLocations);
        }
    }

    /// <summary>
    /// Returns an empty collection when the file is missing, empty or holds "null". A file that
    /// cannot be read or parsed also gives an empty collection, unless throwOnError is set.
    /// </summary>
    public static ObservableCollection<CustomBackupLocation> ReadJsonFile(bool throwOnError = false)
    {
        var customBackupLocations = new ObservableCollection<CustomBackupLocation>();
        try
        {
            if (!File.Exists(FileLocation))
            {
                return customBackupLocations;
            }

            // DeserializeObject returns null for an empty file or one holding only "null".
            customBackupLocations = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<CustomBackupLocation>>(File.ReadAllText(FileLocation)) ?? customBackupLocations;
        }
        catch
        {
            Log.Error("Failed to read custom backup locations json file.");
            if (throwOnError)
                throw;
        }
        return customBackupLocations;
    }
}
