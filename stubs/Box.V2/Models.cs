// Stands in for Box.V2.Models of the Box.V2 SDK: the items, requests and user figures the
// managers take and give.
using System.Collections.Generic;

namespace Box.V2.Models
{
    public class BoxItem
    {
        public const string FieldId = "id";
        public const string FieldType = "type";
        public const string FieldName = "name";

        public string Id { get; set; }
        public string Name { get; set; }
        public long? Size { get; set; }
        public BoxSharedLink SharedLink { get; set; }
    }

    public class BoxFile : BoxItem
    {
    }

    public class BoxFolder : BoxItem
    {
    }

    public class BoxCollection<T> where T : class
    {
        public List<T> Entries { get; set; }
    }

    public class BoxRequestEntity
    {
        public string Id { get; set; }
    }

    public class BoxItemRequest
    {
        public string Name { get; set; }
        public BoxRequestEntity Parent { get; set; }
    }

    public class BoxFileRequest : BoxItemRequest
    {
    }

    public class BoxFolderRequest : BoxItemRequest
    {
    }

    /// <summary>
    /// This stub defines only open; the SDK's enumeration also has company and collaborators.
    /// </summary>
    public enum BoxSharedLinkAccessType
    {
        open
    }

    public class BoxSharedLinkRequest
    {
        public BoxSharedLinkAccessType Access { get; set; }
    }

    public class BoxSharedLink
    {
        public string DownloadUrl { get; set; }
    }

    public class BoxUser
    {
        public long? SpaceAmount { get; set; }
        public long? SpaceUsed { get; set; }
    }
}
