/*
 * Delivers a named custom event to each registered listener element through the WPF input
 * pipeline. IFWCustomEventManager adds and removes the listeners. RaiseCustomEvent points Target
 * at one listener at a time, builds fresh event args and has InputManager process them, so the
 * event is routed from that element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Input.CustomEvent
{
    public class IFWCustomEventInputDevice : InputDevice
    {
        private IInputElement m_refTarget;

        public override PresentationSource ActiveSource
        {
            get
            {
                return null;
            }
        }

        public override IInputElement Target
        {
            get
            {
                if (this.m_refTarget == null)
                {
                    // Outside a raise m_refTarget is null, so the device reports the application's
                    // main window as its target.
                    return Application.Current.MainWindow;
                }

                return this.m_refTarget;
            }
        }

        public void AddListener(IInputElement refElement)
        {
            m_lstListeners.Add(refElement);
        }

        public void RemoveListener(IInputElement refElement)
        {
            m_lstListeners.Remove(refElement);
        }

        public bool RaiseCustomEvent(string strEventName)
        {
            bool bReturnValue = false;

            if (!string.IsNullOrEmpty(strEventName))
            {
                // A non-empty name gives true even with no listeners; only a null or empty name,
                // or an exception for some listener, gives false.
                bReturnValue = true;

                foreach (IInputElement refListener in m_lstListeners)
                {
                    try
                    {
                        // Target must name this listener while ProcessInput runs, so the event
                        // starts at it; it is reset to null afterward.
                        this.m_refTarget = refListener;
                        IFWCustomEventInputEventArgs refArgs = new IFWCustomEventInputEventArgs(this, Environment.TickCount, strEventName);
                        refArgs.RoutedEvent = IFWCustomEventManager.CustomEvent;
                        InputManager.Current.ProcessInput(refArgs);
                        this.m_refTarget = null;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(this.GetType() + " error while raising custom event: " + ex);
                        // One failing listener marks the result false, but the loop goes on to the
                        // remaining listeners.
                        bReturnValue = false;
                    }
                }
            }

            return bReturnValue;
        }

        private List<IInputElement> m_lstListeners = new List<IInputElement>();
    }
}
