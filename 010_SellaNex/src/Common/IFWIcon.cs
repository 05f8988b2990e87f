using System;

namespace SellaNex.Common
{
    /// <summary>
    /// An icon given as a small and a large image.
    /// </summary>
    public class IFWIcon
    {
        /// <summary>
        /// Gets or sets the small image of the icon.
        /// </summary>
        public Uri Small { get; set; }

        /// <summary>
        /// Gets or sets the large image of the icon.
        /// </summary>
        public Uri Large { get; set; }
    }
}
