/*
 * Copies the painter-relevant properties of one selected composite into a buffer and later applies
 * that buffer to every selected composite, exposed as copy, paste and clear commands.
 * IsCopyPainterPending mirrors whether a buffer exists and raises property-changed and typed
 * events when it flips. Setting PresentationService subscribes to its deserialization event and
 * adopts its PresentationModel, whose resource removals are watched in turn; either event discards
 * the buffer. Copying must come first: the paste command is enabled only while a buffer is
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Events;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Model.Services;
using SellaNex.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Services
{
    public class CopyPainterService : IFWViewModel, ICopyPainterService
    {
        #region variables and properties
        #region IsCopyPainterPending
        #region variables and properties

        /// <summary>
        /// Backing field for IsCopyPainterPending; changes go through the property setter so that
        /// both notifications fire.
        /// </summary>
        protected bool                                              m_refIsCopyPainterPending;
        #endregion

        #region event handling
        /// <summary>
        /// Carries the old and new values; it is raised last, after the virtual hook and the
        /// property-changed notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool>           IsCopyPainterPendingChanged;
        protected void RaiseIsCopyPainterPendingChanged(bool refOldValue, bool refNewValue)
        {
            // Check whether IsCopyPainterPending has handlers
            if (IsCopyPainterPendingChanged != null)
            {
                //Raise the IsCopyPainterPendingChanged event
                IsCopyPainterPendingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region methods
        #endregion
        #endregion

        /// <summary>
        /// Commands are built in the constructor, and each execute handler re-checks its own
        /// CanExecute before acting.
        /// </summary>
        public IFWDelegateCommand                               CopyProperties { get; protected set; }
        public IFWDelegateCommand                               PasteProperties { get; protected set; }
        public IFWDelegateCommand                               ClearPainter { get; protected set; }
        public IIFWServicesLocator                              ServicesLocator { get; set; }

        #region PresentationService
        #region variables and properties
        protected IPresentationService                          m_refPresentationService;
        #endregion
        #endregion

        #region PresentationModel
        #region variables and properties
        protected PresentationModel                             m_refPresentationModel;
        #endregion
        #endregion

        #region CopyPainterBuffer
        /// <summary>
        /// Null means nothing has been copied; each copy replaces it, and ClearBuffer or Dispose
        /// drops it.
        /// </summary>
        protected CopyPainterBuffer                             m_refCopyPainterBuffer;
        #endregion

        #endregion

        #region properties
        #region IsCopyPainterPending
        public bool IsCopyPainterPending
        {
            get
            {
                return m_refIsCopyPainterPending;
            }
            set
            {
                bool    refOldValue = m_refIsCopyPainterPending;

                // Assigning an equal value does nothing, so repeated updates with the same state
                // raise no notification.
                if (m_refIsCopyPainterPending != value)
                {
                    m_refIsCopyPainterPending = value;
                    // The order is fixed: the virtual hook runs first, then the named
                    // property-changed notification, then the typed event.
                    HandleIsCopyPainterPendingChanged(refOldValue, m_refIsCopyPainterPending);
                    NotifyPropertyChanged("IsCopyPainterPending");
                    RaiseIsCopyPainterPendingChanged(refOldValue, m_refIsCopyPainterPending);
                }
            }
        }
        #endregion

        #region PresentationService
        public IPresentationService PresentationService
        {
            get
            {
                return m_refPresentationService;
            }
            set
            {
                IPresentationService    refOldValue = m_refPresentationService;

                // Only a different instance triggers the rewiring of event subscriptions.
                if (m_refPresentationService != value)
                {
                    m_refPresentationService = value;
                    HandlePresentationServiceChanged(refOldValue, m_refPresentationService);
                }
            }
        }
        #endregion

        #region PresentationModel
        public PresentationModel PresentationModel
        {
            get
            {
                return m_refPresentationModel;
            }
            set
            {
                PresentationModel   refOldValue = m_refPresentationModel;

                if (m_refPresentationModel != value)
                {
                    m_refPresentationModel = value;
                    // Moves the Resources.ItemRemoved subscription from the old model to the new
                    // one.
                    HandlePresentationModelChanged(refOldValue, m_refPresentationModel);
                }
            }
        }
        #endregion
        #endregion

        #region constructors / destructors
        /// <summary>
        /// Assigning PresentationService at the end of construction runs
        /// HandlePresentationServiceChanged. That subscribes to deserialization and adopts the
        /// current model, whose setter in turn subscribes to resource removals.
        /// </summary>
        public CopyPainterService(IIFWServicesLocator refServicesLocator)
            : base()
        {
            // build content
            ServicesLocator = refServicesLocator;

            CopyProperties = new IFWDelegateCommand(OnExecuteCopyProperties, CanExecuteCopyProperties);
            PasteProperties = new IFWDelegateCommand(OnExecutePasteProperties, CanExecutePasteProperties);
            ClearPainter = new IFWDelegateCommand(OnExecuteClearPainter, CanExecuteClearPainter);

            // resolve data
            PresentationService = ServicesLocator.Resolve<IPresentationService>();
        }
        #endregion

        #region event handling
        /// <summary>
        /// The buffer is discarded before the freshly deserialized model is adopted, so pending
        /// turns false on every deserialization.
        /// </summary>
        protected void OnPresentationDeserializedEvent(object sender, EventArgs e)
        {
            ClearBuffer();
            PresentationModel = PresentationService.PresentationModel;
        }
        /// <summary>
        /// Any removal from the presentation's resources discards the buffer, whatever item was
        /// removed.
        /// </summary>
        protected void OnPresentationResourceItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            ClearBuffer();
        }
        #endregion

        #region Command handling
        /// <summary>
        /// Copy uses exactly one selected model; with zero or several selected, nothing happens.
        /// </summary>
        protected void OnExecuteCopyProperties(object objParameters)
        {
            if (CanExecuteCopyProperties(objParameters))
            {
                var lstModels = GetConsolidateCommandArgument();

                if (lstModels != null && lstModels.Count == 1)
                {
                    CopyToPainter(lstModels[0]);
                }
            }
        }

        /// <summary>
        /// Example: one selected composite enables copy, two disable it. The selection list is
        /// never null, so only its count matters.
        /// </summary>
        protected bool CanExecuteCopyProperties(object objParameters)
        {
            var lstModels = GetConsolidateCommandArgument();

            if (lstModels != null && lstModels.Count == 1)
            {
                return true;
            }

            return false;
        }

        protected void OnExecutePasteProperties(object objParameters)
        {
            if (CanExecutePasteProperties(objParameters))
            {
                var     lstModels   = GetConsolidateCommandArgument();

                if (lstModels != null && lstModels.Count >= 1)
                {
                    // The pastes onto all selected models are recorded between one start and one
                    // stop under the name "Paste properties".
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Paste properties");

                    foreach (CompositeModel refModel in lstModels)
                    {
                        PasteFromPainter(refModel);
                    }

                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Paste needs both a pending buffer and at least one selected model; pasting back onto the
        /// source model itself is not excluded.
        /// </summary>
        protected bool CanExecutePasteProperties(object objParameters)
        {
            if (IsCopyPainterPending)
            {
                var lstModels = GetConsolidateCommandArgument();

                if (lstModels != null && lstModels.Count >= 1)
                {
                    return true;
                }
            }

            return false;
        }

        protected void OnExecuteClearPainter(object objParameters)
        {
            if (CanExecuteClearPainter(objParameters))
            {
                ClearBuffer();
            }
        }

        /// <summary>
        /// Clear is offered only while a buffer exists.
        /// </summary>
        protected bool CanExecuteClearPainter(object objParameters)
        {
            if (IsCopyPainterPending)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region event handling helpers
        /// <summary>
        /// Empty hook for subclasses, called before either notification goes out.
        /// </summary>
        protected virtual void HandleIsCopyPainterPendingChanged(bool refOldValue, bool refNewValue)
        {
            // Implementation should be provided in derived class
        }
        /// <summary>
        /// Setting PresentationModel to null first runs HandlePresentationModelChanged, which
        /// unhooks the old model's resource event; assigning the new service's model then hooks
        /// that one.
        /// </summary>
        protected virtual void HandlePresentationServiceChanged(IPresentationService refOldValue, IPresentationService refNewValue)
        {
            if (refOldValue != null)
            {
                PresentationModel = null;
                refOldValue.DeserializedEvent -= OnPresentationDeserializedEvent;
            }

            if (refNewValue != null)
            {
                PresentationModel = refNewValue.PresentationModel;
                refNewValue.DeserializedEvent += OnPresentationDeserializedEvent;
            }
        }
        protected virtual void HandlePresentationModelChanged(PresentationModel refOldValue, PresentationModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Resources.ItemRemoved -= OnPresentationResourceItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.Resources.ItemRemoved += OnPresentationResourceItemRemoved;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Keeps only selection items that are DesignLocalCompositeVM with a non-null Model, in
        /// selection order. It returns an empty list, never null, when the selection service or its
        /// selection is missing. Example: a selection of two composites and one other item yields
        /// two models.
        /// </summary>
        public List<CompositeModel> GetConsolidateCommandArgument()
        {
            var     lstSelection    = new List<CompositeModel>();
            var     objService      = ServicesLocator.Resolve<ISelectionService>();

            if (objService != null && objService.Selection != null)
            {
                foreach (var item in objService.Selection)
                {
                    if (item is DesignLocalCompositeVM)
                    {
                        var     refModel = (item as DesignLocalCompositeVM).Model;

                        if (refModel != null)
                        {
                            lstSelection.Add(refModel);
                        }
                    }
                }
            }

            return lstSelection;
        }
        /// <summary>
        /// Rebuilds the buffer from one source model; the old buffer is dropped first, so if no
        /// composite is found, pending ends up false.
        /// </summary>
        protected void CopyToPainter(CompositeModel refSourceModel)
        {
            m_refCopyPainterBuffer = null;

            // The composite is obtained under the tag "CPtS_CTP" and released with the same tag
            // below, so the two tags must match.
            var     refComposite    = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSourceModel, "CPtS_CTP");

            if (refComposite != null)
            {
                var     refProperties   = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetCompositeDesignInfoProperties<IPropertyPainterProperties>(refComposite.Definition);

                // Falls back to the default painter properties, so the following null check always
                // passes.
                if (refProperties == null)
                {
                    refProperties = new DefaultPropertyPainterProperties();
                }

                if (refProperties != null)
                {
                    // Build the properties underlying the whole painter thing as well as undefined properties
                    m_refCopyPainterBuffer = new CopyPainterBuffer();
                    // The provider fills the modified and undefined property lists and may set
                    // ContainerContext; this method itself never sets ContainerContext.
                    refProperties.FullfillCopyPainterPropertiesPool(refComposite, m_refCopyPainterBuffer);

                    // Build the space context if current model is a space model
                    if (refSourceModel is SpaceModel)
                    {
                        // Only a space source captures its background color and asset, as Clone()
                        // results. Any other source leaves SpaceContext null, so a later paste
                        // leaves target backgrounds untouched.
                        var     refSpaceContext = new CopyPainterSpaceContext();
                        var     refSpaceModel   = refSourceModel as SpaceModel;

                        refSpaceContext.BackgroundColor = (refSpaceModel.BackgroundColor != null ? refSpaceModel.BackgroundColor.Clone() as IFWColor : null);
                        refSpaceContext.BackgroundAsset = (refSpaceModel.BackgroundAsset != null ? refSpaceModel.BackgroundAsset.Clone(ServicesLocator) as AssetModel : null);
                        m_refCopyPainterBuffer.SpaceContext = refSpaceContext;
                    }
                    else
                    {
                        m_refCopyPainterBuffer.SpaceContext = null;
                    }
                }

                // Remove reference
                refComposite.RemoveReference("CPtS_CTP");
            }

            // Runs whether or not a composite was found, so pending always reflects the buffer.
            UpdateIsCopyPainterPending();
        }
        /// <summary>
        /// Applies the buffer to one target in four steps: container context, space background,
        /// local property values, then removal of properties the source had no value for. Does
        /// nothing when there is no buffer or no target.
        /// </summary>
        protected void PasteFromPainter(CompositeModel refTargetModel)
        {
            if (m_refCopyPainterBuffer != null && refTargetModel != null)
            {
                // Resolve the companion view model according to the CompositeModel type
                var     refCompositeDefinition  = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refTargetModel, "CPtS_PFP");
                // The style is looked up once per target and used only for properties the source
                // left undefined.
                var     refExperienceStyle      = ServicesLocator.Resolve<IExperienceStylesService>().GetCurrentStyle(PresentationModel);

                // The definition was obtained under the tag "CPtS_PFP" and is released with that
                // tag at the end, only when it was found.
                if (refCompositeDefinition != null)
                {
                    // Handle containables
                    bool    bIsContainerable        = false;

                    // First remove the container property in case the source is the wrong type
                    if (refCompositeDefinition is DesignLocalContainableVisualDefinitionVM)
                    {
                        var     refParentCollectionViewName = (refCompositeDefinition as DesignLocalContainableVisualDefinitionVM).ParentCollectionViewName;

                        // Container-typed properties are pasted only when source and target share
                        // the same parent collection view name; otherwise bIsContainerable stays
                        // false and both loops below skip them.
                        if (m_refCopyPainterBuffer.ContainerContext != null && m_refCopyPainterBuffer.ContainerContext.ParentCollectionViewName == refParentCollectionViewName)
                        {
                            bIsContainerable = true;

                            var     refCurrentParentContainerName   = (refCompositeDefinition as DesignLocalContainableVisualDefinitionVM).ContainerName;

                            // Example: source in container A and target in container B, both under
                            // view X. The target's container properties flagged by
                            // IsContainerPropertyInVariation are removed, its Container becomes A,
                            // and the source's container properties are then pasted. If both are
                            // in the same container, nothing is removed.
                            if (refCurrentParentContainerName != m_refCopyPainterBuffer.ContainerContext.ContainerName)
                            {
                                var     lstContainerProperties  = new List<PropertyModel>();
                                var     lstUnderlyingModelProps = refCompositeDefinition.GetUnderlyingModelProperties("Container").Select(item => item.Value).ToList();

                                // Gather the container properties for the target model, discarding the ones that are defined in the variation
                                foreach (var refCurrentProperty in refTargetModel.Properties)
                                {
                                    if (refCurrentProperty.Type == PartEnumType.Container && (refCompositeDefinition as DesignLocalContainableVisualDefinitionVM).IsContainerPropertyInVariation(refCurrentProperty.Name))
                                    {
                                        lstContainerProperties.Add(refCurrentProperty);
                                    }
                                }

                                // Remove the found properties
                                foreach (var refRemovedProperty in lstContainerProperties)
                                {
                                    // Removal runs in a second loop after the scan of Properties
                                    // has finished; each value is set to null before its property
                                    // is removed.
                                    refRemovedProperty.Value = null;
                                    refTargetModel.Properties.Remove(refRemovedProperty);
                                }

                                // Define the new container for the target model
                                (refTargetModel as ContainableVisualModel).Container = m_refCopyPainterBuffer.ContainerContext.ContainerName;
                            }
                        }
                    }
                    else if (refCompositeDefinition is DesignLocalSpaceDefinitionVM)
                    {
                        // Paste space properties if necessary
                        if (m_refCopyPainterBuffer.SpaceContext != null)
                        {
                            // The background color is always overwritten, with null when the
                            // source had none, and the asset is handled the same way.
                            var     refSpaceModel   = refTargetModel as SpaceModel;

                            refSpaceModel.BackgroundColor = (m_refCopyPainterBuffer.SpaceContext.BackgroundColor != null ? m_refCopyPainterBuffer.SpaceContext.BackgroundColor.Clone() as IFWColor : null);

                            if (m_refCopyPainterBuffer.SpaceContext.BackgroundAsset != null)
                            {
                                refSpaceModel.BackgroundAsset = m_refCopyPainterBuffer.SpaceContext.BackgroundAsset.Clone(ServicesLocator) as AssetModel;
                            }
                            else
                            {
                                refSpaceModel.BackgroundAsset = null;
                            }
                        }
                    }

                    // Then apply the properties to override the current properties
                    var     lstDisplayedProperties  = refCompositeDefinition.GetUnderlyingModelProperties(null);

                    // Each buffered property is pasted only if the target definition lists the
                    // same part type name and property name; container-typed ones also need
                    // bIsContainerable.
                    foreach (var refProperty in m_refCopyPainterBuffer.ModifiedProperties)
                    {
                        if (refProperty.Type == PartEnumType.Container && !bIsContainerable)
                        {
                            continue;
                        }

                        if (lstDisplayedProperties.Where(item => item.Key == refProperty.Type.ToString() && item.Value == refProperty.Name).Any())
                        {
                            // Search for the target property
                            var     refTargetProperty = refTargetModel.Properties.Where(item => item.Name == refProperty.Name && item.Type == refProperty.Type).FirstOrDefault();

                            // An existing local property only has its value replaced. Otherwise a
                            // new property is added first and receives a cloned value only when
                            // the source had one.
                            if (refTargetProperty != null)
                            {
                                // Simply override the current private value
                                refTargetProperty.Value = (refProperty.Value != null ? refProperty.Value.Clone() as PropertyValueModel : null);
                            }
                            else
                            {
                                // Create a new property from scratch
                                var     refNewProperty  = new PropertyModel();

                                refNewProperty.Name = refProperty.Name;
                                refNewProperty.Type = refProperty.Type;
                                refTargetModel.Properties.Add(refNewProperty);

                                if (refProperty.Value != null)
                                {
                                    refNewProperty.Value = refProperty.Value.Clone() as PropertyValueModel;
                                }
                            }                            
                        }
                    }

                    // Loop on the undefined properties to apply modification for inherited ones
                    foreach (var refUndefinedProperty in m_refCopyPainterBuffer.UndefinedProperties)
                    {
                        // The same container rule applies: undefined container properties are
                        // ignored unless source and target share a parent collection view.
                        if (refUndefinedProperty.PropertyType == PartEnumType.Container && !bIsContainerable)
                        {
                            continue;
                        }

                        // Search the target property in the inner structure
                        var     refInnerTargetProperty = refTargetModel.Properties.Where(item => item.Name == refUndefinedProperty.PropertyName && item.Type == refUndefinedProperty.PropertyType).FirstOrDefault();

                        // Only a target that holds its own property under an undefined name is
                        // changed. Its value is set to a clone of the style's inherited value, or
                        // to null when there is no style or value, and the property is then
                        // removed from Properties.
                        if (refInnerTargetProperty != null)
                        {
                            // Get the inherited value (if any)
                            var refInheritedValue = (refExperienceStyle != null ? refExperienceStyle.GetPropertyValue(refUndefinedProperty.PropertyName, refUndefinedProperty.PropertyType) : null);

                            if (refInheritedValue != null)
                            {
                                refInnerTargetProperty.Value = refInheritedValue.Clone(ServicesLocator) as PropertyValueModel;
                            }
                            else
                            {
                                refInnerTargetProperty.Value = null;
                            }   

                            // In any case remove the inner property to enable inheritance
                            refTargetModel.Properties.Remove(refInnerTargetProperty);
                        }
                    }

                    // Remove reference
                    refCompositeDefinition.RemoveReference("CPtS_PFP");
                }
            }
        }
        /// <summary>
        /// Dropping the buffer makes pending false; notifications fire only if it was true.
        /// </summary>
        protected void ClearBuffer()
        {
            m_refCopyPainterBuffer = null;
            UpdateIsCopyPainterPending();
        }
        /// <summary>
        /// Virtual; the default ties pending to whether a buffer exists, which the paste and clear
        /// command checks read.
        /// </summary>
        protected virtual void UpdateIsCopyPainterPending()
        {
            IsCopyPainterPending = (m_refCopyPainterBuffer != null);
        }
        #endregion

        #region IFWViewModel implementation
        /// <summary>
        /// Setting PresentationService to null unhooks the deserialization event and, by nulling
        /// PresentationModel, the resource event. The buffer is then nulled directly rather than
        /// through ClearBuffer, so IsCopyPainterPending keeps its value and raises nothing.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            PresentationService = null;
            CopyProperties = null;
            PasteProperties = null;
            ClearPainter = null;

            // Clean the local buffer
            m_refCopyPainterBuffer = null;
        }
        #endregion
    }
}
