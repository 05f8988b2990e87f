using SellaNex.SystemCore;

namespace SellaNex.Common
{
    /// <summary>
    /// An observable list of colors.
    /// </summary>
    public class IFWColorCollection : IFWObservableCollection<IFWColor>
    {
    }
}
