using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.Contracts
{
    /// <summary>
    /// A rectangle shape; its fill and outline belong to the view.
    /// </summary>
    [IFWContractDefinition(Name = "Rectangle")]
    [IFWComposer(DisplayedName = "Rectangle", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for rectangles", Version = 1.0)]
    public interface IIFWRectangleContract : IIFWContract
    {
    }
}
