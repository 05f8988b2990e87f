// Stands in for DropNet.Models of the DropNet library: what the Dropbox API answers about an entry,
// a media link and the account's quota.
namespace DropNet.Models
{
    public class MetaData
    {
        public bool Is_Dir { get; set; }
        public bool Is_Deleted { get; set; }
        public long Bytes { get; set; }
    }

    public class ShareResponse
    {
        public string Url { get; set; }
    }

    public class QuotaInfo
    {
        public long quota { get; set; }
        public long normal { get; set; }
        public long shared { get; set; }
    }

    public class AccountInfo
    {
        public QuotaInfo quota_info { get; set; }
    }
}
