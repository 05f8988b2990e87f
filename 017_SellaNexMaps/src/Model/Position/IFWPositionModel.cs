using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Model.Position
{
    /// <summary>
    /// Root position
    /// </summary>
    public  abstract class IFWPositionModel : IFWModel
    {
    }
}
