using GameSaveSyncerCore.Utilities;
using System;
using System.Collections.Generic;

namespace GameSaveSyncerCore.Models
{
    public class GameBackup
    {
        public string GameName { get; set; }
        /// <summary>
        /// Corresponds to the save locatioN!
        /// </summary>
        public int SaveId { get; set; }
        public long TotalSize { get; set; }
        /// <summary>
        /// Thresholds and divisors are both binary (1024²), so 1,500,000 bytes shows "1 MB" and
        /// 1,000,000 bytes "976 KB". The int cast truncates, and an exact zero shows "0" with no unit.
        /// </summary>
        public string TotalSizeString
        {
            get{
                if (TotalSize == 0)
                    return "0";
                else if (TotalSize >= 1073741824)
                    return $"{((int)FilesAndFoldersCore.ConvertSize(TotalSize, "GB"))} GB";
                else if (TotalSize >= 1048576 && TotalSize < 1073741824)
                    return $"{((int)FilesAndFoldersCore.ConvertSize(TotalSize, "MB"))} MB";
                else if (TotalSize >= 1024 && TotalSize < 1048576)
                    return $"{((int)FilesAndFoldersCore.ConvertSize(TotalSize, "KB"))} KB";
                else
                    return $"{((int)FilesAndFoldersCore.ConvertSize(TotalSize, "BY"))} BY";
            }
        }
        /// <summary>
        /// Null when no backup has been made.
        /// </summary>
        public DateTime? LastBackup{ get; set; }
        public List<GameBackupInfo> Backups{ get; set; } = new List<GameBackupInfo>();
    }
    public class GameBackupInfo
    {
        public string BackupName { get; set; }
        /// <summary>
        /// In bytes
        /// </summary>
        public long Size { get; set; }
    }
}
