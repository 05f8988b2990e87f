namespace SellaNex.Interfaces
{
    /// <summary>
    /// Represents items collection object.
    /// </summary>
    public interface IIFWItemsCollection
    {
        /// <summary>
        /// Gets the start index.
        /// </summary>
        long StartIndex { get; }

        /// <summary>
        /// Gets the length of elements.
        /// </summary>
        long Count { get; }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <param name="nIndex">Index of the item to get.</param>
        /// <returns>Item at the specified index.</returns>
        object GetItemAt(long nIndex);
    }
}
