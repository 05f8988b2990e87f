/*
 * ExtensionPool exposes an observable object-to-bool dictionary through the non-generic
 * IDictionary interface. Its indexer reads false for keys it does not hold, and it re-raises the
 * inner dictionary's change notifications as its own. IFWSelectionManagementDCM keeps in its Items
 * the subset of a data source's items that have been selected by id. The IsSelected pool records
 * each selected id's flag, and m_mapIDToData holds the item for each selected id. SelectItem
 * fetches the item through DataSource.GetDataFromId and registers it in all three stores.
 * UnselectItem undoes this, and ClearSelection unselects every id in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace SellaNex.Assets.ExternalAsset.DomainComponents.SelectionManagement
{
    public class ExtensionPool : IDictionary, INotifyCollectionChanged
    {
        #region NotificationBehavior

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The inner dictionary's notifications are forwarded with this pool as the sender, so
        /// bindings observe the pool itself.
        /// </summary>
        protected IFWObservableDictionary<Object, bool> _InternalPool = new IFWObservableDictionary<Object, bool>();
        public ExtensionPool()
        {
            ((INotifyCollectionChanged)_InternalPool).CollectionChanged += this.OnInnerPoolCollectionChanged;
        }

        protected void OnInnerPoolCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.CollectionChanged != null)
                CollectionChanged(this, e);
        }

        #endregion

        #region Implementation of IDictionnary

        public void Add(object key, object value)
        {
            // Values must be booleans. Any other value throws InvalidCastException at this cast.
            _InternalPool.Add(key, (bool)value);
        }

        public void Clear()
        {
            _InternalPool.Clear();
        }

        public bool Contains(object key)
        {
            return true;
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return null;
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection Keys
        {
            get { return _InternalPool.Keys; }
        }

        public void Remove(object key)
        {
            _InternalPool.Remove(key);
        }

        public System.Collections.ICollection Values
        {
            get { throw new NotImplementedException(); }
        }

        public object this[object key]
        {
            get 
            {
                // A missing key reads as false, so callers can test a flag without first checking
                // whether the key exists.
                if (_InternalPool.ContainsKey(key))
                    return _InternalPool[key];
                return false; 
            }
            set { _InternalPool[key] = (bool)value; }
        }

        #endregion

        #region Implementation of ICollection

        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region Implementation of IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    [IFWDomainComponentDefinition(
            Name = "Selection",
            DefaultContractType = typeof(IIFWContract))]
    public class IFWSelectionManagementDCM : IFWSimpleDataSourceVM
    {
        #region DataSource
        protected IFWXmlDataSourceDCVM    m_refDataSource  = null;
        
        [IFWViewModelInterfaceProperty]
        public IFWXmlDataSourceDCVM     DataSource
        {
            get { return m_refDataSource; }
            set 
            {
                IFWXmlDataSourceDCVM refOldValue = m_refDataSource;
                if (m_refDataSource != value)
                {
                    m_refDataSource = value;
                    NotifyPropertyChanged("DataSource");
                    RaiseDataSourceChanged(refOldValue, m_refDataSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWXmlDataSourceDCVM>   DataSourceChanged;
        protected void  RaiseDataSourceChanged(IFWXmlDataSourceDCVM refOldValue, IFWXmlDataSourceDCVM refNewValue)
        {
            if (this.DataSourceChanged != null)
                this.DataSourceChanged(this, new IFWPropertyChangedEventArgs<IFWXmlDataSourceDCVM>(refOldValue, refNewValue));
        }
        #endregion
                
        #region DataBinding

        #region IsSelected
        /// <summary>
        /// Replacing the pool through the setter does not carry the existing flags over, and the id
        /// map keeps its entries.
        /// </summary>
        protected ExtensionPool   m_refIsSelected  = new ExtensionPool();
        
        [IFWViewModelInterfaceProperty]
        public ExtensionPool     IsSelected
        {
            get { return m_refIsSelected; }
            set 
            {
                ExtensionPool refOldValue = m_refIsSelected;
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ExtensionPool>   IsSelectedChanged;
        protected void  RaiseIsSelectedChanged(ExtensionPool refOldValue, ExtensionPool refNewValue)
        {
            if (this.IsSelectedChanged != null)
                this.IsSelectedChanged(this, new IFWPropertyChangedEventArgs<ExtensionPool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// This is an empty hook that subclasses override to react to a replaced pool. It runs
        /// before the change notifications.
        /// </summary>
        protected virtual void  HandleIsSelectedChanged(ExtensionPool refOldValue, ExtensionPool refNewValue) { }
        #endregion
        
        #endregion
     
        protected Dictionary<string, IIFWContract>      m_mapIDToData   = new Dictionary<string,IIFWContract>();

        public IFWSelectionManagementDCM()
        {
            // Do nothing
        }
             
        [IFWViewModelInterfaceMethod]
        public void     SelectItem(string strItemKey)
        {
            // The cast succeeds for an unknown id because the indexer returns false, so an id that
            // is already flagged is not added twice.
            if ((this.DataSource != null) && (! (bool)IsSelected[strItemKey]))
            {
                IsSelected[strItemKey] = true;
                IIFWContract refData = this.DataSource.GetDataFromId(strItemKey);
                // The item is stored under the same id as its flag, which is the id UnselectItem
                // later uses to find it.
                m_mapIDToData[strItemKey] = refData;
                this.Items.Add(refData);
            }
        }

        [IFWViewModelInterfaceMethod]
        public void     UnselectItem(string strItemKey)
        {
            // Membership is checked in the id map, not in the pool, so an id that is only flagged
            // in the pool is ignored here.
            if ((this.DataSource != null) && m_mapIDToData.ContainsKey(strItemKey))
            {
                // The key is removed rather than set to false. The indexer still reads it as
                // false, so a later SelectItem can add the item again.
                IsSelected.Remove(strItemKey);
                IIFWContract refData = m_mapIDToData[strItemKey];
                m_mapIDToData.Remove(strItemKey);
                this.Items.Remove(refData);
            }
        }

        [IFWViewModelInterfaceMethod]
        public void     ClearSelection()
        {
            if (this.DataSource != null)
            {
                // The keys are copied first because UnselectItem removes entries from the map
                // during the loop. Enumerating the live key collection while it changes would
                // throw InvalidOperationException.
                List<string> listItemKey = m_mapIDToData.Keys.ToList();
                foreach (string strItemKey in listItemKey)
                {
                    UnselectItem(strItemKey);
                }
            }
        }

        public override void Dispose()
        {
            // Items is emptied and released before the base disposal runs.
            if (this.Items != null)
            {
                this.Items.Clear();
                this.Items = null;
            }
            base.Dispose();
        }
    }
}
