/*
 * Handler signature for animation requests, with an untyped sender.
 */
namespace SellaNex.Assets.Containers
{
    public delegate void IFWAnimationRequestedEventHandler(object sender, IFWAnimationRequestedEventArgs args); 
}
