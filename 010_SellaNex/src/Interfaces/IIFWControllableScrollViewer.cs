namespace SellaNex.Interfaces
{
    /// <summary>
    /// Represents a ScrollViewer that can produce visual scroll operations.
    /// </summary>
    public interface IIFWControllableScrollViewer
    {
        /// <summary>
        /// Gets a value indicating the horizontal offset of the scrolled content.
        /// </summary>
        double HorizontalScrollOffset 
        { 
            // A setter is required so that callers can drive the scroll position.
            get; 
            set; 
        }
        
        /// <summary>
        /// Gets a value indicating the  vertical offset of the scrolled content.
        /// </summary>
        double VerticalScrollOffset 
        { 
            // A setter is required so that callers can drive the scroll position.
            get; 
            set; 
        }
    }
}
