/*
 * Declares the string tokens for the JalvaRix product descriptor, a progress record of byte counts
 * and times, and constants for temporary folders and descriptor files.
 */
using System;
using Ionic.Zip;
using LandeRa.Log;

namespace LandeRa.JalvaRix
{
    /// <summary>
    /// The value of each token is spelled exactly as its identifier.
    /// </summary>
    public static class JalvaRixProductDescriptorTokens
    {
        public const string JalvaRixProduct = "JalvaRixProduct";
        public const string Id = "Id";
        public const string ApiNumber = "ApiNumber";        
        public const string Name = "Name";        
        public const string LastModificationDate = "LastModificationDate";        
        public const string Description = "Description";        
        public const string Tags = "Tags";        
        public const string Author = "Author";        
        public const string Published = "Published";        
        public const string Medias = "Medias";        
        public const string Media = "Media";        
        public const string Uri = "Uri";        
        public const string Items = "Items";        
        public const string Icon = "Icon";        
        public const string DesignAccelerator = "DesignAccelerator";        
        public const string Resources = "Resources";
        public const string Resource = "Resource";
        public const string Length = "Length";               
    }
}

namespace LandeRa
{
    /// <summary>
    /// Holds the expected and received byte totals, with a start time and the time of the latest
    /// update.
    /// </summary>
    public class __ProgressEventArgs : System.EventArgs
    {
        public long TotalBytesToDownload { get; set; }
        public long TotalBytesDownloaded { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime TimeStampDate { get; set; }
    }

    public static class Constants
    {
        public const string PROTOCOL_VERSION = "2";        
        /// <summary>
        /// Put before an experience's short id to name the temporary download folder beside the
        /// final one.
        /// </summary>
        public const string TEMP_PREFIX = "$__$";
        /// <summary>
        /// The downloader matches this suffix to find a stored descriptor and to report a failed
        /// descriptor download separately from other files.
        /// </summary>
        public const string EXPERIENCE_EXTENTION = ".ifx";
        internal const string KEY = @"<KEY_PLACEHOLDER>";
    }
}
