using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Collections;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Runs deferred actions on one Dispatcher, one at a time, highest priority first. Pools are
    /// shared per dispatcher and name through GetPoolForDispatcher.
    /// </summary>
    public class IFWDeferredActionsPool
    {
        #region Members
        protected static ConcurrentDictionary<System.Windows.Threading.Dispatcher, ConcurrentDictionary<string, IFWDeferredActionsPool>> s_refMapDispatcherToPools = new ConcurrentDictionary<System.Windows.Threading.Dispatcher, ConcurrentDictionary<string, IFWDeferredActionsPool>>();
        /// <summary>
        /// Actions are queued per priority in the order they were added. An action stays queued
        /// even after it is removed.
        /// </summary>
        protected ConcurrentDictionary<System.Windows.Threading.DispatcherPriority, ConcurrentQueue<IFWAbstractDeferredAction>> m_refPriorityActions;
        /// <summary>
        /// This list is the authority on which actions are still live. A popped action runs only if
        /// it is still in here.
        /// </summary>
        protected List<IFWAbstractDeferredAction> m_refAllActions;
        protected System.Windows.Threading.Dispatcher m_refDispatcher;
        /// <summary>
        /// Indicates whether the dispatcher of this deferred actions pool has deferring paused or not
        /// </summary>
        protected bool m_bIsDeferringPaused = false;
        #endregion
        // Methods
        #region Constructors
        protected IFWDeferredActionsPool(System.Windows.Threading.Dispatcher refDispatcher)
        {
            m_refDispatcher = refDispatcher;
            m_refPriorityActions = new ConcurrentDictionary<System.Windows.Threading.DispatcherPriority, ConcurrentQueue<IFWAbstractDeferredAction>>();
            m_refAllActions = new List<IFWAbstractDeferredAction>();
        }
        #endregion
        #region Methods

        #region Items management
        /// <summary>
        /// Every Add starts its own chain, so several chains can be in flight at once. Each chain
        /// pops one action now, on the calling thread.
        /// </summary>
        public void Add(IFWAbstractDeferredAction action)
        {
            m_refPriorityActions.AddOrUpdate(
                action.Priority,
                // add
                priority =>
                {
                    // create a new queue
                    var queue = new ConcurrentQueue<IFWAbstractDeferredAction>();
                    // enqueue the action
                    queue.Enqueue(action);
                    // return the queue to be added
                    return queue;
                },
                // update
                (priority, queue) =>
                {
                    // enqueue the action
                    queue.Enqueue(action);
                    return queue;
                }
            );

            lock (m_refAllActions)
            {
                m_refAllActions.Add(action);
            }

            // start deferring actions
            StartDeferringAction();
        }

        /// <summary>
        /// The action stays in its priority queue. When it is popped, the missing entry in
        /// m_refAllActions makes it be skipped.
        /// </summary>
        public void Remove(IFWAbstractDeferredAction action)
        {
            lock (m_refAllActions)
            {
                m_refAllActions.Remove(action);
            }

            // No need to touch m_refPriorityActions, since it's a queue
        }

        /// <summary>
        /// Checks priorities from highest to lowest, in the order of the DispatcherPriority values.
        /// An action queued under any other priority is never popped.
        /// </summary>
        protected IFWAbstractDeferredAction GetTopPriorityAction()
        {
            IFWAbstractDeferredAction action;
            // Try to get Send priorized items first
            action = PopFirstActionFor(DispatcherPriority.Send);
            if (action != null) return action;

            // Try to get Normal priorized items next
            action = PopFirstActionFor(DispatcherPriority.Normal);
            if (action != null) return action;

            // Try to get DataBind priorized items next
            action = PopFirstActionFor(DispatcherPriority.DataBind);
            if (action != null) return action;

            // Try to get Render priorized items next
            action = PopFirstActionFor(DispatcherPriority.Render);
            if (action != null) return action;

            // Try to get Loaded priorized items next
            action = PopFirstActionFor(DispatcherPriority.Loaded);
            if (action != null) return action;

            // Try to get Input priorized items next
            action = PopFirstActionFor(DispatcherPriority.Input);
            if (action != null) return action;

            // Try to get Background priorized items next
            action = PopFirstActionFor(DispatcherPriority.Background);
            if (action != null) return action;

            // Try to get ContextIdle priorized items next
            action = PopFirstActionFor(DispatcherPriority.ContextIdle);
            if (action != null) return action;

            // Try to get ApplicationIdle priorized items next
            action = PopFirstActionFor(DispatcherPriority.ApplicationIdle);
            if (action != null) return action;

            // Try to get SystemIdle priorized items next
            action = PopFirstActionFor(DispatcherPriority.SystemIdle);
            if (action != null) return action;

            // Try to get Inactive priorized items last
            action = PopFirstActionFor(DispatcherPriority.Inactive);
            return action;
        }

        /// <summary>
        /// Returns null if the priority has no queue yet or the queue is empty.
        /// </summary>
        protected IFWAbstractDeferredAction PopFirstActionFor(DispatcherPriority priority)
        {
            ConcurrentQueue<IFWAbstractDeferredAction> queue;
            if (m_refPriorityActions.TryGetValue(priority, out queue))
            {
                IFWAbstractDeferredAction action;
                queue.TryDequeue(out action);
                return action;
            }
            else return null;
        }
        #endregion

        #region Deferring control
        /// <summary>
        /// This only sets a flag. An action already sent to the dispatcher still runs, and its
        /// chain stops at the check in StartDeferringAction.
        /// </summary>
        public void Pause()
        {
            if (!m_bIsDeferringPaused)
            {
                m_bIsDeferringPaused = true;
            }
        }

        /// <summary>
        /// Starts a single new chain. Restarting a pool that is not paused does nothing.
        /// </summary>
        public void Restart()
        {
            if (m_bIsDeferringPaused)
            {
                m_bIsDeferringPaused = false;
                // If we have deferred items to execute, and deferring is not in progress, start executing the deferred items
                StartDeferringAction();
            }
        }

        /// <summary>
        /// Runs the owner's pending actions right away, on the calling thread and in the order they
        /// were added, whatever their priority. Removing them first makes their queued entries skip
        /// later, so none runs twice.
        /// </summary>
        public void FlushListItems(object refOwner)
        {
            List<IFWAbstractDeferredAction> lstOwnerActions = null;

            lock (m_refAllActions)
            {
                lstOwnerActions = (from action in m_refAllActions
                                   where action.Owner == refOwner
                                   select action).ToList();
                if (lstOwnerActions != null)
                {
                    foreach (IFWAbstractDeferredAction action in lstOwnerActions)
                    {
                        m_refAllActions.Remove(action);
                    }
                }
            }

            if (lstOwnerActions != null)
            {
                foreach (IFWAbstractDeferredAction action in lstOwnerActions)
                {
                    // Actions run outside the lock, so they can call back into this pool.
                    action.Execute();
                }
            }
        }

        /// <summary>
        /// Drops the owner's pending actions without running them. Owners are matched by reference.
        /// </summary>
        public void RemoveListItems(object refOwner)
        {
            List<IFWAbstractDeferredAction> lstOwnerActions = null;

            lock (m_refAllActions)
            {
                lstOwnerActions = (from action in m_refAllActions
                                   where action.Owner == refOwner
                                   select action).ToList();
                if (lstOwnerActions != null)
                {
                    foreach (IFWAbstractDeferredAction action in lstOwnerActions)
                    {
                        m_refAllActions.Remove(action);
                    }
                }
            }
        }

        /// <summary>
        /// True while any action of this owner has been added and not yet run, flushed or removed.
        /// </summary>
        public bool HasItemsPending(object refOwner)
        {
            bool bHasItemsPending;
            lock (m_refAllActions)
            {
                bHasItemsPending = (from action in m_refAllActions
                                    where action.Owner == refOwner
                                    select action).Any();
            }

            return bHasItemsPending;
        }

        /// <summary>
        /// Starts executing actions in Dispatcher thread
        /// </summary>
        protected void StartDeferringAction(bool dispatchExecute = true)
        {
            // This counts priority queues, not actions, and it stays above zero once anything has
            // been added. The loop actually ends when GetTopPriorityAction returns null.
            int nActionsCount = m_refPriorityActions.Count;

            // Only deferring actions if we are not paused
            if (nActionsCount > 0 && !m_bIsDeferringPaused)
            {
                IFWAbstractDeferredAction act = GetTopPriorityAction();
                // After a skip, removed actions are popped here in a loop rather than one frame each.
                while (!dispatchExecute && act != null)
                {
                    lock (m_refAllActions)
                    {
                        if (m_refAllActions.Contains(act)) break;
                    }
                    act = GetTopPriorityAction();
                }
                if (act != null)
                {
                    Action deferredAction = null;
                    deferredAction = () =>
                    {
                        // Verify that action has not been removed
                        bool bExecuted = false;
                        bool bContains = false;

                        lock (m_refAllActions)
                        {
                            // The action is removed before it runs, so HasItemsPending is already
                            // false while its changes are being applied.
                            bContains = m_refAllActions.Contains(act);
                            m_refAllActions.Remove(act);
                        }

                        // If the action ran, the next one goes through the dispatcher again so the
                        // UI can render in between. If it was skipped, the next one is popped
                        // inline without a round trip.
                        if (bContains)
                        {
                            act.Execute();
                            bExecuted = true;
                        }

                        // Restart deferring after actions has been executed
                        StartDeferringAction(bExecuted);
                    };

                    if (dispatchExecute)
                    {
                        // Execute action in Dispatcher
                        m_refDispatcher.BeginInvoke(act.Priority, deferredAction);
                    }
                    else deferredAction();
                }
            }
        } 
        #endregion

        #region Static

        /// <summary>
        /// Returns null for a null dispatcher. Pool names are exact keys, with "DEFAULT" when none
        /// is given.
        /// </summary>
        public static IFWDeferredActionsPool GetPoolForDispatcher(System.Windows.Threading.Dispatcher refDispatcher, string strPoolName = "DEFAULT")
        {
            IFWDeferredActionsPool refActionsPool = null;
            if (refDispatcher != null)
            {
                // return the existing pool or create a new
                ConcurrentDictionary<string, IFWDeferredActionsPool> refDispatcherPools = null;
                if (!s_refMapDispatcherToPools.TryGetValue(refDispatcher, out refDispatcherPools) ||
                    refDispatcherPools == null)
                {
                    // Assign a new adispatcher pools, if not available
                    refDispatcherPools = new ConcurrentDictionary<string, IFWDeferredActionsPool>();
                    s_refMapDispatcherToPools[refDispatcher] = refDispatcherPools;
                }

                // Return the specified pool, or a new pool if not exist yet
                if (!refDispatcherPools.TryGetValue(strPoolName, out refActionsPool))
                {
                    // Create a new pool for this dispatcher, if not available
                    refActionsPool = new IFWDeferredActionsPool(refDispatcher);
					refDispatcherPools[strPoolName] = refActionsPool;
                }
            }
            return refActionsPool;
        }

        // Pause every DeferredActionsPool created for dispatchers in the application
        public static void PauseAllPools()
        {
            try
            {
                // Works on a snapshot, so pools added meanwhile are not touched. Errors are
                // logged, not thrown.
                List<ConcurrentDictionary<string, IFWDeferredActionsPool>> dispatcherPools = s_refMapDispatcherToPools.Values.ToList();

                foreach (ConcurrentDictionary<string, IFWDeferredActionsPool> pools in dispatcherPools)
                {
                    List<IFWDeferredActionsPool> deferActionsPools = pools.Values.ToList();

                    foreach (IFWDeferredActionsPool pool in deferActionsPools)
                    {
                        pool.Pause();
                    }
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error while pausing deferred pool.", exc, IFWLogPriority.High);
            }
        }

        // Restart every DeferredActionsPool
        public static void RestartAllPools()
        {
            try
            {
                // Works on a snapshot, as PauseAllPools does. Each pool starts a new chain only if
                // it was paused.
                List<ConcurrentDictionary<string, IFWDeferredActionsPool>> dispatcherPools = s_refMapDispatcherToPools.Values.ToList();

                foreach (ConcurrentDictionary<string, IFWDeferredActionsPool> pools in dispatcherPools)
                {
                    List<IFWDeferredActionsPool> deferActionsPools = pools.Values.ToList();

                    foreach (IFWDeferredActionsPool pool in deferActionsPools)
                    {
                        pool.Restart();
                    }
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error while restarting deferred pool.", exc, IFWLogPriority.High);
            }
        }
        #endregion

        #endregion
    }
}
