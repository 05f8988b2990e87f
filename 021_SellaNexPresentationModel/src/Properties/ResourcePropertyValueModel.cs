/*
 * Represents a property value that points at a named ResourceModel and mirrors that resource's
 * runtime data. Setting Resource runs validation, then handling, then a property notification,
 * then the ResourceChanged event. Handling moves referencer registration and the
 * RuntimeDataChanged subscription from the old resource to the new one. It also copies the new
 * resource's key into ResourceName and its current runtime data into Data. Data then follows the
 * resource through OnResourceRuntimeValueChanged until the resource is cleared. Two helpers walk
 * the referencer models to find owning composites and templates collections.
 */
using System.Collections.Generic;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;


namespace SellaNex.Presentation.Model.Properties
{
    public class ResourcePropertyValueModel : PropertyValueModel
    {
        /// <summary>
        /// Holds the latest runtime data of the attached resource. It is only written on attach and
        /// on change events, so detaching a resource leaves the last value in place.
        /// </summary>
        protected object m_refData;
        protected ResourceModel m_refResource;
        protected string m_refResourceName;

        #region Data

        public override object Data
        {
            get
            {
                return m_refData;
            }
        }

        #endregion

        #region Resource

        public ResourceModel Resource
        {
            get { return m_refResource; }
            set
            {
                ResourceModel oldValue = m_refResource;
                // Assigning the instance that is already attached does nothing and raises no
                // events.
                if (ValidateResourceChange(oldValue, value))
                {
                    m_refResource = value;
                    HandleResourceChanged(oldValue, m_refResource);
                    NotifyPropertyChanged("Resource", oldValue, value);
                    RaiseResourceChanged(oldValue, m_refResource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ResourceModel> ResourceChanged;
        protected void RaiseResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
        {
            if (ResourceChanged != null)
            {
                ResourceChanged(
                    this,
                    new IFWPropertyChangedEventArgs<ResourceModel>(refOldValue, refNewValue));
            }
        }

        public string ResourceName
        {
            get { return m_refResourceName; }
            internal set
            {
                string oldValue = m_refResourceName;
                if (ValidateResourceNameChange(oldValue, value))
                {
                    // The name is interned, so equal resource names share one string instance.
                    m_refResourceName = value != null ? string.Intern(value) : null;
                    HandleResourceNameChanged(oldValue, m_refResourceName);
                    NotifyPropertyChanged("ResourceName", oldValue, value);
                    RaiseResourceNameChanged(oldValue, m_refResourceName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ResourceNameChanged;
        protected void RaiseResourceNameChanged(string refOldValue, string refNewValue)
        {
            if (ResourceNameChanged != null)
            {
                ResourceNameChanged(
                    this,
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The name is locked while a resource is attached. That is why HandleResourceChanged
        /// sets the new key while m_refResource is briefly cleared.
        /// </summary>
        protected virtual bool ValidateResourceNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue && m_refResource == null;
        }
        protected virtual void HandleResourceNameChanged(string refOldValue, string refNewValue)
        {

        }

        #endregion

        #region Reference managing utilities

        /// <summary>
        /// The resource is detached before base processing, which removes this model from the
        /// resource's referencers and drops the data subscription.
        /// </summary>
        public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            Resource = null;
            base.RequestUnreferenceModel(refServicesLocator);
        }

        protected override void UnreferenceModel(AbstractModel refModel)
        {
            // Only unreferencing the attached resource detaches it and raises the obsolete-value
            // notification; other models go straight to the base handling.
            if (refModel != null && refModel == Resource)
                UnreferenceResourceModel();

            base.UnreferenceModel(refModel);
        }

        protected void UnreferenceResourceModel()
        {
            Resource = null;
            RaiseObsoleteValueNotified(this);
        }

        protected void OnResourceRuntimeValueChanged(IFWTreeViewModel sender, IFWRuntimeDataChangedEventArgs refArgs)
        {
            // Each runtime change of the resource replaces Data and raises DataChanged.
            m_refData = refArgs.NewValue;

            RaiseDataChanged();
        }

        #endregion

        protected virtual bool ValidateResourceChange(ResourceModel refOldValue, ResourceModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReferencer(this);
                refOldValue.RuntimeDataChanged -= OnResourceRuntimeValueChanged;
                // Clearing the name only takes effect when the new value is null. Otherwise
                // m_refResource already holds the new resource, the validation rejects the change,
                // and the name is overwritten with the new key below.
                ResourceName = null;
            }

            if (refNewValue != null)
            {
                refNewValue.AddReferencer(this);
                refNewValue.RuntimeDataChanged += OnResourceRuntimeValueChanged;
                ResourceModel refAttached = m_refResource;
                m_refResource = null;
                ResourceName = refNewValue.Key;
                m_refResource = refAttached;

                // Data is filled from the resource's current runtime data right away, so it is
                // valid before any change event arrives.
                m_refData = refNewValue.RuntimeData;
                RaiseDataChanged();
            }
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel refTarget = refObj as ResourcePropertyValueModel;

                // The name is copied first. That succeeds only while this model has no resource
                // attached. Assigning Resource afterwards replaces the name with the resource's
                // key.
                ResourceName = refTarget.ResourceName;
                Resource = refTarget.Resource;
            }
        }

        internal override void UpdateLinks(PresentationModel refPresentationModel)
        {
            base.UpdateLinks(refPresentationModel);

            // The attached resource is replaced by the resource with the same key in the given
            // presentation model.
            if (Resource != null)
                Resource = refPresentationModel.GetResourceByKey(Resource.Key);
        }

        public List<CompositeModel> GetCompositeReferencers()
        {
            List<CompositeModel> result = new List<CompositeModel>();

            if (ReferencerModels == null)
                return result;

            // The referencers are walked as PropertyModels, and each parent that is a
            // CompositeModel is collected. Several properties on the same composite add that
            // composite more than once.
            List<PropertyModel> lstPropertySelectors = ReferencerModels.OfType<PropertyModel>().ToList();
            foreach (PropertyModel refSelector in lstPropertySelectors)
            {
                CompositeModel refComposite = refSelector.Parent as CompositeModel;
                if (refComposite != null)
                {
                    result.Add(refComposite);
                }
            }
            return result;
        }

        public List<TemplatesCollectionModel> GetTemplatesCollectionReferencers()
        {
            List<TemplatesCollectionModel> result = new List<TemplatesCollectionModel>();

            if (ReferencerModels == null)
                return result;

            // Follows the chain PropertyModel, then AssetTemplateSetPropertyActionModel, then
            // AssetTemplateModel, then TemplatesCollectionModel. A referencer is skipped wherever
            // the chain breaks.
            List<PropertyModel> lstPropertyModel = ReferencerModels.OfType<PropertyModel>().ToList();
            foreach (PropertyModel objPropertyModel in lstPropertyModel)
            {
                AssetTemplateSetPropertyActionModel objAssetTemplateSetPropertyAction = objPropertyModel.Parent as AssetTemplateSetPropertyActionModel;
                if (objAssetTemplateSetPropertyAction != null)
                {
                    AssetTemplateModel objAssetTemplateModel = objAssetTemplateSetPropertyAction.Parent as AssetTemplateModel;
                    if (objAssetTemplateModel != null)
                    {
                        TemplatesCollectionModel objTemplatesCollectionModel = objAssetTemplateModel.Parent as TemplatesCollectionModel;
                        if (objTemplatesCollectionModel != null)
                            result.Add(objTemplatesCollectionModel);
                    }
                }
            }
            return result;
        }
    }
}
