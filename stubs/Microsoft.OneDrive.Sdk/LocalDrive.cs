// Stand-in for the OneDrive drive: maps item ids to files and folders of a local folder that
// stands for the drive.
//
// The folder is OneDriveStandIn under the local application data folder. An item id is "root"
// for the root, and otherwise "root" followed by the escaped path from the root, such as
// "root%2FGame%20Saves%2FGameSaveOptions.json". Ids contain no path separators, so they can be
// used in file names.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.OneDrive.Sdk
{
    internal class LocalDrive
    {
        private const string RootId = "root";

        public LocalDrive()
        {
            RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneDriveStandIn");
            Directory.CreateDirectory(RootPath);
        }

        public string RootPath { get; }

        public string ToPath(string id)
        {
            if (id == RootId)
            {
                return RootPath;
            }
            string[] parts = Uri.UnescapeDataString(id).Substring(RootId.Length + 1).Split('/');
            return Path.Combine(RootPath, Path.Combine(parts));
        }

        public string ToId(string path)
        {
            string relative = Path.GetRelativePath(RootPath, path);
            if (relative == ".")
            {
                return RootId;
            }
            return RootId + Uri.EscapeDataString("/" + relative.Replace(Path.DirectorySeparatorChar, '/'));
        }

        /// <summary>
        /// The id of the child called name of the folder with the given id.
        /// </summary>
        public string ChildId(string id, string name)
        {
            return ToId(Path.Combine(ToPath(id), name));
        }

        public Item ToItem(string path)
        {
            if (Directory.Exists(path))
            {
                var directory = new DirectoryInfo(path);
                return new Item
                {
                    Id = ToId(path),
                    Name = path == RootPath ? RootId : directory.Name,
                    Folder = new Folder(),
                    LastModifiedDateTime = directory.LastWriteTimeUtc,
                    Size = directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
                };
            }
            if (File.Exists(path))
            {
                var file = new FileInfo(path);
                return new Item
                {
                    Id = ToId(path),
                    Name = file.Name,
                    LastModifiedDateTime = file.LastWriteTimeUtc,
                    Size = file.Length
                };
            }
            throw new FileNotFoundException($"The item '{ToId(path)}' does not exist.", path);
        }
    }
}
