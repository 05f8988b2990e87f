/*
 * Contract for items that have a title. It is exposed through the view model interface and
 * provides a title property, a method that returns a title, and a change event.
 */
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.Contracts
{
    [IFWContractDefinition(Name = "Named contract")]
    [IFWComposer(DisplayedName = "Named contract", Description = "Contract for all items with a name / title")]
    public interface IIFWNamedContract : IIFWContract
    {
        #region Public properties

        /// <summary>
        /// The title is part of the view model interface but is hidden from the composer.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Title", Category = "Title", IsBrowsable = false)]
        string Title { get; set; }

        #endregion

        #region Public methods

        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without the extension")]
        string GetTitle();

        #endregion

        #region Events

        /// <summary>
        /// TitleChanged bubbles up the view model tree, so ancestors of an item can react when a
        /// descendant's title changes.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = MVVM.ViewModel.TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent]
        event IFWPropertyChangedEventHandler<string> TitleChanged;

        #endregion
    }
}
