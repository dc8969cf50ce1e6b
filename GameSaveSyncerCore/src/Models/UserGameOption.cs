/*
 * Holds per-game settings: whether to back up on system shutdown, which saves to skip, and when a
 * backup was last restored. Only the shutdown flag raises PropertyChanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameSaveSyncerCore.Models
{
    public class UserGameOption : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private int _gameId{ get; set; }
        public int GameId 
        { 
            get => _gameId; 
            set => _gameId = value;
        }

        /// <summary>
        /// Newtonsoft writes public fields by default. JsonIgnore keeps this field out, so the
        /// value goes only through BackupOnSystemShutdown, which defaults to true.
        /// </summary>
        [JsonIgnore]
        public bool _backupOnSystemShutdown = true;
        public bool BackupOnSystemShutdown
        {
            get => _backupOnSystemShutdown; 
            set
            {
                _backupOnSystemShutdown = value;
                OnPropertyChanged();
            }
        }
        [JsonIgnore]
        private List<string> _gameSavesToIgnore = new List<string>();
        /// <summary>
        /// The list is serialized through this property. Replacing it raises no notification.
        /// </summary>
        public List<string> GameSavesToIgnore
        {
            get => _gameSavesToIgnore;
            set {
                _gameSavesToIgnore = value;
            }
        }

        public DateTime? LastTimeBackupWasRestoredInUTC { get; set; } = null;


        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
