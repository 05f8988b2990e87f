using System;
using System.Windows.Media;
using System.Windows;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Holds all information that contribute to create a file of type .Ifw from a thumbnail image
    /// </summary>
    public class IFWBitmapGenerationInfos
    {
        /// <summary>
        /// Source of the thumbnail. May be a file, a stream, or an actual Image.
        /// <see cref="IFWBitmapGenerationInfos.ImageSourcePath"/> and <see cref="IFWBitmapGenerationInfos.ImageSource"/> are both used
        /// in a different context:
        /// <list type="bullet">
        /// <item><description><see cref="IFWBitmapGenerationInfos.ImageSourcePath"/> is used if we need to create the bitmap from a file and embede it into container's content.</description></item>
        /// <item><description><see cref="IFWBitmapGenerationInfos.ImageSource"/> is used if you already create a bitmap and you want to create
        /// an ifw file from this bitmap.</description></item>
        /// </list>
        /// </summary>
        public ImageSource ImageSource { get; set; }

        /// <summary>
        /// Source path of image. This source can be a stream of an application. 
        /// </summary>
        public String ImageSourcePath { get; set; }

        /// <summary>
        /// Desired size of your bitmap which is going to create it
        /// </summary>
        public Size DesiredSize { get; set; }

        /// <summary>
        /// Path of bitmap creation
        /// </summary>
        public String BitmapCreationPath { get; set; }

        /// <summary>
        /// Indicate the image is a video thumbnail, and we need to create the thumbnail from the given position in video
        /// </summary>
        public TimeSpan DesiredPosition { get; set; }
    }
}
