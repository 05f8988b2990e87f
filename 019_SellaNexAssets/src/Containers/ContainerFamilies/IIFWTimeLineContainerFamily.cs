/*
 * Contract for timeline containers, adding a width and height that the composer shows with their
 * descriptions.
 */
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Only size is declared here, and it has no change events, so size updates cannot be observed
    /// through this interface alone; the family attribute registers the contract under the timeline
    /// name.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Timeline container family")]
    public interface IIFWTimeLineContainerFamily : IIFWContainerFamily
    {
        #region Properties

        /// <summary>
        /// Gets or sets the container's width.
        /// </summary>
        [IFWComposer(DisplayedName = "Width", Description = "Current width of the container")]
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the container's height.
        /// </summary>
        [IFWComposer(DisplayedName = "Height", Description = "Current height of the container")]
        double Height { get; set; }

        #endregion
    }
}
