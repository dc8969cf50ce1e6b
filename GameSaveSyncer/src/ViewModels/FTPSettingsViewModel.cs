/*
 * Keeps the FTP connection settings (address, port, user name, backup option and backup folder)
 * tied to the application's saved settings. The setters of these settings-backed properties store
 * the value, save the settings at once and raise a change notification. The password is saved only
 * in protected form, using a salt that is created once and kept in settings. On construction the
 * view model fills the password box from the stored password and, when every connection value is
 * present, runs a connection test. The test lists the server's working directory into
 * DirectoryNames and reselects the saved backup folder if it appears there.
 */
using FluentFTP;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.Models;
using HandyControl.Controls;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace Game_Save_Syncer.ViewModels
{
    public class FTPSettingsViewModel : BindableBase
    {
        /// <summary>
        /// Salt for Protect/Unprotect of the stored password. Read once here; a new salt made by
        /// the constructor is set here too.
        /// </summary>
        private string ftpSalt { get; set; } = Properties.Settings.Default.FTPSalt;
        /// <summary>
        /// Protected form of the password as saved in settings. Only TestFTPConnection replaces it,
        /// after a connection succeeds with a different password.
        /// </summary>
        private string ftpPassword {  get; set; } = Properties.Settings.Default.FTPPassword;

        /// <summary>
        /// This public backing property and the others like it are read from settings when the
        /// object is built. Writing to them directly skips both the save and the change
        /// notification.
        /// </summary>
        public string _ftpUserName { get; set; } = Properties.Settings.Default.FTPUsername;
        public string FTPUserName
        {
            get => _ftpUserName;
            set
            {
                _ftpUserName = value;
                Properties.Settings.Default.FTPUsername = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FTPUserName)));
            }
        }

        public string _ftpAddress { get; set; } = Properties.Settings.Default.FTPAddress;
        public string FTPAddress
        {
            get => _ftpAddress;
            set
            {
                _ftpAddress = value;
                Properties.Settings.Default.FTPAddress = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FTPAddress)));
            }
        }

        public int _ftpPort { get; set; } = Properties.Settings.Default.FTPPort;
        public int FTPPort
        {
            get => _ftpPort;
            set
            {
                _ftpPort = value;
                Properties.Settings.Default.FTPPort = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FTPPort)));
            }
        }

        /// <summary>
        /// Only TestFTPConnection fills this list, with directories sorted by name. It starts empty
        /// so a binding never gets null.
        /// </summary>
        private List<FtpListItem> _directoryNames = new List<FtpListItem>();
        public List<FtpListItem> DirectoryNames
        {
            get => _directoryNames;
            set
            {
                _directoryNames = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DirectoryNames)));
            }
        }

        /// <summary>
        /// The UI password box. Its Password is what every connection test uses and what gets
        /// compared with the stored cipher.
        /// </summary>
        public PasswordBox FTPPasswordBox { get; set; }

        public ICommand TestFTPConnectionCommand
        {
            // A new command is built on each get. It has no CanExecute, so it is always enabled.
            get { return new DelegateCommand(() => this.TestFTPConnection()); }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
            }
        }

        private bool _isConnected;

        public Brush ConnectedColor
        {
            get => _connectedColor;
            set
            {
                _connectedColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConnectedColor)));
            }
        }

        /// <summary>
        /// Starts red, which shows not connected until a test succeeds.
        /// </summary>
        private Brush _connectedColor = new SolidColorBrush(Colors.Red);

        FtpListItem _fTPSelectedPath {  get; set; }
        public FtpListItem FTPSelectedPath
        {
            get => _fTPSelectedPath;
            set
            {
                _fTPSelectedPath = value;
                // Saves the item's FullName, not the item itself. TestFTPConnection later matches
                // listing entries on this FullName to reselect the folder.
                Properties.Settings.Default.BackupLocation = _fTPSelectedPath.FullName;
                Properties.Settings.Default.Save();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FTPSelectedPath)));
            }
        }

        private int _selectedBackupOption { get; set; } = Properties.Settings.Default.BackupOption;

        public int SelectedBackupOption
        {
            get => _selectedBackupOption;
            set
            {
                _selectedBackupOption = value;
                Properties.Settings.Default.BackupOption = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBackupOption)));
            }
        }


        public FTPSettingsViewModel(PasswordBox ftpPasswordBox)
        {
            this.FTPPasswordBox = ftpPasswordBox;
            // With no salt, a new GUID salt is made and saved, and the box is left empty.
            // Otherwise a stored password is unprotected with the saved salt into the box.
            if (string.IsNullOrEmpty(ftpSalt))
            {
                string salt = Guid.NewGuid().ToString();
                ftpSalt = salt;
                Properties.Settings.Default.FTPSalt = salt;
                Properties.Settings.Default.Save();
            } else  if (!string.IsNullOrWhiteSpace(ftpPassword))
            {
                FTPPasswordBox.Password = ftpPassword.Unprotect(ftpSalt);
            }

            // The automatic test needs all four saved values, and a port of 0 counts as unset.
            // Because ftpPassword is only saved after a successful connection, a password that
            // never connected does not trigger this test.
            if(!string.IsNullOrWhiteSpace(FTPAddress) && FTPPort != 0 && !string.IsNullOrWhiteSpace(FTPUserName) && !string.IsNullOrWhiteSpace(ftpPassword))
            {
                TestFTPConnection();
            }
                      
        }

        /// <summary>
        /// Connects with the password in the box, which holds the stored one until the user types
        /// another; a new password is saved only once it connects.
        /// </summary>
        private void TestFTPConnection()
        {
            // Collects only the directory entries from the listing before they are sorted.
            List<FtpListItem> temp = new List<FtpListItem>();
            try
            {


                using (FtpClient ftpClient = new FtpClient(FTPAddress, FTPUserName, FTPPasswordBox.Password, FTPPort))
                {
                    ftpClient.Connect();
                    if (ftpClient.IsConnected)
                    {
                        // Only update password if new data has been entered.
                        if (!string.IsNullOrWhiteSpace(FTPPasswordBox.Password) && (string.IsNullOrEmpty(ftpPassword) || !FTPPasswordBox.Password.Equals(ftpPassword.Unprotect(ftpSalt))))
                        {
                            // The cipher is saved and also kept in ftpPassword, so the next
                            // comparison in this method unprotects the new value.
                            string cipher = FTPPasswordBox.Password.Protect(ftpSalt);
                            Properties.Settings.Default.FTPPassword = cipher;
                            Properties.Settings.Default.Save();

                            ftpPassword = cipher;
                        }

                        IsConnected = true;
                        ConnectedColor = new SolidColorBrush(Colors.Green);
                        HandyControl.Controls.Growl.Success($"Connection to {FTPAddress} succesful", "");

                        // Lists only the working directory right after login, with no recursion.
                        // Files and other entry types are dropped by the Type check.
                        foreach (FtpListItem item in ftpClient.GetListing(ftpClient.GetWorkingDirectory()))
                        {
                            if (item.Type == FtpObjectType.Directory)
                            {
                                temp.Add(item);
                            }
                        }
                        // Assigning through the setter replaces the whole list, so the bound view
                        // refreshes.
                        DirectoryNames = temp.OrderBy(d => d.Name).ToList();
                        if (DirectoryNames.Any())
                        {
                            string savedBackupLocation = Properties.Settings.Default.BackupLocation;
                            if (!string.IsNullOrWhiteSpace(savedBackupLocation))
                            {
                                // Matches on FullName against the saved BackupLocation. If nothing
                                // matches, the current selection stays as it is.
                                FtpListItem? ftpListItem = DirectoryNames.FirstOrDefault(d => d.FullName == savedBackupLocation);
                                if (ftpListItem != null)
                                {
                                    FTPSelectedPath = ftpListItem;
                                }
                            }
                        }
                    }
                    else
                    {
                        IsConnected = false;
                        ConnectedColor = new SolidColorBrush(Colors.Red);
                        HandyControl.Controls.Growl.Error($"Connection to {FTPAddress} failed", "");
                    }
                    // Only reached when no exception is thrown. The using block disposes the
                    // client in both cases.
                    ftpClient.Disconnect();
                }
            } catch (Exception ex)
            {
                // A failed connection also clears the connected state of an earlier test.
                IsConnected = false;
                ConnectedColor = new SolidColorBrush(Colors.Red);
                HandyControl.Controls.Growl.Error($"Connection to {FTPAddress} failed because {ex.Message}", "");
            }
        }
    }
}
