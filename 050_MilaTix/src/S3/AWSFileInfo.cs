/*
 * Holds one object's key, byte size and last change time from a listing.
 */
using System;

namespace MilaTix.S3
{
    public class AWSFileInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }
    }
}
