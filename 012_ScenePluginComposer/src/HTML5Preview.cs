namespace Scene.Plugin.Composer
{
    /// <summary>
    /// Preview in the HTML5 player (services set up with IsInHTML5PlayMode); the player itself runs
    /// outside this window, so nothing is built here. Its CancelEvent ends the preview mode.
    /// </summary>
    public class HTML5Preview : Preview
    {
        public HTML5Preview(PreviewServiceProvider provider)
            : base(provider)
        {
        }
    }
}
