#region Usings

using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Properties;

using SellaNex.Composer.Contracts;
using SellaNex.Helpers;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common.Editors;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Composer.Common.Interfaces.Services;
using Ionic.Zip;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.IO.Compression;
using SellaNex.Composer.Contracts.Services;

#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// This class provides a default implementation for the 'VisualAssetDefinition[VM]' classes.
    /// Design-contracts that extend the 'VisualAssetDefinition' for the different kind of assets can
    /// derive from this class to share the code.
    /// 
    /// The model can be a 'ILocalKit2DModel', 'ILocalKit3DModel' or 'ILocalKitFXModel'
    /// </summary>
    public class DesignLocalAssetDefinitionVM : DesignLocalContainableVisualDefinitionVM
    {
        #region Data Members

        /// <summary>
        /// Domain name the part domain definition was last resolved for. IsReadyForConsolidation
        /// compares it with the current DomainComponentName, so a domain that changed since the
        /// last lookup blocks consolidation.
        /// </summary>
        protected string m_strLastUpdatedDomainName;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the domain component name.
        /// </summary>
        /// <value>
        /// The domain component name.
        /// </value>
        public string DomainComponentName
        {
            get
            {
                string strDomainComponentName = null;

                // The model is cast to AssetModel without a type check. A model of another type
                // makes the cast yield null, and reading Domain then throws.
                if (Model != null && (Model as AssetModel).Domain != null)
                {
                    strDomainComponentName = (Model as AssetModel).Domain.Data as string;
                }

                // An empty or whitespace domain counts the same as a missing one, so the name is
                // derived from the visual instead.
                if (string.IsNullOrWhiteSpace(strDomainComponentName))
                {
                    strDomainComponentName = GetDefaultDomain();
                }

                return strDomainComponentName;
            }
        }
        #endregion

        #region Domain Section

        #region PartDomain

        /// <summary>
        /// Gets or sets the PartDomainDefinition.
        /// </summary>
        public DesignPartDomainDefinitionVM PartDomainDefinition
        {
            get { return m_refPartDomainDefinition; }
            set
            {
                DesignPartDomainDefinitionVM refOldValue = m_refPartDomainDefinition;
                // The setter only runs when the value actually changes. The old part is
                // unregistered and the new one registered before listeners are notified, so
                // handlers see the registered state.
                if (ValidatePartDomainDefinitionChange(refOldValue, value))
                {
                    m_refPartDomainDefinition = value;
                    HandlePartDomainDefinitionChanged(refOldValue, m_refPartDomainDefinition);
                    this.NotifyPropertyChanged("PartDomainDefinition");
                    RaisePartDomainDefinitionChanged(refOldValue, m_refPartDomainDefinition);
                }
            }
        }

        protected DesignPartDomainDefinitionVM m_refPartDomainDefinition;

        /// <summary>
        /// Event raised when the PartDomainDefinition property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPartDomainDefinitionVM> PartDomainDefinitionChanged;

        /// <summary>
        /// Raises the PartDomainDefinitionChanged event
        /// </summary>
        protected void RaisePartDomainDefinitionChanged(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refNewValue)
        {
            if (PartDomainDefinitionChanged != null)
            {
                PartDomainDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartDomainDefinitionVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called when e PartDomainDefinition is being changed to valide the change. 
        /// Return 'true' to accept the change, 'false' to reject it.
        /// </summary>
        protected virtual bool ValidatePartDomainDefinitionChange(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called when e PartDomainDefinition has been changed to handle the change.
        /// </summary>
        protected virtual void HandlePartDomainDefinitionChanged(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refNewValue)
        {
            // Either side may be null. Clearing the definition only unregisters the old part, and
            // setting the first one only registers the new part.
            if (refOldValue != null)
            {
                UnregisterPartDefinition(refOldValue);
            }

            if (refNewValue != null)
            {
                RegisterPartDefinition(refNewValue);
            }
        }
        #endregion


        #endregion

        #region Creation

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to the composer services locator</param>
        /// <param name="refAssetModel">Reference to the model from which is created the present viewModel</param>
        public DesignLocalAssetDefinitionVM(IIFWServicesLocator refServicesLocator, AssetModel refAssetModel)
            : base(refServicesLocator, refAssetModel)
        {
        }


        #endregion

        #region Composite Definition VM


        /// <summary>
        /// This method is called when one of the Model's Domain's char section changed
        /// </summary>
        protected void OnModelDomainChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // Both the cached name and the part definition are re-resolved from the current
            // DomainComponentName, which falls back to the visual's default domain when the value is null.
            if (args.NewValue != null)
            {
                m_strLastUpdatedDomainName = DomainComponentName;
                PartDomainDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(m_strLastUpdatedDomainName);
            }
            else
            {
                m_strLastUpdatedDomainName = DomainComponentName;
                PartDomainDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(m_strLastUpdatedDomainName);
            }
        }

        /// <summary>
        /// This method is called when the model visual section has changed 
        /// </summary>
        protected override void OnModelVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // This only re-resolves when the model has no explicit domain. In that case the domain
            // is derived from the visual, so a visual change can change it. With an explicit
            // domain the visual has no effect on it.
            base.OnModelVisualChanged(sender, args);

            if ((Model as AssetModel).Domain == null)
            {
                m_strLastUpdatedDomainName = DomainComponentName;
                PartDomainDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(m_strLastUpdatedDomainName);
            }
        }

        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            // The old model is detached before the new one is attached. Clearing
            // PartDomainDefinition first unregisters the old part while the old model's handler is
            // still wired.
            if (refOldValue != null)
            {
                m_strLastUpdatedDomainName = null;
                PartDomainDefinition = null;
                (refOldValue as AssetModel).DomainChanged -= OnModelDomainChanged;
            }

            if (refNewValue != null)
            {
                (refNewValue as AssetModel).DomainChanged += OnModelDomainChanged;
                // The lookup uses DomainComponentName, which may fall back to GetDefaultDomain
                // when the model has no domain data.
                m_strLastUpdatedDomainName = DomainComponentName;
                PartDomainDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(m_strLastUpdatedDomainName);
            }
        }

        /// <summary>
        /// Consolidation waits until a part domain definition exists and was resolved for the
        /// domain currently in effect.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return Model != null
                && base.IsReadyForConsolidation()
                && PartDomainDefinition != null
                && m_strLastUpdatedDomainName == DomainComponentName;
        }

        protected override string GetDefaultVisual()
        {
            // The default visual comes only from an explicit domain. Without one this returns
            // null, and the domain is instead derived from the visual in GetDefaultDomain.
            if ((Model as AssetModel).Domain != null)
            {
                var refDefaultStyle = m_refPresentationDefinition.GetDefaultVisualStyleForAsset((Model as AssetModel).Domain.Data as string);
                if (refDefaultStyle != null)
                {
                    return refDefaultStyle.ViewName;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the style with the highest Priority among the styles that support the model's
        /// visual, and returns its key as the domain. It returns null when there is no visual or no
        /// matching style.
        /// </summary>
        protected virtual string GetDefaultDomain()
        {
            // First check if the Model has a visual
            if (!string.IsNullOrWhiteSpace((Model as AssetModel).Visual))
            {
                var supportedStyles = m_refPresentationDefinition.GetAssetVisualStylesForName((Model as AssetModel).Visual, false);
                // The orderby is stable, so styles with equal priority keep the order in which the
                // presentation definition returned them.
                var styleBestPriority = from style in supportedStyles
                                        orderby style.Value.Priority descending
                                        select style;
                if (styleBestPriority.Count() > 0)
                {
                    return styleBestPriority.First().Key;
                }
            }

            return null;
        }
        #endregion

        public override string GetDefaultContainerForCollection(string strCollectionViewName)
        {
            var refPresentation = ServicesLocator.Resolve<IPresentationService>().Presentation.Definition as DesignLocalPresentationDefinitionVM;

            var lstStyleCollectionForCollection = refPresentation.GetAvailableContainerStylesForCollection(strCollectionViewName);

            // A collection without container styles skips the design-library lookup and gets
            // "Default".
            if (lstStyleCollectionForCollection.Count() > 0)
            {
                var refInitializeDesignInfo = m_refPlayerPerspective.DesignLibrary.GetAssetDesignInfoProperties<IContainerInitializerDesignInfo>(DomainComponentName, VisualName, strCollectionViewName);

                if (refInitializeDesignInfo != null)
                    return refInitializeDesignInfo.PropertiesSet.Container;
            }

            // Fallback container name, used when there is no style or no initializer design info.
            return "Default";
        }
    }
}
