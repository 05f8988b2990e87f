/*
 * Holds a property value that points at a CMS resource model instead of owning its data. Assigning
 * CMSResource makes this value a referencer of the resource and subscribes to the resource's
 * runtime data changes, so Data follows the resource's RuntimeData. Both setters run the same
 * sequence: validate, store, apply side effects, send the generic property-change notification,
 * then raise the typed event. While a resource is set and the tree root is a PresentationModel,
 * the local reference context targets that resource; otherwise it is cleared. Two query helpers
 * walk the referencers to find composites and template collections that use this value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Model.Properties
{
    public class CMSResourcePropertyValueModel : PropertyValueModel
    {
        /// <summary>
        /// Cached runtime data of the resource. It is refreshed when a non-null resource is
        /// assigned and each time that resource raises RuntimeDataChanged.
        /// </summary>
        protected Object m_refData;
        public override Object Data
        {
            get { return m_refData; }
        }
        
        protected CMSResourceModel m_refCMSResource;
        public CMSResourceModel CMSResource
        {
            get { return m_refCMSResource; }
            // Handling runs before notification, so listeners already see the referencer
            // registration, the new Data and the updated reference context. Assigning the same
            // instance again does nothing.
            set
            {
                var refOldValue = m_refCMSResource;
                if(ValidateCMSResourceChange(refOldValue, value))
                {
                    m_refCMSResource = value;

                    HandleCMSResourceChanged(refOldValue, m_refCMSResource);

                    NotifyPropertyChanged("CMSResource", refOldValue, value);
                    RaiseCMSResourceChanged(refOldValue, m_refCMSResource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CMSResourceModel> CMSResourceChanged;
        protected void RaiseCMSResourceChanged(CMSResourceModel refOldValue, CMSResourceModel refNewValue)
        { 
            if(CMSResourceChanged != null)
            {
                CMSResourceChanged(this, new IFWPropertyChangedEventArgs<CMSResourceModel>(refOldValue, refNewValue));
            }
        }

        protected string m_refResourceKey;
        

        public string ResourceKey
        {
            get { return m_refResourceKey; }
            // Stored values are interned, so equal keys share one string instance. A null key
            // stays null.
            internal set
            {
                var refOldValue = m_refResourceKey;
                if (ValidateResourceKeyChange(refOldValue, value))
                {
                    m_refResourceKey = value != null ? String.Intern(value) : null;

                    HandleResourceKeyChanged(refOldValue, m_refResourceKey);

                    NotifyPropertyChanged("ResourceKey", refOldValue, value);
                    RaiseResourceKeyChanged(refOldValue, m_refResourceKey);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ResourceKeyChanged;
        protected void RaiseResourceKeyChanged(string refOldValue, string refNewValue)
        {
            if (ResourceKeyChanged != null)
            {
                ResourceKeyChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResourceKeyChange(String refOldValue, String refRequestedValue)
        {
            // String != compares by value, so "a" replacing "a" is rejected. Any change is also
            // rejected while a CMSResource is assigned, which locks the key to the resource.
            return (refOldValue != refRequestedValue && m_refCMSResource == null);
        }

        protected virtual void HandleResourceKeyChanged(String refOldValue, String refNewValue)
        {
            
        }

        /// <summary>
        /// Clearing the resource first removes this value as a referencer and unsubscribes its
        /// handler before the base class unreferences the model.
        /// </summary>
        public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            CMSResource = null;
            base.RequestUnreferenceModel(refServicesLocator);
        }

        protected override void UnreferenceModel(AbstractModel refModel)
        {
            // Only reacts when the model being unreferenced is the resource currently assigned.
            // Other models go straight to the base class.
            if (refModel != null && refModel == CMSResource)
            {
                UnreferenceResourceModel();
            }
            base.UnreferenceModel(refModel);
        }

        protected void UnreferenceResourceModel()
        {
            CMSResource = null;

            // Reports this value as obsolete after it has been detached from the resource.
            RaiseObsoleteValueNotified(this);
        }

        /// <summary>
        /// Attached to the resource in HandleCMSResourceChanged. It copies the event's NewValue
        /// into Data and announces the change.
        /// </summary>
        protected void OnResourceRuntimeValueChanged(IFWTreeViewModel sender, IFWRuntimeDataChangedEventArgs refArgs)
        {   
            m_refData = refArgs.NewValue;
            RaiseDataChanged();
        }
       

        protected virtual bool ValidateCMSResourceChange(CMSResourceModel refOldValue, CMSResourceModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCMSResourceChanged(CMSResourceModel refOldValue, CMSResourceModel refNewValue)
        {
            // Detaching the old resource first stops a resource that is no longer assigned from
            // pushing data into this value.
            if(refOldValue != null)
            {
                refOldValue.RemoveReferencer(this);
                refOldValue.RuntimeDataChanged -= OnResourceRuntimeValueChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.AddReferencer(this);
                refNewValue.RuntimeDataChanged += OnResourceRuntimeValueChanged;
                m_refData = refNewValue.RuntimeData;
                RaiseDataChanged();
            }
            // Runs for null as well as non-null resources, so removing the resource also clears
            // the CMS reference context.
            UpdateLocalReferenceContext();
        }

        protected override void HandleAnyAncestorChanged()
        {
            // A change of ancestor can change ModelsTreeRoot, so the reference context is
            // re-evaluated.
            base.HandleAnyAncestorChanged();
            UpdateLocalReferenceContext();
        }

        protected override void UpdateLocalReferenceContext()
        {
            bool updated = false;
            if (ModelsTreeRoot is PresentationModel)
            {
                if (CMSResource != null)
                {

                    // An existing CMSResourceReferenceContext is reused and only retargeted. Any
                    // other kind of context is replaced.
                    if (LocalReferenceContext == null || !(LocalReferenceContext is CMSResourceReferenceContext))
                    {
                        LocalReferenceContext = new CMSResourceReferenceContext(CMSResource);
                    }
                    else
                    {
                        (LocalReferenceContext as CMSResourceReferenceContext).Resource = CMSResource;
                    }

                    updated = true;
                }
            }
            // Reached when the root is not a PresentationModel or no resource is set. In both
            // cases the context becomes null.
            if (!updated)
            {
                LocalReferenceContext = null;
            }
        }

        protected override void FillPropertiesFrom(Object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is CMSResourcePropertyValueModel)
            {
                CMSResourcePropertyValueModel refToCopy = (refObj as CMSResourcePropertyValueModel);

                // Goes through the setter, so the copy registers as a referencer and subscribes to
                // the resource itself. ResourceKey is not copied here.
                CMSResource = refToCopy.CMSResource;
                
            }
        }

        /// <summary>
        /// Collects the parent CompositeModel of each PropertyModel referencer, skipping parents of
        /// other types. Nothing is de-duplicated, so two properties under one composite add it
        /// twice. Returns an empty list when ReferencerModels is null.
        /// </summary>
        public List<CompositeModel> GetCompositeReferencers()
        {
            List<CompositeModel> res = new List<CompositeModel>();
            if (ReferencerModels == null)
            {
                return res;
            }

            var Users = ReferencerModels.OfType<PropertyModel>().ToList();

            foreach (PropertyModel user in Users)
            {
                CompositeModel composite = user.Parent as CompositeModel;
                if (composite != null)
                {
                    res.Add(composite);
                }
            }

            return res;
        }

        /// <summary>
        /// If any link in the parent chain has an unexpected type, that referencer is skipped.
        /// Results are not de-duplicated, and the list is empty when ReferencerModels is null.
        /// </summary>
        public List<TemplatesCollectionModel> GetTemplatesCollectionReferencers()
        {
            List<TemplatesCollectionModel> res = new List<TemplatesCollectionModel>();
            if (ReferencerModels == null)
            {
                return res;
            }

            var Users = ReferencerModels.OfType<PropertyModel>().ToList();

            foreach (PropertyModel user in Users)
            {
                // If Parent is AssetTemplateSetPropertyActionModel, thus parent is at least of type AssetTemplateModel
                // TemplatedCollectionModel is now the parent of the parent of AssetTemplateSetPropertyActionModel
                var action = user.Parent as AssetTemplateSetPropertyActionModel;
                if (action != null)
                {
                    var parentTemplate = action.Parent as AssetTemplateModel;
                    if (parentTemplate != null)
                    {
                        var ownerTemplates = parentTemplate.Parent as TemplatesCollectionModel;
                        if(ownerTemplates != null)
                        {
                            res.Add(ownerTemplates);
                        }
                    }
                }
            }

            return res;
        }
    }
}
