using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.Contracts
{
    /// <summary>
    /// An ellipse shape; its fill and outline belong to the view.
    /// </summary>
    [IFWContractDefinition(Name = "Ellipse")]
    [IFWComposer(DisplayedName = "Ellipse", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for ellipses", Version = 1.0)]
    public interface IIFWEllipseContract : IIFWContract
    {
    }
}
