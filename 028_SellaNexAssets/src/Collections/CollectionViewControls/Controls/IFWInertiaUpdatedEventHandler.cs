/*
 * Delegate signature for handlers that receive inertia-update event arguments from a sender.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public delegate void IFWInertiaUpdatedEventHandler(object sender, IFWInertiaUpdatedEventArgs e);
}
