using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Defintion de l'asset richtext
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWRichTextContract", Version = 1.0)]
    [IFWContractDefinition(Name = "RichText")]
    [IFWComposer(DisplayedName = "RichText", IsBrowsable = true)]
    public interface IIFWRichTextContract : IIFWContract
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
        /// Gets or sets a value indicating whether [save as HTML].
        /// </summary>
        /// <value>
        /// <c>true</c> if [save as HTML]; otherwise, <c>false</c>.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer( IsBrowsable = false,Category = "Text", DisplayedName = "SaveAsHTML")]
        bool SaveAsHTML { get; set; }

        /// <summary>
        /// Occurs when [text changed].
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        event IFWTreeEventHandler TextChanged;

    }
}
