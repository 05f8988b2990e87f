/*
 * Keeps an observable collection of item providers wired to this visual model. Replacing the whole
 * collection through Providers detaches the old providers and attaches the new ones. Single adds
 * and removes arrive through the collection's extended-info events, which keep referencers, the
 * model listener, tree notifications and each provider's VisualContext in step. A tree handler for
 * provided-item changes is registered while the collection holds providers and is re-raised as
 * ProviderUpdated. Child lookups see only visual providers whose Visual is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Visuals
{
    public class CollectionModel : ContainableVisualModel
    {
        #region members
        /// <summary>
        /// Backing store for Providers; assign it only through the property so event subscriptions
        /// and referencers move with it.
        /// </summary>
        protected  IFWObservableCollectionEx<CollectionItemProviderModel> m_refProviders;
		/// <summary>
		/// Deferred LINQ query over the current Providers collection, re-evaluated on every use, so
		/// later adds, removes and Visual changes show up without rebuilding it.
		/// </summary>
		protected IEnumerable<VisualCollectionItemProviderModel> m_lstNestedVisualModelCollection;
        #endregion

        #region properties

        /// <summary>
        /// The VisualContext
        /// </summary>
        /// <remarks>
        /// According to VisualContext set, modifies the VisualContext of the Providers
        /// </remarks>
        public override VisualContext VisualContext
        {
            get
            {
                return m_refVisualContext;
            }
            set
            {
                // get the old value
                VisualContext refOldValue = m_refVisualContext;

                // Only a different context triggers the steps below; the order is handle, notify,
                // raise event, then push the new context to the providers.
                if (m_refVisualContext!=value)
                {
                    m_refVisualContext = value ;

                    // handle VisualContext change
                    HandleVisualContextChanged(refOldValue,m_refVisualContext);

                    // notify new value
                    NotifyPropertyChanged("VisualContext");

                    // Listeners of this event run before PostProcessVisualContextChanged, so at
                    // that point the providers still hold the old context.
                    RaiseVisualContextChanged(refOldValue, m_refVisualContext);
                    // job in PostProcessVisualContextChanged
                    PostProcessVisualContextChanged();
                }
            }
        }

        /// <summary>
        /// Contained Visual models
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<CollectionItemProviderModel> Providers
        {
            get
            {
                return m_refProviders;
            }
            set
            {
                IFWObservableCollectionEx<CollectionItemProviderModel> refOldValue = m_refProviders;

                // Assigning the same collection instance is refused, which prevents subscribing
                // the handlers twice.
                if (ValidateItemsChange(refOldValue, value) == true)
                {
                    // set a new collection
                    this.m_refProviders = value;

                    // Do all after modification Job
                    this.HandleProvidersChanged(refOldValue, this.m_refProviders);

                    // Notify providers change
                    this.NotifyPropertyChanged("Providers", refOldValue, value);

                    // Raise providers event change
                    this.RaiseItemsChanged(refOldValue, this.m_refProviders);
                }
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Raised when the Providers collection is replaced
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<CollectionItemProviderModel>> ProvidersChanged;

        /// <summary>
        /// Replacement notification with old and new collections; invoked only from the Providers
        /// setter after the handlers are moved.
        /// </summary>
        protected void RaiseItemsChanged(IFWObservableCollectionEx<CollectionItemProviderModel> refOldValue, IFWObservableCollectionEx<CollectionItemProviderModel> refNewValue)
        {
            if (ProvidersChanged != null)
            {
                ProvidersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<CollectionItemProviderModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raised when the items of a provider change
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<CollectionItemProviderModel>> ProviderUpdated;

        /// <summary>
        /// Forwards the provider carried by a ProvidedItemsChanged tree event to ProviderUpdated
        /// subscribers.
        /// </summary>
        protected void RaiseProviderUpdated(CollectionItemProviderModel refArgument)
        {
            if (ProviderUpdated != null)
            {
                ProviderUpdated(this, new IFWGenericEventArgs<CollectionItemProviderModel>(refArgument));
            }
        }
        #endregion


        public CollectionModel()
        {
			// Goes through the setter so the new collection gets its add/remove handlers; the old
			// value is null, so only the attach branch of HandleProvidersChanged runs.
			Providers = new IFWObservableCollectionEx<CollectionItemProviderModel>();
		}

        /// <summary>
        ///     Called when a provider is removed from the collection
        /// </summary>
        protected void OnProvidersItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Null when the removed item is not a provider; the listener is still notified, with
            // null.
            CollectionItemProviderModel refProvider = e.Item as CollectionItemProviderModel;

            if (ModelListener != null)
            {
                ((ModelListener as ICollectionModelListener)).NotifyProviderRemoved(refProvider);
            }

            // A data source provider whose Uri is a resource property value has that Resource
            // cleared before this model stops referencing it.
            if (refProvider != null)
            {
                //La resource actuellement attachée à cette datasource n'a plus de raison d'être.
                if (refProvider is DataSourceCollectionItemProviderModel
                    && (refProvider as DataSourceCollectionItemProviderModel).DataSource != null
                    && (refProvider as DataSourceCollectionItemProviderModel).DataSource.Uri is ResourcePropertyValueModel)
                {
                    ResourcePropertyValueModel refResourcePropertyValueModel =
                        (refProvider as DataSourceCollectionItemProviderModel).DataSource.Uri as ResourcePropertyValueModel;
                    refResourcePropertyValueModel.Resource = null;
                }

                refProvider.RemoveReferencer(this);
            }

            NotifyItemRemovedFromCollection("Providers", e.Item, e.Position);

            // The provider's context is cleared only after the removal notification has been sent.
            if (e.Item is CollectionItemProviderModel)
                (e.Item as CollectionItemProviderModel).VisualContext = null;

            // Pairs with the Count == 1 registration in OnProvidersItemAdded: removing the last
            // provider drops the tree handler.
            if (Providers.Count == 0)
                RemoveTreeEventHandler(ProvidedItemsChangedEventArgs.ProvidedItemsChangedEvent, new IFWTreeEventHandler(OnProvidedItemsChanged));
        }


        /// <summary>
        ///     Called when a provider is added to the collection
        /// </summary>
        protected void OnProvidersItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            CollectionItemProviderModel refProvider = e.Item as CollectionItemProviderModel;

            // The referencer is added before the listener is notified, so the provider already
            // knows this model when listeners react.
            if (refProvider != null)
            {
                refProvider.AddReferencer(this);
            }

            if (ModelListener != null)
            {
                ((ModelListener as ICollectionModelListener)).NotifyProviderAdded(e.Position,refProvider);
            }

            // New providers inherit this model's current VisualContext.
            if (e.Item is CollectionItemProviderModel)
                (e.Item as CollectionItemProviderModel).VisualContext = VisualContext;

            NotifyItemAddedInCollection("Providers", e.Item, e.Position);

            // Count == 1 means the collection was empty before this add, so the handler is
            // registered once; a second add gives Count == 2 and registers nothing.
            if (Providers.Count == 1)
                AddTreeEventHandler(ProvidedItemsChangedEventArgs.ProvidedItemsChangedEvent, new IFWTreeEventHandler(OnProvidedItemsChanged));
        }

    
        /// <summary>
        /// Assumes the tree event arguments are ProvidedItemsChangedEventArgs.
        /// </summary>
        protected void OnProvidedItemsChanged(IFWTreeViewModel refSource , IFWTreeEventArgs e)
        {
            RaiseProviderUpdated((e as ProvidedItemsChangedEventArgs).Provider);
        }


		/// <summary>
		/// Called when a provider visual changes
		/// </summary>
		protected void OnVisualProviderVisualChanged(object sender, IFWPropertyChangedEventArgs<ContainableVisualModel> args)
		{
			// Moves the parent link when a visual provider swaps its Visual: the old visual loses
			// this parent, the new one gains it.
			if (null != args.OldValue)
				args.OldValue.ParentNode = null;
			if (null != args.NewValue)
				args.NewValue.ParentNode = this;
		}

		#region AbstractModel Members

		/// <summary>
		/// Counts only visual providers with a Visual; with one data source provider and two visual
		/// providers, one lacking a Visual, the result is 1.
		/// </summary>
		public override int GetChildrenCount()
		{
			return m_lstNestedVisualModelCollection.Count();
		}


		public override IPresentationModelNode GetChild(int nIndex)
		{
			// The index runs over the same filtered sequence, so index 0 is the first visual
			// provider with a Visual, not necessarily Providers[0].
			return m_lstNestedVisualModelCollection.ElementAt(nIndex).Visual;
		}


		public override IPresentationModelNode GetChild(string strName)
		{
			// Returns the first visual whose Name matches, or null when none does.
			return (from visualProvider in m_lstNestedVisualModelCollection
					where visualProvider.Visual != null && visualProvider.Visual.Name == strName
					select visualProvider.Visual).FirstOrDefault();
		}

		#endregion


        #region IIFWModifiableModel Members
        #region Validatation / Handling / Post Handling (Change Notifier)
        
        /// <summary>
        /// Returns true only for a different reference; null to null is refused as identical.
        /// </summary>
        protected virtual bool ValidateItemsChange(IFWObservableCollectionEx<CollectionItemProviderModel> refOldValue, IFWObservableCollectionEx<CollectionItemProviderModel> refRequestedValue)
        {
            // always refuse identical value
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Actual operation on observer behind providers change
        /// </summary>
        protected virtual void HandleProvidersChanged(IFWObservableCollectionEx<CollectionItemProviderModel> refOldValue, IFWObservableCollectionEx<CollectionItemProviderModel> refNewValue)
        {
            // Detach runs before attach: old providers lose their context, the collection's
            // handlers are unsubscribed, then referencers are removed.
            if (refOldValue != null)
            {
                foreach (CollectionItemProviderModel provider in refOldValue)
                    provider.VisualContext = null;


                // unregister events
                refOldValue.ItemRemovedWithExtendedInfos -= OnProvidersItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnProvidersItemAdded;
                // Mirrors the registration condition below, so the tree handler is removed only
                // when the old collection could have added it.
                if (refOldValue.Count > 0)
                    RemoveTreeEventHandler(ProvidedItemsChangedEventArgs.ProvidedItemsChangedEvent, new IFWTreeEventHandler(OnProvidedItemsChanged));
                
                // remove referencer before clearing collection (event add item)
                foreach (CollectionItemProviderModel provider in refOldValue)
                {
                    provider.RemoveReferencer(this);

                    //Nullifier le visuel sur les visualsProvider
					if (provider is VisualCollectionItemProviderModel && (provider as VisualCollectionItemProviderModel).Visual != null)
						(provider as VisualCollectionItemProviderModel).Visual.RequestUnreferenceModel(null);
				}

                // Cleared until a new collection rebuilds the query.
                m_lstNestedVisualModelCollection = null;
            }

            if (refNewValue != null)
            {
                foreach (CollectionItemProviderModel provider in refNewValue)
                    // add reference
                    provider.AddReferencer(this);

                // register to events 
                refNewValue.ItemRemovedWithExtendedInfos += OnProvidersItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnProvidersItemAdded;
                // An empty new collection registers nothing here; OnProvidersItemAdded registers
                // on the first add.
                if (refNewValue.Count > 0)
                    AddTreeEventHandler(ProvidedItemsChangedEventArgs.ProvidedItemsChangedEvent, new IFWTreeEventHandler(OnProvidedItemsChanged));

                // Captures refNewValue, not the field, so the query tracks this collection
                // instance.
                m_lstNestedVisualModelCollection = from item in refNewValue
                                                   where item is VisualCollectionItemProviderModel && (item as VisualCollectionItemProviderModel).Visual != null
                                                   select item as VisualCollectionItemProviderModel;

                // Contexts are pushed last, once referencers and handlers are in place.
                foreach (CollectionItemProviderModel provider in refNewValue)
                    provider.VisualContext = VisualContext;
            }
        }

        /// <summary>
        /// Re-applies this model's context to every current provider.
        /// </summary>
        protected virtual void PostProcessVisualContextChanged()
        {
			if (Providers != null)
				foreach (CollectionItemProviderModel provider in Providers)
					provider.VisualContext = VisualContext;
        }
        #endregion
		#endregion


		#region IIFWCloneable Members

		/// <summary>
		/// Cloning builds a fresh collection and adds clones of the source providers, so the copy
		/// shares no provider instances with the source.
		/// </summary>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);
			if (refObj is CollectionModel)
			{
				CollectionModel refSrc = refObj as CollectionModel;
				// Assigning through the property detaches any existing providers first; each later
				// Add then runs OnProvidersItemAdded for the clone.
				Providers = new IFWObservableCollectionEx<CollectionItemProviderModel>();
				if (refSrc.Providers != null)
				{
					foreach (CollectionItemProviderModel refProvider in refSrc.Providers)
					{
						Providers.Add(refProvider.Clone(refServicesLocator) as CollectionItemProviderModel);
					}
				}
			}
		}

		#endregion


        /// <summary>
        /// Removing from Providers fires OnProvidersItemRemoved, which removes the referencer and
        /// clears the provider's context before the base handling.
        /// </summary>
        protected override void UnreferenceModel(AbstractModel refModel)
        {
			CollectionItemProviderModel refProvider = refModel as CollectionItemProviderModel;
            if (refProvider != null && Providers != null)
            {
                Providers.Remove(refProvider);
            }

            base.UnreferenceModel(refModel);
        }

		#region OnChild
		/// <summary>
		/// Called when the model as a new child
		/// </summary>
		protected override void OnChildAdded(object sender, IFWTreeViewModel e)
		{
			// For a visual provider, sets this model as its visual's parent and subscribes to
			// VisualChanged so later Visual swaps keep the parent link.
			base.OnChildAdded(sender, e);
			VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = e as VisualCollectionItemProviderModel;
			if (refVisualCollectionItemProviderModel != null)
			{
				if (refVisualCollectionItemProviderModel.Visual != null)
				{
					refVisualCollectionItemProviderModel.Visual.ParentNode = this;
				}
				refVisualCollectionItemProviderModel.VisualChanged += OnVisualProviderVisualChanged;
			}
		}


		/// <summary>
		/// Called when the model looses a child
		/// </summary>
		protected override void OnChildRemoved(object sender, IFWTreeViewModel e)
		{
			// Unsubscribes first, so no further Visual swaps re-parent, then detaches the current
			// visual's parent link.
			base.OnChildRemoved(sender, e);
			VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = e as VisualCollectionItemProviderModel;
			if (refVisualCollectionItemProviderModel != null)
			{
				refVisualCollectionItemProviderModel.VisualChanged -= OnVisualProviderVisualChanged;
				if (refVisualCollectionItemProviderModel.Visual != null)
				{
					refVisualCollectionItemProviderModel.Visual.ParentNode = null;
				}
			}
		}
		#endregion


        #region IIFWModifiableModel Members

        /// <summary>
        /// When bUnreferenceVisual is true the provider's Visual must be set, as it is dereferenced
        /// without a check; the Visual is cleared before the provider leaves Providers.
        /// </summary>
        public void RemoveVisualProvider(VisualCollectionItemProviderModel refVisualCollectionItemProviderModel, bool bUnreferenceVisual = true)
        {
            if (bUnreferenceVisual)
            {
                refVisualCollectionItemProviderModel.Visual.RequestUnreferenceModel(null);
            }
            refVisualCollectionItemProviderModel.Visual = null;
            Providers.Remove(refVisualCollectionItemProviderModel);
        }

        /// <summary>
        /// The data source is cleared before removal, so OnProvidersItemRemoved finds no DataSource
        /// and leaves any resource untouched.
        /// </summary>
        public void RemoveDataSource(DataSourceCollectionItemProviderModel refDataSourceCollectionItemProviderModel)
        {
            refDataSourceCollectionItemProviderModel.DataSource = null;
            Providers.Remove(refDataSourceCollectionItemProviderModel);
        }


        #endregion
    }
}
