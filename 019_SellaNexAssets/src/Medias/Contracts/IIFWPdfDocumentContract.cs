/*
 * Declares the PDF document contract, which adds two page-editing methods to the document, named
 * and iconable contracts. Both methods have IsBrowsable = false, so the composer's browser does
 * not list them, yet the view model still exposes them. IIFWXpsDocumentContract derives from this
 * interface, so XPS documents carry the same methods.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// A PDF document whose pages are extracted as images; a page's content can be replaced and
    /// the replacements undone.
    /// </summary>
    [IFWContractDefinition(Name = "PDF Document")]
    [IFWComposer(DisplayedName = "Document", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for PDF documents", Version = 1.0)]
    public interface IIFWPdfDocumentContract : IIFWDocumentContract, IIFWNamedContract, IIFWIconable
    {
        /// <summary>
        /// nPageIndex picks the page, and strContent is the location of the image that replaces it,
        /// as the composer description states.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Change page content.")]
        [IFWComposer(Category = "Document", SubCategory = "Content", Family = " ", DisplayedName = "Change page content",
            Description = "Replace current document's page with new image page located at a specified URI.", IsBrowsable = false)]
        void ChangePageContent([IFWViewModelInterfaceMethodArgument(Description = "Page index")][IFWComposer(DisplayedName = "Page index")] int nPageIndex,
                               [IFWViewModelInterfaceMethodArgument(Description = "Page content")][IFWComposer(DisplayedName = "Page content")] string strContent);

        /// <summary>
        /// Undoes the replacements made through ChangePageContent, bringing the pages back to their
        /// extracted content.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Reset the potentially changed pages.")]
        [IFWComposer(Category = "Document", SubCategory = "Content", Family = " ", DisplayedName = "Reset page changes",
            Description = "Reset the various consequences of the ChangePage calls.", IsBrowsable = false)]
        void ResetPageChanges();
    }
}
