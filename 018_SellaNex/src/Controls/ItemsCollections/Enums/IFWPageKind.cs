namespace SellaNex.Controls.ItemsCollections.Enums
{
    /// <summary>
    /// Side of the page regarding a flipping book
    /// </summary>
    public enum IFWPageKind
    {
        /// <summary>
        /// None marks a page that is not on either side of the book.
        /// </summary>
        Left,
        Right,
        None
    }
}
