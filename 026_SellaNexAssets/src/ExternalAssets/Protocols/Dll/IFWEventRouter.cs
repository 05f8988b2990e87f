using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Linq.Expressions;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ExternalAssets.Protocols.Dll
{
    #region IFWInternalEventRouter - abstract class
    /// <summary>
    /// Abstract class for DataRepresentation events handler
    /// </summary>
    public abstract class IFWInternalEventRouter
    {
        /// <summary>
        /// Built on first use and reused, so every attach and detach passes the same delegate.
        /// </summary>
        private Delegate _delegate;

        protected IFWInternalEventRouter(EventInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// DataReprenentation EventInfo
        /// </summary>
        public virtual EventInfo Info { get; internal set; }

        /// <summary>
        /// Event Name
        /// </summary>
        public virtual string EventName { get { return Info.Name; } }

        /// <summary>
        /// Event EventHandlerType
        /// </summary>
        public virtual Delegate EventHandlerDelegate
        {
            // Binds this router's public HandleEvent to the event's handler type. CreateDelegate
            // throws if that method's signature does not fit the delegate.
            get
            {
                return _delegate ??
                    (_delegate =
                    Delegate.CreateDelegate(
                        Info.EventHandlerType,
                        this,
                        this.GetType().GetMethod("HandleEvent"))
                    );
            }
        }

        /// <summary>
        /// EventBroker for this DataRepresentation
        /// </summary>
        public IFWEventBroker EventBroker { get; set; }

        /// <summary>
        /// Objects this router is attached to. An attach that threw is logged and not recorded, so
        /// it is never detached.
        /// </summary>
        private readonly List<object> _subscribers = new List<object>();

        public virtual void AttachToEventOn(IIFWServicesLocator refServicesLocator, object obj)
        {
            try
            {
                Info.AddEventHandler(obj, EventHandlerDelegate);
                _subscribers.Add(obj);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Could Not Bind to Event: " + Info.Name + " on: " + obj, e);
            }
        }

        public virtual void DetachFrom(object obj)
        {
            // Attaching the same object twice records it twice, so each DetachFrom call removes
            // one handler and one entry.
            if (_subscribers.Contains(obj))
            {
                Info.RemoveEventHandler(obj, EventHandlerDelegate);
                _subscribers.Remove(obj);
            }
        }

        public virtual void DetachAll()
        {
            foreach (var obj in _subscribers)
            {
                Info.RemoveEventHandler(obj, EventHandlerDelegate);
            }
            _subscribers.Clear();
        }
    }
    #endregion

    #region IFWDefaultEventRouter - IFWInternalEventRouter
    /// <summary>
    /// Default event handler, for events that use EventHandler type as their event handler and event args.
    /// </summary>
    public class IFWDefaultEventRouter : IFWInternalEventRouter
    {
        public IFWDefaultEventRouter(EventInfo info) : base(info) { }

        /// <summary>
        /// Runs on the thread that raised the event and only queues it. Listeners of CommonEvent
        /// receive it later on the broker's thread, with (sender, e) as the two parameter values.
        /// </summary>
        public virtual void HandleEvent(object sender, EventArgs e)
        {
            EventBroker.SubmitEvent(sender, Info, sender, e);
        }
    }
    #endregion

    #region IFWCommonEventArgs - EventArgs
    /// <summary>
    /// A generic event args that contains some information about the event, including
    /// the arguments that the event passed to its subscribers
    /// </summary>
    public class IFWCommonEventArgs : EventArgs
    {
        /// <summary>
        /// EventInfo object of the event that generated this EventArgs
        /// </summary>
        public EventInfo EventInfo { get; set; }

        /// <summary>
        /// Parameters that the event sent to its subscribers
        /// </summary>
        public IFWCommonEventParameter[] Parameters { get; set; }

        /// <summary>
        /// EventBroker object that handled this event
        /// </summary>
        public IFWEventBroker Broker { get; set; }

        /// <summary>
        /// String representation of this object
        /// </summary>
        /// <returns>String containing the event name and its parameters</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Parameters and EventInfo must be set, or building the string throws.
            foreach (IFWCommonEventParameter p in Parameters)
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(p.ParameterType.Name).Append(" ").Append(p.Name);
            }

            return EventInfo.Name + " (" + sb + ")";
        }
    }
    #endregion

    #region IFWCommonEventParameter
    /// <summary>
    /// Encapuslates information about parameters passed bp events
    /// </summary>
    public class IFWCommonEventParameter
    {
        /// <summary>
        /// Name of the parameter hold by this object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Position of the parameter in the parameter collection
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Actual parameter value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Type of the parameter
        /// </summary>
        public Type ParameterType { get; set; }
    }

    #endregion

    #region IFWEventBroker
    /// <summary>
    /// EventBroker names virtual chanel where User Controls wich raise certain events and others wich respond to the raised events can communicate
    /// </summary>
    public class IFWEventBroker : IDisposable
    {
        #region CommonEvents
        /// <summary>
        /// Lazily created shared broker. The lock makes concurrent first reads get the same
        /// instance.
        /// </summary>
        private static readonly object _locker = new object();
        private static IFWEventBroker _common;
        /// <summary>
        /// Global reusable and interoperable EventBroker
        /// </summary>
        public static IFWEventBroker CommonEventBroker
        {
            get
            {
                lock (_locker)
                {
                    if (_common == null)
                        _common = new IFWEventBroker();
                    return _common;
                }
            }
        }
        #endregion

        /// <summary>
        /// One router per EventInfo for this broker, shared by every object subscribed to that
        /// event.
        /// </summary>
        private readonly ConcurrentDictionary<EventInfo, IFWInternalEventRouter> handlerCache = new ConcurrentDictionary<EventInfo, IFWInternalEventRouter>();
        private readonly Object _eventQueueLocker = new Object();
        private Thread _eventConsumerThread;
        private readonly AutoResetEvent _newEventEvent = new AutoResetEvent(false);
        private bool _run = true;

        /// <summary>
        /// Maps handler delegate types to router types. It is static so generated types are reused
        /// by every broker. EventHandler is pre-mapped to the default router, so it needs no code
        /// generation.
        /// </summary>
        private static readonly Dictionary<Type, Type> s_dicTypeCache = new Dictionary<Type, Type>();
        private static readonly object s_objTypeCacheLocker = new object();

        public IFWEventBroker()
        {
            lock (s_objTypeCacheLocker)
            {
                if (!s_dicTypeCache.ContainsKey(typeof(EventHandler)))
                {
                    s_dicTypeCache.Add(typeof(EventHandler), typeof(IFWDefaultEventRouter));
                }
            }

            // Background thread, so an unstopped broker does not keep the process alive.
            _eventConsumerThread = new Thread(EventConsumerTask) { IsBackground = true, Name = "IFWEventBroker's thread" };
            _eventConsumerThread.Start();
        }

        ~IFWEventBroker()
        {
            Stop();
        }

        /// <summary>
        /// Common event, raised by all objects
        /// </summary>
        public event IFWCommonEventHandler CommonEvent;

        /// <summary>
        /// Stops the internal thread from consuming events
        /// </summary>
        public void Stop()
        {
            // Handlers are detached first so no new events arrive. Then _run is cleared and the
            // wait is released, so the consumer drains what is queued, sees false and exits. Must
            // not be called from a CommonEvent listener, since those run on the consumer thread
            // and Join would wait on itself.
            DetachAll();
            _run = false;
            _newEventEvent.Set();
            if (_eventConsumerThread != null)
            {
                _eventConsumerThread.Join(); //Wait until the thread dies
                _eventConsumerThread = null;
            }
        }

        /// <summary>
        /// This method will remove all event handlers subscribed by any user control from the passed in object
        /// </summary>
        /// <param name="obj">The object from which to remove all event handlers</param>
        public void DetachHandlersFrom(object obj)
        {
            foreach (var h in handlerCache.Values)
            {
                h.DetachFrom(obj);
            }
        }

        /// <summary>
        /// This method will unsubscribe all objects from all event handlers
        /// </summary>
        public void DetachAll()
        {
            foreach (var h in handlerCache.Values)
            {
                h.DetachAll();
            }
        }

        private readonly Queue<IFWCommonEventInfo> _eventQueue = new Queue<IFWCommonEventInfo>();

        private void EventConsumerTask()
        {
            while (_run)
            {
                // One Set can stand for several submissions, so each wake-up drains the whole
                // queue.
                _newEventEvent.WaitOne();
                while (_eventQueue.Count > 0)
                {
                    IFWCommonEventInfo e;
                    lock (_eventQueueLocker)
                    {
                        e = _eventQueue.Dequeue();
                    }

                    // Raised on this thread, one at a time, in submission order.
                    if (e != null)
                        e.RaiseEvent();
                }
            }
        }

        /// <summary>
        /// Submit an event to the EventBroker to be raised in its own thread
        /// </summary>
        /// <param name="source">Event provider object</param>
        /// <param name="info">EventInfo object of the event handler</param>
        /// <param name="arguments">Event handler arguments</param>
        public void SubmitEvent(object source, EventInfo info, params object[] arguments)
        {
            IFWCommonEventInfo e = new IFWCommonEventInfo(source, this, info, arguments);
            lock (_eventQueueLocker)
            {
                _eventQueue.Enqueue(e);
            }
            _newEventEvent.Set();
        }

        /// <summary>
        /// Subscribe an object for all the events that it provides
        /// </summary>
        /// <param name="obj">Event provider object</param>
        /// <param name="refServicesLocator">Services locator reference</param>
        public void SubscribeAll(IIFWServicesLocator refServicesLocator, object obj)
        {
            foreach (EventInfo einfo in obj.GetType().GetEvents())
            {
                Subscribe(refServicesLocator, obj, einfo);
            }
        }

        /// <summary>
        /// Subscribe to a specific event 'eventName' of the object 'obj'
        /// </summary>
        /// <param name="refServicesLocator">Services locator reference</param>
        /// <param name="obj">Event provider object</param>
        /// <param name="refEventInfo">EventInfo of the event to be subscribed</param>
        public void Subscribe(IIFWServicesLocator refServicesLocator, object obj, EventInfo refEventInfo)
        {
            // PropertyChanged is never routed through the broker.
            if (refEventInfo.Name == "PropertyChanged")
            {
                return;
            }
            IFWInternalEventRouter handler = CreateEventHandler(refEventInfo);
            handler.AttachToEventOn(refServicesLocator, obj);
        }

        private IFWInternalEventRouter CreateEventHandler(EventInfo info)
        {
            // Under contention the factory may run more than once, but only one router per
            // EventInfo is kept and returned.
            IFWInternalEventRouter handler = handlerCache.GetOrAdd(info, (eventInfo) =>
            {
                Type type = GenerateHandlerType(eventInfo);
                IFWInternalEventRouter router = (IFWInternalEventRouter)Activator.CreateInstance(type, eventInfo);
                router.EventBroker = this;
                return router;
            });
            return handler;
        }

        /// <summary>
        /// Returns the router type for the event's delegate type, generating one through CodeUtil
        /// the first time that delegate type is seen.
        /// </summary>
        private Type GenerateHandlerType(EventInfo info)
        {
            lock (s_objTypeCacheLocker)
            {
                if (s_dicTypeCache.ContainsKey(info.EventHandlerType))
                {
                    return s_dicTypeCache[info.EventHandlerType];
                }
            }

            Type retType = CodeUtil.CreateType(CodeUtil.GenerateEventHandlerCode(info), info);
            lock (s_objTypeCacheLocker)
            {
                s_dicTypeCache[info.EventHandlerType] = retType;
            }
            return retType;
        }

        /// <summary>
        /// Call when you are done with EventBroker, it will detach all handlers and stop consuming thread
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        private class IFWCommonEventInfo
        {
            public IFWCommonEventInfo(object source, IFWEventBroker eventBroker, EventInfo info, params object[] arguments)
            {
                Source = source;
                Info = info;
                Arguments = arguments;
                // Local time at submission, not at raising.
                TimeStamp = DateTime.Now;
                EventBroker = eventBroker;
            }

            private IFWEventBroker EventBroker { get; set; }
            private Object Source { get; set; }
            private EventInfo Info { get; set; }
            private object[] Arguments { get; set; }
            private DateTime TimeStamp { get; set; }

            /// <summary>
            /// One slot per argument, filled in the order of the handler's Invoke parameters. For
            /// EventHandler, sender goes to 0 and e to 1. There must be at least as many arguments
            /// as parameters.
            /// </summary>
            private static IFWCommonEventParameter[] GetParameters(EventInfo info, object[] arguments)
            {
                IFWCommonEventParameter[] result = new IFWCommonEventParameter[arguments.Length];
                int i = 0;
                foreach (ParameterInfo p in info.EventHandlerType.GetMethod("Invoke").GetParameters())
                {
                    result[i] = new IFWCommonEventParameter { Name = p.Name, ParameterType = p.ParameterType, Position = p.Position, Value = arguments[i] };
                    i++;
                }
                return result;
            }

            public void RaiseEvent()
            {
                // With no CommonEvent listener the event is dropped, and no parameters are built.
                if (EventBroker.CommonEvent != null)
                {
                    EventBroker.CommonEvent(Source, new IFWCommonEventArgs { EventInfo = Info, Parameters = GetParameters(Info, Arguments), Broker = EventBroker });
                }
            }

        }

        /// <summary>
        /// Each Release must follow an AddReference. The broker is disposed when the count returns
        /// to zero: two AddReference calls need two Release calls.
        /// </summary>
        private int m_nReferenceCount;
        public void AddReference()
        {
            m_nReferenceCount++;
        }

        public void Release()
        {
            m_nReferenceCount--;
            if (m_nReferenceCount == 0)
            { //Freeme
                Dispose();
            }
        }
    }
    #endregion
}
