namespace SellaNex.Common
{
    /// <summary>
    /// Represents behaviors that are available once the video is ended.
    /// </summary>
    public enum IFWVideoBehaviorWhenEnded
    {
        /// <summary>
        /// The video will restart to the startup image (when it was stopped).
        /// </summary>
        ShowStartupImage,

        /// <summary>
        /// The video will remain on the last image.
        /// </summary>
        ShowLastImage
    }
}
