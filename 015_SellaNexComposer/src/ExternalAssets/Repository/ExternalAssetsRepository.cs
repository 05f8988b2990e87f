/*
 * Builds the composer's view of external assets from one or more folders and keeps it current. The
 * constructor wraps each folder path in a folder provider under a single multi-provider. Assigning
 * that provider creates a synchronized catalog collection bound to the provider's Descriptors,
 * with one catalog wrapper per source descriptor. Each catalog's assets join the flat
 * ExternalAssetDescriptors list when the catalog appears and leave it when the catalog goes, via
 * ItemAdded and ItemRemoved. Replacing the provider, or nulling it in Dispose, tears this chain
 * down in reverse, and Deploy and path lookups unwrap a catalog and forward to the current
 * provider.
 */
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ExternalAssets.Repository
{
    /// <summary>
    /// Provides external interface assets repository for composer.
    /// </summary>
    public class ExternalAssetsRepository : IFWViewModel
    {
        #region Protected members

        /// <summary>
        /// The current provider; replacing it drives the creation and disposal of
        /// m_refCatalogDescriptors.
        /// </summary>
        protected AbstractDescriptorsProvider m_refDescriptorsProvider = null;
        
        /// <summary>
        /// Holds one ComposerCatalogDescriptor per provider descriptor, built and disposed through
        /// the callbacks given in HandleDescriptorsProviderChanged.
        /// </summary>
        protected IFWSynchronizedCollection<Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor, ComposerCatalogDescriptor> m_refCatalogDescriptors = null;
        /// <summary>
        /// Flat list of the assets from all registered catalogs. It must exist before any catalog
        /// is registered, because RegisterCatalog adds to it without a null check.
        /// </summary>
        protected IFWObservableCollection<ComposerExternalAssetDescriptor> m_refExternalAssetDescriptors = null;

        #endregion
        #region Public members

        /// <summary>
        /// Name of the folder containing interface assets.
        /// </summary>
        public const string c_strEXTERNAL_ASSETS_FOLDER = "Interface Assets";

        #endregion
        #region Events related to public members

        public event IFWPropertyChangedEventHandler<AbstractDescriptorsProvider> DescriptorsProviderChanged = null;
        protected void RaiseDescriptorsProviderChanged(AbstractDescriptorsProvider refOldValue, AbstractDescriptorsProvider refNewValue)
        {
            if (DescriptorsProviderChanged != null)
            {
                DescriptorsProviderChanged(this, new IFWPropertyChangedEventArgs<AbstractDescriptorsProvider>(refOldValue, refNewValue));
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ComposerExternalAssetDescriptor>> ExternalAssetDescriptorsChanged = null;
        protected void RaiseExternalAssetDescriptorsChanged(IFWObservableCollection<ComposerExternalAssetDescriptor> refOldValue, IFWObservableCollection<ComposerExternalAssetDescriptor> refNewValue)
        {
            if (ExternalAssetDescriptorsChanged != null)
            {
                ExternalAssetDescriptorsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ComposerExternalAssetDescriptor>>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Public members

        public AbstractDescriptorsProvider DescriptorsProvider
        {
            get
            {
                return m_refDescriptorsProvider;
            }
            set
            {
                AbstractDescriptorsProvider refOldValue = m_refDescriptorsProvider;
                // The hook runs before PropertyChanged and the typed event, so when listeners hear
                // of a new provider, the catalog collection for it already exists.
                if (m_refDescriptorsProvider != value)
                {
                    m_refDescriptorsProvider = value;
                    HandleDescriptorsProviderChanged(refOldValue, m_refDescriptorsProvider);
                    NotifyPropertyChanged("DescriptorsProvider");
                    RaiseDescriptorsProviderChanged(refOldValue, m_refDescriptorsProvider);
                }
            }
        }
        public IFWSynchronizedCollection<Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor, ComposerCatalogDescriptor> CatalogDescriptors
        {
            get
            {
                return m_refCatalogDescriptors;
            }
            set
            {
                IFWSynchronizedCollection<Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor, ComposerCatalogDescriptor> refOldValue = m_refCatalogDescriptors;
                // Unlike the other two setters, this one raises no typed event, only the
                // property-change notification.
                if (m_refCatalogDescriptors != value)
                {
                    m_refCatalogDescriptors = value;
                    HandleCatalogDescriptorsChanged(refOldValue, m_refCatalogDescriptors);
                    NotifyPropertyChanged("CatalogDescriptors");
                }
            }
        }
        public IFWObservableCollection<ComposerExternalAssetDescriptor> ExternalAssetDescriptors
        {
            get
            {
                return m_refExternalAssetDescriptors;
            }
            set
            {
                IFWObservableCollection<ComposerExternalAssetDescriptor> refOldValue = m_refExternalAssetDescriptors;
                if (m_refExternalAssetDescriptors != value)
                {
                    m_refExternalAssetDescriptors = value;
                    HandleExternalAssetDescriptorsChanged(refOldValue, m_refExternalAssetDescriptors);
                    NotifyPropertyChanged("ExternalAssetDescriptors");
                    RaiseExternalAssetDescriptorsChanged(refOldValue, m_refExternalAssetDescriptors);
                }
            }
        }

        #endregion
        #region Public properties

        public IIFWServicesLocator ServicesLocator
        {
            get;
            protected set;
        }

        #endregion

        public ExternalAssetsRepository(IIFWServicesLocator refServicesLocator, string[] arrFolderPaths)
        {
            ServicesLocator = refServicesLocator;
            // Created before the provider is assigned, because assigning DescriptorsProvider
            // builds the catalogs and registers them, which adds into this list.
            ExternalAssetDescriptors = new IFWObservableCollection<ComposerExternalAssetDescriptor>();

            MultiDescriptorsProvider refMultiDescriptorsProvider = new MultiDescriptorsProvider(ServicesLocator);
            // Each path becomes its own folder provider; for example, two paths give a
            // multi-provider with two children. A null array throws here.
            foreach (string strPath in arrFolderPaths)
            {
                refMultiDescriptorsProvider.Providers.Add(new FolderDescriptorsProvider(ServicesLocator, strPath));
            }

            // This goes through the setter, so HandleDescriptorsProviderChanged builds
            // CatalogDescriptors at once.
            DescriptorsProvider = refMultiDescriptorsProvider;
        }

        #region Protected or private methods

        protected virtual void HandleDescriptorsProviderChanged(AbstractDescriptorsProvider refOldValue, AbstractDescriptorsProvider refNewValue)
        {
            if (refOldValue != null)
            {
                // The old catalog set is disposed and then nulled through the setter, which
                // unregisters its catalogs and unhooks the item events. All of this happens before
                // the old provider is released.
                if (CatalogDescriptors != null)
                {
                    CatalogDescriptors.Dispose();
                    CatalogDescriptors = null;
                }
                refOldValue.RemoveReference("EAR_ADP");
            }
            if (refNewValue != null)
            {
                // The same tag goes to AddReference here and to RemoveReference above, pairing the
                // two calls. The new collection is bound to the provider's Descriptors property,
                // and the three callbacks below decide inclusion, create the wrappers and finalize
                // them.
                refNewValue.AddReference("EAR_ADP");
                CatalogDescriptors = new IFWSynchronizedCollection<Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor, ComposerCatalogDescriptor>(refNewValue, "Descriptors", EvaluateCatalogDescriptorCreation, CreateCatalogDescriptor, FinalizeCatalogDescriptor);
            }
        }
        protected virtual void HandleCatalogDescriptorsChanged(IFWObservableCollection<ComposerCatalogDescriptor> refOldValue, IFWObservableCollection<ComposerCatalogDescriptor> refNewValue)
        {
            if (refOldValue != null)
            {
                // The old catalogs' assets are removed from the flat list before the item events
                // are detached.
                foreach (ComposerCatalogDescriptor refC in refOldValue)
                {
                    UnregisterCatalog(refC);
                }
                refOldValue.ItemAdded -= OnCatalogItemAdded;
                refOldValue.ItemRemoved -= OnCatalogItemRemoved;
            }

            if (refNewValue != null)
            {
                // Catalogs already present when the collection is assigned are registered by the
                // loop below; later ones come through OnCatalogItemAdded.
                refNewValue.ItemAdded += OnCatalogItemAdded;
                refNewValue.ItemRemoved += OnCatalogItemRemoved;
                foreach (ComposerCatalogDescriptor refC in refNewValue)
                {
                    RegisterCatalog(refC);
                }
            }
        }

        protected void OnCatalogItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // e.Param is cast with as, so a parameter of any other type arrives here as null.
            RegisterCatalog(e.Param as ComposerCatalogDescriptor);
        }

        protected void OnCatalogItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UnregisterCatalog(e.Param as ComposerCatalogDescriptor);
        }

        protected virtual void HandleExternalAssetDescriptorsChanged(IFWObservableCollection<ComposerExternalAssetDescriptor> refOldValue, IFWObservableCollection<ComposerExternalAssetDescriptor> refNewValue)
        {
        }

        /// <summary>
        /// Accepts every candidate, so each provider descriptor gets a catalog.
        /// </summary>
        protected bool EvaluateCatalogDescriptorCreation(Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor refCandidate)
        {
            return true;
        }
        protected ComposerCatalogDescriptor CreateCatalogDescriptor(Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor refSource)
        {
            return new ComposerCatalogDescriptor(refSource);
        }
        /// <summary>
        /// Finalizer callback passed to the synchronized collection; it disposes the wrapper it
        /// receives.
        /// </summary>
        protected void FinalizeCatalogDescriptor(ComposerCatalogDescriptor refItem)
        {
            refItem.Dispose();
        }

        protected void RegisterCatalog(ComposerCatalogDescriptor refCatalogDescriptor)
        {
            foreach (ComposerExternalAssetDescriptor refEADescriptor in refCatalogDescriptor.ExternalAssets)
            {
                ExternalAssetDescriptors.Add(refEADescriptor);
            }
        }
        protected void UnregisterCatalog(ComposerCatalogDescriptor refCatalogDescriptor)
        {
            // Does nothing for a null catalog, a catalog without an asset list, or a repository
            // whose flat list is null.
            if (refCatalogDescriptor != null && refCatalogDescriptor.ExternalAssets != null && ExternalAssetDescriptors != null)
            {
                foreach (ComposerExternalAssetDescriptor refEADescriptor in refCatalogDescriptor.ExternalAssets)
                {
                    ExternalAssetDescriptors.Remove(refEADescriptor);
                }
            }
        }
        #endregion

        public string Deploy(ComposerCatalogDescriptor refDescriptor, string strFolder)
        {
            // Unwraps the catalog to its source descriptor. The result is whatever the current
            // provider returns, which is the constructor's multi-provider unless it has been
            // replaced.
            return DescriptorsProvider.Deploy(refDescriptor.Descriptor, strFolder);
        }

        public string GetDescriptorPath(ComposerCatalogDescriptor refDescriptor)
        {
            return DescriptorsProvider.GetDescriptorPath(refDescriptor.Descriptor);
        }

        /// <summary>
        /// Gets a catalog reference by its converters provider name.
        /// </summary>
        /// <param name="strConvertersProviderName">Converters provider name.</param>
        /// <returns>Corresponding catalog if found, null otherwise.</returns>
        public ComposerCatalogDescriptor GetCatalogByConvertersProviderName(string strConvertersProviderName)
        {
            // The search follows the order of CatalogDescriptors, then each catalog's assets. The
            // first catalog holding a converter asset whose Name equals the argument (ordinal,
            // case-sensitive ==) wins, and an asset with a matching name that is not a converter
            // is skipped. Returns null when nothing matches.
            foreach (ComposerCatalogDescriptor refCatalogDescriptor in CatalogDescriptors)
            {
                foreach (ComposerExternalAssetDescriptor refComposerExternalAssetDescriptor in refCatalogDescriptor.ExternalAssets)
                {
                    if (refComposerExternalAssetDescriptor.Summary.IsConverter && refComposerExternalAssetDescriptor.Summary.Name == strConvertersProviderName)
                    {
                        return refCatalogDescriptor;
                    }
                }
            }

            return null;
        }

        #region IIFWDispsableObject

        public override void Dispose()
        {
            // Assigning null runs HandleDescriptorsProviderChanged with the old provider. That
            // disposes the catalogs, removes their assets from the list and calls RemoveReference,
            // all before base disposal.
            DescriptorsProvider = null;
            base.Dispose();
        }
        #endregion
    }
}
