using Prism.Mvvm;

namespace Game_Save_Syncer.ViewModels
{
    /// <summary>
    /// The "Schedule" part of the settings page; its fields stay on SettingsViewModel, which the
    /// schedule panel binds.
    /// </summary>
    public class ScheduleViewModel : BindableBase
    {
    }
}
