/*
 * Defines the default container view model and the event arguments sent when an item is dropped.
 * The view model's attribute registers it by name under a family and variation. The event
 * arguments carry the drop placement through the tree event system. Their only constructor always
 * tags them with IFWContainerVM.ItemDroppedTreeEvent.
 */
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.Assets.Containers.Variations;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.Windows;
using System.Xml.Linq;

namespace SellaNex.Assets.Containers.Containers
{
    #region IFW container viewmodel

    #region Concrete container viewmodel

    /// <summary>
    /// The class implements the same family and variation interfaces that the attribute names, so
    /// the two stay in agreement.
    /// </summary>
    [IFWContainerDefinition(Name = "Default container interface", Family = typeof(IIFWDefaultContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    public class IFWDefaultContainerVM : IFWContainerVM, IIFWDefaultContainerFamily, IIFWDefaultContainerVariation
    {
        #region Constructors / Destructors

        /// <summary>
        /// Adds no setup of its own beyond the base constructor.
        /// </summary>
        public IFWDefaultContainerVM()
        {
        }

        #endregion
    }

    #endregion

    #endregion
}

namespace SellaNex.Assets.Containers
{
    #region Event args

    public class IFWItemDroppedEventArgs : IFWTreeEventArgs
    {
        #region Constructors / Destructors

        /// <summary>
        /// The event id is fixed here, so callers supply only the source view model and the drop
        /// geometry.
        /// </summary>
        public IFWItemDroppedEventArgs(IFWTreeViewModel refSource, double dX, double dY, double dOrientation, double dWidth, double dHeight, bool bLocalPosition)
            : base(IFWContainerVM.ItemDroppedTreeEvent, refSource)
        {
            X = dX;
            Y = dY;
            Orientation = dOrientation;
            Width = dWidth;
            Height = dHeight;
            // All values are stored exactly as passed, and nothing converts X and Y between
            // coordinate spaces.
            LocalPosition = bLocalPosition;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The new item x position, on the canvas
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double X { get; set; }

        /// <summary>
        /// The new item y position, on the canvas
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double Y { get; set; }

        [IFWViewModelInterfaceProperty]
        public double Orientation { get; set; }

        [IFWViewModelInterfaceProperty]
        public double Width { get; set; }

        [IFWViewModelInterfaceProperty]
        public double Height { get; set; }

        [IFWViewModelInterfaceProperty]
        public Boolean LocalPosition { get; set; }

        #endregion
    }

    #endregion
}
