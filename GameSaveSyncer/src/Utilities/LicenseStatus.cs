using Game_Save_Syncer.GameSaveSyncerRestAPI;
using Game_Save_Syncer.Properties;
using GameSaveSyncerCore.Models;

namespace Game_Save_Syncer.Utilities;

/// <summary>
/// The licence of the key in the user settings, as the server answers it.
/// </summary>
public static class LicenseStatus
{
    /// <summary>
    /// Null when there is no key or the server refuses it.
    /// </summary>
    public static License MyLicense { get; private set; }

    public static void CheckLicense()
    {
        MyLicense = string.IsNullOrWhiteSpace(Settings.Default.License) ? null : GameSaveSyncerRestAPIController.GetLicense(Settings.Default.License).Result;
    }
}
