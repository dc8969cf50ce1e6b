/*
 * Saves and loads the per-save-location GameSaveOptions.json. Saving goes through the registered
 * IProtocolOperations service and blocks until its task ends. Loading reads the file directly and
 * returns a new empty GameSaveInformation when the file is missing or cannot be read or parsed,
 * logging the failure.
 */
using Game_Save_Syncer.BackupRestoreActions;
using GameSaveSyncerCore.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.IO;

namespace Game_Save_Syncer.Utilities;

public static class GameSaveInformationJSON
{
    public static string fileName = "GameSaveOptions.json";

    public static void SaveToFile(List<GameSaveInformation> gameSaveInformation, string saveLocation)
    {
        App.ServiceProvider.GetService<IProtocolOperations>().SaveJSONFile(gameSaveInformation, saveLocation).Wait();
    }

    public static GameSaveInformation ReadJsonFile(string saveLocation)
    {
        var gameSaveInformation = new GameSaveInformation();
        // saveLocation is the folder, not the file; the file name is appended after a forward
        // slash.
        FileInfo file = new(saveLocation + "/" + fileName);
        try
        {
            if (!File.Exists(file.FullName))
            {
                return gameSaveInformation;
            }

            gameSaveInformation = JsonConvert.DeserializeObject<GameSaveInformation>(File.ReadAllText(file.FullName)) ?? gameSaveInformation;
        }
        catch
        {
            Log.Error("Failed to read custom backup locations json file.");
        }
        return gameSaveInformation;
    }
}
