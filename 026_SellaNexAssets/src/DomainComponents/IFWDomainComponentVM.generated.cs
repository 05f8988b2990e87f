/*
 * Specialises the library item base for domain components. It reports its part type as Domain,
 * looks up its descriptive infos by its runtime type, and raises activity notifications tagged
 * with the Domain part type.
 */
using System.ComponentModel;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Infos;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.DomainComponents
{
    [IFWViewModelInterface(Description = "IFWDomainComponentVM",
    IsGenerated = true)]
    public class IFWDomainComponentVM : IFWAbstractLibraryItem, IIFWContract, IIFWViewModel
    {
        #region Infos
        /// <summary>
        /// Hidden from property browsers through System.ComponentModel's Browsable attribute.
        /// </summary>
        [Browsable(false)]
        public override IFWLibraryItemInfos Infos
        {
            get
            {
                // Uses GetType() rather than a fixed type, so each subclass gets the infos
                // registered for its own concrete type.
                return IFWDomainComponentInfos.GetInfosForType(GetType());
            }
        }
        #endregion

        public override IFWCompositePartTypes PartType
        {
            get { return IFWCompositePartTypes.Domain; }
        }
        /// <summary>
        /// Raises the event on this instance with the Domain part type, matching the value that
        /// PartType returns.
        /// </summary>
        public override void RaiseActivityNotified()
        {
            RaiseEvent(new IFWActivityNotifiedEventArgs(ActivityNotifiedTreeEvent,
                                                        this,
                                                        IFWCompositePartTypes.Domain));
        }
    }
}
