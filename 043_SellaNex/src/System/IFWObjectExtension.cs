/*
 * Runs an action on the UI thread tied to an object. If the caller is already on that thread, the
 * action runs at once; otherwise it is queued in the dispatcher's DEFAULT deferred-action pool.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Base.Deferring;
using SellaNex.Helpers;

namespace System
{
    public static class IFWObjectExtension
    {
        public static void InvokeOnUIThread( this object source,  Action actAction,  DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // A null source drops the action, so it is never run.
            if (source == null) return;

            DispatcherObject dispObj = source as DispatcherObject;

            // Objects that are not dispatcher objects skip this check, so they are always deferred
            // when a dispatcher exists.
            if (dispObj != null && dispObj.CheckAccess())
            {
                actAction();
                return;
            }

            IFWDeferredActionDelegate deferred = new IFWDeferredActionDelegate(source, actAction);
            deferred.Priority = priority;

            Dispatcher targetedDispatcher = null;

            // The object's own dispatcher is used first, and the application dispatcher only when
            // the object has none.
            if (dispObj != null)
                targetedDispatcher = dispObj.Dispatcher;
            else if (Application.Current != null)
                targetedDispatcher = Application.Current.Dispatcher;

            if (targetedDispatcher != null)
                IFWDeferredActionsPool.GetPoolForDispatcher(targetedDispatcher, "DEFAULT").Add(deferred);
            else
            {
                // With no dispatcher available, the error is logged and the action runs
                // synchronously on the calling thread.
                IFWLoggerHelper.WriteErrorEntry(null, "Unabble to call methode on any disptacher, try to call action on the current thread.");

                actAction();
            }
        }
    }
}
