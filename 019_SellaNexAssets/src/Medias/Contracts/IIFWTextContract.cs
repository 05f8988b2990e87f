using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Defintion de l'asset text
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWTextContract", Version = 1.0)]
    [IFWContractDefinition(Name = "Text")]
    [IFWComposer(DisplayedName = "Text", IsBrowsable = true)]
    public interface IIFWTextContract : IIFWContract
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(IsBrowsable = false, Category = "Text", DisplayedName = "Text")]
        string Text { get; set; }

        /// <summary>
        /// Occurs when [text changed].
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        event IFWTreeEventHandler TextChanged;
    }
}
