namespace SellaNex.Picture.Editor
{
    /// <summary>
    /// Notifications a panel pushes for the picture edition: each one adds to the panel's
    /// pending notification count.
    /// </summary>
    public static class ApplicationNotificationIcon
    {
        public const int PICTURE_EDITION = 1;
    }
}
