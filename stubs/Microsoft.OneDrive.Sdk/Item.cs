// Stand-in for the OneDrive SDK's item types: Item, Folder and the page of an item's children.
using System;
using System.Collections.Generic;

namespace Microsoft.OneDrive.Sdk
{
    /// <summary>
    /// A file or folder of the drive. Folder is non-null for folders; Size of a folder is the
    /// total size of the files under it.
    /// </summary>
    public class Item
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Folder Folder { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public long? Size { get; set; }
    }

    /// <summary>
    /// Marks an item as a folder.
    /// </summary>
    public class Folder
    {
    }

    /// <summary>
    /// The children of a folder. The stand-in returns all of them in one page.
    /// </summary>
    public interface IItemChildrenCollectionPage : IList<Item>
    {
    }

    public class ItemChildrenCollectionPage : List<Item>, IItemChildrenCollectionPage
    {
    }
}
