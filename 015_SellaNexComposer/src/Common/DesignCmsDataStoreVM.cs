/*
 * Presents a CMS data store as a view model that mirrors every CMSResourceModel of its CMSModel as
 * a DesignCmsPropertyVM in the Properties collection. Assigning Model detaches from the old
 * model's collection events and removes its property view models, then attaches to the new model
 * and registers one view model per resource. Items entering or leaving Properties gain or lose the
 * "DCDS_P" reference tag, and the last one added is remembered so CreateNewProperty can return it.
 * CreateNewProperty, EditProperty and DeleteProperty change the model's category tree and external
 * resources. After structural changes UpdatePropertiesStructurePositions renumbers categories,
 * subcategories and properties alphabetically, and PropertiesStructureChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Helpers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Relies on DesignLocalDataStoreVM for disposal state and the icon-set hook; the constructor
    /// must set Properties before Model because resource registration adds to Properties.
    /// </summary>
    public class DesignCmsDataStoreVM : DesignLocalDataStoreVM
    {
        #region Protected attributes
        protected string m_refName;
        protected CMSModel m_refModel;
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;
        protected bool m_refIsSelected;

        /// <summary>
        /// Written by OnPropertiesItemAdded; CreateNewProperty clears it before inserting a
        /// resource and returns whatever it holds afterwards.
        /// </summary>
        protected DesignPropertyVM m_refLastCreatedProperty;
        /// <summary>
        /// While true, model add and remove notifications do not create or remove property view
        /// models; EditProperty sets it while moving a resource between categories.
        /// </summary>
        protected bool m_bIgnoreModelChanges;
        #endregion

        #region Icons
        /// <summary>
        /// Pack URI shared by all six icon slots in GetDefaultIconsSetDefinition.
        /// </summary>
        protected static readonly string CmsIcon = "pack://application:,,,/SellaNex.Composer.ExternalAssets;Component/Resources/Images/icon_analytics_32.png";
        #endregion

        #region Public attributes

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return m_refName; }
            set
            {
                var refOldValue = m_refName;

                // Assigning the current value does nothing; otherwise the handler runs first, then
                // the generic property notification, then the typed event carrying old and new
                // values.
                if (m_refName != value)
                {
                    m_refName = value;

                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;

        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public CMSModel Model
        {
            get { return m_refModel; }
            protected set
            {
                var refOldValue = m_refModel;

                // HandleModelChanged runs before either notification, so ModelChanged listeners
                // already see Properties rebuilt for the new model.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CMSModel> ModelChanged;

        protected void RaiseModelChanged(CMSModel refOldValue, CMSModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<CMSModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            protected set
            {
                var refOldValue = m_refProperties;

                // HandlePropertiesChanged moves the reference tags and item listeners from the old
                // collection to the new one before listeners are told.
                if (m_refProperties != value)
                {
                    m_refProperties = value;

                    HandlePropertiesChanged(refOldValue, m_refProperties);
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;

        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
        }

        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                var refOldValue = m_refIsSelected;

                // CanExecuteSelect reads this flag, so an already selected store refuses the
                // Select command.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue) { }

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Returns null; the icons in use come from the GetDefaultIconsSetDefinition override.
        /// </summary>
        public IconsSetDefinition IconsSet { get { return null; } }

        /// <summary>
        /// Gets or sets  the select.
        /// </summary>
        /// <value>
        /// The select.
        /// </value>
        public IFWDelegateCommand Select { get; protected set; }

        #endregion

        #region Public events

        #region IImpactable

        /// <summary>
        /// Sets the implementation for the IImpactable event
        /// </summary>
        public event EventHandler ImpactorsChanged;

        public void RaiseImpactorsChanged()
        { if (ImpactorsChanged != null)ImpactorsChanged(this, new EventArgs()); }

        #endregion

        #region IConsolidatable

        /// <summary>
        /// Sets the implementation for the IConsolidatable event.
        /// </summary>
        public event EventHandler ConsolidationInitiated;

        public void RaiseConsolidationInitiated() { if (ConsolidationInitiated != null) ConsolidationInitiated(this, new EventArgs()); }

        /// <summary>
        /// Sets the implementation for the IConsolidatable event
        /// </summary>
        public event EventHandler ConsolidationPerformed;

        public void RaiseConsolidationPerformed() { if (ConsolidationPerformed != null) ConsolidationPerformed(this, new EventArgs()); }

        #endregion

        #region IPropertiesStructureContract

        /// <summary>
        /// Sets the implementation for the IPropertiesStructureContract event
        /// </summary>
        public event EventHandler PropertiesStructureChanged;

        /// <summary>
        /// Raised by CreateNewProperty and EditProperty after positions have been renumbered.
        /// </summary>
        public void RaisePropertiesStructureChanged() { if (PropertiesStructureChanged != null)PropertiesStructureChanged(this, new EventArgs()); }

        #endregion

        #region IPropertiesSectionDescriptionContract

        /// <summary>
        /// Sets the implementation for the IPropertiesSectionDescriptionContract event
        /// </summary>
        public event EventHandler PropertiesSectionDescriptionChanged;

        public void RaisePropertiesSectionDescriptionChanged() { if (PropertiesSectionDescriptionChanged != null)PropertiesSectionDescriptionChanged(this, new EventArgs()); }

        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignCmsDataStoreVM" /> class.
        /// </summary>
        public DesignCmsDataStoreVM(IIFWServicesLocator refServicesLocator, CMSModel refModel)
            : base(refServicesLocator)
        {
            // Stored here because RegisterCMSResource, ExecuteSelect and the deletion methods
            // resolve services through this property.
            ServicesLocator = refServicesLocator;

            // Assigning a new collection wires OnPropertiesItemAdded and OnPropertiesItemRemoved;
            // doing this before Model means the view models registered for the initial resources
            // are tagged and land in a non-null collection.
            Properties = new IFWObservableCollection<DesignPropertyVM>();
            Model = refModel;

            // The command stays unavailable while IsSelected is true.
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
        }

        public void ExecuteSelect(object objParam)
        {
            // The selection service is resolved on each execution; the command parameter is not
            // used.
            var selectionService = ServicesLocator.Resolve<ISelectionService>();
            selectionService.Select(this, true);
        }

        public bool CanExecuteSelect(object objParam)
        {
            return !IsSelected;
        }
        #endregion
        #region Listeners

        /// <summary>
        /// Tags each added item with "DCDS_P" and records it, which is how CreateNewProperty learns
        /// which view model its new resource produced.
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).AddReference("DCDS_P");
            m_refLastCreatedProperty = e.Param as DesignPropertyVM;
        }

        /// <summary>
        /// Drops the tag added on entry, so an item leaving Properties no longer carries this
        /// store's reference.
        /// </summary>
        protected void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).RemoveReference("DCDS_P");
        }

        protected void OnModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            // Any added item that is not a CMSResourceModel is ignored, and nothing is registered
            // while EditProperty is moving a resource.
            if (!m_bIgnoreModelChanges && refArgs.ItemAdded is CMSResourceModel)
            {
                RegisterCMSResource(refArgs.ItemAdded as CMSResourceModel);
            }
        }

        protected void OnModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            // Mirrors the add listener: only CMSResourceModel removals outside a move unregister a
            // view model.
            if (!m_bIgnoreModelChanges && refArgs.ItemRemoved is CMSResourceModel)
            {
                UnregisterCMSResource(refArgs.ItemRemoved as CMSResourceModel);
            }
        }

        #endregion

        #region Handlers

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// For the old model, every resource is unregistered before the listeners are detached; for
        /// the new one, listeners are attached and then each existing resource is registered.
        /// Setting Model to null, as Dispose does, therefore removes one view model per resource of
        /// the old model.
        /// </summary>
        protected virtual void HandleModelChanged(CMSModel refOldValue, CMSModel refNewValue)
        {
            if (refOldValue != null)
            {
                var resourceModels = refOldValue.GetAllCMSResources();

                foreach (var resourceModel in resourceModels)
                {
                    UnregisterCMSResource(resourceModel);
                }

                refOldValue.ModelCollectionItemAdded -= OnModelCollectionItemAdded;
                refOldValue.ModelCollectionItemRemoved -= OnModelCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelCollectionItemAdded += OnModelCollectionItemAdded;
                refNewValue.ModelCollectionItemRemoved += OnModelCollectionItemRemoved;

                var resourceModels = refNewValue.GetAllCMSResources();

                foreach (var resourceModel in resourceModels)
                {
                    RegisterCMSResource(resourceModel);
                }
            }

            // Name becomes "CMS" and positions are recomputed for the rebuilt Properties after
            // every model change.
            UpdateName();
            UpdatePropertiesStructurePositions();
        }

        /// <summary>
        /// Old items lose the "DCDS_P" tag and the collection loses its listeners; the new
        /// collection gets listeners first and then each of its current items is tagged.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (var item in refOldValue)
                {
                    item.RemoveReference("DCDS_P");
                }

                refOldValue.ItemAdded -= OnPropertiesItemAdded;
                refOldValue.ItemRemoved -= OnPropertiesItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnPropertiesItemAdded;
                refNewValue.ItemRemoved += OnPropertiesItemRemoved;

                foreach (var item in refNewValue)
                {
                    item.AddReference("DCDS_P");
                }               
            }
            UpdatePropertiesStructurePositions();
        }

        /// <summary>
        /// Creates a new view model on every call without checking for an existing one, so
        /// registering the same resource twice yields two items.
        /// </summary>
        protected void RegisterCMSResource(CMSResourceModel refResourceModel)
        {
            var cmsProperty = new DesignCmsPropertyVM(ServicesLocator, refResourceModel);
            Properties.Add(cmsProperty);
        }

        protected void UnregisterCMSResource(CMSResourceModel refResourceModel)
        {
            // Matches by reference on ResourceModel and removes only the first match; when none
            // matches, nothing changes.
            var property = Properties.Where(item => (item as DesignCmsPropertyVM).ResourceModel == refResourceModel).FirstOrDefault();

            if (property != null)
            {
                Properties.Remove(property);
            }
        }
        #endregion

        #region Protected methods

        protected override void UpdateName()
        {
            // The value is constant, so after the first call the Name setter finds no change and
            // raises nothing.
            Name = "CMS";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds an external resource with a fresh GUID key and stores the default value as an
        /// invariant-culture string, so 3.5 becomes "3.5" and true becomes "True" whatever the UI
        /// culture. The resource is appended to Model.ExternalCMSResources, so Model must not be
        /// null.
        /// </summary>
        private ResourceModel CreateExternalResourceFromValue(object objDefaultValue, string strName, string typType)
        {
            var newResource = new ResourceModel();
            newResource.Key = Guid.NewGuid().ToString();
            newResource.Type = typType;
            newResource.Name = strName;
            newResource.IsExternal = true;
            newResource.ServicesLocator = ServicesLocator;
            newResource.DefaultValue = new ValuePropertyValueModel
                                       {
                                           ExplicitValue =
                                               Convert.ToString(objDefaultValue, CultureInfo.InvariantCulture)
                                       };
            Model.ExternalCMSResources.Add(newResource);

            return newResource;
        }

        private void AddResourceModelToTree(CMSResourceModel refResourceModel, string strCategoryName, string strSubCategoryName)
        {

            // Categories are matched by exact name; a missing one is created and appended to
            // Model.Categories.
            var category = Model.Categories.Where((item) => item.CategoryName == strCategoryName).FirstOrDefault();

            if (category == null)
            {
                category = new CMSCategoryModel();
                category.CategoryName = strCategoryName;
                Model.Categories.Add(category);
            }

            // A null or empty subcategory name places the resource directly in the category;
            // otherwise the subcategory is found or created inside that category. For example,
            // ("Text", "Header") on an empty model creates category Text holding subcategory
            // Header, which holds the resource.
            if (!string.IsNullOrEmpty(strSubCategoryName))
            {
                var subcategory = category.SubCategories.Where((item) => item.CategoryName == strSubCategoryName).FirstOrDefault();

                if (subcategory == null)
                {
                    subcategory = new CMSCategoryModel();
                    subcategory.CategoryName = strSubCategoryName;
                    category.SubCategories.Add(subcategory);
                }

                subcategory.RootResources.Add(refResourceModel);
            }
            else
            {
                category.RootResources.Add(refResourceModel);
            }
        }

        /// <summary>
        /// Does nothing when no category has the given name; checks the category's own resources
        /// first and only then the named subcategory, one level deep.
        /// </summary>
        protected void RemoveResourceModelFromTree(CMSResourceModel refResourceModel, string strCategoryName, string strSubCategoryName)
        {
            var category = Model.Categories.Where((item) => item.CategoryName == strCategoryName).FirstOrDefault();

            if (category != null)
            {
                if (category.RootResources.Contains(refResourceModel))
                {
                    category.RootResources.Remove(refResourceModel);
                }
                else
                {
                    var subcategory = category.SubCategories.Where((item) => item.CategoryName == strSubCategoryName).FirstOrDefault();

                    if (subcategory != null)
                    {
                        subcategory.RootResources.Remove(refResourceModel);

                        // A subcategory emptied by this removal is pruned, and the category itself
                        // is pruned below once it has neither resources nor subcategories.
                        // Removing the only resource of Text/Header removes Header and then Text.
                        if (subcategory.RootResources.Count == 0 && subcategory.SubCategories.Count == 0)
                        {
                            category.SubCategories.Remove(subcategory);
                        }
                    }
                }

                if (category.RootResources.Count == 0 && category.SubCategories.Count == 0)
                {
                    Model.Categories.Remove(category);
                }
            }
        }

        /// <summary>
        /// Every item must have a PropertyStructure with a non-null Category; a subcategory is
        /// optional.
        /// </summary>
        protected void UpdatePropertiesStructurePositions()
        {
            if (Properties != null)
            {
                var listCategories = new List<string>();
                var listSubCategories = new List<string>();
                var listProperties = new List<string>();
                foreach (DesignPropertyVM item in Properties)
                {
                    listProperties.Add(item.PropertyStructure.PropertyName);
                    listCategories.Add(item.PropertyStructure.Category.CategoryName);
                    if (item.PropertyStructure.SubCategory != null && item.PropertyStructure.SubCategory.SubCategoryName != null)
                        listSubCategories.Add(item.PropertyStructure.SubCategory.SubCategoryName);
                }

                // Names are deduplicated and sorted with the default string comparer, and each
                // name's index becomes its position. For categories "Text", "Colors", "Text" this
                // gives Colors 0 and Text 1, and both Text items get 1.
                listCategories = listCategories.Distinct().OrderBy(item => item).ToList();
                // Subcategory names are numbered in one list across all categories, not per
                // category, so equal names in different categories share a position.
                listSubCategories = listSubCategories.Distinct().OrderBy(item => item).ToList();
                listProperties = listProperties.Distinct().OrderBy(item => item).ToList();
                var categoriesPositions = new Dictionary<string, int>();
                var subcategoriesPositions = new Dictionary<string, int>();
                var propertiesPositions = new Dictionary<string, int>();
                int i = 0;
                foreach (var item in listCategories)
                    categoriesPositions[item] = i++;
                i = 0;
                foreach (var item in listSubCategories)
                    subcategoriesPositions[item] = i++;
                i = 0;
                foreach (var item in listProperties)
                    propertiesPositions[item] = i++;

                // Every name found in the first loop is a key, so these lookups succeed as long as
                // Properties does not change between the two loops.
                foreach (DesignPropertyVM item in Properties)
                {
                    item.PropertyStructure.Position = propertiesPositions[item.PropertyStructure.PropertyName];
                    item.PropertyStructure.Category.Position = categoriesPositions[item.PropertyStructure.Category.CategoryName];
                    if (item.PropertyStructure.SubCategory != null && item.PropertyStructure.SubCategory.SubCategoryName != null)
                        item.PropertyStructure.SubCategory.Position = subcategoriesPositions[item.PropertyStructure.SubCategory.SubCategoryName];
                }
            }
        }

        #endregion

        #region Properties management

        /// <summary>
        /// Creates a "cms" resource with a fresh GUID key, its default value held by an external
        /// resource, and places it in the category tree.
        /// </summary>
        public DesignCmsPropertyVM CreateNewProperty(string strName, string strCategory, string strSubCategory, Type typType, object objDefaultValue)
        {
            var newModel = new CMSResourceModel();
            newModel.Key = Guid.NewGuid().ToString();
            newModel.Name = strName;
            newModel.Type = "cms";

            // Only int, long, float, double, string and bool are mapped; for any other type
            // ValueType is left as it is, and that value is also passed on as the external
            // resource's type.
            if (typType == typeof(int))
            {
                newModel.ValueType = "int";
            }
            else if (typType == typeof(long))
            {
                newModel.ValueType = "long";
            }
            else if (typType == typeof(float))
            {
                newModel.ValueType = "float";
            }
            else if (typType == typeof(double))
            {
                newModel.ValueType = "double";
            }
            else if (typType == typeof(string))
            {
                newModel.ValueType = "string";
            }
            else if (typType == typeof(bool))
            {
                newModel.ValueType = "bool";
            }

            var externalResource = CreateExternalResourceFromValue(objDefaultValue, newModel.Name, newModel.ValueType);
            newModel.DefaultValue = new ResourcePropertyValueModel { Resource = externalResource };

            // Cleared so the return value can only be a view model added to Properties during this
            // call.
            m_refLastCreatedProperty = null;

            // The returned view model is whatever OnPropertiesItemAdded records while the resource
            // is inserted; if no item reaches Properties in between, null is returned.
            AddResourceModelToTree(newModel, strCategory, strSubCategory);

            UpdatePropertiesStructurePositions();
            RaisePropertiesStructureChanged();

            return m_refLastCreatedProperty as DesignCmsPropertyVM;
        }

        /// <summary>
        /// Renames the resource model, the property definition and, when present, the external
        /// resource behind the default value. The tree is changed only when the category or
        /// subcategory name differs. PropertyStructure.SubCategory is read without a null check, so
        /// it must be set.
        /// </summary>
        public void EditProperty(DesignCmsPropertyVM refProperty, string strName, string strCategory, string strSubCategory)
        {
            var model = refProperty.ResourceModel;
            model.Name = strName;

            refProperty.Definition.Name = strName;

            if (model.DefaultValue is ResourcePropertyValueModel && (model.DefaultValue as ResourcePropertyValueModel).Resource != null)
                (model.DefaultValue as ResourcePropertyValueModel).Resource.Name = strName;

            if (refProperty.PropertyStructure.Category.CategoryName != strCategory ||
                refProperty.PropertyStructure.SubCategory.SubCategoryName != strSubCategory)
            {
                var refOldCategoryName = refProperty.PropertyStructure.Category.CategoryName;
                var refOldSubCategoryName = refProperty.PropertyStructure.SubCategory.SubCategoryName;

                // With the flag raised, the removal and insertion do not unregister and
                // re-register the resource, so refProperty stays the same instance in Properties.
                m_bIgnoreModelChanges = true;
                RemoveResourceModelFromTree(model, refOldCategoryName, refOldSubCategoryName);
                AddResourceModelToTree(model, strCategory, strSubCategory);
                // Cleared straight after the move, so later model changes produce or remove view
                // models as usual.
                m_bIgnoreModelChanges = false;

                // The structure names are updated before renumbering, so the positions reflect the
                // new category and subcategory.
                refProperty.PropertyStructure.PropertyName = strName;
                refProperty.PropertyStructure.Category.CategoryName = strCategory;
                refProperty.PropertyStructure.SubCategory.SubCategoryName = strSubCategory;

                UpdatePropertiesStructurePositions();
                RaisePropertiesStructureChanged();
            }
        }

        public void DeleteProperty(DesignCmsPropertyVM refProperty)
        {
            var model = refProperty.ResourceModel;

            // The names are read before any cleanup, with null checks because Category and
            // SubCategory may be missing here.
            var categoryName = (refProperty.PropertyStructure.Category != null ? refProperty.PropertyStructure.Category.CategoryName : null);
            var subcategoryName = (refProperty.PropertyStructure.SubCategory != null ? refProperty.PropertyStructure.SubCategory.SubCategoryName : null);

            // The cleaner works on the whole presentation model and is given this property's
            // resource model as deprecated before it is removed from the tree.
            ModelCleaner cleaner = new ModelCleaner(ServicesLocator, ServicesLocator.Resolve<IPresentationService>().PresentationModel);
            cleaner.RegisterDeprecatedModel(refProperty.ResourceModel);
            cleaner.Process(true);

            RemoveResourceModelFromTree(model, categoryName, subcategoryName);

            // The external resource that holds the default value is removed from
            // ExternalCMSResources only if it is listed there.
            if (model.DefaultValue is ResourcePropertyValueModel)
            {
                var resourceModel = (model.DefaultValue as ResourcePropertyValueModel).Resource;

                if (Model.ExternalCMSResources.Contains(resourceModel))
                {
                    Model.ExternalCMSResources.Remove(resourceModel);
                }
            }
        }

        #endregion

        #region Abstract methods implementation

        public override AbstractModel GetModel()
        {
            return Model;
        }

        #endregion Abstract methods

        #region IDisposable members implementation
        /// <summary>
        /// Before disposal, with a presentation available, removal goes through the presentation's
        /// DeleteCmsDataStore; every path returns null, so no new selection is handed back.
        /// </summary>
        public override ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            if(!HasBeenDisposed)
            {
                var presentation = ServicesLocator.Resolve<IPresentationService>().Presentation;

                if (presentation != null)
                {
                    presentation.DeleteCmsDataStore(this);
                    return null;
                }
                return null;
            }
            return null;
        }

        #endregion IDisposable members

        #region IPropertiesContract
        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            // Matches on Definition.Name and returns the first hit or null.
            return Properties.Where((item) => item.Definition.Name == strPropertyName).FirstOrDefault();
        }


        public DesignPropertyVM GetPropertyFromModel(CMSResourceModel refResourceModel)
        {
            // Matches by reference on ResourceModel, the same lookup UnregisterCMSResource uses.
            return Properties.Where(item => (item as DesignCmsPropertyVM).ResourceModel == refResourceModel).FirstOrDefault();
        }


        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            // Matches on BindingName; the reference tag is added only when a property is found,
            // and no code here removes it.
            var property = Properties.Where((item) => (item.Definition as DesignPropertyDefinitionVM).BindingName == strPropertyPath).FirstOrDefault();

            if (property!=null)
            {
                property.AddReference(strReferenceTag);
            }
            return property;
        }
        #endregion IPropertiesContract

        #region IImpactable implementation
        public List<IPropertiesViewImpactor> GetImpactors()
        {
            // Returns null rather than an empty list.
            return null;
        }
        #endregion IImpactable implementation

        #region IPropertyDescriptionContract

        public override PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            // A new editor view model is created on each call; the other three slots are left
            // null.
            var propertiesSectionDescription = new PropertiesSectionDescription(
                new CmsDataStoreSectionEditorVM(),
                null,
                null,
                null
            );

            return propertiesSectionDescription;
        }

        #endregion IPropertyDescriptionContract

        #region IDisposable implementation

        ///<summary>
        /// Body of Dispose(), takes care of cleaning all references to avoid memory leaks
        ///</summary>
        ///<remarks>
        /// When overriding this method, the type should call the Dispose of its base after having disposed all its managed and unmanaged objects.
        ///</remarks>
        public override void Dispose()
        {
            // Setting Model to null runs HandleModelChanged, which removes the resource view
            // models and detaches the model listeners before the base class disposes.
            Model = null;
            base.Dispose();

            // there's nothing to do more than what's in the DesignLocalDataStoreVM class
        }

        #endregion IDisposable implementation

        protected override IconsSetDefinition GetDefaultIconsSetDefinition()
        {
            // Every size and hover slot uses the same CMS icon, and the set has an empty name.
            var iconsSetDefinition = new IconsSetDefinition
                                     {
                                         Name = "",
                                         SmallIcon = CmsIcon,
                                         SmallIconOver = CmsIcon,
                                         Icon = CmsIcon,
                                         IconOver = CmsIcon,
                                         BigIcon = CmsIcon,
                                         BigIconOver = CmsIcon
                                     };

            return iconsSetDefinition;
        }
    }
}
