using SellaNex.MVVM.Contracts;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// The position of a pushpin; each pushpin holds one reference on its position.
    /// </summary>
    public interface IIFWPositionVM : IIFWViewModel
    {
    }
}
