using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using System.ComponentModel;

namespace SellaNex.Assets.Medias.AssetViews.Events
{
    /// <summary>
    /// The class that represents the base event arguments for a IFW3DViewportTreeEvent.
    /// </summary>
    public class IFW3DViewportChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region Public members

        /// <summary>
        /// Single static event identity passed to the base constructor; every instance of these
        /// args reports this same event.
        /// </summary>
        public static IFWTreeEvent VIEWPORT_CHANGED = new IFWTreeEvent("ViewportChanged", IFWRoutingMode.Direct);
        #endregion

        #region IFW3DViewportTreeEventArgsContract implementation
        /// <inheritdoc/>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates the x-axis orientation", DisplayedName = "X", Category = " ", IsBrowsable = true)]
        public Double X { get; protected set; }
        /// <inheritdoc/>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates the y-axis orientation", DisplayedName = "Y", Category = " ", IsBrowsable = true)]
        public Double Y { get; protected set; }
        /// <inheritdoc/>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates the z-axis orientation", DisplayedName = "Z", Category = " ", IsBrowsable = true)]
        public Double Z { get; protected set; }
        /// <inheritdoc/>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates the zoom", DisplayedName = "Zoom", Category = " ", IsBrowsable = true)]
        public Double Zoom { get; protected set; }

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Initializes a new instance of the IFW3DViewportTreeEventArgs class with the specified value properties.
        /// </summary>
        /// <param name="refSource">Indicates the source of the event.</param>
        /// <param name="dXOrientation">Indicates the x-axis orientation</param>
        /// <param name="dYOrientation">Indicates the y-axis orientation</param>
        /// <param name="dZOrientation">Indicates the z-axis orientation</param>
        /// <param name="dZoom">Indicates the zoom</param>
        public IFW3DViewportChangedTreeEventArgs(IFWTreeViewModel refSource, Double dXOrientation, Double dYOrientation, Double dZOrientation, Double dZoom) : base(VIEWPORT_CHANGED, refSource)
        {
            // Values are stored as given, with no range check or normalisation. Setters are
            // protected, so the values are fixed after construction except in subclasses.
            this.X = dXOrientation;
            this.Y = dYOrientation;
            this.Z = dZOrientation;
            this.Zoom = dZoom;
        }

        #endregion
    }
}
