using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    /// <summary>
    /// Describe a reference context dedicated to DataSource.
    /// </summary>
    public class DataSourceReferenceContext:ReferenceContext
    {
        #region Collection

        /// <summary>
        /// Stores the Collection value.
        /// </summary>
        protected CollectionModel m_refCollection;

        /// <summary>
        /// Occurs when the Collection value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CollectionModel> CollectionChanged;

        /// <summary>
        /// Gets or sets the Collection value.
        /// </summary>
        public CollectionModel Collection
        {
            get
            {
                return m_refCollection;
            }
            set
            {
                CollectionModel refOldValue = m_refCollection;
                // Reference comparison: reassigning the same collection raises nothing.
                if (refOldValue != value)
                {
                    m_refCollection = value;
                    // Derived from DataSourceProvider rather than set on its own; see
                    // UpdateDataSourceInfos.
                    HandleCollectionChanged(refOldValue, m_refCollection);
                    NotifyPropertyChanged("Collection");
                    RaiseCollectionChanged(refOldValue, m_refCollection);
                }
            }
        }

        /// <summary>
        /// Raises the CollectionChanged event.
        /// </summary>
        protected void RaiseCollectionChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            // Skipped when nobody has subscribed.
            if (null != CollectionChanged)
            {
                CollectionChanged(this, new IFWPropertyChangedEventArgs<CollectionModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DataSourceProvider

        /// <summary>
        /// Stores the DataSourceProvider value.
        /// </summary>
        protected DataSourceCollectionItemProviderModel m_refDataSourceProvider;

        /// <summary>
        /// Occurs when the DataSourceProvider value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DataSourceCollectionItemProviderModel> DataSourceProviderChanged;

        /// <summary>
        /// Gets or sets the DataSourceProvider value.
        /// </summary>
        public DataSourceCollectionItemProviderModel DataSourceProvider
        {
            get
            {
                return m_refDataSourceProvider;
            }
            set
            {
                DataSourceCollectionItemProviderModel refOldValue = m_refDataSourceProvider;
                // Reference comparison: only a different provider instance recomputes Collection.
                if (refOldValue != value)
                {
                    m_refDataSourceProvider = value;
                    // Runs before DataSourceProviderChanged is raised, so when listeners hear of
                    // the new provider, Collection already matches it and CollectionChanged has
                    // fired.
                    HandleDataSourceProviderChanged(refOldValue, m_refDataSourceProvider);
                    NotifyPropertyChanged("DataSourceProvider");
                    RaiseDataSourceProviderChanged(refOldValue, m_refDataSourceProvider);
                }
            }
        }

        /// <summary>
        /// Raises the DataSourceProviderChanged event.
        /// </summary>
        protected void RaiseDataSourceProviderChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (null != DataSourceProviderChanged)
            {
                DataSourceProviderChanged(this, new IFWPropertyChangedEventArgs<DataSourceCollectionItemProviderModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a new instance of DataSourceReferenceContext.
        /// </summary>
        /// <param name="refDataSourceProvider">A DataSourceProviderModel.</param>
        public DataSourceReferenceContext(DataSourceCollectionItemProviderModel refDataSourceProvider)
        {
            // The setter's hook fills Collection from the provider's parent, so no separate
            // assignment is needed.
            DataSourceProvider = refDataSourceProvider;
        }

        #endregion

        #region Overidables

        /// <summary>
        /// Handles the CollectionChanged event
        /// </summary>
        /// <param name="refOldValue">The old Collection value.</param>
        /// <param name="refNewValue">The new Collection value.</param>
        protected virtual void HandleCollectionChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
        }

        /// <summary>
        /// Handles the DataSourceProviderChanged event
        /// </summary>
        /// <param name="refOldValue">The old DataSourceProvider value.</param>
        /// <param name="refNewValue">The new DataSourceProvider value.</param>
        protected virtual void HandleDataSourceProviderChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            // Overrides must call the base to keep Collection in step with the provider.
            UpdateDataSourceInfos();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Collection is the provider's parent when that parent is a CollectionModel. Any other
        /// parent type, a null parent or a null provider gives null.
        /// </summary>
        protected void UpdateDataSourceInfos()
        {
            if (null != DataSourceProvider)
                Collection = DataSourceProvider.Parent as CollectionModel;
            else
                Collection = null;
        }

        #endregion

        #region IDisposable interface

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public override void Dispose()
        {
            // Only Collection is cleared, raising CollectionChanged with null. DataSourceProvider
            // keeps its reference, so Collection no longer matches it after disposal.
            Collection = null;

            base.Dispose();
        }

        #endregion
    }
}
