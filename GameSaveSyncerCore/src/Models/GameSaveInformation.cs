/*
 * Pairs a list of user ids with one save location id.
 */
using System.Collections.Generic;

namespace GameSaveSyncerCore.Models
{
    public class GameSaveInformation
    {
        public List<string> UserIds { get; set; }
        public int SaveLocationId { get; set; }
    }
}
