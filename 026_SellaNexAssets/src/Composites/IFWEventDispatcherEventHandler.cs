/*
 * Handler signature for events a composite dispatches, with the composite as source.
 */
namespace SellaNex.Assets.Composites
{
    public delegate void EventDispatchedHandler(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs);
}
