// Stand-in for the OneDrive SDK's request builders and requests: each one works directly on the
// local folder that stands for the drive.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.OneDrive.Sdk
{
    /// <summary>
    /// Requests about one item, its children or its content.
    /// </summary>
    public class ItemRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal ItemRequestBuilder(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public ItemChildrenCollectionRequestBuilder Children
        {
            get { return new ItemChildrenCollectionRequestBuilder(drive, id); }
        }

        public ItemContentRequestBuilder Content
        {
            get { return new ItemContentRequestBuilder(drive, id); }
        }

        public ItemRequest Request()
        {
            return new ItemRequest(drive, id);
        }

        /// <summary>
        /// The item called name in this folder, which need not exist yet.
        /// </summary>
        public ItemRequestBuilder ItemWithPath(string name)
        {
            return new ItemRequestBuilder(drive, drive.ChildId(id, name));
        }
    }

    public class ItemRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal ItemRequest(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public Task<Item> GetAsync()
        {
            return Task.FromResult(drive.ToItem(drive.ToPath(id)));
        }

        /// <summary>
        /// Deletes the file, or the folder with everything in it.
        /// </summary>
        public Task DeleteAsync()
        {
            string path = drive.ToPath(id);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                throw new FileNotFoundException($"The item '{id}' does not exist.", path);
            }
            return Task.CompletedTask;
        }
    }

    public class ItemChildrenCollectionRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal ItemChildrenCollectionRequestBuilder(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public ItemChildrenCollectionRequest Request()
        {
            return new ItemChildrenCollectionRequest(drive, id);
        }
    }

    public class ItemChildrenCollectionRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal ItemChildrenCollectionRequest(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        /// <summary>
        /// The files and folders directly in this folder, by name.
        /// </summary>
        public Task<IItemChildrenCollectionPage> GetAsync()
        {
            string path = drive.ToPath(id);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException($"The folder '{id}' does not exist.");
            }
            var page = new ItemChildrenCollectionPage();
            page.AddRange(Directory.EnumerateFileSystemEntries(path).OrderBy(p => p, StringComparer.Ordinal).Select(drive.ToItem));
            return Task.FromResult<IItemChildrenCollectionPage>(page);
        }

        /// <summary>
        /// Creates the folder item in this folder (an existing folder of that name is kept) and
        /// returns it.
        /// </summary>
        public Task<Item> AddAsync(Item item)
        {
            if (item.Folder == null)
            {
                throw new ArgumentException("Only folder items can be added.", nameof(item));
            }
            if (!Directory.Exists(drive.ToPath(id)))
            {
                throw new DirectoryNotFoundException($"The folder '{id}' does not exist.");
            }
            string path = drive.ToPath(drive.ChildId(id, item.Name));
            Directory.CreateDirectory(path);
            return Task.FromResult(drive.ToItem(path));
        }
    }

    public class ItemContentRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal ItemContentRequestBuilder(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public ItemContentRequest Request()
        {
            return new ItemContentRequest(drive, id);
        }
    }

    public class ItemContentRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal ItemContentRequest(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        /// <summary>
        /// The file's content, read into memory so that no file stays open.
        /// </summary>
        public async Task<Stream> GetAsync()
        {
            byte[] content = await File.ReadAllBytesAsync(drive.ToPath(id));
            return new MemoryStream(content);
        }

        /// <summary>
        /// Creates or overwrites the file with the stream's content from its current position,
        /// creating missing folders on the way, and returns the file's item.
        /// </summary>
        public async Task<T> PutAsync<T>(Stream content) where T : Item
        {
            string path = drive.ToPath(id);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await content.CopyToAsync(file);
            }
            return (T)drive.ToItem(path);
        }
    }
}
