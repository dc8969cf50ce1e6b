/*
 * Describes a file or folder to back up and where its copy goes. Setting the shutdown flag, name,
 * source path or destination raises PropertyChanged so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameSaveSyncerCore.Models
{
    public class CustomBackupLocation : INotifyPropertyChanged
    {
        // UI Stuff
        private bool _backupOnSystemShutdown { get; set; } 
        public bool BackupOnSystemShutdown
        {
            get => _backupOnSystemShutdown; 
            set
            {
                _backupOnSystemShutdown = value;
                // Raised on every set, even when the new value equals the old one.
                OnPropertyChanged();
            }
        }

        // Database Stuff
        public Guid Id { get; set; } = Guid.NewGuid();
        private string _name { get; set; } = string.Empty;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }
        private string _fileOrDirectoryToBackup { get; set; } = string.Empty;
        public string FileOrDirectoryToBackup
        {
            get => _fileOrDirectoryToBackup;
            set
            {
                _fileOrDirectoryToBackup = value;
                OnPropertyChanged();
            }
        }
        private string _backupLocation { get; set; } = string.Empty;
        public string BackupLocation
        {
            get => _backupLocation;
            set
            {
                _backupLocation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no notifying setter, so changing only the type does not refresh bindings.
        /// </summary>
        public CustomBackupTypes BackupType { get; set; } = CustomBackupTypes.Folder;

        /// <summary>
        /// Needs both the source path and the destination to be non-empty; Name and BackupType are
        /// not checked, and whitespace-only paths still pass.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(BackupLocation) && !string.IsNullOrEmpty(FileOrDirectoryToBackup);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so each setter calls this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
