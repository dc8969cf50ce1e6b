/*
 * OneDrive contract adding authentication, a root drive lookup, async folder creation that returns
 * a string, and a zip save overload that takes an explicit zip name.
 */
using Microsoft.OneDrive.Sdk.Authentication;
using Microsoft.OneDrive.Sdk;
using System.Threading.Tasks;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public interface IOneDriveActions : IActions
    {
        public string username { get; set; }

        public bool fromUi { get; set; } 
        Task Authenticate();

        public bool IsAuthenticated();
        Task<Item> GetRootDrive();

        Task<string> CreateFolder(string parent, string directoryName);


        /// <summary>
        /// Overload of IActions.SaveZipFile that also takes the archive's file name.
        /// </summary>
        public Task SaveZipFile(string directoryToSave, string destinationDirectory, string zipName);
    }
}
