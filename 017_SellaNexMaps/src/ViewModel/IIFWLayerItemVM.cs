using SellaNex.MVVM.Contracts;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// An item shown in a layer (a pushpin); layers hold one reference on each of their items.
    /// </summary>
    public interface IIFWLayerItemVM : IIFWViewModel
    {
    }
}
