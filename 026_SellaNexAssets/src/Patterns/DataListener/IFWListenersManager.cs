/*
 * Keeps a view-model tree's listeners and data items matched. An item that implements
 * IIFWListener<T> gets DataAdded for each tree item implementing interface T, and DataRemoved when
 * either side leaves. Construction walks the tree from the root activity and hooks every node's
 * Children events, so branches attached or detached later are registered or unregistered as a
 * whole. Two dictionaries map data types to listeners and back. A lock-guarded list of (item,
 * listener, type) triples records each delivered notification, so it is sent once and can be
 * undone. Dispose unhooks the tree and discards all tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.DomainComponents;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.DataListener
{
    public class IFWListenersManager : IDisposable
    {
        #region Properties

        public IFWActivityVM RootActivity { get; protected set; }

        #endregion

        #region Members

        /// <summary>
        /// Mirrors m_mapListenersToType; RegisterListener and TryUnregisterItemAsListener update
        /// both together. Neither dictionary is guarded by m_refLock.
        /// </summary>
        protected Dictionary<Type, List<IIFWListener>> m_mapTypeToListeners = new Dictionary<Type, List<IIFWListener>>();
        protected Dictionary<IIFWListener, List<Type>> m_mapListenersToType = new Dictionary<IIFWListener, List<Type>>();

        protected object m_refLock = new object();
        /// <summary>
        /// One entry per delivered DataAdded. A listener gets one entry, and one call, for each of
        /// its registered interfaces that an item implements.
        /// </summary>
        protected List<Tuple<IFWTreeViewModel, IIFWListener, Type>> m_lstTUpletDataListenerType = new List<Tuple<IFWTreeViewModel, IIFWListener, Type>>();

        #endregion

        #region Constructor and Dtor

        public IFWListenersManager(IFWActivityVM refRootActivity)
        {
            RootActivity = refRootActivity;
            // RootActivity must be set before registering, because each listener found binds to
            // existing data by scanning from RootActivity.
            RegisterBranch(RootActivity);
        }

        #endregion

        #region Data/Listeners association

        /// <summary>
        /// An item can be both listener and data, or be reached twice: once by a listener's scan
        /// from the root and once by this recursion. AddDataOnListener's triple check keeps that to
        /// a single DataAdded.
        /// </summary>
        protected void RegisterBranch(IFWTreeViewModel refItem)
        {
            refItem.Children.ItemAdded += OnAnyDescendantAdded;
            refItem.Children.ItemRemoved += OnAnyDescendantRemoved;

            TryRegisterItemAsListener(refItem);
            TryRegisterItemAsData(refItem);

            foreach (IFWTreeViewModel child in refItem.Children)
                RegisterBranch(child);
        }

        /// <summary>
        /// Children are walked only when the item is not disposed, so descendants of a disposed
        /// item are left as they are.
        /// </summary>
        protected void UnregisterBranch(IFWTreeViewModel refItem)
        {
            refItem.Children.ItemAdded -= OnAnyDescendantAdded;
            refItem.Children.ItemRemoved -= OnAnyDescendantRemoved;

            TryUnregisterItemAsListener(refItem);
            TryUnregisterItemAsData(refItem);

            if (!refItem.HasBeenDisposed)
            {
                foreach (IFWTreeViewModel child in refItem.Children)
                    UnregisterBranch(child);
            }
        }

        /// <summary>
        /// The new child arrives as e.Param, and its whole subtree is registered, so a branch
        /// attached in one step is handled by one event.
        /// </summary>
        void OnAnyDescendantAdded(object sender, IFWGenericEventArgs<object> e)
        {
            RegisterBranch(e.Param as IFWTreeViewModel);
        }

        void OnAnyDescendantRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UnregisterBranch(e.Param as IFWTreeViewModel);
        }

        /// <summary>
        /// Data-only walk: no Children events are hooked or unhooked, and no listener roles change.
        /// </summary>
        protected void TryRegisterBranchAsData(IFWTreeViewModel refItem)
        {
            TryRegisterItemAsData(refItem);

            foreach (IFWTreeViewModel child in refItem.Children)
                TryRegisterBranchAsData(child);
        }

        protected void TryUnregisterBranchAsData(IFWTreeViewModel refItem)
        {
            TryUnregisterItemAsData(refItem);

            foreach (IFWTreeViewModel child in refItem.Children)
                TryUnregisterBranchAsData(child);
        }

        /// <summary>
        /// GetInterfaces includes inherited interfaces. Example: an item implementing IA and IB,
        /// with listener L registered for IA, gives one DataAdded to L.
        /// </summary>
        protected void TryRegisterItemAsData(IFWTreeViewModel refItem)
        {
            Type[] arrTypes = refItem.GetType().GetInterfaces();

            foreach (Type typ in arrTypes)
            {
                if (m_mapTypeToListeners.ContainsKey(typ))
                {
                    List<IIFWListener> lstListeners = m_mapTypeToListeners[typ];
                    foreach (IIFWListener listener in lstListeners)
                        AddDataOnListener(listener, typ, refItem);
                }
            }
        }

        /// <summary>
        /// The matches are copied under the lock and removed by RemoveAssociations, which makes its
        /// DataRemoved calls after releasing the lock.
        /// </summary>
        protected void TryUnregisterItemAsData(IFWTreeViewModel refItem)
        {
            List<Tuple<IFWTreeViewModel, IIFWListener, Type>> assocRemoved = null;
            lock (m_refLock)
                assocRemoved = m_lstTUpletDataListenerType.Where(item => item.Item1 == refItem).ToList();
            RemoveAssociations(assocRemoved);
        }

        /// <summary>
        /// Listener-only walk; each listener found also binds to existing data from RootActivity.
        /// </summary>
        protected void TryRegisterBranchAsListener(IFWTreeViewModel refItem)
        {
            TryRegisterItemAsListener(refItem);

            foreach (IFWTreeViewModel child in refItem.Children)
                TryRegisterBranchAsListener(child);
        }

        protected void TryUnregisterBranchAsListener(IFWTreeViewModel refItem)
        {
            TryUnregisterItemAsListener(refItem);

            foreach (IFWTreeViewModel child in refItem.Children)
                TryUnregisterBranchAsListener(child);
        }


        protected void TryRegisterItemAsListener(IFWTreeViewModel refItem)
        {
            // Only closed IIFWListener<T> interfaces count. A class implementing IIFWListener<IA>
            // and IIFWListener<IB> registers for both, while one with only the non-generic
            // interface registers for nothing and is not bound.
            if (refItem is IIFWListener)
            {
                bool bRegistered = false;

                //Look for the type registered by the listener
                Type[] arrTypes = refItem.GetType().GetInterfaces();
                foreach (Type typ in arrTypes)
                {
                    if (typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(IIFWListener<>))
                    {
                        //Inspect the listener of data
                        Type typListenerType = typ.GetGenericArguments()[0];
                        RegisterListener(typListenerType, (IIFWListener)refItem);
                        bRegistered = true;
                    }
                }

                //Bind with existing datas
                if (bRegistered)
                {
                    // Scanning from the root covers data already in the tree, including the
                    // listener itself if it implements one of its own types.
                    BindExistingDataOnListener(RootActivity,
                        refItem as IIFWListener);
                }
            }
        }

        protected void TryUnregisterItemAsListener(IFWTreeViewModel refItem)
        {
            if (refItem is IIFWListener)
            {
                IIFWListener refListener = refItem as IIFWListener;

                // Emptied per-type lists stay in m_mapTypeToListeners. All of this listener's
                // associations are then removed, each with DataRemoved.
                if (m_mapListenersToType.ContainsKey(refListener))
                {
                    List<Type> lstTypes = m_mapListenersToType[refListener];
                    foreach (Type typ in lstTypes)
                        m_mapTypeToListeners[typ].Remove(refListener);

                    m_mapListenersToType.Remove(refListener);

                    UnbindExistingDataFromListener(refListener);
                }
            }
        }

        /// <summary>
        /// No duplicate check: registering the same listener and type twice adds it twice to both
        /// lists.
        /// </summary>
        protected void RegisterListener(Type typDataType, IIFWListener refItem)
        {
            //Add the listener in the mapping table
            if (!m_mapTypeToListeners.ContainsKey(typDataType))
            {
                m_mapTypeToListeners[typDataType] =
                    new List<IIFWListener>();
            }
            m_mapTypeToListeners[typDataType].Add(refItem);

            //Add the type in the mapping table
            if (!m_mapListenersToType.ContainsKey(refItem))
            {
                m_mapListenersToType[refItem] =
                    new List<Type>();
            }
            m_mapListenersToType[refItem].Add(typDataType);
        }

        /// <summary>
        /// Indexes m_mapListenersToType directly, so the listener must already be registered. T is
        /// compared only with interfaces, so a class type argument never matches any data.
        /// </summary>
        protected void BindExistingDataOnListener(IFWTreeViewModel refItem, IIFWListener refListener)
        {
            var lstDataTypes = m_mapListenersToType[refListener];

            Type[] arrInterfaces = refItem.GetType().GetInterfaces();
            var lstTypes = arrInterfaces.Where(item => lstDataTypes.Contains(item));
            foreach (Type typ in lstTypes)
                AddDataOnListener(refListener, typ, refItem);

            foreach (IFWTreeViewModel child in refItem.Children)
                BindExistingDataOnListener(child, refListener);
        }

        /// <summary>
        /// Matches by reference against each triple's listener.
        /// </summary>
        protected void UnbindExistingDataFromListener(object refListener)
        {
            List<Tuple<IFWTreeViewModel, IIFWListener, Type>> assocRemoved = null;
            lock (m_refLock)
                assocRemoved = m_lstTUpletDataListenerType.Where(item => item.Item2 == refListener).ToList();
            RemoveAssociations(assocRemoved);
        }

        /// <summary>
        /// lastAssociation is true only when a new triple was added. DataAdded runs after the lock
        /// is released, so a listener can call back into the manager without deadlocking on
        /// m_refLock.
        /// </summary>
        void AddDataOnListener(IIFWListener refListener, Type typDataType, IFWTreeViewModel refItem)
        {
            bool lastAssociation = false;
            Tuple<IFWTreeViewModel, IIFWListener, Type> curAssociation;

            lock (m_refLock)
            {
                if ((curAssociation = m_lstTUpletDataListenerType.Where(item =>
                    item.Item1 == refItem && 
                    item.Item2 == refListener &&
                    item.Item3 == typDataType).FirstOrDefault()) == null)
                {
                    m_lstTUpletDataListenerType.Add(
                        new Tuple<IFWTreeViewModel, IIFWListener, Type>(refItem, refListener, typDataType));
                    lastAssociation = true;
                }
            }

            if (lastAssociation)
                refListener.DataAdded(refItem);

        }

        /// <summary>
        /// Counterpart of AddDataOnListener: DataRemoved fires only if the exact triple existed, so
        /// repeated calls notify once.
        /// </summary>
        void RemoveDataFromListener(IIFWListener refListener, Type typDataType, IFWTreeViewModel refItem)
        {
            bool lastAssociation = false;
            Tuple<IFWTreeViewModel, IIFWListener, Type> curAssociation;

            lock (m_refLock)
            {
                if ((curAssociation = m_lstTUpletDataListenerType.Where(item =>
                    item.Item1 == refItem &&
                    item.Item2 == refListener &&
                    item.Item3 == typDataType).FirstOrDefault()) != null)
                {
                    m_lstTUpletDataListenerType.Remove(curAssociation);
                    lastAssociation = true;
                }
            }

            if (lastAssociation)
                refListener.DataRemoved(refItem);
        }

        /// <summary>
        /// The triples are first all removed under the lock, then notified one by one. Each
        /// DataRemoved callback therefore sees every association in this batch already gone.
        /// </summary>
        void RemoveAssociations(List<Tuple<IFWTreeViewModel, IIFWListener, Type>> associations)
        {
            if (associations == null)
                return;

            lock (m_refLock)
            {
                foreach (var item in associations)
                    m_lstTUpletDataListenerType.Remove(item);
            }

            foreach (var item in associations)
                item.Item2.DataRemoved(item.Item1);
        }

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Unregistering first sends DataRemoved for every recorded association while the tables
        /// still exist. The tables are then set to null, so the instance cannot be reused
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            UnregisterBranch(RootActivity);
            m_mapListenersToType.Clear();
            m_mapTypeToListeners.Clear();

            lock (m_refLock)
                m_lstTUpletDataListenerType.Clear();

            m_mapListenersToType = null;
            m_mapTypeToListeners = null;
            m_lstTUpletDataListenerType = null;
        }

        #endregion

    }
}
