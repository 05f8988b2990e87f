namespace SellaNex.Helpers.MediaInfos
{
    using System;
    using System.Windows;

    public class IFWVideoInfos
    {
        /// <summary>
        /// Get or set the size corresponding to pixels
        /// </summary>
        public Size RealSize { get; set; }

        /// <summary>
        /// In case of the video is not using square pixels, 
        /// this give the smallest resolution on which to display the video with same aspect ratio
        /// </summary>
        public Size DisplaySize
        {
            get
            {
                // Ratio stays 0 when either part of the SAR is zero or negative, so such a SAR
                // falls back to RealSize.
                if (SAR != null && SAR.Ratio > 0)
                {
                    // Scales each axis by one side of the SAR, for example 720x576 with SAR 16:15
                    // gives 11520x8640, then scales that back to fit RealSize.
                    Size sarScaledSize = new Size(RealSize.Width * SAR.Numerator, RealSize.Height * SAR.Denumerator);
                    Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(sarScaledSize, RealSize);
                    return new Size(Math.Round(sarScaledSize.Width * uniformRatio.Width), Math.Round(sarScaledSize.Height * uniformRatio.Height));
                }
                return RealSize;
            }
        }

        /// <summary>
        /// Square pixel width and height of a pixel if not square
        /// </summary>
        public IFWAspectRatio SAR { get; set; }

        /// <summary>
        /// Width and Height aspect ratio for non square pixel,
        /// you have to combine this ratio with by the ratio of the SAR to know how 
        /// you have to stretch the video
        /// </summary>
        public IFWAspectRatio DAR { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
