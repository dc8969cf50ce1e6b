// Stand-in for Microsoft.OneDrive.Sdk.OneDriveClient: a client whose drive is a local folder (see
// LocalDrive for where it is and what item ids look like).
using Microsoft.OneDrive.Sdk.Authentication;

namespace Microsoft.OneDrive.Sdk
{
    public class OneDriveClient
    {
        public OneDriveClient(string baseUrl, MsaAuthenticationProvider authenticationProvider)
        {
            Drive = new DriveRequestBuilder(new LocalDrive());
        }

        public DriveRequestBuilder Drive { get; }
    }

    public class DriveRequestBuilder
    {
        internal DriveRequestBuilder(LocalDrive drive)
        {
            Root = new ItemRequestBuilder(drive, "root");
            Items = new DriveItemsCollectionRequestBuilder(drive);
        }

        public ItemRequestBuilder Root { get; }

        public DriveItemsCollectionRequestBuilder Items { get; }
    }

    public class DriveItemsCollectionRequestBuilder
    {
        private readonly LocalDrive drive;

        internal DriveItemsCollectionRequestBuilder(LocalDrive drive)
        {
            this.drive = drive;
        }

        public ItemRequestBuilder this[string id]
        {
            get { return new ItemRequestBuilder(drive, id); }
        }
    }
}
