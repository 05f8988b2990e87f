/*
 * Tree event arguments that add a visual tag's integer ID to the base routed-event data. They
 * carry the event identity and the source view model.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Tags.AssetViews.Events
{
    /// <summary>
    /// Fournit des donnees pour l'evenement IFWVisualTagTreeEvent.
    /// </summary>
    public class IFWVisualTagTreeEventArgs : IFWTreeEventArgs
    {
        #region Properties

        /// <summary>
        /// It can be read through the view-model interface, but only this class or a subclass can
        /// set it, so it keeps the ID given at construction.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the tag ID", DisplayedName = "TagID", Category = " ", IsBrowsable = true)]
        public int TagID { get; protected set; }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// @ctor
        /// </summary>
        public IFWVisualTagTreeEventArgs(IFWTreeEvent refTreeEvent, IFWTreeViewModel refSource, int nTagID)
            : base(refTreeEvent, refSource)
        {
            TagID = nTagID;
        }

        #endregion
    }
}
