// Stand-in for the OneDrive drive: maps item ids to files and folders of a local folder that
// stands for the drive.
//
// The folder is named by the environment variable ONEDRIVE_STANDIN_ROOT, or else is
// OneDriveStandIn under the local application data folder. An item id is "root" for the root, and
// otherwise "root" followed by the escaped path from the root, such as
// "root%2FGame%20Saves%2FGameSaveOptions.json". Ids contain no path separators, so they can be
// used in file names.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.OneDrive.Sdk
{
    internal class LocalDrive
    {
        public const string RootVariable = "ONEDRIVE_STANDIN_ROOT";
        private const string RootId = "root";

        public LocalDrive()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneDriveStandIn");
            }
            RootPath = Path.GetFullPath(root);
            Directory.CreateDirectory(RootPath);
        }

        public string RootPath { get; }

        public string ToPath(string id)
        {
            if (id == RootId)
            {
                return RootPath;
            }
            string relative = id == null ? null : Uri.UnescapeDataString(id);
            if (relative == null || !relative.StartsWith(RootId + "/", StringComparison.Ordinal))
            {
                throw new ArgumentException($"'{id}' is not an item id of this drive.", nameof(id));
            }
            string[] parts = relative.Substring(RootId.Length + 1).Split('/');
            if (parts.Any(p => p.Length == 0 || p == "." || p == ".."))
            {
                throw new ArgumentException($"'{id}' is not an item id of this drive.", nameof(id));
            }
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
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                throw new ArgumentException($"'{name}' is not a valid item name.", nameof(name));
            }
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
