/*
 * Code-behind that only loads this control's layout defined in XAML.
 */
using System.Windows.Controls;

namespace Game_Save_Syncer.Views
{
    public partial class CustomBackup : UserControl
    {
        public CustomBackup()
        {
            InitializeComponent();
        }
    }
}
