namespace SpaceContent.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Represents a node that can be held in the <see cref="IItemsNode.Items"/> of a layer or collection node.
    /// </summary>
    public interface IContainableNode
    {
    }
}
