namespace SellaNex.Interfaces
{
    /// <summary>
    /// Represents a ScrollViewer that can be queried about the existence of animations in progress.
    /// </summary>
    public interface IIFWAnimatingScrollViewer
    {
        /// <summary>
        /// Gets a value indicating whether animations of the scrollViewer are in progress.
        /// </summary>
        bool IsAnimating 
        { 
            // A setter is also required, so that the owner can flag when animation starts and
            // ends.
            get; 
            set; 
        }
    }
}
