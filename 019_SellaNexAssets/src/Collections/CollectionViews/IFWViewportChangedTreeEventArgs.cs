using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Composites;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents the service arguments of viewport changed event.
    /// </summary>
    public class IFWViewportChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region Public static events
        /// <summary>
        /// Identify the viewport changed event.
        /// Raised when Viewport property changed
        /// </summary>
        public static IFWTreeEvent VIEWPORT_CHANGED = new IFWTreeEvent("ViewportChanged", IFWRoutingMode.Cascading);
        #endregion

        #region Public methods
        /// <summary>
        /// Typed as the interface, so any viewport type can be carried.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the old Viewport.", DisplayedName = "OldViewport", Category = " ", IsBrowsable = false)]
        [IFW_IF_ViewModel_Property]
        public virtual IIFWViewport OldViewport { get; protected set; }

        /// <summary>
        /// Holds the value passed to the constructor; it can be null if the viewport was cleared.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the new Viewport.", DisplayedName = "NewViewport", Category = " ", IsBrowsable = false)]
        [IFW_IF_ViewModel_Property]
        public virtual IIFWViewport NewViewport { get; protected set; }
        #endregion


        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="IFWViewportChangedTreeEventArgs"/>.
        /// </summary>
        /// <param name="refSource">The source of the event.</param>
        /// <param name="refOldViewport">The old viewport value.</param>
        /// <param name="refNewViewport">The new viewport value.</param>
        public IFWViewportChangedTreeEventArgs(IFWTreeViewModel refSource, IIFWViewport refOldViewport, IIFWViewport refNewViewport)
            : base(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, refSource)
        {
            // Both values are stored as given, with no null check.
            this.OldViewport = refOldViewport;
            this.NewViewport = refNewViewport;
        }
        #endregion
    }

}
