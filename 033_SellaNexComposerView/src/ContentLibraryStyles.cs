/*
 * Holds, as string constants, the resource keys of the file-type icons and default thumbnails
 * shown in the content library, so code picks them by constant rather than by literal.
 */
namespace SellaNex.Composer.View
{
    /// <summary>
    /// Contains names of icons and thumbnails used for files in content library.
    /// </summary>
    public static class ContentLibraryStyles
    {
        // ICONS of files types
        public const string DEFAULT_ICON = "DocumentFileIcon";
        public const string IMAGE_ICON = "ImageFileIcon";
        public const string FOLDER_ICON = "FolderFileIcon";
        public const string FLASH_ICON = "FlashFileIcon";
        /// <summary>
        /// DOCUMENT_ICON holds the same key as DEFAULT_ICON, so documents and unrecognized files
        /// show the same icon.
        /// </summary>
        public const string DOCUMENT_ICON = "DocumentFileIcon";
        public const string OBJECT3D_ICON = "Object3DFileIcon";
        public const string DEEPZOOM_ICON = "DeepZoomFileIcon";

        // Default thumbnails
        public const string DEFAULT_THUMBNAIL = "DefaultThumbnail";
        public const string VIDEO_THUMBNAIL = "VideoThumbnail";
        public const string FLASH_THUMBNAIL = "FlashThumbnail";
        public const string DOCUMENT_THUMBNAIL = "DocumentThumbnail";
        public const string OBJECT3D_THUMBNAIL = "Object3DThumbnail";
        public const string DEEPZOOM_THUMBNAIL = "DeepZoomThumbnail";
    }
}
