using LiteDB;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

using System.ComponentModel.DataAnnotations;

namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// <para>
    /// Needs to be written to database
    /// </para>
    /// </summary>
    [Table("UserGame")]
    public class UserGame : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the backing field for BackupData; assign through the property so that the UI is
        /// notified.
        /// </summary>
        private GameBackup _backupData;

        /// <summary>
        /// Represents the id of the item in this database.
        /// </summary>
        [Key]
        [Column("id")]
        [BsonId]
        public int Id { get; set; }

        /// <summary>
        /// Id of the actual game.
        /// </summary>
        [Column("game_id")]
        public int GameId { get; set; }

        /// <summary>
        /// The lovely writeable object needed for the Entity Framework Core database connection.
        /// </summary>
        [ForeignKey("GameId")]
        [BsonRef("Games")]
        public Game Game{ get; set; }

        /// <summary>
        /// Id of the actual save location! Foreign key in our database
        /// </summary>
        [Column("save_location_id")]
        public int SaveLocationId { get; set; }

        /// <summary>
        /// The lovely save location from our database!
        /// </summary>
        [ForeignKey("SaveLocationId")]
        [BsonRef("SaveLocations")]
        public GameSaveLocation GameSaveLocation{ get; set; }

        /// <summary>
        /// This is the EXACT save location modified by the user! Could contain things like
        /// %Name% ETC. This is NOT the exact save location but the save location with some
        /// stuff modified by the user! If the user indeed clicked the analyze game
        /// (see MAIN_WINDOW_UserControl_3.xaml of the Game_Save_Syncer project) button then
        /// ExactSaveLocation is exactly that! Notice that THIS ISN'T OF the
        /// <see cref="GameSaveLocation"/> that we get from our database but a template of it. The
        /// template is: https://www.pcgamingwiki.com/wiki/Glossary:Game_data#Windows
        /// </summary>
        [Column("user_exact_save_location")]
        public string UserExactSaveLocation { get; set; }

        /// <summary>
        /// We are binding this to the textboxes on the SAVED GAME TILES.
        /// </summary>
        public string UserExactSaveLocationString
        {
            // Never null: a null UserExactSaveLocation still gives "Save Location: ".
            get
            {
                return $"Save Location: {UserExactSaveLocation}";
            }
        }

        /// <summary>
        /// Runtime-only; it is not stored by EF Core or LiteDB and is filled in after a size scan.
        /// </summary>
        [NotMapped]
        [BsonIgnore]
        public GameBackup BackupData
        {
            get => _backupData;
            set
            {
                _backupData = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Only BsonIgnore is set, so EF Core still treats this read-only property as a column.
        /// </summary>
        [BsonIgnore]
        public string LocalCoverSaveLocation
        {
            get
            {
                // For example, GameId 42 gives "…\\covers\\42.png", one cover per game id.
                return $"{Constants.TMPDirectory}\\covers\\{GameId}.png";
            }
        }

        [NotMapped]
        [BsonIgnore]
        public ObservableCollection<ContextMenuActions> GameContextMenuActions { get; set; } = new ObservableCollection<ContextMenuActions>();


        // UI Stuff

        [NotMapped]
        [BsonIgnore]
        public string BackupToolTipTitle
        {
            get
            {
                // Reads Game.Name, so it throws when Game is not loaded.
                return $"Backup {Game.Name}";
            }
        }

        [NotMapped]
        [BsonIgnore]
        public string RestoreToolTipTitle 
        { 
            get
            {
                return $"Restore {Game.Name}";
            }
        }

        /// <summary>
        /// These flags are runtime-only UI state for the game tile; they are never stored and are
        /// false when loaded.
        /// </summary>
        [NotMapped]
        [BsonIgnore]
        public bool GameBeingBackedUp
        {
            get => _gameBeingBackedUp; 
            set
            {
                _gameBeingBackedUp = value;
                OnPropertyChanged();
            }
        }
        bool _gameBeingBackedUp { get; set; } = false;

        [NotMapped]
        [BsonIgnore]
        public bool GameBeingRestored
        {
            get => _gameBeingRestored;
            set
            {
                _gameBeingRestored = value;
                OnPropertyChanged();
            }
        }
        bool _gameBeingRestored { get; set; } = false;

        [NotMapped]
        [BsonIgnore]
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;
                OnPropertyChanged();
            }
        }
        bool _isEditing { get; set; } = false;

        [NotMapped]
        [BsonIgnore]
        public bool GameBeingSaved
        {
            get => _gameBeingSaved; 
            set
            {
                _gameBeingSaved = value;
                OnPropertyChanged();
            }
        }
        bool _gameBeingSaved { get; set; } = false;

        /// <summary>
        /// Not stored with the UserGame record; it must be loaded and assigned separately.
        /// </summary>
        [NotMapped]
        [BsonIgnore]
        public UserGameOption UserGameOption
        {
            get => _userGameOption; 
            set
            {
                _userGameOption = value;
                OnPropertyChanged();
            }
        }
        UserGameOption _userGameOption { get; set; }

        /// <summary>
        /// CallerMemberName fills in the property name, so setters call this without arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
