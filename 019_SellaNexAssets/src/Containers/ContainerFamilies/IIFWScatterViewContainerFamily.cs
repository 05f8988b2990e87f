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

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of scatter view containers that can be moved, resized and rotated.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Scatter view container family")]
    public interface IIFWScatterViewContainerFamily : IIFWContainerFamily
    {
        #region Properties

        /// <summary>
        /// Horizontal position of the container.
        /// </summary>
        [IFWComposer(DisplayedName = "X", IsBrowsable = true)]
        double X { get; set; }
        /// <summary>
        /// Vertical position of the container.
        /// </summary>
        [IFWComposer(DisplayedName = "Y", IsBrowsable = true)]
        double Y { get; set; }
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

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        [IFWComposer(DisplayedName = "Orientation", IsBrowsable = true)]
        double Orientation { get; set; }
        
        /// <summary>
        /// Gets or sets the IIFWScatterViewContainerFamily z index.
        /// </summary>
        int ZIndex { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the container's horizontal position changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> XChanged;
        /// <summary>
        /// Raised when the container's vertical position changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> YChanged;
        /// <summary>
        /// Raised when the orientation changes; Width, Height and ZIndex declare no change events
        /// here.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> OrientationChanged;

        #endregion
    }
}
