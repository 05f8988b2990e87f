using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    /// <summary>
    /// Design view model for a data source reference node.
    /// </summary>
    public class DesignDataSourceReferenceNodeVM : DesignReferenceNodeVM<DataSourceReferenceContext>
    {
        #region DesignCollection Property

        /// <summary>
        /// Backing field for the DesignCollection property.
        /// <summary>
        protected DesignLocalCollectionVM m_refDesignCollection;

        /// <summary>
        /// The design collection containing the data source associated with this node.
        /// </summary>
        public DesignLocalCollectionVM DesignCollection
        {
            get
            {
                return m_refDesignCollection;
            }

            set
            {
                DesignLocalCollectionVM l_refOldValue = m_refDesignCollection;

                if (DesignCollection != value)
                {
                    m_refDesignCollection = value;
                    HandleDesignCollectionChanged(l_refOldValue, m_refDesignCollection);
                    NotifyPropertyChanged("DesignCollection");
                    RaiseDesignCollectionChanged(l_refOldValue, m_refDesignCollection);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the DesignCollection property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCollectionVM> DesignCollectionChanged;

        /// <summary>
        /// Raises the DesignCollectionChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignCollection property.</param>
        /// <param name="refNewValue">Thew new value of the DesignCollection property.</param>
        protected void RaiseDesignCollectionChanged(DesignLocalCollectionVM refOldValue, DesignLocalCollectionVM refNewValue)
        {
            if (DesignCollectionChanged != null)
            {
                DesignCollectionChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCollectionVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DesignDataSource Property

        /// <summary>
        /// Backing field for the DesignDataSource property.
        /// <summary>
        protected DesignCollectionDataSourceVM m_refDesignDataSource;

        /// <summary>
        /// The design data source associated with the reference context.
        /// </summary>
        public DesignCollectionDataSourceVM DesignDataSource
        {
            get
            {
                return m_refDesignDataSource;
            }

            set
            {
                DesignCollectionDataSourceVM l_refOldValue = m_refDesignDataSource;

                if (DesignDataSource != value)
                {
                    m_refDesignDataSource = value;
                    HandleDesignDataSourceChanged(l_refOldValue, m_refDesignDataSource);
                    NotifyPropertyChanged("DesignDataSource");
                    RaiseDesignDataSourceChanged(l_refOldValue, m_refDesignDataSource);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the DesignDataSource property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignCollectionDataSourceVM> DesignDataSourceChanged;

        /// <summary>
        /// Raises the DesignDataSourceChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignDataSource property.</param>
        /// <param name="refNewValue">Thew new value of the DesignDataSource property.</param>
        protected void RaiseDesignDataSourceChanged(DesignCollectionDataSourceVM refOldValue, DesignCollectionDataSourceVM refNewValue)
        {
            if (DesignDataSourceChanged != null)
            {
                DesignDataSourceChanged(this, new IFWPropertyChangedEventArgs<DesignCollectionDataSourceVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDataSourceReferenceNodeVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator for service resolution.</param>
        /// <param name="refReferenceContext">The reference context.</param>
        public DesignDataSourceReferenceNodeVM(IIFWServicesLocator refServicesLocator, DataSourceReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles the IsInitializedChanged event of the design collection. Determines whether the
        /// design data source can be built.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        protected void OnDesignCollectionIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                UpdateDataSource();
            }
            else
            {
                DesignDataSource = null;
            }
        }

        /// <summary>
        /// Handles the change of the data source provider model of the reference context.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        protected void OnReferenceContextDataSourceProviderChanged(object sender, IFWPropertyChangedEventArgs<Presentation.Model.CollectionItemProviders.DataSourceCollectionItemProviderModel> args)
        {
            UpdateDataSource();
        }

        /// <summary>
        /// Handler when the DesignCollection changes, resets reference management.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignCollection property.</param>
        /// <param name="refNewValue">The new value f the DesignCollection property.</param> 
        protected virtual void HandleDesignCollectionChanged(DesignLocalCollectionVM refOldValue, DesignLocalCollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The data source belongs to the old collection, so it is cleared and released
                // before the collection loses this node's hold.
                DesignDataSource = null;
                refOldValue.IsInitializedChanged -= OnDesignCollectionIsInitializedChanged;
                refOldValue.RemoveReference("DDSRN_HDCC");
            }

            if (refNewValue != null)
            {
                // The hold is taken before subscribing and resolving, so the collection is held
                // whenever this node uses it.
                refNewValue.AddReference("DDSRN_HDCC");
                refNewValue.IsInitializedChanged += OnDesignCollectionIsInitializedChanged;

                // The collection may already be initialized, in which case no IsInitializedChanged
                // event would arrive to build the data source.
                UpdateDataSource();
            }
        }

        /// <summary>
        /// Handler when the DesignDataSource changes, resets reference management.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignDataSource property.</param>
        /// <param name="refNewValue">The new value f the DesignDataSource property.</param> 
        protected virtual void HandleDesignDataSourceChanged(DesignCollectionDataSourceVM refOldValue, DesignCollectionDataSourceVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DDSRN_HDDSC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DDSRN_HDDSC");
            }
        }

        /// <summary>
        /// Handles the reference context change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleReferenceContextChanged(DataSourceReferenceContext refOldValue, DataSourceReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Clearing the collection also clears the data source and detaches the
                // initialization handler through HandleDesignCollectionChanged.
                DesignCollection = null;
                refOldValue.DataSourceProviderChanged -= OnReferenceContextDataSourceProviderChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.DataSourceProviderChanged += OnReferenceContextDataSourceProviderChanged;
                // The manager's result is cast with as, so a composite that is not a
                // DesignLocalCollectionVM leaves DesignCollection null.
                DesignLocalCompositeVM refComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refComposite: refNewValue.Collection, strDesignCompositeReferenceTag: "DDSRN_HRCC");
                DesignCollection = refComposite as DesignLocalCollectionVM;
                // This releases the temporary "DDSRN_HRCC" hold; the setter above has already
                // added the node's own hold, so the collection stays referenced.
                if (refComposite != null)
                {
                    refComposite.RemoveReference("DDSRN_HRCC");
                }
            }
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Updates the data source.
        /// </summary>
        protected void UpdateDataSource()
        {
            // A data source is resolved only from an initialized collection; otherwise any
            // existing one is cleared and later rebuilt when IsInitializedChanged reports true.
            if (DesignCollection != null && DesignCollection.IsInitialized && ReferenceContext != null)
            {
                if (ReferenceContext.DataSourceProvider != null)
                {
                    DesignDataSource = DesignCollection.GetDataSourceFromModel(refDataSourceModel: ReferenceContext.DataSourceProvider);
                }
                else
                {
                    DesignDataSource = null;
                }
            }
            else
            {
                DesignDataSource = null;
            }
        }

        #endregion
    }
}
