namespace SellaNex.Common
{
    /// <summary>
    /// Specifies editing modes that can be used in an <see cref="SellaNex.UserInputs.InkCanvas"/>.
    /// </summary>
    public enum IFWInkEditingMode
    {
        /// <summary>
        /// Erase-by-point editing.
        /// </summary>
        EraseByPoint,

        /// <summary>
        /// erase-by-stroke editing.
        /// </summary>
        EraseByStroke,

        /// <summary>
        /// Inking mode.
        /// </summary>
        Ink,

        /// <summary>
        /// No editing action can occur on the data.
        /// </summary>
        None
    }
}
