/*
 * A view model for a collection-typed named value bound to a data source, showing one item of the
 * collection at a time as a child property view. UpdateOpenedItemView rebuilds OpenedItemView
 * whenever PropertiesProvider, ItemsType, IsItemOpened or OpenedItemIndex changes. The view exists
 * only while NamedValue, IsItemOpened and PropertiesProvider are all set. ItemsType follows
 * NamedValue and is read from its definition's collection value type. The provider, the items type
 * and the opened view are held with AddReference/RemoveReference under fixed string keys and
 * released when replaced. Changes to the binding service client and the undimmed named value are
 * passed down to the opened item view.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class CollectionValueViewForBindingSourceVM : NamedValueViewForBindingSourceVM
    {
        // ---------------------------------------------------------

        #region PropertiesProvider
        // ----- reference --------------------
        protected SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider m_refPropertiesProvider;

        // ----- public property ----------------
        public SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider PropertiesProvider
        {
            get { return m_refPropertiesProvider; }
            set 
            {
                SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider refOldValue = m_refPropertiesProvider;
                if (m_refPropertiesProvider != value)
                {
                    m_refPropertiesProvider = value;
                    // The handler runs before the notifications here, so the item view is already
                    // rebuilt for the new provider when listeners hear of it.
                    HandlePropertiesProviderChanged(refOldValue, m_refPropertiesProvider);
                    this.NotifyPropertyChanged("PropertiesProvider");
                    RaisePropertiesProviderChanged(refOldValue, m_refPropertiesProvider);
                }
            }
        }
        
        // ----- event ----------------
        public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider> PropertiesProviderChanged;

        // ----- RaiseEvent -----------------
        protected void RaisePropertiesProviderChanged(SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider refOldValue, SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider refNewValue)
        {
            if (PropertiesProviderChanged != null)
                PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider>(refOldValue, refNewValue));
        }
        #endregion

        // --------------------------------------

        #region IsItemOpened
        // ---------- property -----------
        protected bool m_refIsItemOpened = false;

        /// <summary>
        /// Starts false, so no item view is built until this is set true.
        /// </summary>
        public bool IsItemOpened
        {
            get { return m_refIsItemOpened; }
            set
            {
                bool refOldValue = m_refIsItemOpened;
                if (m_refIsItemOpened != value)
                {
                    // Here the notification and the event fire before HandleIsItemOpenedChanged,
                    // so listeners see the new flag while OpenedItemView still reflects the old
                    // state.
                    m_refIsItemOpened = value;
                    this.NotifyPropertyChanged("IsItemOpened");
                    RaiseIsItemOpenedChanged(refOldValue, m_refIsItemOpened);
                    HandleIsItemOpenedChanged(refOldValue, m_refIsItemOpened);
                }
            }
        }

        // ------- event ---------
        public event IFWPropertyChangedEventHandler<bool> IsItemOpenedChanged;

        // ------- RaiseEvent ------
        protected void RaiseIsItemOpenedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsItemOpenedChanged != null)
                IsItemOpenedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        // ---------------------------------------------------------

        #region OpenedItemIndex
        // ---------- property -----------
        protected int m_refOpenedItemIndex = 1;

        /// <summary>
        /// The index is written into the binding path as "[n]". With the initial value of 1 the
        /// path ends in "/[1]".
        /// </summary>
        public int OpenedItemIndex
        {
            get { return m_refOpenedItemIndex; }
            set
            {
                int refOldValue = m_refOpenedItemIndex;
                if (m_refOpenedItemIndex != value)
                {
                    // As with IsItemOpened, listeners are told before the item view is rebuilt for
                    // the new index.
                    m_refOpenedItemIndex = value;
                    this.NotifyPropertyChanged("OpenedItemIndex");
                    RaiseOpenedItemIndexChanged(refOldValue, m_refOpenedItemIndex);
                    HandleOpenedItemIndexChanged(refOldValue, m_refOpenedItemIndex);
                }
            }
        }

        // ------- event ---------
        public event IFWPropertyChangedEventHandler<int> OpenedItemIndexChanged;

        // ------- RaiseEvent ------
        protected void RaiseOpenedItemIndexChanged(int refOldValue, int refNewValue)
        {
            if (OpenedItemIndexChanged != null)
                OpenedItemIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        #endregion

        // ---------------------------------------------------------

        #region ItemsType
        // ------ reference -------------
        protected DesignTypeVM m_refItemsType;

        public DesignTypeVM ItemsType
        {
            get { return m_refItemsType; }
            set 
            {
                DesignTypeVM refOldValue = m_refItemsType;
                if (m_refItemsType != value)
                {
                    m_refItemsType = value;
                    // Reference counting and the view rebuild happen before ItemsType listeners
                    // are notified.
                    HandleItemsTypeChanged(refOldValue, m_refItemsType);
                    this.NotifyPropertyChanged("ItemsType");
                    RaiseItemsTypeChanged(refOldValue, m_refItemsType);
                }
            }
        }
        
        // ------- event ---------
        public event IFWPropertyChangedEventHandler<DesignTypeVM> ItemsTypeChanged;

        // ------- RaiseEvent ------
        protected void RaiseItemsTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            if (ItemsTypeChanged != null)
                ItemsTypeChanged(this, new IFWPropertyChangedEventArgs<DesignTypeVM>(refOldValue, refNewValue));
        }
        #endregion

        // ----------------------------------------------------

        #region OpenedItemView
        // --------- reference ----------
        protected NamedValueViewVM m_refOpenedItemView;

        // --------- public property -------
        [IFWRegisterChild]
        public NamedValueViewVM OpenedItemView
        {
            get { return m_refOpenedItemView; }
            set 
            {
                NamedValueViewVM refOldValue = m_refOpenedItemView;
                if (m_refOpenedItemView != value)
                {
                    // OpenedItemViewChanged is raised before the handler updates reference counts
                    // and the IsCollectionItem flags.
                    m_refOpenedItemView = value;
                    this.NotifyPropertyChanged("OpenedItemView");
                    RaiseOpenedItemViewChanged(refOldValue, m_refOpenedItemView);
                    HandleOpenedItemViewChanged(refOldValue, m_refOpenedItemView);
                }
            }
        }

        // ---------- Event ---------
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> OpenedItemViewChanged;

        // ---------- RaiseEvent ------
        protected void RaiseOpenedItemViewChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (OpenedItemViewChanged != null)
                OpenedItemViewChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }
        #endregion

        // ---------------------------------------------------------
        #region constructor
        public CollectionValueViewForBindingSourceVM(IIFWServicesLocator refServicesLocator, SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider refPropertiesProvider, NamedValueEditor refEditor, DesignNamedValueVM refUndimmedNamedValue, BindingServiceClientVM refBindingServiceClient)
            : base(refServicesLocator, refEditor, refUndimmedNamedValue, refBindingServiceClient)
        {
            // This goes through the property rather than the field, so the provider is referenced
            // and UpdateOpenedItemView runs once the base constructor has finished.
            this.PropertiesProvider = refPropertiesProvider;
        }
        #endregion

        // ---------------------------------------------------

        #region handle changed events
        protected override void HandleNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            // The base handling runs first, so NamedValue is current when ItemsType is derived
            // from it.
            base.HandleNamedValueChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                // Setting ItemsType to null releases its reference. When both old and new values
                // are set, ItemsType passes through null, so the view is rebuilt twice.
                this.ItemsType = null;
            }
            if (refNewValue != null)
            {
                // ItemsType comes from the new value's definition, read as a
                // DesignCollectionTypeVM.
                DesignCollectionTypeVM refType = refNewValue.Definition.ValueType as DesignCollectionTypeVM;
                this.ItemsType = refType.ItemsType;
            }
        }

        protected virtual void HandlePropertiesProviderChanged(SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider refOldValue, SellaNex.Composer.Common.Interfaces.Providers.IPropertiesProvider refNewValue)
        {
            // The "CVVFBS_HDCC" key must match the one released in Dispose.
            if (refOldValue != null)
                refOldValue.RemoveReference("CVVFBS_HDCC");
            if (refNewValue != null)
                refNewValue.AddReference("CVVFBS_HDCC");
            // A new provider can resolve item properties differently, so the opened view is
            // rebuilt.
            UpdateOpenedItemView();
        }

        protected virtual void HandleItemsTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.RemoveReference("CVVFBS_HITC");
            if (refNewValue != null)
                refNewValue.AddReference("CVVFBS_HITC");
            // The item view is rebuilt because the type of the collection's items has changed.
            UpdateOpenedItemView();
        }

        protected virtual void HandleIsItemOpenedChanged(bool refOldValue, bool refNewValue)
        {
            UpdateOpenedItemView();
        }

        protected virtual void HandleOpenedItemIndexChanged(int refOldValue, int refNewValue)
        {
            UpdateOpenedItemView();
        }

        protected virtual void HandleOpenedItemViewChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The cast expects the opened view to be a NamedValueViewForBindingSourceVM, the type
            // CreatePropertyView produces. A detached view is unmarked as a collection item before
            // its reference is dropped.
            if (refOldValue != null)
            {
                ((NamedValueViewForBindingSourceVM)refOldValue).IsCollectionItem = false;
                refOldValue.RemoveReference("CVVFBS_HOIVC");
            }
            if (refNewValue != null)
            {
                // The new view is referenced before it is flagged, the reverse of the release
                // order above.
                refNewValue.AddReference("CVVFBS_HOIVC");
                ((NamedValueViewForBindingSourceVM)refNewValue).IsCollectionItem = true;
            }
        }

        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);
            // The opened item view shares this view's binding service client, so a new client is
            // forwarded to it.
            if (this.OpenedItemView != null)
                this.OpenedItemView.BindingServiceClient = refNewValue;
        }

        protected override void HandleUndimmedNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleUndimmedNamedValueChanged(refOldValue, refNewValue);
            // The undimmed named value is forwarded in the same way, through a cast to the
            // binding-source view type.
            if (this.OpenedItemView != null)
                ((NamedValueViewForBindingSourceVM)this.OpenedItemView).UndimmedNamedValue = refNewValue;
        }
        #endregion

        // ---------------------------------------------------

        protected void UpdateOpenedItemView()
        {
            // Any missing prerequisite clears the view, which releases the old one through
            // HandleOpenedItemViewChanged.
            if (NamedValue != null && IsItemOpened && PropertiesProvider != null)
            {
                // The item path is the collection's binding name plus an indexer. For example,
                // BindingName "Orders" with OpenedItemIndex 2 gives "Orders/[2]".
                string refRelativePath = ((SellaNex.Composer.Common.DesignPropertyDefinitionVM)NamedValue.Definition).BindingName + "/[" + OpenedItemIndex + "]";
                // The key passed here is the same one released at the end of this block, once the
                // view has been built from the property.
                DesignPropertyVM refProperty = PropertiesProvider.GetPropertyForBindingPath(refRelativePath, "CVVFBS_UIP");
                PropertyEditor refPropertyEditor = ((SellaNex.Composer.Common.DesignPropertyDefinitionVM)refProperty.Definition).CreatePropertyEditor(refProperty);
                // Each rebuild assigns a new view instance even when the index is unchanged. The
                // setter then releases the previous view and marks the new one as a collection
                // item.
                OpenedItemView = NamedValueViewForBindingSourceVM.CreatePropertyView(PropertiesProvider, BindingServiceClient, refPropertyEditor, UndimmedNamedValue);
                refProperty.RemoveReference("CVVFBS_UIP");
            }
            else
                OpenedItemView = null;
        }

        public override void Dispose()
        {
            // Dispose releases the provider under the key used by HandlePropertiesProviderChanged.
            // It clears the field directly, so no rebuild or notifications run.
            if (this.m_refPropertiesProvider != null)
            {
                this.m_refPropertiesProvider.RemoveReference("CVVFBS_HDCC");
                this.m_refPropertiesProvider = null;
            }
            base.Dispose();
        }
    }
}
