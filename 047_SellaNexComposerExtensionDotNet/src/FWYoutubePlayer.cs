namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Positions of the YouTube view's sub-category and properties in the property panel, in
    /// display order.
    /// </summary>
    public static class FWYoutubePlayer
    {
        public static class Properties
        {
            public enum Category { Youtube }

            public enum Youtube { AUTO_PLAY, AUTO_PLAY_ON_REWIND, LOOP, PAUSE_WHEN_HIDDEN, VOLUME, SPEED }
        }
    }
}
