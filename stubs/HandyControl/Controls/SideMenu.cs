// Stand-in for HandyControl.Controls.SideMenu and SideMenuItem: the window's navigation menu, a
// vertical list of buttons that each run a command.
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls
{
    /// <summary>
    /// The navigation menu. Its items (SideMenuItem elements, or items from ItemsSource) are laid
    /// out top to bottom.
    /// </summary>
    public class SideMenu : ItemsControl
    {
    }

    /// <summary>
    /// A menu entry: a button that shows its Header and runs its Command with CommandParameter.
    /// </summary>
    public class SideMenuItem : Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(SideMenuItem),
            new PropertyMetadata(null, (d, e) => ((SideMenuItem)d).Content = e.NewValue));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
