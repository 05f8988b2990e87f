/*
 * Event data pairing a numeric storage id with a configuration string.
 */
using System;

namespace TeldaRio.Interface
{
    public class StorageEventArgs : EventArgs
    {
        public long StorageId { get; set; }
        public string StorageConfiguration { get; set; }
    }
}
