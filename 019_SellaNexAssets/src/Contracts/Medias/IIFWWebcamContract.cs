using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Contracts.Medias
{
    /// <summary>
    /// A webcam; the view shows what the camera films.
    /// </summary>
    [IFWContractDefinition(Name = "Webcam")]
    [IFWComposer(DisplayedName = "Webcam", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for webcams", Version = 1.0)]
    public interface IIFWWebcamContract : IIFWContract
    {
    }
}
