/*
 * Handler signature for requests to move a container to a target.
 */
using System;

namespace SellaNex.Assets.Containers.Containers.Events
{
    public delegate void IFWMoveToRequestedEventHandler(Object sender, IFWMoveToRequestedEventArgs args);
}
