using System;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Licensing;
using SellaNex.MVVM;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.ExternalAssets
{
    // ComposerExternalAssetDescriptor
    /// <summary>
    /// Represents the view model of IFW external asset.
    /// </summary>
    public class ComposerExternalAssetDescriptor : IFWViewModel
    {
        #region Fields

        /// <summary>
        /// The IFW external asset summary.
        /// </summary>
        protected IFWExternalAssetSummary     m_refSummary;
        /// <summary>
        /// The name of the IFW external asset.
        /// </summary>
        protected string                      m_refName;
        /// <summary>
        /// The description of the IFW extenal asset.
        /// </summary>
        protected string                      m_refDescription;
        /// <summary>
        /// The URI of the icon of the IFW external asset.
        /// </summary>
        protected Uri                         m_refIcon;
        /// <summary>
        /// The category of the IFW external asset.
        /// </summary>
        protected string                      m_refCategory;
        /// <summary>
        /// The catalog of the IFW external asset.
        /// </summary>
        protected ComposerCatalogDescriptor   m_refCatalog;
        /// <summary>
        /// The availability info of the IFW external asset.
        /// </summary>
        protected IFWAvailabilityInfo         m_refAvailabilityInfo;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the IFW external asset summary.
        /// </summary>
        public IFWExternalAssetSummary Summary
        {
            get { return m_refSummary; }
            set
            {
                if (m_refSummary != value)
                {
                    m_refSummary = value;
                    NotifyPropertyChanged("Summary");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the IFW external asset.
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  IFW extenal asset description.
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Gets or sets the URI of the icon of the IFW external asset.
        /// </summary>
        public Uri Icon
        {
            get { return m_refIcon; }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// Gets or sets the category of the IFW external asset.
        /// </summary>
        public string Category
        {
            get { return m_refCategory; }
            set
            {
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }

        /// <summary>
        /// Gets or sets the catalog of the IFW external asset.
        /// </summary>
        public ComposerCatalogDescriptor Catalog
        {
            get { return m_refCatalog; }
            set
            {
                if (m_refCatalog != value)
                {
                    m_refCatalog = value;
                    NotifyPropertyChanged("Catalog");
                }
            }
        }

        /// <summary>
        /// Gets or sets the IFW external asset availability information.
        /// </summary>
        public IFWAvailabilityInfo AvailabilityInfo
        {
            get { return m_refAvailabilityInfo; }
            set
            {
                // The old value is captured before the check so the hook and the event can report
                // both ends of the change.
                IFWAvailabilityInfo refOldValue = m_refAvailabilityInfo;

                // Only the validator decides whether the value changes; by default it rejects an
                // unchanged value, and an override can veto others.
                if (ValidateAvailabilityInfoChange(refOldValue, value))
                {
                    m_refAvailabilityInfo = value;

                    // The subclass hook runs before PropertyChanged, so bindings read state the
                    // hook has already updated.
                    HandleAvailabilityInfoChanged(refOldValue, m_refAvailabilityInfo);
                    NotifyPropertyChanged("AvailabilityInfo");
                    RaiseAvailabilityInfoChanged(refOldValue, m_refAvailabilityInfo);
                }
            }
        }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<IFWAvailabilityInfo> AvailabilityInfoChanged;

        protected void RaiseAvailabilityInfoChanged(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refNewValue)
        {
            if (AvailabilityInfoChanged != null)
                AvailabilityInfoChanged(this, new IFWPropertyChangedEventArgs<IFWAvailabilityInfo>(refOldValue, refNewValue));
        }

        #endregion

        /// <summary>
        /// Returns true when the requested value may be stored. Overrides that drop the inequality
        /// test will raise events for unchanged values.
        /// </summary>
        protected virtual bool ValidateAvailabilityInfoChange(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called after the field is set and before any notification. Empty by default.
        /// </summary>
        protected virtual void HandleAvailabilityInfoChanged(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refNewValue)
        {
        }

        #region Constructors

        /// <summary>
        /// The default icon of the IFW external asset.
        /// </summary>
        protected readonly Uri   c_DEFAULT_EXTERNAL_ASSET_ICON   = new Uri("pack://application:,,,/Sellanex.Composer.ExternalAssets;Component/Resources/Images/ipc_ico_external_asset_96_idle.png", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Initializes a new instance of the <see cref="ComposerExternalAssetDescriptor" /> class.
        /// </summary>
        /// <param name="refCatalog">The  catalog of the IFW external asset.</param>
        /// <param name="refSummary">The IFW external asset summary.</param>
        public ComposerExternalAssetDescriptor(ComposerCatalogDescriptor refCatalog, IFWExternalAssetSummary refSummary)
        {
            // Catalog and Summary are set first because the name, icon and category below are read
            // from them; a null summary or catalog throws here.
            Catalog = refCatalog;

            Summary = refSummary;

            // The display name wins; the plain name is the fallback, even when it is null.
            if (Summary.DisplayName != null)
                Name = Summary.DisplayName;
            else
                Name = Summary.Name;

            Description = Summary.Description;

            // Icon precedence is the summary's icon, then the catalog's, then the built-in
            // default, so Icon is never left null.
            if (Summary.Icon != null)
                Icon = Summary.Icon;
            else if (Catalog.Icon != null)
                Icon = Catalog.Icon;
            else
                Icon = c_DEFAULT_EXTERNAL_ASSET_ICON;

            // An empty or null category falls back to the catalog name so the asset is always
            // grouped somewhere.
            Category = (String.IsNullOrEmpty(Catalog.Category) ? Catalog.Name : Catalog.Category);
            // The descriptor is read through the argument, which is the same object as Catalog.
            AvailabilityInfo = refCatalog.Descriptor.AvailabilityInfo;

            // The subscription keeps this instance reachable from the catalog descriptor until
            // Dispose removes it.
            refCatalog.Descriptor.AvailabilityInfoChanged += OnDescriptorAvailabilityInfoChanged;
        }

        /// <summary>
        /// Copies the descriptor's current availability rather than reading the event arguments, so
        /// the catalog stays the single source.
        /// </summary>
        private void OnDescriptorAvailabilityInfoChanged(object sender, EventArgs eventArgs)
        {
            if (Catalog != null && Catalog.Descriptor != null)
                AvailabilityInfo = Catalog.Descriptor.AvailabilityInfo;
        }
        #endregion
        /// <summary>
        /// Unsubscribes through the current Catalog. If Catalog was replaced after construction,
        /// the handler on the original descriptor stays attached.
        /// </summary>
        public override void Dispose()
        {
            if (Catalog != null && Catalog.Descriptor != null)
                Catalog.Descriptor.AvailabilityInfoChanged -= OnDescriptorAvailabilityInfoChanged;

            base.Dispose();
        }
    }
}
