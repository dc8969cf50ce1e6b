/*
 * Holds one shared title and text for the next tray balloon and raises PropertyChanged after every
 * assignment, so a bound listener can react. Setting both values raises two separate events, one
 * per property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Game_Save_Syncer.Utilities;

/// <summary>
/// The title and text of the next tray balloon; the main window shows it when they change.
/// </summary>
public sealed class NotifyIconInstance : INotifyPropertyChanged
{
    public static NotifyIconInstance Instance { get; } = new NotifyIconInstance();

    private string _balloonTipTitleText = string.Empty;
    public string BalloonTipTitleText
    {
        get => _balloonTipTitleText;
        set
        {
            _balloonTipTitleText = value;
            // Raises even when the new value equals the old one; CallerMemberName supplies this
            // property's name as the event's property name.
            OnPropertyChanged();
        }
    }

    private string _balloonTipText = string.Empty;
    public string BalloonTipText
    {
        get => _balloonTipText;
        set
        {
            _balloonTipText = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
