using System;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Collections.Generic;
using System.Linq;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// View model class for the TelveFen properties view
    /// </summary>
    public class PropertiesViewVM : IFWTreeViewModel
    {
        #region Members

        private const string DEFAULT_CATEGORY = "Default";
        private const string DEFAULT_CATEGORY_ICON = "UndefinedCategoryIcon";

        #region PropertiesProvider

        /// <summary>
        /// Provider of properties
        /// </summary>
        protected IPropertiesProvider m_refPropertiesProvider;

        /// <summary>
        /// Event raised whenever PropertiesProvider is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertiesProvider> PropertiesProviderChanged;
        #endregion

        #region Editors

        /// <summary>
        /// List of the editors for properties
        /// </summary>
        protected IFWObservableCollection<NamedValueViewVM> m_refEditors;

        #endregion

        #region Categories

        /// <summary>
        /// Collection of properties categories
        /// </summary>
        protected IFWObservableCollection<PropertiesCategoryVM> m_refCategories;

        /// <summary>
        /// Event raised whenever Categories is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<PropertiesCategoryVM>> CategoriesChanged;

        #endregion
        #region SelectedCategory

        /// <summary>
        /// Selected categorie (tab)
        /// </summary>
        protected PropertiesCategoryVM m_refSelectedCategory;

        /// <summary>
        /// Event raised whenever SelectedCategory is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertiesCategoryVM> SelectedCategoryChanged;
        #endregion

        protected bool m_bIsConsolidating;
        protected string m_strCategorySelectedWhenConsolidationStarts;

        /// <summary>
        /// Static, so the last chosen tab name is shared by every properties view and survives the
        /// view model being rebuilt or replaced.
        /// </summary>
        public static string LastValidCategoryName
        {
            get;
            set;
        }
        #endregion

        #region Properties

        #region PropertiesProvider
        /// <summary>
        /// Gets or sets the provider of properties
        /// </summary>
        public IPropertiesProvider PropertiesProvider
        {
            get
            {
                return m_refPropertiesProvider;
            }
            set
            {
                // The previous provider is kept so its event handlers and reference can be
                // released before the new provider is wired.
                if (m_refPropertiesProvider != value)
                {
                    IPropertiesProvider refOldPropertiesProvider = m_refPropertiesProvider;

                    m_refPropertiesProvider = value;

                    // Handlers move to the new provider before listeners are notified, so a
                    // listener reacting to the change already sees this view subscribed.
                    HandlePropertiesProviderChanged(refOldPropertiesProvider, m_refPropertiesProvider);

                    NotifyPropertyChanged("PropertiesProvider");

                    RaisePropertiesProviderChanged(refOldPropertiesProvider, m_refPropertiesProvider);
                }
            }
        }

        /// <summary>
        /// Raises the PropertiesProviderChanged event
        /// </summary>
        /// <param name="refOldValue">Old ref value for property PropertiesProvider</param>
        /// <param name="refNewValue">New ref value for property PropertiesProvider</param>
        protected void RaisePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            if (PropertiesProviderChanged != null)
            {
                PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<IPropertiesProvider>(refOldValue, refNewValue));
            }
        }

        #endregion
        #region Editors

        /// <summary>
        /// Gets or sets the list of editors for properties
        /// </summary>
        public IFWObservableCollection<NamedValueViewVM> Editors
        {
            get
            {
                return m_refEditors;
            }
            set
            {
                if (m_refEditors != value)
                {
                    IFWObservableCollection<NamedValueViewVM> refOldEditors = m_refEditors;

                    m_refEditors = value;

                    HandleEditorsChanged(refOldEditors, m_refEditors);

                    NotifyPropertyChanged("Editors");
                }
            }
        }

        #endregion
        #region Categories

        /// <summary>
        /// Gets or sets the collection of properties categories
        /// </summary>
        public IFWObservableCollection<PropertiesCategoryVM> Categories
        {
            get
            {
                return m_refCategories;
            }
            set
            {
                if (m_refCategories != value)
                {
                    IFWObservableCollection<PropertiesCategoryVM> refOldCategories = m_refCategories;

                    m_refCategories = value;

                    HandleCategoriesChanged(refOldCategories, m_refCategories);

                    NotifyPropertyChanged("Categories");

                    RaiseCategoriesChanged(refOldCategories, m_refCategories);
                }
            }
        }

        /// <summary>
        /// Raises the CategoriesChanged event
        /// </summary>
        /// <param name="refOldValue">Old ref value for property Categories</param>
        /// <param name="refNewValue">New ref value for property Categories</param>
        protected void RaiseCategoriesChanged(IFWObservableCollection<PropertiesCategoryVM> refOldValue, IFWObservableCollection<PropertiesCategoryVM> refNewValue)
        {
            if (CategoriesChanged != null)
            {
                CategoriesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<PropertiesCategoryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the CategoriesChanged event
        /// </summary>
        /// <param name="refOldValue">Old ref value for property Categories</param>
        /// <param name="refNewValue">New ref value for property Categories</param>
        protected virtual void HandleCategoriesChanged(IFWObservableCollection<PropertiesCategoryVM> refOldValue,
            IFWObservableCollection<PropertiesCategoryVM> refNewValue)
        {
            // Replacing the collection disposes the categories it held; a category must not be
            // shared between two collections.
            if (refOldValue != null)
            {
                refOldValue.ClearDisposingItems();
            }
        }

        #endregion
        #region SelectedCategory

        /// <summary>
        /// Gets or sets the selected categorie (tab)
        /// </summary>
        public PropertiesCategoryVM SelectedCategory
        {
            get
            {
                return m_refSelectedCategory;
            }
            set
            {
                if (m_refSelectedCategory != value)
                {
                    // A null value is ignored here; the selection goes back to nothing only when
                    // its category is disposed.
                    if (value != null)
                    {
                        PropertiesCategoryVM refOldSelectedCategory = m_refSelectedCategory;

                        m_refSelectedCategory = value;

                        HandleSelectedCategoryChanged(refOldSelectedCategory, m_refSelectedCategory);

                        NotifyPropertyChanged("SelectedCategory");

                        RaiseSelectedCategoryChanged(refOldSelectedCategory, m_refSelectedCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the SelectedCategoryChanged event
        /// </summary>
        /// <param name="refOldValue">Old ref value for property SelectedCategory</param>
        /// <param name="refNewValue">New ref value for property SelectedCategory</param>
        protected void RaiseSelectedCategoryChanged(PropertiesCategoryVM refOldValue, PropertiesCategoryVM refNewValue)
        {
            if (SelectedCategoryChanged != null)
            {
                SelectedCategoryChanged(this, new IFWPropertyChangedEventArgs<PropertiesCategoryVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the SelectedCategoryChanged event
        /// </summary>
        /// <param name="refOldValue">Old ref value for property SelectedCategory</param>
        /// <param name="refNewValue">New ref value for property SelectedCategory</param>
        protected void HandleSelectedCategoryChanged(PropertiesCategoryVM refOldValue,
            PropertiesCategoryVM refNewValue)
        {

            if (refNewValue != null)
            {
                if (!string.IsNullOrEmpty(refNewValue.Name))
                {
                    // Only non-empty names are remembered, so an unnamed category never overwrites
                    // the tab to restore.
                    LastValidCategoryName = refNewValue.Name;
                }

            }
        }
        #endregion

        #endregion

        #region Events Handlers

        /// <summary>
        /// Initializes a new instance of the SellaNex.Composer.Common.PropertiesViewVM class.
        /// </summary>
        /// <param name="refPropertiesProvider">Provider of properties</param>
        /// <param name="refEditors">List of the editors for properties</param>
        public PropertiesViewVM(IPropertiesProvider refPropertiesProvider, IFWObservableCollection<NamedValueViewVM> refEditors)
        {
            PropertiesProvider = refPropertiesProvider;
            // Categories must exist before Editors is assigned, because editor events registered
            // by that assignment add into this collection.
            Categories = new IFWObservableCollection<PropertiesCategoryVM>();
            Editors = refEditors;
        }

        protected void OnEditorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Incremental updates are skipped while the provider is consolidating, because the
            // full rebuild at the end covers these editors.
            if (!m_bIsConsolidating)
            {
                RegisterEditor(e.Param as NamedValueViewVM);
            }
        }

        protected void OnEditorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (!m_bIsConsolidating)
            {
                UnregisterEditor(e.Param as NamedValueViewVM);
            }
        }

        protected void OnPropertiesProviderConsolidationInitiated(object sender, EventArgs e)
        {
            // From here until ConsolidationPerformed, per-editor events and structure changes are
            // ignored; the whole tree is rebuilt once at the end.
            m_bIsConsolidating = true;
            // Captured now because the rebuild at the end of consolidation clears the categories
            // and their selection.
            m_strCategorySelectedWhenConsolidationStarts = SelectedCategory != null ? SelectedCategory.Name : null;
        }

        private void OnPropertiesProviderConsolidationPerformed(object sender, EventArgs e)
        {
            // Held true for the whole rebuild so that editor additions and removals raised
            // meanwhile are not registered a second time on top of the full pass done by
            // InitializePropertiesCategories.
            m_bIsConsolidating = true;

            // The rebuild picks LastValidCategoryName or the first category; the name captured
            // when consolidation began then takes precedence just below.
            InitializePropertiesCategories();
            if (m_strCategorySelectedWhenConsolidationStarts != null)
            {
                // If the captured category no longer exists, FirstOrDefault yields null, which the
                // SelectedCategory setter ignores, so the selection made by the rebuild stays.
                SelectedCategory = Categories.Where(item => item.Name == m_strCategorySelectedWhenConsolidationStarts).FirstOrDefault();
                // Cleared so a later consolidation without a selection does not reuse a stale
                // name.
                m_strCategorySelectedWhenConsolidationStarts = null;
            }

            // Editor events are processed one by one again only after the rebuild and the restored
            // selection are both in place.
            m_bIsConsolidating = false;
        }

        /// <summary>
        /// Triggered when the properties provider fire the PropertiesStructureChanged event.
        /// Restructure the design properties into categories.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments associated to the event</param>
        public void OnPropertiesStructureChanged(object sender, EventArgs e)
        {
            // During consolidation the rebuild is deferred to
            // OnPropertiesProviderConsolidationPerformed, so several structure changes cost a
            // single rebuild.
            if (!m_bIsConsolidating)
            {
                InitializePropertiesCategories();
            }
        }

        protected virtual void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            if (refOldValue != null)
            {
                // Every subscription and reference added for a provider is undone here, so a
                // replaced provider no longer drives this view.
                refOldValue.ConsolidationInitiated -= OnPropertiesProviderConsolidationInitiated;
                refOldValue.ConsolidationPerformed -= OnPropertiesProviderConsolidationPerformed;
                refOldValue.PropertiesStructureChanged -= OnPropertiesStructureChanged;
                //Reference handling
                refOldValue.RemoveReference("PV_PP");
            }

            if (refNewValue != null)
            {
                //Reference handling
                refNewValue.AddReference("PV_PP");
                // The reference is taken before subscribing, so the provider is held for as long
                // as it can call back into this view.
                refNewValue.PropertiesStructureChanged += OnPropertiesStructureChanged;
                refNewValue.ConsolidationInitiated += OnPropertiesProviderConsolidationInitiated;
                refNewValue.ConsolidationPerformed += OnPropertiesProviderConsolidationPerformed;
            }
        }

        protected virtual void HandleEditorsChanged(IFWObservableCollection<NamedValueViewVM> refOldValue,
            IFWObservableCollection<NamedValueViewVM> refNewValue)
        {
            // Detaching from the old collection stops its later changes from altering the
            // categories of this view.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnEditorsItemAdded;
                refOldValue.ItemRemoved -= OnEditorsItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnEditorsItemAdded;
                refNewValue.ItemRemoved += OnEditorsItemRemoved;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize properties categories using information from the properties view
        /// </summary>
        public void InitializePropertiesCategories()
        {
            PropertiesCategoryVM refOldSelectedCategory = m_refSelectedCategory;
            m_refSelectedCategory = null;
            if (refOldSelectedCategory != null)
            {
                NotifyPropertyChanged("SelectedCategory");
                RaiseSelectedCategoryChanged(refOldSelectedCategory, null);
            }

            // Existing categories are disposed, not only removed, since every one is recreated
            // from the editors below.
            Categories.ClearDisposingItems();

            if (Editors != null)
            {
                foreach (NamedValueViewVM refEditor in Editors)
                {
                    // Editors are grouped in collection order; a category or subcategory takes its
                    // icon and position from the first editor that names it.
                    RegisterEditor(refEditor);
                }

                // Delete empty categories
                var arrCategoriesToDelete = new List<PropertiesCategoryVM>();

                foreach (var category in Categories)
                {
                    // A category is dropped when none of its editors is visible, even if it holds
                    // hidden ones, so no empty tab is shown.
                    if (category.Properties.Where(item => item.IsVisible).Count() == 0)
                    {
                        arrCategoriesToDelete.Add(category);
                    }
                }

                // Removal is done from a separate list because Categories cannot be modified while
                // it is being enumerated.
                foreach (var category in arrCategoriesToDelete)
                {
                    Categories.Remove(category);
                    category.Dispose();
                }

                // The tab chosen last is reselected if it survived the rebuild; otherwise the
                // first category is selected, or nothing when there is none.
                var lastCategory = Categories.Where(item => item.Name == LastValidCategoryName).FirstOrDefault();

                if (lastCategory != null)
                {
                    SelectedCategory = lastCategory;
                }
                else
                {
                    SelectedCategory = Categories.FirstOrDefault();
                }
            }


        }

        /// <summary>
        /// Registers a property editor
        /// </summary>
        /// <param name="refEditor">Editor</param>
        protected void RegisterEditor(NamedValueViewVM refEditor)
        {
            // Editors tagged as sections, and editors with no Editor, are not placed in any
            // category.
            if (refEditor != null && refEditor.Editor!=null
                && refEditor.Tag != "SECTION")
            {
                DesignPropertyVM refDesignProperty = refEditor.Editor.DesignNamedValue as DesignPropertyVM;

                if (refDesignProperty != null)
                {
                    // Properties with no structure or no category structure are left out of every
                    // tab.
                    CategoryStructure refCategoryStructure = refDesignProperty.PropertyStructure?.Category;

                    if (refCategoryStructure != null)
                    {
                        // Add the design property in its category

                        // Retrieve category

                        string strCategoryName = string.IsNullOrEmpty(refCategoryStructure.CategoryName) ?
                            DEFAULT_CATEGORY : refCategoryStructure.CategoryName;

                        // Categories are matched by name; names are unique within Categories since
                        // a new one is created only when none matches.
                        PropertiesCategoryVM refCategory = Categories.Where(item => item.Name == strCategoryName).FirstOrDefault();

                        if (refCategory == null)
                        {
                            // Create category if it doesn't exist

                            refCategory = new PropertiesCategoryVM();
                            refCategory.Name = strCategoryName;
                            // An empty or null icon falls back to the default icon name.
                            refCategory.Icon = string.IsNullOrEmpty(refCategoryStructure.CategoryIcon) ?
                                DEFAULT_CATEGORY_ICON : refCategoryStructure.CategoryIcon;
                            refCategory.Position = refCategoryStructure.Position;
                            refCategory.Properties = new IFWObservableCollection<NamedValueViewVM>();
                            refCategory.SubCategories = new IFWObservableCollection<PropertiesSubCategoryVM>();

                            // Add new category in collection
                            Categories.Add(refCategory);
                        }

                        // Add the editor in the category

                        refCategory.Properties.Add(refEditor);

                        PropertyStructure refStructure = refDesignProperty.PropertyStructure;

                        // Find the subcategory and add it in the category

                        PropertiesSubCategoryVM refSubCategory = refCategory.SubCategories.Where(item => item.Name == refStructure.SubCategory.SubCategoryName).FirstOrDefault();

                        if (refSubCategory == null)
                        {
                            refSubCategory = new PropertiesSubCategoryVM();
                            refSubCategory.Name = refStructure.SubCategory.SubCategoryName;
                            refSubCategory.Position = refStructure.SubCategory.Position;
                            refSubCategory.Properties = new IFWObservableCollection<NamedValueViewVM>();
                            refCategory.SubCategories.Add(refSubCategory);
                        }

                        // Add the editor in the subcategory
                        refSubCategory.Properties.Add(refEditor);
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters a property editor
        /// </summary>
        /// <param name="refEditor">Editor</param>
        protected void UnregisterEditor(NamedValueViewVM refEditor)
        {
            // Lookup is by containment, so an editor that was never registered, or null, leaves
            // the categories untouched.
            PropertiesCategoryVM refPropertiesCategory = Categories.Where(item => item.Properties.Contains(refEditor)).FirstOrDefault();

            if (refPropertiesCategory != null)
            {
                PropertiesSubCategoryVM refPropertiesSubCategory = refPropertiesCategory.SubCategories.Where(item => item.Properties.Contains(refEditor)).FirstOrDefault();

                if (refPropertiesSubCategory != null)
                {
                    // Remove the editor from the subcategory

                    refPropertiesSubCategory.Properties.Remove(refEditor);

                    // An empty subcategory is removed right away, but unlike a category it is not
                    // disposed here.
                    if (refPropertiesSubCategory.Properties.Count() == 0)
                    {
                        refPropertiesCategory.SubCategories.Remove(refPropertiesSubCategory);
                    }
                }

                // Remove the editor from the category

                refPropertiesCategory.Properties.Remove(refEditor);

                // A category is removed only once it has no editors at all; hidden editors keep it
                // alive until the next full rebuild.
                if (refPropertiesCategory.Properties.Count() == 0)
                {
                    Categories.Remove(refPropertiesCategory);
                    refPropertiesCategory.Dispose();

                    // Checked after removal, so the first remaining category is chosen; with none
                    // left, the selection is cleared.
                    if (refPropertiesCategory == SelectedCategory)
                    {
                        SelectedCategory = Categories.FirstOrDefault();
                        if (m_refSelectedCategory == refPropertiesCategory)
                        {
                            m_refSelectedCategory = null;
                            NotifyPropertyChanged("SelectedCategory");
                            RaiseSelectedCategoryChanged(refPropertiesCategory, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets property editor by its property name and optional property family
        /// </summary>
        /// <param name="strPropertyName">Property name</param>
        /// <param name="strFamily">Property family</param>
        /// <returns>Editor if found, otherwise null</returns>
        public NamedValueViewVM GetPropertyEditor(string strPropertyName, string strFamily = null)
        {
            if (Editors == null)
                return null;
            foreach (NamedValueViewVM namedValueView in Editors)
            {
                // Defaults used when the definition cannot give a raw name, so only the display
                // name is then compared.
                string strRawName = "";
                string strName = "";
                if (namedValueView.Definition == null)
                    continue;
                if (namedValueView.Definition is IPropertyStructureInfos)
                    (namedValueView.Definition as IPropertyStructureInfos).GetRawPropertyName(out strRawName);
                strName = namedValueView.Definition.Name;
                // A match on either the raw name or the display name is enough; the family is then
                // compared only for design property definitions.
                if (strRawName == strPropertyName ||
                    strName == strPropertyName)
                    if (strFamily == null ||
                        (namedValueView.Definition is DesignPropertyDefinitionVM && (namedValueView.Definition as DesignPropertyDefinitionVM).Family == strFamily))
                        return namedValueView;
            }
            return null;
        }

        /// <summary>
        /// Gets properties category by its name
        /// </summary>
        /// <param name="strCategoryName">Name of the category</param>
        /// <returns>Category if found, otherwise null</returns>
        public PropertiesCategoryVM GetCategory(string strCategoryName)
        {
            // Returns null when no category has this name, including after empty categories are
            // dropped by a rebuild.
            return Categories.Where(item => item.Name == strCategoryName).FirstOrDefault();
        }

        /// <summary>
        /// Select a category by its name
        /// </summary>
        /// <param name="strCategoryName">Name of the category to select</param>
        public void SelectCategory(string strCategoryName)
        {
            PropertiesCategoryVM refCategory = GetCategory(strCategoryName);

            // An unknown name leaves the current selection unchanged.
            if (refCategory != null)
            {
                SelectedCategory = refCategory;
            }
        }

        /// <summary>
        /// Clean references before dispose
        /// </summary>
        public override void Dispose()
        {
            //Clean references
            PropertiesProvider = null;
            SelectedCategory = null;
            // Editors is released before Categories, so the editor collection can no longer add
            // into categories that are being disposed.
            Editors = null;
            // Assigning null disposes every remaining category through HandleCategoriesChanged.
            Categories = null;

            base.Dispose();
        }

        #endregion
    }
}
