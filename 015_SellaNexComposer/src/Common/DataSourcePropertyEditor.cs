/*
 * Lets the user choose a collection data source for a property, from two kinds of entries:
 * resources of the "Directory" family, and collection-typed properties of the presentation's
 * external assets, which are found by recursing through complex types. UpdateAvailableValues
 * rebuilds the entry list and ends with UpdateSelectedDataSource, which maps the property's
 * current value back to an entry. Setting SelectedDataSource goes the other way:
 * HandleSelectedDataSourceChanged writes a composite binding, a context-fetching value or a
 * resource value into DesignNamedValue inside an undo recording. Three flags keep these two
 * directions from triggering each other, and a third of their uses lets a folder import fold the
 * selection into its own undo step.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Linq;
using System;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Common
{
    public abstract class AvailableDataSourceDefinition
    {
        /// <summary>
        /// Grouping label for an entry: RESOURCE_GROUP_NAME for folders, or for external assets the
        /// catalog category, the catalog descriptor name or the asset type name.
        /// </summary>
        public string Group { get; set; }
    }

    public class AvailableExternalAssetDataSourceDefinition : AvailableDataSourceDefinition
    {
        public ExternalAssetModel ExternalAsset { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// Slash-joined path from the asset's root to the collection property. For example,
        /// "Orders" for a top-level property, or "Customer/Orders" for a collection inside a
        /// complex property.
        /// </summary>
        public string BindingPath { get; set; }

        public AvailableExternalAssetDataSourceDefinition()
            : base()
        { }
    }

    public class AvailableResourceDataSourceDefinition : AvailableDataSourceDefinition
    {
        /// <summary>
        /// Group label given to every folder entry built in UpdateAvailableValues.
        /// </summary>
        public static string RESOURCE_GROUP_NAME = "Folders";

        public DesignResourceDefinition DesignResource { get; set; }

        public AvailableResourceDataSourceDefinition()
            :base()
        {
        }
    }

    public class DataSourcePropertyEditor : PropertyEditor
    {
        #region Fields

        protected ObservableCollection<AvailableDataSourceDefinition> m_lstAvailableDataSources;
        protected AvailableDataSourceDefinition m_refSelectedDataSource;
        /// <summary>
        /// Raised while the selection is being matched to the current value or the list is rebuilt,
        /// so HandleSelectedDataSourceChanged does not write a value back.
        /// </summary>
        protected bool m_bIgnoreSelectedDataSourceChanged;
        /// <summary>
        /// Raised while HandleSelectedDataSourceChanged writes the value, so the resulting
        /// value-changed notification does not run UpdateSelectedDataSource again.
        /// </summary>
        protected bool m_bIgnoreNamedValueChanged;
        /// <summary>
        /// Raised during a folder import so that writing the selection joins the import's undo
        /// recording instead of opening its own.
        /// </summary>
        protected bool m_bIgnoreSelectedDataSourceChangesUndoRedo;
        /// <summary>
        /// External asset that the collection's template context resolves to. Choices on this asset
        /// are stored as context-fetching values rather than composite bindings. It is reset to
        /// null on every rebuild.
        /// </summary>
        protected ExternalAssetModel m_refExternalAssetForTemplateContext;
        #endregion

        #region Properties

        public ObservableCollection<AvailableDataSourceDefinition> AvailableDataSources
        {
            get
            {
                return m_lstAvailableDataSources;
            }
            set
            {
                if (m_lstAvailableDataSources != value)
                {
                    m_lstAvailableDataSources = value;
                    this.NotifyPropertyChanged("AvailableDataSources");
                }
            }
        }

        public AvailableDataSourceDefinition SelectedDataSource
        {
            get
            {
                return m_refSelectedDataSource;
            }

            set
            {
                AvailableDataSourceDefinition refOldValue = this.m_refSelectedDataSource;

                // Reference comparison: assigning the entry that is already selected neither
                // notifies nor rewrites the value.
                if (m_refSelectedDataSource != value)
                {
                    m_refSelectedDataSource = value;
                    // Notification comes before handling, so the view sees the new selection even
                    // when a flag makes the handler skip the write.
                    this.NotifyPropertyChanged("SelectedDataSource");
                    this.HandleSelectedDataSourceChanged(refOldValue, m_refSelectedDataSource);
                }
            }
        }

        public ICommand ImportAndSelectDirectory { get; protected set; }

        #endregion

        #region Ctor

        public DataSourcePropertyEditor()
        {
            this.ShowBindingPicker = false;
            this.ImportAndSelectDirectory = new IFWDelegateCommand(ExecuteImportAndSelectDirectory, CanExecuteImportAndSelectDirectory);
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one builds the list and the initial selection
        /// at once. UpdateAvailableValues reads DesignNamedValue as a DesignDataSourcePropertyVM,
        /// so the property passed here is expected to supply one.
        /// </summary>
        public DataSourcePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {

            this.ShowBindingPicker = false;
            this.ImportAndSelectDirectory = new IFWDelegateCommand(ExecuteImportAndSelectDirectory, CanExecuteImportAndSelectDirectory);
            this.UpdateAvailableValues();
        }

        #endregion

        #region Methods

        //---------------------------------------------
        protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnDesignNamedValueValueChanged(sender, args);

            // When the change came from this editor's own write, the selection already matches the
            // value and no lookup is needed.
            if (!this.m_bIgnoreNamedValueChanged)
            {
                this.UpdateSelectedDataSource();
            }
        }

        protected void ExecuteImportAndSelectDirectory(object param)
        {
            IDialogService refDialogService = ServicesLocator.Resolve<IDialogService>();
            IResourcesLibraryService refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();

            // Cancelling the dialog leaves the list, the selection and the undo history untouched.
            IFolderBrowserResult refResult = refDialogService.ShowFolderBrowserDialog("Folder", String.Empty, false);

            if (refResult.Result == DialogResult.OK)
            {
                this.m_bIgnoreSelectedDataSourceChangesUndoRedo = true;
                UndoHelper.TryStartActionRecording(this.ServicesLocator, "Add a folder from datafeed property editor");

                if (refResult.SelectedPath != null)
                {
                    // A trailing backslash is appended before the folder is added, so "C:\Photos"
                    // is registered as "C:\Photos\".
                    string strPath = refResult.SelectedPath + "\\";

                    ResourceModel refNewResource = refResourcesLibraryService.AddResource(strPath, String.Empty);
            
                    // The rebuild replaces the list and ends by re-matching the selection to the
                    // old value. The flag keeps that re-match from writing the value.
                    this.m_bIgnoreSelectedDataSourceChanged = true;
                    this.UpdateAvailableValues();
                    this.m_bIgnoreSelectedDataSourceChanged = false;

                    // The new entry is found by its resource model. If the library does not list
                    // the new folder under "Directory", the result is null, and selecting null
                    // writes nothing.
                    AvailableDataSourceDefinition refSelected = this.AvailableDataSources.Where(item => item is AvailableResourceDataSourceDefinition
                                            && (item as AvailableResourceDataSourceDefinition).DesignResource.Model == refNewResource).FirstOrDefault();

                    // Because the undo flag is raised, the resource value is written without a
                    // recording of its own, so adding the folder and selecting it undo as one
                    // step.
                    this.SelectedDataSource = refSelected;

                    this.m_bIgnoreSelectedDataSourceChangesUndoRedo = false;
                }

                UndoHelper.TryStopActionRecording(this.ServicesLocator);
            }
        }

        protected bool CanExecuteImportAndSelectDirectory(object param)
        {
            return true;
        }

        private void HandleSelectedDataSourceChanged(AvailableDataSourceDefinition oldValue, AvailableDataSourceDefinition newValue)
        {
            // A null selection and selections made while matching or rebuilding are ignored. Only
            // a user's choice writes a value.
            if (newValue != null && !this.m_bIgnoreSelectedDataSourceChanged)
            {
                if (!this.m_bIgnoreSelectedDataSourceChangesUndoRedo)
                {
                    UndoHelper.TryStartActionRecording(this.ServicesLocator, "Setting up collection datasource");
                }

                this.m_bIgnoreNamedValueChanged = true;

                //Register External Asset
                if (newValue is AvailableExternalAssetDataSourceDefinition)
                {
                    var dataSource = newValue as AvailableExternalAssetDataSourceDefinition;

                    // Reference comparison with the template context's asset. If the template
                    // resolves to asset A, picking A's "Items" stores a context-fetching value
                    // with path "Items", while picking another asset's "Items" stores a composite
                    // binding to that asset.
                    if (dataSource.ExternalAsset == this.m_refExternalAssetForTemplateContext)
                    {
                        this.DesignNamedValue.SetValue(new DesignContextPropertyFetchingValueVM(dataSource.BindingPath));
                    }
                    else
                    {
                        this.DesignNamedValue.SetValue(new DesignCompositeBindingValueVM(dataSource.ExternalAsset, dataSource.BindingPath));
                    }
                }

                else if (newValue is AvailableResourceDataSourceDefinition) //register Resource
                {
                    // A folder choice stores the resource model itself, not its path.
                    this.DesignNamedValue.SetValue(new DesignResourceValueVM((newValue as AvailableResourceDataSourceDefinition).DesignResource.Model));
                }

                this.m_bIgnoreNamedValueChanged = false;
                
                // Closes the recording opened above under the same condition, so starts and stops
                // stay paired.
                if (!this.m_bIgnoreSelectedDataSourceChangesUndoRedo)
                {
                    UndoHelper.TryStopActionRecording(this.ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Maps the current value back to a list entry according to the value's type. Other value
        /// types leave the selection as it is. A value with no matching entry sets the selection to
        /// null, because FirstOrDefault returns null.
        /// </summary>
        protected void UpdateSelectedDataSource()
        {
            if (this.DesignNamedValue.Value is DesignCompositeBindingValueVM)
            {
                DesignCompositeBindingValueVM refBindingValue = this.DesignNamedValue.Value as DesignCompositeBindingValueVM;
                this.m_bIgnoreSelectedDataSourceChanged = true;
                // An entry matches only if both the asset and the binding path are equal. If
                // several entries match, the first one in list order wins.
                this.SelectedDataSource = this.AvailableDataSources.FirstOrDefault(item => item is AvailableExternalAssetDataSourceDefinition
                    && (item as AvailableExternalAssetDataSourceDefinition).ExternalAsset == refBindingValue.Source
                    && (item as AvailableExternalAssetDataSourceDefinition).BindingPath == refBindingValue.PropertyPath);

                this.m_bIgnoreSelectedDataSourceChanged = false;
            }
            else if (this.DesignNamedValue.Value is DesignContextPropertyFetchingValueVM)
            {
                DesignContextPropertyFetchingValueVM refBindingValue = this.DesignNamedValue.Value as DesignContextPropertyFetchingValueVM;
                this.m_bIgnoreSelectedDataSourceChanged = true;
                // A context-fetching value carries only a path, so its asset is taken to be the
                // template context's asset.
                this.SelectedDataSource = this.AvailableDataSources.FirstOrDefault(item => item is AvailableExternalAssetDataSourceDefinition
                    && (item as AvailableExternalAssetDataSourceDefinition).ExternalAsset == this.m_refExternalAssetForTemplateContext
                    && (item as AvailableExternalAssetDataSourceDefinition).BindingPath == refBindingValue.PropertyPath);

                this.m_bIgnoreSelectedDataSourceChanged = false;
            }
            else if (this.DesignNamedValue.Value is DesignResourceValueVM)
            {
                DesignResourceValueVM refResourceValue = this.DesignNamedValue.Value as DesignResourceValueVM;
                this.m_bIgnoreSelectedDataSourceChanged = true;
                this.SelectedDataSource = this.AvailableDataSources.FirstOrDefault(item => item is AvailableResourceDataSourceDefinition
                    && (item as AvailableResourceDataSourceDefinition).DesignResource.Model == refResourceValue.Resource);
                     
                this.m_bIgnoreSelectedDataSourceChanged = false;
            }
        }

        //---------------------------------------------
        private void UpdateAvailableValues()
        {
            // A fresh collection replaces the old one. The selection is re-matched against it at
            // the end of this method.
            this.AvailableDataSources = new ObservableCollection<AvailableDataSourceDefinition>();

            //Add resources
            List<DesignResourceDefinition> lstDesignResources = this.ServicesLocator.Resolve<IResourcesLibraryService>().GetResourcesByFamilyName("Directory");
            foreach (DesignResourceDefinition refDesignResource in lstDesignResources)
            {
                this.AvailableDataSources.Add(
                    new AvailableResourceDataSourceDefinition()
                    {
                        Group = AvailableResourceDataSourceDefinition.RESOURCE_GROUP_NAME,
                        DesignResource = refDesignResource,
                    });
            }

            //Add external assets
            this.m_refExternalAssetForTemplateContext = null;
            var refPresentationVM = this.ServicesLocator.Resolve<IPresentationService>().Presentation;
            // The "as" cast is dereferenced directly, so a named value of another type throws
            // here.
            CollectionItemProviderModel refCollectionDataSource = (this.DesignNamedValue as DesignDataSourcePropertyVM).CollectionDataSource;

            // Inside a template, the template's own asset is offered through a synthetic property
            // and every other asset is listed in full. Outside a template, every asset's
            // properties are registered.
            if (refCollectionDataSource.VisualContext is TemplateContext)
            {
                TemplateContext refTemplateContext = refCollectionDataSource.VisualContext as TemplateContext;
                // Takes a reference under the key "DSPE_Ctor", which is released below, and fills
                // m_refExternalAssetForTemplateContext through the out parameter. A null
                // definition means only folder entries are listed.
                var refExternalAssetPropertyDefinition = this.ServicesLocator.Resolve<Interfaces.Services.IDesignCompositeManager>().GetExternalAssetProperty("DSPE_Ctor", refTemplateContext, out this.m_refExternalAssetForTemplateContext);

                if (refExternalAssetPropertyDefinition != null)
                {
                    foreach (DesignLocalExternalAssetVM refExternalAsset in refPresentationVM.ExternalAssets)
                    {
                        if (refExternalAsset.Model != this.m_refExternalAssetForTemplateContext)
                        {
                            foreach (DesignPropertyVM refPropertyVM in refExternalAsset.Properties)
                            {
                                this.RegisterProperty(refExternalAsset, refPropertyVM.Definition as DesignPropertyDefinitionVM);
                            }
                        }
                        else
                        {
                            // In place of the asset's real properties, a single "DomainComponent"
                            // property of the definition's value type is registered. Its entries
                            // therefore have paths such as "DomainComponent" or
                            // "DomainComponent/Orders".
                            DesignPropertyDefinitionVM refDomainComponentDefinition = new DesignChildPropertyDefinitionVM(this.ServicesLocator,
                                refExternalAssetPropertyDefinition.ValueType, "DomainComponent", "DomainComponent");

                            this.RegisterProperty(refExternalAsset, refDomainComponentDefinition);
                        }
                    }

                    // Releases the reference taken with the same key. This is reached only when
                    // the definition was non-null.
                    refExternalAssetPropertyDefinition.RemoveReference("DSPE_Ctor");
                }

                this.UpdateSelectedDataSource();
                return;
            }

            foreach (DesignLocalExternalAssetVM refExternalAsset in refPresentationVM.ExternalAssets)
            {
                foreach (DesignPropertyVM refPropertyVM in refExternalAsset.Properties)
                {
                    this.RegisterProperty(refExternalAsset, refPropertyVM.Definition as DesignPropertyDefinitionVM);
                }
            }

            this.UpdateSelectedDataSource();
        }


        /// <summary>
        /// Adds an entry for a collection-typed property, with the path prefix plus its
        /// BindingName. For a complex type, it recurses into the class's properties with the prefix
        /// extended by BindingName and "/". Other value types add nothing. Example: a complex
        /// "Customer" holding a collection "Orders" yields one entry with path "Customer/Orders".
        /// strPath is either empty or ends with "/".
        /// </summary>
        private void RegisterProperty(DesignLocalExternalAssetVM refExternalAsset, DesignPropertyDefinitionVM refPropertyDefinition, string strPath = "")
        {
            try
            {
                if(refExternalAsset != null && refExternalAsset.ExternalAssetType != null && refPropertyDefinition != null && refPropertyDefinition.ValueType != null)
                {
                    if(refPropertyDefinition.ValueType is DesignCollectionTypeVM)
                    {
                        string group = string.Empty;
                        
                        // Group label precedence: a non-blank catalog category, then the
                        // descriptor name, then the asset type name when there is no catalog
                        // descriptor.
                        if (refExternalAsset.ExternalAssetType.Catalog != null &&
                            refExternalAsset.ExternalAssetType.Catalog.Descriptor != null)
                        {
                            if(!string.IsNullOrWhiteSpace(refExternalAsset.ExternalAssetType.Catalog.Descriptor.Category))
                            {
                                group = refExternalAsset.ExternalAssetType.Catalog.Descriptor.Category;
                            }
                            else
                            {
                                group = refExternalAsset.ExternalAssetType.Catalog.Descriptor.Name;
                            }
                        }
                        else
                        {
                            group = refExternalAsset.ExternalAssetType.Name;
                        }
                        
                        // ExternalAsset stays null when the asset's model is not an
                        // ExternalAssetModel.
                        AvailableExternalAssetDataSourceDefinition refPropertyDefinitionOut = new AvailableExternalAssetDataSourceDefinition()
                        {
                            Group = group,
                            PropertyName = refPropertyDefinition.Name,
                            BindingPath = strPath + refPropertyDefinition.BindingName,
                            ExternalAsset = refExternalAsset.Model as ExternalAssetModel,
                        };

                        this.AvailableDataSources.Add(refPropertyDefinitionOut);
                        strPath = strPath + refPropertyDefinition.BindingName + "/";
                    }// Test if the VM is a complex type
                    else if(refPropertyDefinition.ValueType is DesignComplexTypeVM)
                    {
                        DesignClassDefinitionVM refClassDefinition = (refPropertyDefinition.ValueType as DesignComplexTypeVM).ComplexType;

                        // A complex type without a class definition contributes no entries.
                        if(refClassDefinition != null)
                        {
                            strPath = strPath + refPropertyDefinition.BindingName + "/";
                            //add loop to register property recursively
                            foreach(DesignPropertyDefinitionVM refPropertyDefinitionIn in refClassDefinition.Properties)
                            {
                                this.RegisterProperty(refExternalAsset, refPropertyDefinitionIn, strPath);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }

        public override void Dispose()
        {
            // The suppression flag is raised while entries are cleared, so a selection change
            // arriving during teardown does not write a value. The "?." covers an editor built
            // with the parameterless constructor, which never builds a list.
            this.m_bIgnoreSelectedDataSourceChanged = true;
            AvailableDataSources?.Clear();
            this.m_bIgnoreSelectedDataSourceChanged = false;
            base.Dispose();
        }
        #endregion
    }
}
