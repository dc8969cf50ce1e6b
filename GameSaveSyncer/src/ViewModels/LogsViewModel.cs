/*
 * Loads the newest log file's whole text into LogText on construction and again each time
 * RefreshCommand runs; the text does not follow later writes until the next refresh.
 */
using GameSaveSyncerCore.Models;
using Prism.Commands;
using Prism.Mvvm;
using System.IO;
using System.Windows.Input;

namespace Game_Save_Syncer.ViewModels
{
    /// <summary>
    /// Shows the newest log file that App's logger writes.
    /// </summary>
    public class LogsViewModel : BindableBase
    {
        /// <summary>
        /// Not readonly, so assigning it changes where every later refresh looks.
        /// </summary>
        public static string LogsDirectory = Constants.TMPDirectory + "\\Logs";

        private string _logText = string.Empty;
        public string LogText
        {
            get => _logText;
            set
            {
                _logText = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand => new DelegateCommand(RefreshLogs);

        public LogsViewModel()
        {
            RefreshLogs();
        }

        private void RefreshLogs()
        {
            // The newest file is chosen by last write time among files named log*.txt; when the
            // directory or a matching file is missing, a placeholder is shown instead of an empty
            // box.
            var newest = Directory.Exists(LogsDirectory) ? new DirectoryInfo(LogsDirectory).GetFiles("log*.txt").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
            if (newest == null)
            {
                LogText = "No logs yet.";
                return;
            }

            // The logger keeps the file open, so it is read with shared access.
            using var stream = new FileStream(newest.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);
            LogText = reader.ReadToEnd();
        }
    }
}
