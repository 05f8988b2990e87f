/*
 * Panel item view model wrapping one external-asset descriptor. It copies the descriptor's name,
 * description, category and icon, and maps its availability into IsAvailable, IsHigherEdition,
 * IsPluginNeeded and UnAvailableErrorMessage. That mapping is recomputed whenever the descriptor
 * raises AvailabilityInfoChanged. The item offers itself as drag data and disables dragging while
 * a plugin is needed. The descriptor subscription made in the constructor is removed in Dispose.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class ExternalAssetsRepositoryItemVM : AbstractRepositoryInterfaceAssetPanelItem, IDraggablePanelItemVM
    {
        protected object m_refDraggedData;
        protected bool m_refCanBeDragged = true;
        

        /// <summary>
        /// Can be null if the constructor received null, and is set back to null by Dispose.
        /// </summary>
        protected SellaNex.Composer.Common.ExternalAssets.ComposerExternalAssetDescriptor m_refDescriptor;        

        public SellaNex.Composer.Common.ExternalAssets.ComposerExternalAssetDescriptor Descriptor { get { return m_refDescriptor; } }
        public override bool NeedsDeployment { get { return true; } }


        #region IDraggablePanelItemVM implementation

        public object DraggedData
        {
            get { return m_refDraggedData; }
            set
            {
                object refOldValue = m_refDraggedData;

                if (m_refDraggedData != value)
                {
                    m_refDraggedData = value;

                    NotifyPropertyChanged("DraggedData");

                    RaiseDraggedDataChanged(refOldValue, m_refDraggedData);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<object> DraggedDataChanged;

        protected void RaiseDraggedDataChanged(object refOldValue, object refNewValue)
        {
            if (DraggedDataChanged != null)
            {
                DraggedDataChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }


        public bool CanBeDragged
        {
            get { return m_refCanBeDragged; }
            set
            {
                bool refOldValue = m_refCanBeDragged;

                if (m_refCanBeDragged != value)
                {
                    m_refCanBeDragged = value;

                    NotifyPropertyChanged("CanBeDragged");

                    RaiseCanBeDraggedChanged(refOldValue, m_refCanBeDragged);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;

        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeDraggedChanged != null)
            {
                CanBeDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public string DragGhostKey
        {
            get { return null; }
        }

        #endregion


        public ExternalAssetsRepositoryItemVM(IIFWServicesLocator refServicesLocator, SellaNex.Composer.Common.ExternalAssets.ComposerExternalAssetDescriptor refDescriptor)
            : base(refServicesLocator)
        {
            m_refDescriptor = refDescriptor;

            // With a null descriptor, nothing is copied, availability is not computed and no
            // handler is attached, but DraggedData is still set.
            if (m_refDescriptor != null)
            {
                Name = m_refDescriptor.Name;
                Description = m_refDescriptor.Description;
                Category = m_refDescriptor.Category;
                Icon = m_refDescriptor.Icon;



                // Computed once here, then again on every availability change through
                // OnDescriptorAvailabilityInfoChanged.
                UpdateAvailabilityInfo();
                m_refDescriptor.AvailabilityInfoChanged += new IFWPropertyChangedEventHandler<IFWAvailabilityInfo>(OnDescriptorAvailabilityInfoChanged);
            }

            DraggedData = this;
        }

        public override IEnumerable<SellaNex.Composer.Common.ExternalAssets.ComposerExternalAssetDescriptor> GetExternalAssetDescriptors()
        {
            // Always a one-element list, never null, though its single entry is null when the
            // descriptor is null.
            return new List<ComposerExternalAssetDescriptor> { m_refDescriptor };
        }

        public override SellaNex.Composer.Common.ExternalAssets.ComposerCatalogDescriptor GetCatalogDescriptor() 
        {
            return m_refDescriptor != null ? m_refDescriptor.Catalog : null;
        }
        /// <summary>
        /// A plugin becoming needed (new value true) turns dragging off, and it turns back on when
        /// the value returns to false.
        /// </summary>
        protected override void HandleIsPluginNeededChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsPluginNeededChanged(refOldValue, refNewValue);
            CanBeDragged = !refNewValue;
        }
        /// <summary>
        /// IsAvailable is copied on every call. IsHigherEdition, IsPluginNeeded and the message are
        /// only ever set here, never reset by this method.
        /// </summary>
        protected void UpdateAvailabilityInfo()
        {
            if (m_refDescriptor != null)
            {
                IsAvailable = m_refDescriptor.AvailabilityInfo.IsAvailable;
                if (m_refDescriptor.AvailabilityInfo.IsAvailable == false)
                {                    
                    TextInfo oTextInfo = new CultureInfo("en-US", false).TextInfo;
                    // ToTitleCase leaves all-caps words unchanged, so the value is lowered first.
                    // For example, ENTERPRISE becomes enterprise, then Enterprise.
                    String strEditionLevel = oTextInfo.ToTitleCase(m_refDescriptor.AvailabilityInfo.EditionLevel.ToLowerInvariant());

                    if (m_refDescriptor.AvailabilityInfo.Error.HasFlag(IFWAvailabilityErrorCode.Error_XX_invalidEditionLevel) || m_refDescriptor.AvailabilityInfo.Error.HasFlag(IFWAvailabilityErrorCode.Error_XX_invalidEditionLevel))
                    {
                        // An invalid edition level marks the item as needing a higher edition. The
                        // message then links to pricing, for example "Requires [url=…]Composer
                        // Enterprise[/url]".
                        IsHigherEdition = true;


                        var strMcUrl = SellaNex.Common.IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/Pricing.aspx";
                        if (ServicesLocator != null && ServicesLocator.HasService<SellaNex.Network.IIFSClientService>())
                        {
                            strMcUrl = ServicesLocator.Resolve<SellaNex.Network.IIFSClientService>().GetMCAutoLoginUrl(strMcUrl);
                        }

                        UnAvailableErrorMessage = "Requires [url=" + strMcUrl + "]Composer " + strEditionLevel + "[/url]";
                    }

                    // A wrong dependency version or a failed check means a plugin is needed.
                    // Because this runs after the edition branch, its descriptor-supplied message
                    // overwrites the edition link when both flags apply.
                    if (m_refDescriptor.AvailabilityInfo.Error.HasFlag(IFWAvailabilityErrorCode.Error_XX_systemDependencyWrongVersion) ||
                        m_refDescriptor.AvailabilityInfo.Error.HasFlag(IFWAvailabilityErrorCode.Error_XX_failChecking))
                    {
                        IsPluginNeeded = true;

                        UnAvailableErrorMessage = m_refDescriptor.AvailabilityInfo.ErrorMessage;
                    }
                }
            }
        }

        private void OnDescriptorAvailabilityInfoChanged(object sender, IFWPropertyChangedEventArgs<IFWAvailabilityInfo> args)
        {
            UpdateAvailabilityInfo();
        }

        public override void Dispose()
        {
            // The handler is detached before the reference is cleared, so the descriptor stops
            // calling back into a disposed item. A second Dispose skips this block.
            if(m_refDescriptor != null)
            {
                m_refDescriptor.AvailabilityInfoChanged -= OnDescriptorAvailabilityInfoChanged;
                m_refDescriptor = null;
            }
            base.Dispose();
        }
    }
}
