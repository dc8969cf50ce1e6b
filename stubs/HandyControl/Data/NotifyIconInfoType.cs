// Stand-in for HandyControl.Data.NotifyIconInfoType: the icon of a tray balloon tip. Info has the
// value of System.Windows.Forms.ToolTipIcon.Info.
namespace HandyControl.Data
{
    public enum NotifyIconInfoType
    {
        Info = 1
    }
}
