/*
 * Holds one shared status text and visibility for the status bar. Both properties have private
 * setters, so changes go only through the two Set methods, and each of those stores the value and
 * then raises PropertyChanged with that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Game_Save_Syncer.Utilities;

/// <summary>
/// The text and visibility of the main window's status bar, set by the background jobs.
/// </summary>
public sealed class StatusBarInstanceObject : INotifyPropertyChanged
{
    public static StatusBarInstanceObject Instance { get; } = new StatusBarInstanceObject();

    public string StatusText { get; private set; } = string.Empty;

    /// <summary>
    /// Starts collapsed, so the bar stays hidden until SetVisibility is called.
    /// </summary>
    public Visibility Visibility { get; private set; } = Visibility.Collapsed;

    public event PropertyChangedEventHandler? PropertyChanged;

    public void SetStatusText(string text)
    {
        StatusText = text;
        OnPropertyChanged(nameof(StatusText));
    }

    public void SetVisibility(Visibility visibility)
    {
        Visibility = visibility;
        OnPropertyChanged(nameof(Visibility));
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
