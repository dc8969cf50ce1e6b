namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// The platform a game save location belongs to.
    /// </summary>
    public enum Platform
    {
        Windows,
        PlayStation2,
        PlayStation3,
        WindowsPcGamePass,
        WindowsPcSteam,
        PlayStation5
    }
}
