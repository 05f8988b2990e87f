namespace SellaNex.Presentation.Common.Helpers
{
    /// The Platform Enumeration to pricise the Platform targeted by the Experience, if it's not set, defautl value "all" is used
    public enum Platform
    {
        /// <summary>
        /// All Target Platforms
        /// </summary>
        all,
        /// <summary>
        /// Windows Platform
        /// </summary>
        windows,
        /// <summary>
        /// IOs Platform
        /// </summary>
        ios,
        /// <summary>
        /// Android Platform
        /// </summary>
        android,
        /// <summary>
        /// SSSP Platform
        /// </summary>
        sssp,
        /// <summary>
        /// Tablet played by the Windows player (the scene panel's player choice); no presentation
        /// sets it, so it is never written to a file
        /// </summary>
        TABLET,
    };
}
