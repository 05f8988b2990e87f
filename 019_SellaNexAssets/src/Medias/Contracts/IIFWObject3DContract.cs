using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// A 3D model read from a file; rotations, zoom and interaction belong to the view.
    /// </summary>
    [IFWContractDefinition(Name = "3DModel")]
    [IFWComposer(DisplayedName = "3D Model", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for 3D models", Version = 1.0)]
    public interface IIFWObject3DContract : IIFWMediaContract, IIFWIconable
    {
    }
}
