using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// An XPS document, read page by page like a PDF document.
    /// </summary>
    [IFWContractDefinition(Name = "Xps Document")]
    [IFWComposer(DisplayedName = "Xps document", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for XPS documents", Version = 1.0)]
    public interface IIFWXpsDocumentContract : IIFWPdfDocumentContract
    {
    }
}
