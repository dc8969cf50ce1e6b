/*
 * Window for adding a game. Its view model is built here from the repository and find-games job
 * the caller passes in, rather than resolved from the service container.
 */
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.BackupRestoreActions;
using Game_Save_Syncer.ViewModels;
using GameSaveSyncerCore.DataAccessLayer;
using System.Windows;

namespace Game_Save_Syncer.Views
{
    /// <summary>
    /// Interaction logic for AddGameView.xaml
    /// </summary>
    public partial class AddGameView : Window
    {
        private readonly AddGameViewModel _viewModel;

        public AddGameView(IDbRepository _dbRepository, IFindGamesBackgroundJob findGamesBackgroundJob)
        {
            InitializeComponent();
            _viewModel = new AddGameViewModel(_dbRepository, findGamesBackgroundJob);
            DataContext = _viewModel;
        }
    }
}
