/*
 * Dialog window for a custom backup location that builds its own view model.
 * ModifyExistingCustomBackupLocation hands an existing location to that view model for editing.
 */
using Game_Save_Syncer.ViewModels;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using System.Windows;

namespace Game_Save_Syncer.Views
{
    /// <summary>
    /// Interaction logic for AddCustomBackupDialog.xaml
    /// </summary>
    public partial class AddCustomBackupDialog : Window
    {
        private AddCustomBackupDialogViewModel viewModel;
        public AddCustomBackupDialog()
        {
            InitializeComponent();
            // Created here rather than resolved from App.ServiceProvider, so each dialog has its
            // own view model.
            viewModel = new AddCustomBackupDialogViewModel();
            this.DataContext = viewModel;
        }

        public void ModifyExistingCustomBackupLocation(CustomBackupLocation customBackup)
        {
            viewModel.CustomBackupLocation = customBackup;
        }
    }
}
