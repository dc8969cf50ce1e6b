/*
 * Exposes one shared FolderActions instance through this IActions-derived interface.
 */
using GameSaveSyncerCore.Models;
using System.IO.Compression;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public interface IFolderActions : IActions
    {
        public static FolderActions Instance { get; } = new FolderActions();
    }
}
