namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Positions of the webcam view's properties in the property panel, in display order.
    /// </summary>
    public static class FWVlcWebcamView
    {
        public enum Properties { IS_MIRROR, DELAY }
    }
}
