using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Maps.Model.Position
{
    /// <summary>
    /// Base of the Cartesian positions
    /// </summary>
    public abstract class IFWAbstractCartesianPositionModel : IFWPositionModel
    {
    }
}
