using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// The purpose of this is to describe a game. The game properties will be fetched from RAWG Video Games Database API : <see href="https://rawg.io/apidocs"/>
    /// </summary>
    [Table("Game")]
    public class Game
    {
        /// <summary>
        /// ID of the game in our database
        /// </summary>
        [Key]
        [Column("id")]
        [JsonProperty(PropertyName = "id")]
        [BsonId]
        public int Id { get; set; }

        /// <summary>
        /// Game title or game name coming from API RAWG or Steam
        /// </summary>
        [Column("name")]
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [Column("last_updated")]
        public DateTime LastUpdated { get; set; }

        [Column("added_manually")]
        [JsonProperty(PropertyName = "added_manually")]
        public bool AddedManually { get; set; } = false;

        /// <summary>
        /// When collecting game information We should try to create a game's install folder.
        /// Otherwise the user must add this himself on the game properties. The reason
        /// this is so important is because the program uses this propoerty to detect if
        /// the game is actually installed on the PC or not. IMPORTANT notice that all the
        /// save locations must be under THIS folder.
        /// </summary>
        [Column("install_folder_hint")]
        [JsonProperty(PropertyName = "installFolderHint")]
        public string? InstallFolderHint { get; set; }

        /// <summary>
        /// The URL link for getting the base64 image.
        /// </summary>
        [Column("cover_url")]
        public string? CoverURL { get; set; }


        /// <summary>
        /// Stored as raw text; PublishersString below removes every "Company:" marker for display.
        /// </summary>
        [Column("publisher")]
        public string? Publishers { get; set; }
        /// <summary>
        /// Not stored by EF Core or LiteDB; it is worked out again on every read and is null for a
        /// null, empty or whitespace value.
        /// </summary>
        [NotMapped]
        [BsonIgnore]
        public string? PublishersString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Publishers))
                    return null;
                return Publishers.Replace("Company:", "");
            }
        }

        [Column("released_windows")]
        public string? ReleasedWindows { get; set; }

        /// <summary>
        /// The studios who made this game
        /// </summary>
        [Column("developers")]
        public string? Developers { get; set; }
        /// <summary>
        /// "Company:Foo" becomes "Developer: Foo". The result is null when Developers is blank, so
        /// the bound text can collapse.
        /// </summary>
        [NotMapped]
        [BsonIgnore]
        public string? DevelopersString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Developers))
                    return null;
                string cleanText = Developers.Replace("Company:", "");
                return $"Developer: {cleanText}";
            }
        }

        /// <summary>
        /// This is the process name of the game that we get from Steam api! With this property we try to detect it is the game is running
        /// </summary>
        [Column("process_name")]
        [JsonProperty(PropertyName = "processName")]
        public string ProcessName { get; set; } = string.Empty;

        /// <summary>
        /// <para>
        /// This contains details for the location of the game's save location. Has multiple properties like Id, platform and save location. This is used when fetching game's data from our database
        /// </para>
        /// </summary>
        [JsonProperty(PropertyName = "gameSaveLocations")]
        public List<GameSaveLocation> GameSaveLocations { get; set; } = new List<GameSaveLocation>();
    }
}
