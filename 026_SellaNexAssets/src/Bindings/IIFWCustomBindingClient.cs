/*
 * Lets an object receive a binding's value together with its binding description.
 */
using SellaNex.Assets.Bindings.Services;

namespace SellaNex.Assets.Bindings
{
    public interface IIFWCustomBindingClient
    {
        void ApplyBindingValue(IFWBindingInfos refBindingInfo, object refValue);
    }
}
