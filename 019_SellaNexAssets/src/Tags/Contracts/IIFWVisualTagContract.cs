using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Tags.Contracts
{
    /// <summary>
    /// A visual tag that a webcam recognizes.
    /// </summary>
    [IFWContractDefinition(Name = "VisualTag")]
    [IFWComposer(DisplayedName = "VisualTag", IsBrowsable = false)]
    [IFWViewModelInterface(Description = "Contract for visual tags", Version = 1.0)]
    public interface IIFWVisualTagContract : IIFWContract
    {
    }
}
