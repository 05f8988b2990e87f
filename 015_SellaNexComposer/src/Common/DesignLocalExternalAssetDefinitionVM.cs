/*
 * Turns an ExternalAssetModel into a composer design definition by looking up the catalog entry
 * for the asset's type and the part definition for the asset's name, and keeps that part
 * definition in step with the model. The catalog entry is resolved once, in the constructor, and
 * sets the icons of generated triggers and actions and the default icon set. The part definition
 * is resolved through the player perspective's parts library each time a model is attached or its
 * external asset name changes, and its setter registers the new part and unregisters the old one.
 * The last resolved name is cached, so consolidation waits until the part definition matches the
 * current name.
 */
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



#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// The default class in charge to load the design information necessary to control an external asset into the composer
    /// </summary>
    public class DesignLocalExternalAssetDefinitionVM : DesignLocalCompositeDefinitionVM
    {
        #region Data Members

        /// <summary>
        /// WPF pack URI used for all six icon slots whenever the catalog entry gives no usable
        /// absolute non-pack icon.
        /// </summary>
        protected static readonly string c_DEFAULT_EXTERNAL_ASSET_ICON = "pack://application:,,,/Sellanex.Composer.ExternalAssets;Component/Resources/Images/ipc_ico_external_asset_96_idle.png";

        /// <summary>
        /// Name last passed to the parts library; IsReadyForConsolidation compares it with
        /// ExternalAssetName to detect a stale part definition.
        /// </summary>
        protected string m_strLastUpdatedExternalAssetName;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the external asset that this external asset design object describes.
        /// </summary>
        public string ExternalAssetName
        {
            get
            {
                // A null model yields a null name rather than an exception; otherwise the model is
                // assumed to be an ExternalAssetModel, since the cast result is dereferenced
                // directly.
                if (Model == null)
                {
                    return null;
                }

                return (Model as ExternalAssetModel).ExternalAssetName;
            }
        }

        #region PartExternalAsset

        /// <summary>
        /// Gets or sets the PartExternalAsset.
        /// </summary>
        public DesignPartExternalAssetDefinitionVM PartExternalAssetDefinition
        {
            get { return m_refPartExternalAssetDefinition; }
            set
            {
                DesignPartExternalAssetDefinitionVM refOldValue = m_refPartExternalAssetDefinition;
                // The validator runs first, so assigning the reference already held does nothing:
                // no unregister, no register, no notifications.
                if (ValidatePartExternalAssetDefinitionChange(refOldValue, value))
                {
                    m_refPartExternalAssetDefinition = value;
                    // Registration is done before PropertyChanged and the typed event fire, so
                    // listeners already see the new part registered and the old one removed.
                    HandlePartExternalAssetDefinitionChanged(refOldValue, m_refPartExternalAssetDefinition);
                    this.NotifyPropertyChanged("PartExternalAssetDefinition");
                    RaisePartExternalAssetDefinitionChanged(refOldValue, m_refPartExternalAssetDefinition);
                }
            }
        }

        protected DesignPartExternalAssetDefinitionVM m_refPartExternalAssetDefinition;

        /// <summary>
        /// Event raised when the PartExternalAssetDefinition property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPartExternalAssetDefinitionVM> PartExternalAssetDefinitionChanged;

        /// <summary>
        /// Raises the PartExternalAssetDefinitionChanged event
        /// </summary>
        protected void RaisePartExternalAssetDefinitionChanged(DesignPartExternalAssetDefinitionVM refOldValue, DesignPartExternalAssetDefinitionVM refNewValue)
        {
            if (PartExternalAssetDefinitionChanged != null)
            {
                PartExternalAssetDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartExternalAssetDefinitionVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called when e PartExternalAssetDefinition is being changed to valide the change. 
        /// Return 'true' to accept the change, 'false' to reject it.
        /// </summary>
        protected virtual bool ValidatePartExternalAssetDefinitionChange(DesignPartExternalAssetDefinitionVM refOldValue, DesignPartExternalAssetDefinitionVM refRequestedValue)
        {
            // Reference comparison only; two different instances describing the same asset still
            // count as a change.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called when e PartExternalAssetDefinition has been changed to handle the change.
        /// </summary>
        protected virtual void HandlePartExternalAssetDefinitionChanged(DesignPartExternalAssetDefinitionVM refOldValue, DesignPartExternalAssetDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unregistering the previous part first keeps a single external asset part
                // registered at a time; setting the property to null therefore just removes the
                // current one.
                UnregisterPartDefinition(refOldValue);
            }

            if (refNewValue != null)
            {
                RegisterPartDefinition(refNewValue);
            }
        }
        #endregion

        #region ExternalAssetType

        /// <summary>
        /// Gets or sets the ExternalAssetType.
        /// </summary>
        public DesignCatalogExternalAssetVM ExternalAssetType
        {
            get { return m_refExternalAssetType; }
            set
            {
                DesignCatalogExternalAssetVM refOldValue = m_refExternalAssetType;
                // Unlike PartExternalAssetDefinition, this setter has no overridable validation
                // hook; any different reference is accepted.
                if (m_refExternalAssetType != value)
                {
                    m_refExternalAssetType = value;
                    // Icon filling for generated triggers and actions runs before change
                    // notifications are raised.
                    HandleExternalAssetTypeChanged(refOldValue, m_refExternalAssetType);
                    this.NotifyPropertyChanged("ExternalAssetType");
                    RaiseExternalAssetTypeChanged(refOldValue, m_refExternalAssetType);
                }
            }
        }

        protected DesignCatalogExternalAssetVM m_refExternalAssetType;

        /// <summary>
        /// Event raised when the ExternalAssetType property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignCatalogExternalAssetVM> ExternalAssetTypeChanged;

        /// <summary>
        /// Raises the ExternalAssetTypeChanged event
        /// </summary>
        protected void RaiseExternalAssetTypeChanged(DesignCatalogExternalAssetVM refOldValue, DesignCatalogExternalAssetVM refNewValue)
        {
            if (ExternalAssetTypeChanged != null)
            {
                ExternalAssetTypeChanged(this, new IFWPropertyChangedEventArgs<DesignCatalogExternalAssetVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Validation

        /// <summary>
        /// Gets a Boolean indicating if there are validation errors.
        /// </summary>
        public bool HasErrors
        {
            // No validation is done here; the property always reports no errors.
            get { return false; }
        }


        #endregion

        #endregion Properties

        #region Creation

        /// <summary>
        /// Creates a default composer external asset definition from the composer asset model.
        /// <param name="refModel">
        /// The model associated to this design extension
        /// </param>
        /// </summary>
        public DesignLocalExternalAssetDefinitionVM(IIFWServicesLocator refServicesLocator, ExternalAssetModel refModel)
            : base(refServicesLocator, refModel)
        {
            // --- Model cannot change so manage it
            ExternalAssetType = refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignExternalAssetType(Model as ExternalAssetModel);
            // A missing catalog entry is only logged at low priority; construction continues, and
            // the icon set then falls back to the default pack icon.
            if (ExternalAssetType == null)
            {
                IFWLoggerHelper.WriteWarningEntry(refServicesLocator, string.Format("Cannot find Interface Asset file for '{0}'", Model.Name), SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Low);
            }

            // Initialize really the external asset as its external asset name cannot be 'null'
            ConsolidateComposite();
        }

        #endregion

        #region Composite Management

        /// <summary>
        /// This method is called when the model external asset has changed 
        /// </summary>
        protected void OnModelExternalAssetChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // A non-null name re-resolves the part definition; the cached name is read back from
            // the model rather than taken from args.
            if (args.NewValue != null)
            {
                m_strLastUpdatedExternalAssetName = ExternalAssetName;
                PartExternalAssetDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetExternalAssetInfos(m_strLastUpdatedExternalAssetName);
            }
            else
            {
                // Clearing both leaves IsReadyForConsolidation false, because the part definition
                // is null.
                m_strLastUpdatedExternalAssetName = null;
                PartExternalAssetDefinition = null;
            }

            // Consolidation is requested after every name change, whether the part was resolved or
            // cleared.
            ConsolidateComposite();
        }

        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // The base handling runs first, then the old model is detached before the new one is
            // attached, so name changes from a previous model no longer reach this instance.
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Setting the part to null goes through the setter, which unregisters the old
                // model's part definition.
                m_strLastUpdatedExternalAssetName = null;
                PartExternalAssetDefinition = null;
                (refOldValue as ExternalAssetModel).ExternalAssetNameChanged -= OnModelExternalAssetChanged;
            }

            if (refNewValue != null)
            {
                (refNewValue as ExternalAssetModel).ExternalAssetNameChanged += OnModelExternalAssetChanged;
                // The cache and the part definition are set together, so right after a model is
                // attached the cached name equals ExternalAssetName.
                m_strLastUpdatedExternalAssetName = ExternalAssetName;
                PartExternalAssetDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetExternalAssetInfos(m_strLastUpdatedExternalAssetName);
            }
        }

        /// <summary>
        /// This method is called when the Model's ExternalAssetType has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleExternalAssetTypeChanged(DesignCatalogExternalAssetVM refOldValue, DesignCatalogExternalAssetVM refNewValue)
        {
            // --- Specify the icon for the generated triggers and actions
            if (Triggers != null)
            {
                // Only triggers and actions whose icon is null, empty or whitespace get the
                // generated icon; icons that are already set are kept.
                foreach (DesignTriggerDefinitionVM refTriggerDefinition in Triggers)
                {
                    if (string.IsNullOrWhiteSpace(refTriggerDefinition.Icon))
                    {
                        refTriggerDefinition.Icon = GetIconForGeneratedEventOrAction();
                    }
                }
            }

            if (Actions != null)
            {
                foreach (DesignActionDefinitionVM refActionDefinition in Actions)
                {
                    if (string.IsNullOrWhiteSpace(refActionDefinition.Icon))
                    {
                        refActionDefinition.Icon = GetIconForGeneratedEventOrAction();
                    }
                }
            }

        }

        /// <summary>
        /// Example: if the model's name changes from "A" to "B" before the part is re-resolved, the
        /// cached "A" differs from "B" and this returns false until OnModelExternalAssetChanged
        /// updates both.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return Model != null
                && base.IsReadyForConsolidation()
                && PartExternalAssetDefinition != null
                    && m_strLastUpdatedExternalAssetName == ExternalAssetName;
        }
        #endregion
        #region Composite Definition VM

        protected override IconsSetDefinition GetDefaultIconsSetDefinition()
        {
            IconsSetDefinition refIconsSetDefinition = null;

            if ((ExternalAssetType != null) &&
                (ExternalAssetType is DesignCatalogExternalAssetVM) &&
                (ExternalAssetType).Icon != null &&
                (ExternalAssetType).Icon.IsAbsoluteUri &&
                !(ExternalAssetType).Icon.OriginalString.StartsWith("pack://"))
            {
                // The same catalog path fills every size and hover slot, so the asset shows a
                // single image in all states.
                refIconsSetDefinition = new IconsSetDefinition()
                {
                    Name = "",
                    SmallIcon = (ExternalAssetType).Icon.LocalPath,
                    SmallIconOver = (ExternalAssetType).Icon.LocalPath,
                    Icon = (ExternalAssetType).Icon.LocalPath,
                    IconOver = (ExternalAssetType).Icon.LocalPath,
                    BigIcon = (ExternalAssetType).Icon.LocalPath,
                    BigIconOver = (ExternalAssetType).Icon.LocalPath
                };
            }
            else
            {
                refIconsSetDefinition = new IconsSetDefinition()
                {
                    Name = "",
                    SmallIcon = c_DEFAULT_EXTERNAL_ASSET_ICON,
                    SmallIconOver = c_DEFAULT_EXTERNAL_ASSET_ICON,
                    Icon = c_DEFAULT_EXTERNAL_ASSET_ICON,
                    IconOver = c_DEFAULT_EXTERNAL_ASSET_ICON,
                    BigIcon = c_DEFAULT_EXTERNAL_ASSET_ICON,
                    BigIconOver = c_DEFAULT_EXTERNAL_ASSET_ICON
                };
            }

            // A new IconsSetDefinition is built on each call, so changing one result does not
            // affect later calls.
            return refIconsSetDefinition;
        }

        protected override IPropertiesSectionEditor GetGeneralSectionEditor()
        {
            // A new general section editor specific to external assets is returned on each call.
            return new GeneralExternalAssetSectionEditorVM();
        }

        #endregion
    }
}
