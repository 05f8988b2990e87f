/*
 * Declares the Deep Zoom image contract that the view model and the composer expose. It adds one
 * export helper to the media, named and iconable contracts it joins.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.DeepZoom.Contracts
{
    /// <summary>
    /// A Deep Zoom image (.dzi / .xml collection), titled after its file.
    /// </summary>
    [IFWContractDefinition(Name = "DeepZoomImage")]
    [IFWComposer(DisplayedName = "Deep Zoom image", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for Deep Zoom images", Version = 1.0)]
    public interface IIFWDeepZoomContract : IIFWMediaContract, IIFWNamedContract, IIFWIconable
    {
        /// <summary>
        /// Supplies the file name proposed by default when the image is exported.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name for the file to be export")]
        string GetDefaultFileName();
    }
}
