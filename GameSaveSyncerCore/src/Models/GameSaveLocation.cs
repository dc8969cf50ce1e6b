using LiteDB;
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// This contains details for the location of the game's save location. Has multiple properties like Id, platform and save location. This is used when fetching game's data from our database
    /// </summary>
    [Table("GameSaveLocations")]
    public class GameSaveLocation
    {
        /// <summary>
        /// ID of the save location in our database
        /// </summary>
        [Key]
        [Column("_id")]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// ID of the related game!
        /// </summary>
        [Column("game_id")]
        [JsonProperty(PropertyName = "gameID")]
        public int GameID{ get; set; }

        /// <summary>
        /// <para>
        /// The geographical location in the computer of the game's save
        /// </para>
        /// </summary>
        [Column("save_location")]
        [JsonProperty(PropertyName = "saveLocation")]
        public string SaveLocation { get; set; } = string.Empty;

        /// <summary>
        /// This property is used for the only the user's save location
        /// </summary>
        [Column("platform")]
        [JsonProperty(PropertyName = "platform")]
        public Platform? Platform { get; set; }

        /// <summary>
        /// Not stored; it holds the user's resolved path next to the template SaveLocation while
        /// the program is running.
        /// </summary>
        [NotMapped]
        [BsonIgnore]
        public string? UserExactSaveLocation { get; set; }

        /// <summary>
        /// Used when comparing save locations. (If exact user save location is equal to the template save location).
        /// Must only check if save locations are the same.
        /// </summary>
        public bool IsEqual(GameSaveLocation other)
        {
            // A case-sensitive, ordinal comparison of SaveLocation only, so paths that differ only
            // in letter case or slashes are treated as different. It throws when other is null.
            return SaveLocation.Equals(other.SaveLocation);
        }
    }
}
