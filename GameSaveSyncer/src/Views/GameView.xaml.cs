/*
 * Code-behind that only loads the games view's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Game_Save_Syncer.Views
{
    public partial class GameView : UserControl
    {
        public GameView()
        {
            InitializeComponent();
        }
    }
}
