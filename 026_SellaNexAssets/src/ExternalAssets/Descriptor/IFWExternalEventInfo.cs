using SellaNex.Dynamic;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.ExternalAssets.Descriptor
{
    /// <summary>
    /// An event that an interface asset descriptor declares for a resource; its arguments are
    /// added one by one from the descriptor.
    /// </summary>
    public class IFWExternalEventInfo : IFWDynamicEventInfo
    {
        public IFWExternalEventInfo(string strName, string strDescription)
            : base(null, strName, strDescription, typeof(IFWTreeEventHandler))
        {
        }
    }
}
