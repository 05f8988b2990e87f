using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using System.Windows.Controls;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// A container variation which allows the user to make resize and rotate operations on container thanks to a handle display on container's middle boundaries.
    /// </summary>
    [IFWComposer(IsBrowsable = false)]
    [IFWContainerVariationDefinition(Name = "Frame")]
    public interface IIFWFrameContainerVariation : IIFWContainerVariation
    {
        #region Properties

        /// <summary>
        /// Widths of the frame on each side of the container.
        /// </summary>
        double TopThickness { get; set; }
        double LeftThickness { get; set; }
        double BottomThickness { get; set; }
        double RightThickness { get; set; }

        /// <summary>
        /// Whether the resize and rotate handles are shown.
        /// </summary>
        bool ShowHandles { get; set; }

        #endregion
    }
}
