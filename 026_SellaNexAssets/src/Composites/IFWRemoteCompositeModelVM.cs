/*
 * Defines tree-event and event-argument types that carry routing data beyond the base tree event.
 * A dispatchable event records a dispatching mode when it is built. Dispatched-event arguments
 * wrap another EventArgs together with a part type and a name, and copy the mode from the wrapped
 * arguments' tree event when that event is dispatchable. Activity-notified arguments add only a
 * part type.
 */
namespace SellaNex.Assets.Composites
{
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.Infos;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using System;

    public class IFWDispatchableTreeEvent : IFWTreeEvent
    {
        public IFWDispatchingModes DispatchingMode { get; protected set; }

        public IFWDispatchableTreeEvent(string strName, IFWRoutingMode eRoutingMode, IFWDispatchingModes eDispatchingMode)
            : base(strName, eRoutingMode)
        {
            this.DispatchingMode = eDispatchingMode;
        }
    }

    public class IFWDispatchedEventArgs : IFWTreeEventArgs
    {
        public IFWCompositePartTypes PartType { get; protected set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Keeps a reference to the wrapped arguments so handlers can reach the original event's
        /// data.
        /// </summary>
        public EventArgs DispatchedEvent { get; protected set; }

        public IFWDispatchingModes DispatchingMode { get; protected set; }

        public IFWDispatchedEventArgs(IFWTreeEvent refEvent, IFWTreeViewModel objSource, IFWCompositePartTypes eEventPartType, string strEventName, EventArgs refDispatchedEventArgs)
            : base(refEvent, objSource)
        {
            this.PartType = eEventPartType;
            this.Name = strEventName;
            this.DispatchedEvent = refDispatchedEventArgs;
            // The mode is copied only when the wrapped args are tree-event args whose TreeEvent is
            // non-null and dispatchable. A null wrapped argument, a plain EventArgs or a
            // non-dispatchable tree event all fall back to eDispatched.
            if (refDispatchedEventArgs is IFWTreeEventArgs && (refDispatchedEventArgs as IFWTreeEventArgs).TreeEvent != null && (refDispatchedEventArgs as IFWTreeEventArgs).TreeEvent is IFWDispatchableTreeEvent)
                this.DispatchingMode = ((refDispatchedEventArgs as IFWTreeEventArgs).TreeEvent as IFWDispatchableTreeEvent).DispatchingMode;
            else
                this.DispatchingMode = IFWDispatchingModes.eDispatched;
        }
    }

    public class IFWActivityNotifiedEventArgs : IFWTreeEventArgs
    {
        public IFWCompositePartTypes PartType { get; protected set; }

        public IFWActivityNotifiedEventArgs(IFWTreeEvent refEvent, IFWTreeViewModel objSource, IFWCompositePartTypes eEventPartType)
            : base(refEvent, objSource)
        {
            this.PartType = eEventPartType;
        }
    }
}
