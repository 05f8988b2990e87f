namespace SellaNex.WebBrowser
{
    /// <summary>
    /// LinkClicked event arguments
    /// </summary>
    public class LinkClickedEventArgs
    {
        /// <summary>
        /// Url of link clicked
        /// </summary>
        public string TargetUrl { get; set; }

        /// <summary>
        /// Indicate if the link was clicked in a new window (with target="_blank")
        /// </summary>
        public bool IsTargetBlank { get; set; }
    }
}
