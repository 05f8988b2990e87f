/*
 * Keeps a design value in step with a collection's data source and writes edits back to it.
 * Setting CollectionDataSource moves event subscriptions from the old collection to the new one.
 * It covers both the collection's DataSourceChanged and its current data source's
 * ModelPropertyModified, and each such event rebuilds Value from the data source's Uri. SetValue
 * works in the other direction: it replaces the data source with a new ContractModel whose Uri
 * matches the kind of the requested value. While it does so, a flag stops the events it raises
 * from rebuilding Value. Dispose clears the collection to drop the subscriptions.
 */
using System;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignDataSourcePropertyVM : DesignPropertyVM
    {
        #region Attributes

        /// <summary>
        /// Change this only through CollectionDataSource, so that handlers move with it.
        /// </summary>
        protected DataSourceCollectionItemProviderModel m_refCollectionDataSource;
        /// <summary>
        /// True only while SetValue runs, so UpdateValueFromModel ignores events caused by
        /// SetValue's own writes.
        /// </summary>
        protected bool m_bIgnoreModelChanges;
        protected bool m_bIgnoreValueChanges;

        #endregion

        #region Properties

        public DataSourceCollectionItemProviderModel CollectionDataSource
        {
            get { return m_refCollectionDataSource; }
            set
            {
                // The old value is kept so handlers can be detached from it and it can be passed
                // in the change event.
                DataSourceCollectionItemProviderModel current = m_refCollectionDataSource;
                if (m_refCollectionDataSource != value)
                {
                    m_refCollectionDataSource = value;
                    // Subscriptions move and Value is rebuilt before listeners are told, so they
                    // already see the new collection's value.
                    HandleCollectionDataSourceChanged(current, m_refCollectionDataSource);
                    NotifyPropertyChanged("CollectionDataSource");
                    RaiseCollectionDataSourceChanged(current, m_refCollectionDataSource);
                }
            }
        }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<DataSourceCollectionItemProviderModel> CollectionDataSourceChanged;

        protected void RaiseCollectionDataSourceChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (CollectionDataSourceChanged != null)
                CollectionDataSourceChanged(this, new IFWPropertyChangedEventArgs<DataSourceCollectionItemProviderModel>(refOldValue, refNewValue));
        }

        #endregion

        public DesignDataSourcePropertyVM(IIFWServicesLocator refServicesLocator, DesignDataSourcePropertyDefinitionVM refDefinition, DataSourceCollectionItemProviderModel refCollectionDataSource)
            : base(refServicesLocator, refDefinition)
        {
            // Assigning through the property subscribes to the collection and computes the initial
            // Value; the old value is null here, so nothing is detached.
            CollectionDataSource = refCollectionDataSource;
            // Init Structure
            SubCategoryStructure refSubCategory = new SubCategoryStructure { SubCategoryName = "", Position = 0 };
            CategoryStructure refCategory = new CategoryStructure { CategoryName = "Default", Position = 0 };
            PropertyStructure = new PropertyStructure
            {
                Category = refCategory,
                Position = 0,
                PropertyName = "Data source",
                SubCategory = refSubCategory
            };

            // Registers the subcategory and the property in their parents' dictionaries, keyed by
            // name: "" and "Data source".
            refCategory.SubCategories[refSubCategory.SubCategoryName] = refSubCategory;
            refSubCategory.Properties[PropertyStructure.PropertyName] = PropertyStructure;

        }

        #region Handlers

        /// <summary>
        /// Runs when the collection swaps its ContractModel. Listening moves to the new model's
        /// property changes, and then Value is rebuilt.
        /// </summary>
        protected void OnModelDataSourceChanged(object sender, IFWPropertyChangedEventArgs<ContractModel> args)
        {
            if (args.OldValue != null)
            {
                args.OldValue.ModelPropertyModified -= OnUriModelPropertyModified;
            }
            if (args.NewValue != null)
            {
                args.NewValue.ModelPropertyModified += OnUriModelPropertyModified;
            }
            UpdateValueFromModel();
        }

        /// <summary>
        /// Any property change on the watched data source, such as its Uri, triggers a full rebuild
        /// of Value.
        /// </summary>
        protected void OnUriModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            UpdateValueFromModel();
        }

        /// <summary>
        /// Either side may be null; for example, the null that Dispose passes only detaches, and
        /// the rebuild then yields the default value.
        /// </summary>
        protected virtual void HandleCollectionDataSourceChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (refOldValue != null)
            {
                if (refOldValue.DataSource != null)
                {
                    refOldValue.DataSource.ModelPropertyModified -= OnUriModelPropertyModified;
                }
                refOldValue.DataSourceChanged -= OnModelDataSourceChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.DataSourceChanged += OnModelDataSourceChanged;

                if (refNewValue.DataSource != null)
                {
                    refNewValue.DataSource.ModelPropertyModified += OnUriModelPropertyModified;
                }
            }
            UpdateValueFromModel();
        }

        #endregion

        /// <summary>
        /// Maps the Uri type to a design value. An external asset gives a composite binding, a
        /// binding gives a context fetch, and a resource or CMS resource gives its resource value.
        /// A missing collection, a missing data source or any other Uri type gives the default
        /// value.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            if (m_bIgnoreModelChanges)
                return;

            ContractModel refDataSource = CollectionDataSource != null ? CollectionDataSource.DataSource : null;
            if (refDataSource == null)
            {
                Value = new DesignDefaultValueVM();
                return;
            }

            if (refDataSource.Uri is ExternalAssetPropertyValueModel)
            {
                ExternalAssetPropertyValueModel refExternalAssetValue = refDataSource.Uri as ExternalAssetPropertyValueModel;
                ExternalAssetModel refAsset = refExternalAssetValue.Composite;
                string strPath = refExternalAssetValue.PropertyPath;
                // The stored path lacks the prefix, so it is added back here: a stored "Items"
                // shows as "DomainComponent/Items", the inverse of the stripping in SetValue.
                Value = new DesignCompositeBindingValueVM(refAsset, "DomainComponent/" + strPath);
            }
            else if (refDataSource.Uri is BindingPropertyValueModel)
            {
                string strPath = (refDataSource.Uri as BindingPropertyValueModel).PropertyPath;
                Value = new DesignContextPropertyFetchingValueVM(strPath);
            }
            else if (refDataSource.Uri is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel refResourceValue = refDataSource.Uri as ResourcePropertyValueModel;
                Value = new DesignResourceValueVM(refResourceValue.Resource);
            }
            else if (refDataSource.Uri is CMSResourcePropertyValueModel)
            {
                CMSResourcePropertyValueModel refCmsValue = refDataSource.Uri as CMSResourcePropertyValueModel;
                Value = new DesignCmsResourceValueVM(refCmsValue.CMSResource);
            }
            else
            {
                Value = new DesignDefaultValueVM();
            }
        }

        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        /// <summary>
        /// Acts only when a collection is present; otherwise Value stays unchanged.
        /// </summary>
        public override void SetValue(DesignValueVM refRequestedValue)
        {
            bool bValueSet = false;
            // The data source is cleared and replaced below, and those writes raise
            // DataSourceChanged; the flag keeps those events from overwriting Value mid-edit.
            m_bIgnoreModelChanges = true;

            if (CollectionDataSource != null)
            {
                if (CollectionDataSource.DataSource != null)
                {
                    // The old data source is emptied and detached first, so every branch starts
                    // with no data source.
                    CollectionDataSource.DataSource.Uri = null;
                    CollectionDataSource.DataSource = null;
                }

                if (refRequestedValue is DesignCompositeBindingValueVM)
                {
                    DesignCompositeBindingValueVM refBindingValue = refRequestedValue as DesignCompositeBindingValueVM;
                    // A composite binding without a source sets nothing, so it ends as the default
                    // value with no data source.
                    if (refBindingValue.Source != null)
                    {
                        ExternalAssetPropertyValueModel refExternalAssetValue = new ExternalAssetPropertyValueModel();
                        CollectionDataSource.DataSource = new ContractModel();
                        CollectionDataSource.DataSource.Uri = refExternalAssetValue;

                        string strPath = refBindingValue.PropertyPath;
                        if (strPath.StartsWith("DomainComponent/"))
                        {
                            // Strips the 16-character prefix: "DomainComponent/Items" becomes
                            // "Items".
                            strPath = strPath.Substring("DomainComponent/".Length);
                        }
                        refExternalAssetValue.PropertyPath = strPath;
                        refExternalAssetValue.Composite = refBindingValue.Source as ExternalAssetModel;

                        Value = refRequestedValue;
                        bValueSet = true;
                    }
                }
                else if (refRequestedValue is DesignContextPropertyFetchingValueVM)
                {
                    BindingPropertyValueModel refBindingValue = new BindingPropertyValueModel();
                    refBindingValue.PropertyPath = (refRequestedValue as DesignContextPropertyFetchingValueVM).PropertyPath;
                    refBindingValue.BindingOriginalString = "current://" + refBindingValue.PropertyPath;

                    CollectionDataSource.DataSource = new ContractModel();
                    CollectionDataSource.DataSource.Uri = refBindingValue;

                    Value = refRequestedValue;
                    bValueSet = true;
                }
                else if (refRequestedValue is DesignResourceValueVM)
                {
                    ResourcePropertyValueModel refResourceValue = new ResourcePropertyValueModel();
                    CollectionDataSource.DataSource = new ContractModel();
                    CollectionDataSource.DataSource.Uri = refResourceValue;
                    refResourceValue.Resource = (refRequestedValue as DesignResourceValueVM).Resource;

                    // Resource-backed sources drop any visual master set on the collection; the
                    // binding branches leave the master in place.
                    ClearVisualMaster();

                    Value = refRequestedValue;
                    bValueSet = true;
                }
                else if (refRequestedValue is DesignCmsResourceValueVM)
                {
                    CMSResourcePropertyValueModel refCmsValue = new CMSResourcePropertyValueModel();
                    CollectionDataSource.DataSource = new ContractModel();
                    CollectionDataSource.DataSource.Uri = refCmsValue;
                    refCmsValue.CMSResource = (refRequestedValue as DesignCmsResourceValueVM).Resource;

                    ClearVisualMaster();

                    Value = refRequestedValue;
                    bValueSet = true;
                }

                // Any other requested value kind leaves the data source null and shows the default
                // value.
                if (!bValueSet)
                {
                    Value = new DesignDefaultValueVM();
                }
            }

            m_bIgnoreModelChanges = false;
        }

        /// <summary>
        /// Clears the master only when it is a VisualPropertyValueModel: its composite is detached
        /// and the collection's Master is reset. Other kinds of master stay as they are.
        /// </summary>
        private void ClearVisualMaster()
        {
            VisualPropertyValueModel refVisualMaster = CollectionDataSource.Master as VisualPropertyValueModel;
            if (refVisualMaster != null)
            {
                refVisualMaster.Composite = null;
                CollectionDataSource.Master = null;
            }
        }

        public override void Dispose()
        {
            // Setting null runs HandleCollectionDataSourceChanged, which unsubscribes from the
            // collection and its data source before the base cleanup.
            CollectionDataSource = null;
            base.Dispose();
        }
    }
}
