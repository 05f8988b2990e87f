namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// Manage error display
    /// </summary>
    public interface IIFWErrorIndicator
    {
        /// <summary>
        /// Text shown by the error display.
        /// </summary>
        string ErrorMessage { get; set; }
    }
}
