using System.Windows;
using System.Windows.Controls;
using Game_Save_Syncer.ViewModels;

namespace Game_Save_Syncer.Views
{
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Parameterless: the container's singleton and the DataTemplate in App.xaml both create
        /// the view this way.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            // The FTP part has its own view model, which reads and fills the password box.
            ftpPanel.DataContext = new FTPSettingsViewModel(ftpPasswordBox);
        }

        private void GeneralButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingsViewModel)?.ChangeCurrentView("General");
        }

        private void ScheduleButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingsViewModel)?.ChangeCurrentView("Schedule");
        }
    }
}
