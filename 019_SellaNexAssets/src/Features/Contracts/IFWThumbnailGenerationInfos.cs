using System;
using System.Windows;

namespace SellaNex.Assets.Features.Contracts
{
    /// <summary>
    /// Holds all information that contribute to create a file of type .Ifw from a thumbnail image
    /// </summary>
    public class IFWThumbnailGenerationInfos : EventArgs
    {
        /// <summary>
        /// Source of the thumbnail. May be a file, a stream, or an actual Image. <see cref="Uri"/> is the most appropriate encapsulation to represent a source path 
        /// </summary>
        public Uri ThumbnailSource { get; set; }

        /// <summary>
        /// Destination path of generation. 
        /// </summary>
        public Uri Target { get; set; }

        /// <summary>
        /// No unit or positive value is enforced here; the consumer decides how a zero or negative
        /// width is treated.
        /// </summary>
        public double ThumbnailWidth { get; set; }

        public double ThumbnailHeight { get; set; }
        
    }
}
