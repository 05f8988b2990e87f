using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Web.Contracts
{
	/// <summary>
	/// Définition du contrat d'un document flash
	/// </summary>
	[IFWViewModelInterface(Description = "IIFWFlashDocument", Version = 1.0)]
	[IFWContractDefinition(Name = "FlashAnimation")]
    [IFWComposer(DisplayedName = "Flash animation", IsBrowsable = true)]
	public interface IIFWFlashDocumentContract : IIFWDataContract, IIFWNamedContract
	{
        /// <summary>
        /// Occurs when the height of the flash changed.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "FlashHeightChanged")]
        event IFWPropertyChangedEventHandler<double> FlashHeightChanged;

        /// <summary>
        /// Occurs when the width of the flash changed.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "FlashWidthChanged")]
        event IFWPropertyChangedEventHandler<double> FlashWidthChanged;

        /// <summary>
        /// Gets the height of the flash.
        /// </summary>
        /// <value>
        /// The height of the flash.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double FlashHeight { get; }

        /// <summary>
        /// Gets the width of the flash.
        /// </summary>
        /// <value>
        /// The width of the flash.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double FlashWidth { get; }
	}
}
