/*
 * Contract for containers that scroll on and off screen, combining icon, thumbnail,
 * synchronization and drag support. It declares ScrollOnScreen alongside a ScrollOnScreenRequested
 * event, MovedOnScreen and MovedOffScreen tree events, and a flag with its own change event for
 * turning interaction on or off.
 */
using System;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    public interface IIFWScrolledContainerFamily : IIFWContainerFamily, IIFWContainerWithIcon, IIFWContainerWithThumbnail, IIFWSynchronizedContainer, IIFWDraggableContainer
    {
        #region Properties

        bool IsInteractionEnabled { get; set; }

        IFWAssetViewVM ThumbView { get; set; }

        double ResizeRatioForOpenedItem { get; set; }

        #endregion

        #region Events

        event EventHandler ScrollOnScreenRequested;

        event IFWPropertyChangedEventHandler<bool> IsInteractionEnabledChanged;

        event IFWTreeEventHandler MovedOnScreen;
        event IFWTreeEventHandler MovedOffScreen;

        #endregion

        #region Methods

        void OpenItem(double x, double y, double orientation);
        /// <summary>
        /// This overload adds a flag that says whether x and y are local positions; the other
        /// overload omits that flag.
        /// </summary>
        void OpenItem(double x, double y, double orientation, bool localPosition);

        void ScrollOnScreen();

        #endregion
    }
}
