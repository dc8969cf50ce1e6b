/*
 * Backs a dialog that edits one CustomBackupLocation and lists every CustomBackupTypes value for a
 * picker. The browse command takes a string parameter. It opens either a file picker or a folder
 * browser and writes the chosen path into one of two properties of the edited location. The
 * confirm command receives the dialog window, saves the location through CustomBackupJSON, and
 * closes the window only if the save succeeded. ShowCustomBackupLocation reads the stored backup
 * option from the application settings.
 */
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.Models;
using HandyControl.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using Window = System.Windows.Window;
using Game_Save_Syncer.Views;
using System.Windows.Forms;

namespace Game_Save_Syncer.ViewModels
{
    public class AddCustomBackupDialogViewModel : BindableBase
    {

        /// <summary>
        /// Starts as a new, empty location, so bindings have an object to read before anything
        /// replaces it.
        /// </summary>
        private CustomBackupLocation _customBackupLocation { get; set; } =
            new CustomBackupLocation();

        public CustomBackupLocation CustomBackupLocation
        {
            get
            {
                return _customBackupLocation;
            }

            set
            {
                _customBackupLocation = value;
                // Replacing the whole object raises the notification for the property itself, so
                // bound controls re-read every field of the new instance.
                OnPropertyChanged(nameof(CustomBackupLocation));
            }
        }
        public IEnumerable<CustomBackupTypes> CustomBackupTypesValues { get; set; } = new List<CustomBackupTypes>();

        public ICommand OpenFileFolderDialogCommand
        {
            get
            {
                // Each get builds a new command. Its parameter names the field to fill:
                // "BackupLocation" or "BackupDestination".
                return new DelegateCommand<string>(backupParameter =>
                {
                    OpenFileFolderDialog(backupParameter);
                });
            }
        }

        public ICommand AddOrUpdateCustomBackupCommand
        {
            get
            {
                return new DelegateCommand<Window>(AddCustomBackupWindow =>
                {
                    AddUpdate(AddCustomBackupWindow);
                });
            }
        }

        public bool ShowCustomBackupLocation
        {
            // The setting is stored as an int, so the enum values are cast before comparing. The
            // result is false only for GoogleDrive or OneDrive.
            get { return !(Properties.Settings.Default.BackupOption == (int)BackupOptions.GoogleDrive || Properties.Settings.Default.BackupOption == (int)BackupOptions.OneDrive); }
        }

        public AddCustomBackupDialogViewModel()
        {
            // Fills the picker with every member of the enum.
            CustomBackupTypesValues = Enum.GetValues(typeof(CustomBackupTypes)).Cast<CustomBackupTypes>();
        }

        private void AddUpdate(Window AddCustomBackupWindow)
        {
            // Saves before closing, so the Closed handler in CustomBackupsViewModel rereads a file
            // that already holds this entry. A save that fails leaves the dialog open.
            try
            {
                CustomBackupJSON.SaveToFile(CustomBackupLocation);
            }
            catch (Exception ex)
            {
                Growl.Error("Custom Backup " + CustomBackupLocation.Name + " was not saved: " + ex.Message);
                return;
            }
            AddCustomBackupWindow.Close();
            Growl.Success("Custom Backup " + CustomBackupLocation.Name + " to has been create.");
        }

        private void OpenFileFolderDialog(string backupParameter)
        {
            // The file picker is used only for a File-type backup when filling "BackupLocation". A
            // File type with "BackupDestination", or any other type, falls through to the folder
            // browser.
            if (CustomBackupLocation.BackupType == CustomBackupTypes.File && backupParameter == "BackupLocation")
            {
                CommonOpenFileDialog fileDialog = new();
                fileDialog.InitialDirectory = "C:\\Users";
                fileDialog.IsFolderPicker = false;

                if (fileDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    AddResultsToCorrectProperty(fileDialog.FileName, backupParameter);
                    // The dialog is resolved from the service provider and brought forward after
                    // the picker returns. If the lookup yields null or another type, the focus
                    // step is skipped.
                    var dialog = App.ServiceProvider.GetService(typeof(AddCustomBackupDialog)) as AddCustomBackupDialog;

                    if (dialog != null)
                    {
                        dialog.BringIntoView();
                        dialog.Focus();
                    }
                }
            }
            else
            {
                using FolderBrowserDialog fbd = new()
                {
                    Description = "Select a folder ",
                    UseDescriptionForTitle = true,
                    ShowNewFolderButton = true
                };

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    AddResultsToCorrectProperty(fbd.SelectedPath, backupParameter);
                    var dialog = App.ServiceProvider.GetService(typeof(AddCustomBackupDialog)) as AddCustomBackupDialog;
                    
                    if(dialog != null)
                    {
                        dialog.BringIntoView();
                        dialog.Focus();
                    }
                   
                }
            }
            
        }

        private void AddResultsToCorrectProperty(string fileOrFolderPath, string backupParameter)
        {
            // The names cross over here. "BackupLocation" fills FileOrDirectoryToBackup, while
            // "BackupDestination" fills the model's BackupLocation property. Any other string
            // matches no case, so the chosen path is discarded.
            switch (backupParameter)
            {
                case "BackupLocation":
                    CustomBackupLocation.FileOrDirectoryToBackup = fileOrFolderPath;
                    break;
                case "BackupDestination":
                    CustomBackupLocation.BackupLocation = fileOrFolderPath;
                    break;
            }
        }
    }
}
