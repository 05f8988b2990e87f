/*
 * Declares the vectorial image contract, which the composer keeps out of its browser and which
 * adds bitmap generation to the media, named and iconable contracts.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// A vectorial image, drawn as a bitmap of the size asked for.
    /// </summary>
    [IFWContractDefinition(Name = "VectorialImage")]
    [IFWComposer(DisplayedName = "VectorialImage", IsBrowsable = false)]
    [IFWViewModelInterface(Description = "Contract for vectorial images", Version = 1.0)]
    public interface IIFWVectorialImageContract : IIFWMediaContract, IIFWNamedContract, IIFWIconable
    {
        /// <summary>
        /// Returns nothing: refBitmapGenerationInfos describes the bitmap wanted, and
        /// refBitmapCreatedHandler is how the result is handed back.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Create a bitmap of the source of this image")]
        void CreateBitmap(IFWBitmapGenerationInfos refBitmapGenerationInfos, IFWBitmapCreatedHandler refBitmapCreatedHandler);
    }
}
