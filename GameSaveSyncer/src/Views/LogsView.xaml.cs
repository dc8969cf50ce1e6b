/*
 * Code-behind that only loads the logs view's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Game_Save_Syncer.Views
{
    public partial class LogsView : UserControl
    {
        public LogsView()
        {
            InitializeComponent();
        }
    }
}
