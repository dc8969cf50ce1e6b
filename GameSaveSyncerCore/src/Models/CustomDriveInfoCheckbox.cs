/*
 * Pairs a drive with a selection flag for a checkable list and notifies listeners when either one
 * is set.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace GameSaveSyncerCore.Models
{
    public class CustomDriveInfoCheckbox : INotifyPropertyChanged
    {
        private bool _isSelected;
        /// <summary>
        /// This is public as well, so assigning it directly skips the notification that the
        /// DriveInfo setter raises.
        /// </summary>
        public DriveInfo _driveInfo { get; set; }
        public DriveInfo DriveInfo 
        { 
            get => _driveInfo; 
            set
            {
                _driveInfo = value; 
                OnPropertyChanged();
            }
        }

        public bool IsSelected 
        { 
            get => _isSelected; 
            set
            {
                _isSelected = value; 
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
