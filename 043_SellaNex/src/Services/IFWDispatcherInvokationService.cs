/*
 * Runs work on the WPF UI thread in two ways: per-frame callbacks and queued dispatcher calls. The
 * constructor subscribes to CompositionTarget.Rendering, and on every Rendering event each
 * registered predicate is called; a predicate is dropped once it returns false. Dispose
 * unsubscribes from Rendering. InvokeOnMainThread posts an action to the current application's
 * dispatcher, translating the service's own priority values to DispatcherPriority.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Services
{
    public class IFWDispatcherInvokationService : IIFWInvokationService
    {
        /// <summary>
        /// Per-frame callbacks, kept while they return true and removed after the first frame in
        /// which they return false.
        /// </summary>
        protected List<Predicate<object>> m_lstRenderingTimeActions = new List<Predicate<object>>();

        public IFWDispatcherInvokationService()
        {
            CompositionTarget.Rendering += OnRendering;
        }
        private void OnRendering(object sender, EventArgs e)
        {
            // Removals are collected and applied after the loop because removing from the list
            // inside the foreach would throw InvalidOperationException.
            List<Predicate<object>> lstItemsToBeRemoved = new List<Predicate<object>>();
            foreach (Predicate<object> act in m_lstRenderingTimeActions)
            {
                // Each predicate is called with null; false means it has finished.
                if (!act(null))
                {
                    lstItemsToBeRemoved.Add(act);    
                }
            }
            foreach (Predicate<object> act in lstItemsToBeRemoved)
            {
                m_lstRenderingTimeActions.Remove(act);
            }
        }

        public void RegisterRenderingTimeAction(Predicate<object> actAction)
        {
            m_lstRenderingTimeActions.Add(actAction);
        }

        public void UnregisterRenderingTimeAction(Predicate<object> actAction)
        {
            m_lstRenderingTimeActions.Remove(actAction);
        }
        /// <summary>
        /// Queued asynchronously with Normal priority; when there is no Application or dispatcher
        /// the action is not run at all.
        /// </summary>
        public void InvokeOnMainThread(Action actAction)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(actAction, DispatcherPriority.Normal);
            }
        }
        public void InvokeOnMainThread(Action actAction, IFWInvokationPriorities ePriority)
        {
            // Mapping: eHigh to Send, eNormal to Normal, eLow to Input, eVeryLow to Background;
            // any other value keeps this Normal default.
            DispatcherPriority dispatcherPriority = System.Windows.Threading.DispatcherPriority.Normal;
            if (ePriority == IFWInvokationPriorities.eHigh)
            {
                dispatcherPriority = System.Windows.Threading.DispatcherPriority.Send;
            }
            else if (ePriority == IFWInvokationPriorities.eNormal)
            {
                dispatcherPriority = System.Windows.Threading.DispatcherPriority.Normal;
            }
            else if (ePriority == IFWInvokationPriorities.eLow)
            {
                dispatcherPriority = System.Windows.Threading.DispatcherPriority.Input;
            }
            else if (ePriority == IFWInvokationPriorities.eVeryLow)
            {
                dispatcherPriority = System.Windows.Threading.DispatcherPriority.Background;
            }
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(actAction, dispatcherPriority);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// CompositionTarget.Rendering is static, so it keeps this instance referenced and its
        /// callbacks running until unsubscribed here.
        /// </summary>
        public void Dispose()
        {
            CompositionTarget.Rendering -= OnRendering;
        }

        #endregion
    }
}
