/*
 * Google Drive contract that adds OAuth state (user info and token response), building an
 * authenticated DriveService, and Drive folder and file lookups by parent id, name and MIME type
 * to the shared operations.
 */
using Google.Apis.Drive.v3.Data;
using Google.Apis.Drive.v3;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Oauth2.v2.Data;
using Google.Apis.Auth.OAuth2.Responses;
using System.IO;
using GameSaveSyncerCore.Models;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public interface IGoogleDriveActions : IActions
    {

        bool fromUi { get; set; }

        public Userinfo UserInfo { get; set; }
        public TokenResponse TokenResponse { get; set; } 
        public bool IsAuthenticated();

        public Task<DriveService> AuthenticateAndSetDriveService();

        /// <summary>
        /// Takes a save id and returns a string, while the shared GetLatestBackup takes a directory
        /// and returns object.
        /// </summary>
        public string GetLatestBackupFromGameSaveId(string saveId);

        public string CreateFolder(string parent, string folderName);

        

        /// <summary>
        /// Reads save metadata from a named file under a parent folder id, whereas
        /// IActions.ReadJSONFile takes a single directory.
        /// </summary>
        public List<GameSaveInformation> ReadGameSaveInformation(string parentId, string fileName);


        /// <summary>
        /// Returns a bool result; the MIME type is optional and defaults to null.
        /// </summary>
        Task<bool> SaveFileStream(string parentFolderId, Stream memoryStream, string fileName, string mimeType = null);

        public List<GameBackup> GetGameBackupInfo();

        void FindGamesByInstall();


        /// <summary>
        /// Looks up a single folder or file by name and returns it as a string.
        /// </summary>
        public string GetExistingFolderOrFile(string folderOrFileName);


        FileList GetFilesInFolder(string folder);

        /// <summary>
        /// folderId is the parent folder and orderby is passed on as the Drive sort order. Only
        /// zip files are returned by default.
        /// </summary>
        FileList GetFilesByTypeInDirectoryFrom(string folderId, string orderby, string mimeType = "application/zip");
    }
}
