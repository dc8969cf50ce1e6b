/*
 * Dropbox actions: the shared operations plus an authentication check and an async sign-in.
 */
using Google.Apis.Drive.v3.Data;
using Google.Apis.Drive.v3;
using System.Threading.Tasks;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public interface IDropboxActions : IActions
    {
        bool IsAuthenticated();
        Task Authenticate();

        
    }
}
