using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.Contracts
{
    /// <summary>
    /// An invisible shape that only takes touches.
    /// </summary>
    [IFWContractDefinition(Name = "Ghost")]
    [IFWComposer(DisplayedName = "Ghost", IsBrowsable = false)]
    [IFWViewModelInterface(Description = "Contract for ghosts", Version = 1.0)]
    public interface IIFWGhostContract : IIFWContract
    {
    }
}
