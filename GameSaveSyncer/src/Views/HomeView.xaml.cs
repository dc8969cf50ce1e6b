/*
 * Code-behind that only loads the home view's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Game_Save_Syncer.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
