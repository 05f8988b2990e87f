namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Represents the areas able to receive a drop.
    /// </summary>
    public enum DropTargetType
    {
        /// <summary>
        /// Values are explicit and fixed, so code that stores or compares them as integers keeps
        /// working; add new areas with new numbers.
        /// </summary>
        Scene = 0,
        SpaceContent = 1,
        ContentLibrary = 2,
        Spaces = 3,
        InterfaceAssetInstances = 4,
        PropertyPanel = 5
    }
}
