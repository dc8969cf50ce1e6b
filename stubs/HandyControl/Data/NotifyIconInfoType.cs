// Stand-in for HandyControl.Data.NotifyIconInfoType: the icon of a tray balloon tip. The values
// equal those of System.Windows.Forms.ToolTipIcon.
namespace HandyControl.Data
{
    public enum NotifyIconInfoType
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
