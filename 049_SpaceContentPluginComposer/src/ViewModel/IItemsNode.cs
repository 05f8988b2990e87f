using System.Collections.ObjectModel;
using SpaceContent.Plugin.Composer.ViewModel;
using SellaNex.SystemCore;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Represents a node that holds a collection of <see cref="IContainableNode"/>
    /// </summary>
    public interface IItemsNode
    {
        /// <summary>
        /// Collection of children nodes.
        /// </summary>
        IFWObservableCollection<IContainableNode> Items { get; set; }
    }
}
