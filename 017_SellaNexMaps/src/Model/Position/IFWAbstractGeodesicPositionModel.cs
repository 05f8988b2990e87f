using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Maps.Model.Position
{
    /// <summary>
    /// Base of the Geodesic positions
    /// </summary>
    public abstract class IFWAbstractGeodesicPositionModel : IFWPositionModel
    {
    }
}
