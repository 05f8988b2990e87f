/*
 * Carries a change of the map display mode through the tree event system. The constructor hands
 * the shared DISPLAY_MODE_CHANGED event and the source view model to the IFWTreeEventArgs base,
 * then records the mode before and after the change. Both modes carry the view-model interface
 * attribute and composer metadata, like the properties of the other map change args.
 */
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public class IFWMapDisplayModeChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region IFWTreeEvent

        /// <summary>
        /// Created once for the type and passed to the base constructor by every instance, so all
        /// display-mode change args share this one event object.
        /// </summary>
        public static IFWTreeEvent DISPLAY_MODE_CHANGED = new IFWDispatchableTreeEvent
            ("DisplayModeChanged", IFWRoutingMode.Unspecified, IFWDispatchingModes.ByRoutedEventArgs);

        #endregion

        #region Methods

        /// <summary>
        /// Both display modes are stored unchanged, with no check that they differ.
        /// </summary>
        public IFWMapDisplayModeChangedTreeEventArgs(IFWTreeViewModel refSource, IFWMapDisplayMode refOldDisplayMode, IFWMapDisplayMode refNewDisplayMode)
            : base(DISPLAY_MODE_CHANGED, refSource)
        {
            // The setters are protected, so after construction only this class or a subclass can
            // replace the stored modes; null modes are accepted as given.
            OldDisplayMode = refOldDisplayMode;
            NewDisplayMode = refNewDisplayMode;
        }

        #endregion

        #region Properties

        #region OldValue

        /// <summary>
        /// Gets the old value.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the old display mode.",
               DisplayedName = "OldDisplayMode",
               Category = " ",
                IsBrowsable = true)]
        public IFWMapDisplayMode OldDisplayMode { get; protected set; }

        #endregion

        #region NewValue

        /// <summary>
        /// Gets the new value.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the new display mode.",
               DisplayedName = "NewDisplayMode",
               Category = " ",
                IsBrowsable = true)]
        public IFWMapDisplayMode NewDisplayMode { get; protected set; }

        #endregion

        #endregion
    }
}
