using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Presentation.Model.CMS
{
    public class CMSModel : AbstractModel
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key
        {
            get
            {
                return this.m_refKey;
            }
            set
            {
                var oldValue = this.m_refKey;
                // Setting the same key again changes nothing and raises no event. Order of steps:
                // field, then the HandleKeyChanged hook, then the property notification, then the
                // KeyChanged event, so handlers of both see the new value.
                if (this.ValidateKeyChange(oldValue, value))
                {
                    this.m_refKey = value;
                    this.HandleKeyChanged(oldValue, this.m_refKey);
                    this.NotifyPropertyChanged("Key");
                    this.RaiseKeyChanged(oldValue, this.m_refKey);
                }
            }
        }
        
        /// <summary>
        /// Occurs when Key is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> KeyChanged;
        
        /// <summary>
        /// Raises the Key changed event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseKeyChanged(string refOldValue, string refNewValue)
        {
            // Nothing happens when no handler is attached.
            if (this.KeyChanged != null)
            {
                this.KeyChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// validates the Key change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>True if the change has to be done, False if the requested value has to be rejected.</returns>
        protected virtual bool ValidateKeyChange(string refOldValue, string refRequestedValue)
        {
            // Override to reject a key; returning false leaves the old key and raises nothing.
            return refOldValue != refRequestedValue;
        }
        
        /// <summary>
        /// Handles the Key change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleKeyChanged(string refOldValue, string refNewValue)
        {
        }
        
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return this.m_refName;
            }
            set
            {
                var oldValue = this.m_refName;
                if (this.ValidateNameChange(oldValue, value))
                {
                    this.m_refName = value;
                    this.HandleNameChanged(oldValue, this.m_refName);
                    this.NotifyPropertyChanged("Name");
                    this.RaiseNameChanged(oldValue, this.m_refName);
                }
            }
        }
        
        /// <summary>
        /// Occurs when Name is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        
        /// <summary>
        /// Raises the Name changed event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (this.NameChanged != null)
            {
                this.NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// validates the Name change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>True if the change has to be done, False if the requested value has to be rejected.</returns>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        
        /// <summary>
        /// Handles the Name change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }
        
        /// <summary>
        /// Gets or sets the last modification date.
        /// </summary>
        /// <value>
        /// The last modification date.
        /// </value>
        public DateTime? LastModificationDate
        {
            get
            {
                return this.m_refLastModificationDate;
            }
            set
            {
                var oldValue = this.m_refLastModificationDate;
                // Unlike the other properties, this one has no validate or handle hook and no
                // typed change event; only the property notification with old and new value is
                // raised.
                if (this.m_refLastModificationDate != value)
                {
                    this.m_refLastModificationDate = value;
                    this.NotifyPropertyChanged("LastModificationDate", oldValue, value);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the structure definition.
        /// </summary>
        /// <value>
        /// The structure definition.
        /// </value>
        [IFWRegisterChildAttribute]
        public PropertyValueModel StructureDefinition
        {
            get
            {
                return this.m_refStructureDefinition;
            }
            set
            {
                var oldValue = this.m_refStructureDefinition;
                if (this.ValidateStructureDefinitionChange(oldValue, value))
                {
                    this.m_refStructureDefinition = value;
                    this.HandleStructureDefinitionChanged(oldValue, this.m_refStructureDefinition);
                    this.NotifyPropertyChanged("StructureDefinition", oldValue, value);
                    this.RaiseStructureDefinitionChanged(oldValue, this.m_refStructureDefinition);
                }
            }
        }
        
        /// <summary>
        /// Occurs when StructureDefinition is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> StructureDefinitionChanged;
        
        /// <summary>
        /// Raises the StructureDefinition changed event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseStructureDefinitionChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (this.StructureDefinitionChanged != null)
            {
                this.StructureDefinitionChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// validates the StructureDefinition change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>True if the change has to be done, False if the requested value has to be rejected.</returns>
        protected virtual bool ValidateStructureDefinitionChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // Reference comparison: assigning a different but equal PropertyValueModel still
            // counts as a change and raises the events.
            return !(refOldValue == refRequestedValue);
        }
        
        /// <summary>
        /// Handles the StructureDefinition change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleStructureDefinitionChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }
        
        /// <summary>
        /// Gets or sets the external CMS resources.
        /// </summary>
        /// <value>
        /// The external CMS resources.
        /// </value>
        [IFWRegisterChildrenCollectionAttribute]
        public IFWObservableCollectionEx<ResourceModel> ExternalCMSResources
        {
            get
            {
                return this.m_refExternalCMSResources;
            }
            set
            {
                var oldValue = this.m_refExternalCMSResources;
                if (this.ValidateExternalCMSResourcesChange(oldValue, value))
                {
                    this.m_refExternalCMSResources = value;
                    this.HandleExternalCMSResourcesChanged(oldValue, this.m_refExternalCMSResources);
                    this.NotifyPropertyChanged("ExternalCMSResources", oldValue, value);
                    this.RaiseExternalCMSResourcesChanged(oldValue, this.m_refExternalCMSResources);
                }
            }
        }
        
        /// <summary>
        /// Occurs when ExternalCMSResources is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ResourceModel>> ExternalCMSResourcesChanged;
        
        /// <summary>
        /// Raises the ExternalCMSResources changed event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseExternalCMSResourcesChanged(IFWObservableCollectionEx<ResourceModel> refOldValue, IFWObservableCollectionEx<ResourceModel> refNewValue)
        {
            if (this.ExternalCMSResourcesChanged != null)
            {
                this.ExternalCMSResourcesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ResourceModel>>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// validates the ExternalCMSResources change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>True if the change has to be done, False if the requested value has to be rejected.</returns>
        protected virtual bool ValidateExternalCMSResourcesChange(IFWObservableCollectionEx<ResourceModel> refOldValue, IFWObservableCollectionEx<ResourceModel> refRequestedValue)
        {
            // Compares collection references only; adding or removing items does not pass through
            // this setter or raise ExternalCMSResourcesChanged.
            return !(refOldValue == refRequestedValue);
        }
        
        /// <summary>
        /// Handles the ExternalCMSResources change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleExternalCMSResourcesChanged(IFWObservableCollectionEx<ResourceModel> refOldValue, IFWObservableCollectionEx<ResourceModel> refNewValue)
        {
        }
        
        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>
        /// The categories.
        /// </value>
        [IFWRegisterChildrenCollectionAttribute]
        public IFWObservableCollectionEx<CMSCategoryModel> Categories
        {
            get
            {
                return this.m_refCategories;
            }
            set
            {
                var oldValue = this.m_refCategories;
                if (this.ValidateCategoriesChange(oldValue, value))
                {
                    this.m_refCategories = value;
                    this.HandleCategoriesChanged(oldValue, this.m_refCategories);
                    this.NotifyPropertyChanged("Categories", oldValue, value);
                    this.RaiseCategoriesChanged(oldValue, this.m_refCategories);
                }
            }
        }
        
        /// <summary>
        /// Occurs when Categories is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<CMSCategoryModel>> CategoriesChanged;
        
        /// <summary>
        /// Raises the Categories changed event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseCategoriesChanged(IFWObservableCollectionEx<CMSCategoryModel> refOldValue, IFWObservableCollectionEx<CMSCategoryModel> refNewValue)
        {
            if (this.CategoriesChanged != null)
            {
                this.CategoriesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<CMSCategoryModel>>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// validates the Categories change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>True if the change has to be done, False if the requested value has to be rejected.</returns>
        protected virtual bool ValidateCategoriesChange(IFWObservableCollectionEx<CMSCategoryModel> refOldValue, IFWObservableCollectionEx<CMSCategoryModel> refRequestedValue)
        {
            // Compares collection references only; changes to the items of the collection do not
            // raise CategoriesChanged.
            return !(refOldValue == refRequestedValue);
        }
        
        /// <summary>
        /// Handles the Categories change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleCategoriesChanged(IFWObservableCollectionEx<CMSCategoryModel> refOldValue, IFWObservableCollectionEx<CMSCategoryModel> refNewValue)
        {
        }
        
        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public string Configuration
        {
            get
            {
                return this.m_refConfiguration;
            }
            set
            {
                var oldValue = this.m_refConfiguration;
                if (this.ValidateConfigurationChange(oldValue, value))
                {
                    this.m_refConfiguration = value;
                    this.HandleConfigurationChanged(oldValue, this.m_refConfiguration);
                    // Key, Name and Configuration notify by name only, while the reference-typed
                    // properties also pass the old and new value.
                    this.NotifyPropertyChanged("Configuration");
                    this.RaiseConfigurationChanged(oldValue, this.m_refConfiguration);
                }
            }
        }
        
        /// <summary>
        /// Occurs when Configuration is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ConfigurationChanged;
        
        /// <summary>
        /// Raises the Configuration changed event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseConfigurationChanged(string refOldValue, string refNewValue)
        {
            if (this.ConfigurationChanged != null)
            {
                this.ConfigurationChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// validates the Configuration change.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <returns>True if the change has to be done, False if the requested value has to be rejected.</returns>
        protected virtual bool ValidateConfigurationChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        
        /// <summary>
        /// Handles the Configuration change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleConfigurationChanged(string refOldValue, string refNewValue)
        {
        }
        #region Fields

        protected PropertyValueModel m_refStructureDefinition;

        protected IFWObservableCollectionEx<CMSCategoryModel> m_refCategories;

        protected IFWObservableCollectionEx<ResourceModel> m_refExternalCMSResources;

        protected string m_refKey = string.Empty;

        protected string m_refName = string.Empty;

        protected DateTime? m_refLastModificationDate = null;

        protected string m_refConfiguration = string.Empty;

        #endregion

        #region constructors and destructors

        public CMSModel()
            : base()
        {
            // Both collections are created here so that GetAllCMSResources and
            // GetExternalResourceByKey find non-null collections on a new model.
            this.Categories = new IFWObservableCollectionEx<CMSCategoryModel>();
            this.ExternalCMSResources = new IFWObservableCollectionEx<ResourceModel>();
        }

        #endregion

        #region methods

        /// <summary>
        /// Fills the properties from the other object.
        /// </summary>
        /// <param name="refObj">The other object</param>
        /// <param name="refServicesLocator">The services locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            // The base class fills its own properties first; the rest is only copied when the
            // source is a CMSModel, otherwise only the base properties change.
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is CMSModel)
            {
                var objref = refObj as CMSModel;
                this.Key = objref.Key;
                this.Name = objref.Name;
                this.LastModificationDate = objref.LastModificationDate;
                // Cleared first so a source without a structure definition leaves this one null as
                // well, instead of keeping the previous value.
                this.StructureDefinition = null;
                if (objref.StructureDefinition != null)
                {
                    // The structure definition, resources and categories are cloned with the given
                    // services locator, so the copy shares no child objects with the source and
                    // edits to one do not reach the other.
                    this.StructureDefinition = objref.StructureDefinition.Clone(refServicesLocator) as PropertyValueModel;
                }
                // A fresh collection is assigned even when the source's collection is null, so
                // after copying this collection is never null and the previous items are dropped,
                // not merged.
                this.ExternalCMSResources = new IFWObservableCollectionEx<ResourceModel>();
                if (objref.ExternalCMSResources != null)
                {
                    foreach (ResourceModel resource in objref.ExternalCMSResources)
                    {
                        this.ExternalCMSResources.Add(resource.Clone(refServicesLocator) as ResourceModel);
                    }
                }
                // Same rule as for the external resources: the old categories are replaced by a
                // new collection holding clones of the source's categories.
                this.Categories = new IFWObservableCollectionEx<CMSCategoryModel>();
                if (objref.Categories != null)
                {
                    foreach (CMSCategoryModel category in objref.Categories)
                    {
                        this.Categories.Add(category.Clone(refServicesLocator) as CMSCategoryModel);
                    }
                }
                this.Configuration = objref.Configuration;
            }
        }

        /// <summary>
        /// List<CMSResourceModel> that represent the CMS's resources of CMS's categories that are set on entry
        /// </summary>
        /// <param name="lstCategories">CMS's categories</param>
        /// <returns>List<CMSResourceModel> that represent the CMS's resources of CMS's categories that are set on entry</returns>
        private IFWObservableCollectionEx<CMSResourceModel> ListCategoryResources(IFWObservableCollectionEx<CMSCategoryModel> lstCategories)
        {
            IFWObservableCollectionEx<CMSResourceModel> lstCategoriesResources = new IFWObservableCollectionEx<CMSResourceModel>();
            if (lstCategories != null && lstCategories.Any())
            {
                foreach (CMSCategoryModel category in lstCategories)
                {
                    // Null entries in the category list are skipped rather than failing the whole
                    // walk.
                    if (category != null)
                    {
                        if (category.RootResources != null && category.RootResources.Any())
                        {
                            foreach (CMSResourceModel cmsResource in category.RootResources)
                            {
                                // Contains runs a linear search, so building the list costs
                                // quadratic time in the number of resources.
                                if (!lstCategoriesResources.Contains(cmsResource))
                                {
                                    lstCategoriesResources.Add(cmsResource);
                                }
                            }
                        }

                        // Recursion covers any depth of nesting; the null and empty check at the
                        // top ends it when a category has no subcategories.
                        IFWObservableCollectionEx<CMSResourceModel> lstResources = ListCategoryResources(category.SubCategories);
                        if (lstResources != null && lstResources.Any())
                        {
                            foreach (CMSResourceModel subCmsResource in lstResources)
                            {
                                if (!lstCategoriesResources.Contains(subCmsResource))
                                {
                                    lstCategoriesResources.Add(subCmsResource);
                                }
                            }
                        }
                    }
                }
            }
            return lstCategoriesResources;
        }

        /// <summary>
        /// Gets a collection of cmss resources.
        /// </summary>
        /// <returns>A list of cms resources</returns>
        public IFWObservableCollectionEx<CMSResourceModel> GetAllCMSResources()
        {
            return ListCategoryResources(Categories);
        }

        /// <summary>
        /// Gets the cms resource by key.
        /// </summary>
        /// <param name="strCMSResourceKey">The CMS resource key.</param>
        /// <returns>cms resource</returns>
        public CMSResourceModel GetCMSResourceByKey(string strCMSResourceKey)
        {
            // Returns the first match in the depth-first order of GetAllCMSResources, or null when
            // no key matches. Because the whole list is rebuilt each time, calling this in a loop
            // repeats the full tree walk.
            return GetAllCMSResources().Where(item => item.Key == strCMSResourceKey).FirstOrDefault();
        }

        /// <summary>
        /// Gets the resource by key.
        /// </summary>
        /// <param name="strResourceKey">The resource key.</param>
        /// <returns>resource</returns>
        public ResourceModel GetExternalResourceByKey(string strResourceKey)
        {
            // Returns the first external resource with the given key, or null. Unlike the category
            // walk, this throws if ExternalCMSResources has been set to null.
            return ExternalCMSResources.Where(item => item.Key == strResourceKey).FirstOrDefault();
        }

        /// <summary>
        /// Links every CMS resource whose value is a ResourcePropertyValueModel with no Resource
        /// yet to the external resource whose Key equals its ResourceName. Values that already hold
        /// a resource, or whose name matches no external resource, are left unchanged.
        /// </summary>
        public void RefreshCMSResources()
        {
            foreach (CMSResourceModel cmsResource in GetAllCMSResources())
            {
                if (cmsResource.Value is ResourcePropertyValueModel)
                {
                    ResourcePropertyValueModel objRes = cmsResource.Value as ResourcePropertyValueModel;
                    // Only unresolved values are linked; a value already holding a resource is
                    // never overwritten, so calling this repeatedly is harmless.
                    if (objRes.Resource == null)
                    {
                        ResourceModel resource = GetExternalResourceByKey(objRes.ResourceName);
                        if (resource != null)
                        {
                            objRes.Resource = resource;
                            // The category's value is replaced with the clone rather than mutated
                            // in place, so the Value setter of the CMS resource runs and its
                            // change notification fires.
                            cmsResource.Value = objRes.Clone(ServicesLocator) as PropertyValueModel;
                            objRes.Resource = null;
                            objRes = null;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
