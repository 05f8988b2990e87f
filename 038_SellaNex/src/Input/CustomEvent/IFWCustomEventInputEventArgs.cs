/*
 * Carries the custom event's name through WPF input routing, along with the raising device and a
 * tick-count timestamp kept by the base class.
 */
using System;
using System.Windows.Input;

namespace SellaNex.Input.CustomEvent
{
    public class IFWCustomEventInputEventArgs : InputEventArgs
    {
        public IFWCustomEventInputEventArgs(IFWCustomEventInputDevice refDevice, int nTimestamp, string strEventName)
            : base(refDevice, nTimestamp)
        {
            this.m_strEventName = strEventName;
        }

        public string EventName
        {
            get { return this.m_strEventName; }
        }

        protected override void InvokeEventHandler(Delegate refEventHandler, object refTarget)
        {
            // WPF calls this for each handler on the route. Handlers must be
            // EventHandler<IFWCustomEventInputEventArgs>, the type that AddCustomHandler and the
            // class handler use, or the cast throws.
            EventHandler<IFWCustomEventInputEventArgs> eventHandler = (EventHandler<IFWCustomEventInputEventArgs>)refEventHandler;
            if (eventHandler != null)
            {
                eventHandler(refTarget, this);
            }
        }

        private string m_strEventName;
    }
}
