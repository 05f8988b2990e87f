using System;
using System.Diagnostics.Contracts;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Bindings;

namespace SellaNex.Assets.Collections
{
    /// <summary>
    /// Base for view models that hand out collection items in pages; derived classes supply
    /// GetItems and CancelRequest, and this class keeps the first item position, item count,
    /// binding context and temporary flag with change notification.
    /// </summary>
    public abstract class IFWCollectionItemProviderVM
        : IFWTreeViewModel
        , IIFWBindingContextHolder
    {
        #region Data members

        // The services locator
        protected IIFWServicesLocator m_refServicesLocator;

        // Index of the first item
        protected Int64 m_refFirstItemPosition;
        // The total count of items
        protected Int64 m_refProvidedItemsCount;
        // A reference to the binding ctx
        protected object m_refBindingContext;
        // Whether or not the datasource is temporary
        protected bool m_refIsTemporary;

        #endregion

        #region Public methods

        /// <summary>
        /// Asks for nItemsCount items starting at nStartIndex; the answer arrives through
        /// dlgCallback tagged with nQueryId, so the call may return before the callback runs.
        /// </summary>
        public abstract void GetItems(
            Int64 nQueryId, 
            Int64 nStartIndex,
            Int64 nItemsCount,
            CollectionItemRetrievedDelegate dlgCallback);

        /// <summary>
        /// Asks the provider to drop the request started with this query id.
        /// </summary>
        public abstract void CancelRequest(Int64 nQueryId);

        #endregion

        #region Public properties

        // The services locator
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }

            set
            {
                // Record the old value
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                // Comparison is by reference, so assigning an equal but distinct locator still
                // counts as a change.
                if (!ReferenceEquals(m_refServicesLocator, value))
                {
                    // Set the new value
                    m_refServicesLocator = value;

                    // Let derived classes react to the change
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);

                    // Notify the change
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        // Index of the first item
        public Int64 FirstItemPosition
        {
            get { return m_refFirstItemPosition; }

            set
            {
                // Record the old value
                Int64 refOldValue = m_refFirstItemPosition;

                // Every setter follows the same order: store the value, let derived classes react,
                // raise PropertyChanged, then raise the typed event, so handlers already see the
                // new value when listeners are told.
                if (m_refFirstItemPosition != value)
                {
                    // Set the new value
                    m_refFirstItemPosition = value;

                    // Let derived classes react to the change
                    HandleFirstItemPositionChanged(refOldValue, m_refFirstItemPosition);

                    // Notify the change
                    NotifyPropertyChanged("FirstItemPosition");

                    // Notify listeners
                    RaiseFirstItemPositionChanged(refOldValue, m_refFirstItemPosition);
                }
            }
        }

        // Raised whenever FirstItemPosition changes
        public event IFWPropertyChangedEventHandler<Int64> FirstItemPositionChanged;

        // Raise FirstItemPositionChanged event
        protected void RaiseFirstItemPositionChanged(Int64 refOldValue, Int64 refNewValue)
        {
            if (FirstItemPositionChanged != null)
            {
                FirstItemPositionChanged(
                    this,
                    new IFWPropertyChangedEventArgs<Int64>(refOldValue, refNewValue));
            }
        }

        // The total count of items
        public Int64 ProvidedItemsCount
        {
            get { return m_refProvidedItemsCount; }
            // Only derived classes set the count; outside code reads it and listens to
            // ProvidedItemsCountChanged.
            protected set
            {
                // Record the old value
                Int64 refOldValue = m_refProvidedItemsCount;
                if (m_refProvidedItemsCount != value)
                {
                    // Set the new value
                    m_refProvidedItemsCount = value;

                    // Let derived classes react to the change
                    HandleProvidedItemsCountChanged(refOldValue, m_refProvidedItemsCount);

                    // Notify the change
                    NotifyPropertyChanged("ProvidedItemsCount");

                    // Notify listeners
                    RaiseProvidedItemsCountChanged(refOldValue, m_refProvidedItemsCount);
                }
            }
        }

        // Raised whenever ProvidedItemsCount changes
        public event IFWPropertyChangedEventHandler<Int64> ProvidedItemsCountChanged;

        // Raise ProvidedItemsCountChanged event
        protected void RaiseProvidedItemsCountChanged(Int64 refOldValue, Int64 refNewValue)
        {
            if(ProvidedItemsCountChanged != null)
            {
                ProvidedItemsCountChanged(
                    this, 
                    new IFWPropertyChangedEventArgs<Int64>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The object bindings resolve against; whether a new value is accepted is decided by
        /// ValidateBindingContextChange rather than a plain equality test.
        /// </summary>
        public object BindingContext
        {
            get { return m_refBindingContext; }
            protected set
            {
                object refOldValue = m_refBindingContext;
                if (ValidateBindingContextChange(refOldValue, value))
                {
                    // Set the new value
                    m_refBindingContext = value;

                    // Let derived classes react to the change
                    HandleBindingContextChanged(refOldValue, m_refBindingContext);

                    // Notify the change
                    NotifyPropertyChanged("BindingContext");

                    // Notify listeners
                    RaiseBindingContextChanged(refOldValue, m_refBindingContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<object> BindingContextChanged;

        protected void RaiseBindingContextChanged(object refOldValue, object refNewValue)
        {
            if (BindingContextChanged != null)
            {
                BindingContextChanged(
                    this, 
                    new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// True while the context came from a parent; once a local context is set, inherited ones
        /// are ignored.
        /// </summary>
        protected bool m_bIsBindingContextInherited = true;

        /// <summary>
        /// By default any different reference is accepted; overriding this can reject a change, and
        /// then no handler or event runs.
        /// </summary>
        protected  virtual bool ValidateBindingContextChange(object refOldValue, object refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleBindingContextChanged(object refOldValue, object refNewValue)
        {

        }

        /// <summary>
        /// Marks the context as local before assigning it, so a later inherited context can no
        /// longer replace it.
        /// </summary>
        public void SetLocalBindingContext(object context)
        {
            // Make sure the binding context is not inherited
            m_bIsBindingContextInherited = false;   // Explicit

            // Set new value
            BindingContext = context;   
        }

        /// <summary>
        /// An inherited context is applied only when the current one is itself inherited or none is
        /// set; a null local context therefore lets inheritance take over again. When the request
        /// is skipped the flag stays unchanged.
        /// </summary>
        public void SetInheritedBindingContext(object context)
        {
            // Make sure the binding context is inherited
            if (m_bIsBindingContextInherited || BindingContext == null) 
            {
                // Set new value
                BindingContext = context;
                
                // Make sure the binding context is inherited
                m_bIsBindingContextInherited = true;    // Implicit
            }
        }

        /// <summary>
        /// Passed on to the items a provider generates, so they share the temporary state of their
        /// source.
        /// </summary>
        public bool IsTemporary
        {
            get { return m_refIsTemporary; }
            set
            {
                // Record the old value
                bool refOldValue = m_refIsTemporary;
                if (ValidateIsTemporaryChange(refOldValue, value))
                {
                    // Set the new value
                    m_refIsTemporary = value;

                    // Let derived classes react to the change
                    HandleIsTemporaryChanged(refOldValue, m_refIsTemporary);

                    // Notify the change
                    NotifyPropertyChanged("IsTemporary");

                    // Notify listeners
                    RaiseIsTemporaryChanged(refOldValue, m_refIsTemporary);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsTemporaryChanged;

        protected void RaiseIsTemporaryChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTemporaryChanged != null)
            {
                IsTemporaryChanged(
                    this,
                    new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Default accepts only a real change of the flag; overrides may veto it.
        /// </summary>
        protected virtual bool ValidateIsTemporaryChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsTemporaryChanged(bool refOldValue, bool refNewValue)
        {

        }

        #endregion

        #region Virtual methods

        protected virtual void HandleFirstItemPositionChanged(
            Int64 refOldValue, 
            Int64 refNewValue)
        {

        }

        protected virtual void HandleProvidedItemsCountChanged(
            Int64 refOldValue, 
            Int64 refNewValue) 
        {

        }

        protected virtual void HandleServicesLocatorChanged(
            IIFWServicesLocator refOldValue, 
            IIFWServicesLocator refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Clearing the locator and context first raises their change notifications and handler
        /// calls so derived classes can unhook before the base is disposed.
        /// </summary>
        public override void Dispose()
        {
            ServicesLocator = null;
            BindingContext = null;
            base.Dispose();
        }
    }
}
