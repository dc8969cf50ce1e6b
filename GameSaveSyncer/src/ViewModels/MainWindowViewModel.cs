/*
 * Drives the main window: CurrentView holds the page view model being shown, and each navigation
 * command resolves its page from App.ServiceProvider when it runs and assigns it there.
 * ShowSpinner and LicenseText are plain notifying properties; the licence text is computed once on
 * construction and again whenever UpdateLicense is called.
 */
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace Game_Save_Syncer.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        private BindableBase _currentView;
        public BindableBase CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                OnPropertyChanged();
            }
        }

        private bool _showSpinner;
        public bool ShowSpinner
        {
            get => _showSpinner;
            set
            {
                _showSpinner = value;
                OnPropertyChanged();
            }
        }

        private string _licenseText = string.Empty;
        /// <summary>
        /// The licence state shown in the window.
        /// </summary>
        public string LicenseText
        {
            get => _licenseText;
            set
            {
                _licenseText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand, so every binding read gets
        /// a new object.
        /// </summary>
        public ICommand HomeCommand => new DelegateCommand(() => CurrentView = App.ServiceProvider.GetService<HomeViewModel>());
        /// <summary>
        /// The games page lists the user games as they are in the repository now.
        /// </summary>
        public ICommand GamesCommand => new DelegateCommand(() =>
        {
            var gameViewModel = App.ServiceProvider.GetService<GameViewModel>();
            // Games is replaced with a fresh collection read from the repository on every visit,
            // so changes made elsewhere show up without the page watching for them.
            gameViewModel.Games = new ObservableCollection<UserGame>(App.ServiceProvider.GetService<IDbRepository>().GetUserGames());
            CurrentView = gameViewModel;
        });
        public ICommand CustomBackupsCommand => new DelegateCommand(() => CurrentView = App.ServiceProvider.GetService<CustomBackupsViewModel>());
        public ICommand SettingsCommand => new DelegateCommand(() => CurrentView = App.ServiceProvider.GetService<SettingsViewModel>());
        public ICommand LogsCommand => new DelegateCommand(() => CurrentView = App.ServiceProvider.GetService<LogsViewModel>());

        public MainWindowViewModel()
        {
            UpdateLicense();
        }

        public void UpdateLicense()
        {
            var license = LicenseStatus.MyLicense;
            // For example, no licence gives "No licence"; a licence for X without feature access
            // gives "Licensed to X (no access to features)", and with access just "Licensed to X".
            LicenseText = license is null ? "No licence" : $"Licensed to {license.LicenseFullName}" + (license.AccessToFeatures ? "" : " (no access to features)");
        }
    }
}
