namespace SellaNex.SystemCore
{
    /// <summary>
    /// Delegate that must be implemented to create a new item.
    /// </summary>
    /// <typeparam name="T">The type of the input parameter in the creator</typeparam>
    /// <typeparam name="U">The type of the item to create.</typeparam>
    /// <param name="refSource">The input parameter in the creator</param>
    /// <returns>The new item</returns>
    public delegate U ItemCreatorDelegate<T, U>(T refSource);

    /// <summary>
    /// Delegate that must be implemented to do any assertion about an item.
    /// </summary>
    /// <typeparam name="T">The type of the item to evaluate.</typeparam>
    /// <param name="refSource">The item source</param>
    /// <returns>True if the item match the instruction, False otherwise.</returns>
    public delegate bool ItemEvaluationDelegate<T>(T refSource);

    /// <summary>
    /// Delegate that must be implemented to create callback when finalizing item remove.
    /// </summary>
    /// <typeparam name="U">The type of the source item</typeparam>
    /// <param name="refSource">The item source</param>
    public delegate void FinalizeRemoveItemDelegate<U>(U refSource);
}
