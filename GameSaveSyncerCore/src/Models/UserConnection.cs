using LiteDB;
using System;

namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// This is basically a log of how many times the user's pc has fetched the server.
    /// </summary>
    public class UserConnection 
    {
        /// <summary>
        /// Represents the total number of fetches from the server in a month (1 month = 30 days). Resets at the beginning of each month.
        /// This takes into account any request (download and backup), and the user might not know about specifics. Please be specific on the wording.
        /// </summary>
        [BsonIgnore]
        public static int MaxNumberOfFetchesFromServerInMonth = 2;

        /// <summary>
        /// The empty public constructor lets LiteDB create an instance before it fills the
        /// properties.
        /// </summary>
        public UserConnection()
        {
            
        }

        public int Id { get; set; }
        /// <summary>
        /// This is the ip address of the user's computer so we don't query this with every request.
        /// </summary>
        public string? IpAddress { get; set; }

        /// <summary>
        /// This represents the total number of fetches from the host's server, connection testing included.
        /// </summary>
        public int NumberOfFetchesFromServerInMonth { get; set; }

        /// <summary>
        /// The time of the last update of this log, in UTC.
        /// </summary>
        public DateTime LastUpdatedUTC { get; set; }
    }
}
