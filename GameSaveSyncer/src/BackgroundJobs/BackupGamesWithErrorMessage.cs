/*
 * Holds the outcome of a backup run: the games that were backed up, and each failed game paired
 * with its error text.
 */
using GameSaveSyncerCore.Models;
using System.Collections.Generic;

namespace Game_Save_Syncer.BackgroundJobs
{
    public class BackupGamesWithErrorMessage
    {
        public List<UserGame> SuccesfullyBackupGames = new List<UserGame>();
        public Dictionary<UserGame, string> ErrorBackingUpGames = new Dictionary<UserGame, string>();
    }
}
