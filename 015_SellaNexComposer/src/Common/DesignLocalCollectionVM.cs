/*
 * Drives the design-time view model of a collection visual, which is accepted only over a
 * CollectionModel. When a model is attached it builds a synchronized collection of data-source
 * view models from the model's "Providers" member, and it mirrors the IsExpandedInBindingViews
 * flag into a composer extension entry on that model. Two ignore flags stop the flag and the
 * extension from rewriting each other in a loop. Moving a visual or data source into this
 * collection, or making a visual a data source's master, changes the model first and then rewrites
 * the item's visual-context paths from its old location to its new one. Design view models fetched
 * from IDesignCompositeManager are held under a string tag and released with RemoveReference and
 * the same tag.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Composer.Helpers;
    using SellaNex.Composer.Common.Interfaces.Services;
    using SellaNex.Composer.Extensibility.Services;

    using SellaNex.Events;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Common;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.Model.Contracts;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Helpers;
    using SellaNex.Presentation.Model.CollectionItemProviders;
    using SellaNex.Presentation.Model.ComposerExtensions;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Linq;


    /// <summary>
    /// Initialise throws for anything but a CollectionModel, so code here casts Model to
    /// CollectionModel freely.
    /// </summary>
    public class DesignLocalCollectionVM : DesignLocalContainableVisualVM
    {
        /// <summary>
        /// Backing field for IsExpandedInBindingViews; it is written only by the property setter.
        /// </summary>
        protected bool m_refIsExpandedInBindingViews;
        /// <summary>
        /// Raised last in the setter, after the model has been updated and PropertyChanged has
        /// fired, carrying the old and new values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsExpandedInBindingViewsChanged;
        /// <summary>
        /// Indicates if the items in this collection should be displayed in the binding expender.
        /// </summary>
        public bool IsExpandedInBindingViews
        {
            get { return m_refIsExpandedInBindingViews; }
            // Steps run in a fixed order: validate, store, write the model extension, raise
            // PropertyChanged, then raise the typed event. The value is stored before the handler
            // runs because the handler reads it back through the property.
            set
            {
                bool refOldValue = m_refIsExpandedInBindingViews;
                // The base check passes only real changes, so setting the current value writes
                // nothing to the model and raises no events.
                if (ValidateIsExpandedInBindingViewsChange(refOldValue, value))
                {
                    m_refIsExpandedInBindingViews = value;

                    // The model extension is updated before any listener is told, so listeners
                    // that read the model see the new value.
                    this.HandleIsExpandedInBindingViewsChanged(refOldValue, m_refIsExpandedInBindingViews);

                    NotifyPropertyChanged("IsExpandedInBindingViews");

                    RaiseIsExpandedInBindingViewsChanged(refOldValue, m_refIsExpandedInBindingViews);
                }
            }
        }

        /// <summary>
        /// Raises an event indicating that the state value has changed.
        /// </summary>
        protected void RaiseIsExpandedInBindingViewsChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers, nothing happens.
            if (IsExpandedInBindingViewsChanged != null)
                IsExpandedInBindingViewsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Subclasses can override this to veto a change. The base accepts only a different value:
        /// for example false to true returns true, and true to true returns false.
        /// </summary>
        protected virtual bool ValidateIsExpandedInBindingViewsChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Holds one DesignCollectionDataSourceVM for each data-source provider of the model. It is
        /// rebuilt by HandleModelChanged and is null while no model is set.
        /// </summary>
        public IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> DataSources
        {
            get { return m_refDataSources; }
            set
            {
                IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> refOldValue = m_refDataSources;
                // The comparison is by reference, so assigning the same collection instance again
                // does nothing.
                if (m_refDataSources != value)
                {
                    m_refDataSources = value;

                    // Event hooks and reference tags move from the old collection to the new one
                    // before anyone is notified.
                    this.HandleDataSourcesChanged(refOldValue, m_refDataSources);

                    NotifyPropertyChanged("DataSources");

                    RaiseDataSourcesChanged(refOldValue, m_refDataSources);
                }
            }
        }
        #region SYNC
        /// <summary>
        /// Backing field of DataSources.
        /// </summary>
        protected IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> m_refDataSources;
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM>> DataSourcesChanged;
        protected void RaiseDataSourcesChanged(IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> refOldValue, IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> refNewValue)
        {
            if (DataSourcesChanged != null)
                DataSourcesChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region SYNC
        /// <summary>
        /// Set while UpdateIsExpandedInBindingViews copies the flag from the model, so the property
        /// handler does not write the same value back into the model.
        /// </summary>
        protected bool m_bIgnoreIsExpandedInBindingViewsChanged;
        /// <summary>
        /// Set while HandleIsExpandedInBindingViewsChanged edits ComposerExtensions. Its remove and
        /// add would otherwise fire the collection handler, which would re-read the model in the
        /// middle of the edit.
        /// </summary>
        protected bool m_bIgnoreModelIsExpandedInBindingViewsChanged;

        /// <summary>
        /// Only the services locator is stored; DataSources and the flag stay at their defaults
        /// until a model is assigned.
        /// </summary>
        public DesignLocalCollectionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Each data-source view model added to DataSources is tagged with "DLC_DS".
        /// OnDataSourcesItemRemoved releases the same tag.
        /// </summary>
        protected void OnDataSourcesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            DesignCollectionDataSourceVM refItem = e.Param as DesignCollectionDataSourceVM;
            refItem.AddReference("DLC_DS");
        }
        protected void OnDataSourcesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            DesignCollectionDataSourceVM refItem = e.Param as DesignCollectionDataSourceVM;
            refItem.RemoveReference("DLC_DS");
        }
        /// <summary>
        /// Any change to the model's composer extensions, not only the expand entry, re-reads the
        /// flag unless this class is making the change itself.
        /// </summary>
        protected virtual void OnModelComposerExtensionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!m_bIgnoreModelIsExpandedInBindingViewsChanged)
                UpdateIsExpandedInBindingViews();
        }
        /// <summary>
        /// The base handler runs first. Then the old model's wiring is torn down and the new model
        /// is wired up.
        /// </summary>
        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                if (DataSources != null)
                {
                    // Setting DataSources to null goes through the setter, so
                    // HandleDataSourcesChanged unhooks the old collection and releases its
                    // "DLC_DS" tags.
                    DataSources.Dispose();
                    DataSources = null;
                }

                // Detached so that edits to the old model no longer drive this view model.
                refOldValue.ComposerExtensions.CollectionChanged -= OnModelComposerExtensionsCollectionChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ComposerExtensions.CollectionChanged += OnModelComposerExtensionsCollectionChanged;

                // Built over Model's "Providers" member, with three callbacks: a filter that
                // decides which providers get an entry, a factory, and a finalizer. Only
                // DataSourceCollectionItemProviderModel items pass the filter, so visual providers
                // get no entry.
                DataSources = new IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM>(Model, "Providers", EvaluateDesignDataSourceCreation, CreateDesignDataSource, FinalizeDesignDataSource);
            }

            // This runs even when the new model is null. UpdateIsExpandedInBindingViews does
            // nothing without a model, so the flag keeps its last value.
            UpdateIsExpandedInBindingViews();
        }
        /// <summary>
        /// Stores the flag in the model as a composer extension named "IsExpandedInBindingViews",
        /// with bool.ToString() as its value ("True" or "False"). It is skipped when the change
        /// came from the model itself.
        /// </summary>
        protected virtual void HandleIsExpandedInBindingViewsChanged(bool refOldValue, bool refNewValue)
        {
            if (!m_bIgnoreIsExpandedInBindingViewsChanged)
            {
                m_bIgnoreModelIsExpandedInBindingViewsChanged = true;

                // Model is used without a null check, so the property must only change through the
                // setter while a model is attached.
                ComposerExtensionModel refComposerExtension = Model.ComposerExtensions.Where(item => item.Name == "IsExpandedInBindingViews").FirstOrDefault();

                if (refComposerExtension != null)
                    Model.ComposerExtensions.Remove(refComposerExtension);

                // The entry is replaced rather than edited in place: the old one is removed and a
                // new one is added.
                ComposerExtensionModel refNewComposerExtension = new ComposerExtensionModel()
                {
                    Name = "IsExpandedInBindingViews",
                    Value = IsExpandedInBindingViews.ToString(),
                };

                Model.ComposerExtensions.Add(refNewComposerExtension);

                // Cleared so that later outside edits of the extensions refresh the property
                // again.
                m_bIgnoreModelIsExpandedInBindingViewsChanged = false;
            }
        }
        /// <summary>
        /// Detaches from the old collection and releases the "DLC_DS" tag of each item in it. Then
        /// it attaches to the new collection and tags each item already in it; items added later
        /// are tagged by OnDataSourcesItemAdded.
        /// </summary>
        protected virtual void HandleDataSourcesChanged(IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> refOldValue, IFWSynchronizedCollection<CollectionItemProviderModel, DesignCollectionDataSourceVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnDataSourcesItemAdded;
                refOldValue.ItemRemoved -= OnDataSourcesItemRemoved;
                foreach (var refDataSource in refOldValue)
                {
                    refDataSource.RemoveReference("DLC_DS");
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnDataSourcesItemAdded;
                refNewValue.ItemRemoved += OnDataSourcesItemRemoved;
                foreach (var refDataSource in refNewValue)
                {
                    refDataSource.AddReference("DLC_DS");
                }
            }
        }
        /// <summary>
        /// Filter callback for the synchronized collection. It returns true only while a model is
        /// set and the candidate is a data-source provider.
        /// </summary>
        protected bool EvaluateDesignDataSourceCreation(CollectionItemProviderModel refCandidate)
        {
            if (Model != null && refCandidate is DataSourceCollectionItemProviderModel)
                return true;

            return false;
        }
        /// <summary>
        /// Factory callback. It builds the view model from the locator, this collection's model and
        /// the provider, and returns null for any other kind of provider.
        /// </summary>
        public DesignCollectionDataSourceVM CreateDesignDataSource(CollectionItemProviderModel refSource)
        {
            if (refSource is DataSourceCollectionItemProviderModel)
                return new DesignCollectionDataSourceVM(ServicesLocator, Model as CollectionModel, refSource as DataSourceCollectionItemProviderModel);

            return null;
        }
        /// <summary>
        /// Finalizer callback; it does nothing for removed items.
        /// </summary>
        protected void FinalizeDesignDataSource(DesignCollectionDataSourceVM refItem)
        {
        }

        /// <summary>
        /// Re-targets a data source's Uri binding after a context move. The model value becomes a
        /// design value view model, DesignNamedValueVM.ConvertPropertyValue rewrites it from the
        /// source path to the target path, and a model value of the matching kind is then built
        /// from the result.
        /// </summary>
        protected void ChangeDataSourceProviderUriValueContext(DataSourceCollectionItemProviderModel refDataSourceProviderModel, string strSourceContextPath, string strTargetContextPath)
        {
            PropertyValueModel refPropertyValue = refDataSourceProviderModel.DataSource.Uri;
            DesignValueVM refCurrentPropertyVM = null;

            // Three kinds of value are recognised. Any other kind leaves refCurrentPropertyVM
            // null, and it is passed to the converter that way.
            if (refPropertyValue is VisualPropertyValueModel)
            {
                VisualModel refComposite = (refPropertyValue as VisualPropertyValueModel).Composite;
                string strPropertyPath = (refPropertyValue as VisualPropertyValueModel).PropertyPath;
                refCurrentPropertyVM = new DesignCompositeBindingValueVM(refComposite, strPropertyPath);
            }
            else if (refPropertyValue is ExternalAssetPropertyValueModel)
            {
                ExternalAssetModel refComposite = (refPropertyValue as ExternalAssetPropertyValueModel).Composite;
                string strPropertyPath = (refPropertyValue as ExternalAssetPropertyValueModel).PropertyPath;
                // Paths to an external asset get the "DomainComponent/" prefix before conversion,
                // which is stripped again when the value is rebuilt. For example, "Orders" becomes
                // "DomainComponent/Orders" and then "Orders" again.
                refCurrentPropertyVM = new DesignCompositeBindingValueVM(refComposite, "DomainComponent/" + strPropertyPath);
            }
            else if (refPropertyValue is BindingPropertyValueModel)
            {
                string strPropertyPath = (refPropertyValue as BindingPropertyValueModel).PropertyPath;
                refCurrentPropertyVM = new DesignContextPropertyFetchingValueVM(strPropertyPath);
            }

            DesignValueVM refConvertedPropertyVM = DesignNamedValueVM.ConvertPropertyValue(ServicesLocator, refCurrentPropertyVM, strSourceContextPath, strTargetContextPath);

            // When the conversion yields null, the existing Uri is left unchanged.
            if (refConvertedPropertyVM != null)
            {
                if (refConvertedPropertyVM is DesignCompositeBindingValueVM)
                {
                    // A composite binding without a source also leaves the Uri unchanged.
                    if ((refConvertedPropertyVM as DesignCompositeBindingValueVM).Source != null)
                    {
                        if ((refConvertedPropertyVM as DesignCompositeBindingValueVM).Source is VisualModel)
                        {
                            VisualPropertyValueModel refMaster = new VisualPropertyValueModel();
                            // The new value is assigned to Uri first; its path and composite are
                            // filled in afterwards.
                            refDataSourceProviderModel.DataSource.Uri = refMaster;
                            refMaster.PropertyPath = (refConvertedPropertyVM as DesignCompositeBindingValueVM).PropertyPath;
                            refMaster.Composite = (refConvertedPropertyVM as DesignCompositeBindingValueVM).Source as VisualModel;
                        }
                        else if ((refConvertedPropertyVM as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                        {
                            ExternalAssetPropertyValueModel refMaster = new ExternalAssetPropertyValueModel();
                            refDataSourceProviderModel.DataSource.Uri = refMaster;
                            string propertyPath = (refConvertedPropertyVM as DesignCompositeBindingValueVM).PropertyPath;
                            // The prefix is stripped only when it is present, so paths without it
                            // are kept as they are.
                            if (propertyPath.StartsWith("DomainComponent/"))
                                propertyPath = propertyPath.Substring("DomainComponent/".Length);

                            refMaster.PropertyPath = propertyPath;
                            refMaster.Composite = (refConvertedPropertyVM as DesignCompositeBindingValueVM).Source as ExternalAssetModel;
                        }
                        else
                            throw new Exception("Invalid binding source");
                    }
                }
                else if (refConvertedPropertyVM is DesignContextPropertyFetchingValueVM)
                {
                    PropertyValueModel refMaster = null;
                    BindingPropertyValueModel refMasterBinding = new BindingPropertyValueModel();
                    refMasterBinding.PropertyPath = (refConvertedPropertyVM as DesignContextPropertyFetchingValueVM).PropertyPath;
                    refMasterBinding.BindingOriginalString = "current://" + refMasterBinding.PropertyPath;
                    refMaster = refMasterBinding;

                    refDataSourceProviderModel.DataSource.Uri = refMaster;
                }
            }
        }
        /// <summary>
        /// Reads the flag back from the model, and a missing extension means false.
        /// Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException for
        /// other text. The ignore flag stops the setter from writing the value straight back into
        /// the model.
        /// </summary>
        protected void UpdateIsExpandedInBindingViews()
        {
            if (Model != null)
            {
                m_bIgnoreIsExpandedInBindingViewsChanged = true;

                ComposerExtensionModel refComposerExtension = Model.ComposerExtensions.Where(item => item.Name == "IsExpandedInBindingViews").FirstOrDefault();

                if (refComposerExtension != null)
                {
                    // For example, a stored value of "True" sets the flag to true. If the flag is
                    // already true, validation rejects the change and no events fire.
                    IsExpandedInBindingViews = Convert.ToBoolean(refComposerExtension.Value);
                }
                else
                {
                    IsExpandedInBindingViews = false;
                }

                m_bIgnoreIsExpandedInBindingViewsChanged = false;
            }
        }
        /// <summary>
        /// Finds a binding that can serve as the root of a data feed. It takes the first property
        /// holding a binding external-asset value whose path contains an indexer. It returns a new
        /// binding cut before the first '[' with trailing '/' trimmed: "Orders/[3]/Name" gives
        /// "Orders", and so does "Orders[0]".
        /// </summary>
        protected ExternalAssetPropertyValueModel GetRootCollectionBindingForModelTree(ContainableVisualModel refContainableVisualModel)
        {
            foreach (var refProperty in refContainableVisualModel.Properties)
            {
                if (refProperty.Value != null)
                {
                    if (refProperty.Value is ExternalAssetPropertyValueModel && (refProperty.Value as ExternalAssetPropertyValueModel).IsBinding)
                    {
                        ExternalAssetPropertyValueModel refPropertyAsExternalAssetPropertyValueModel = refProperty.Value as ExternalAssetPropertyValueModel;
                        ExternalAssetModel refComposite = refPropertyAsExternalAssetPropertyValueModel.Composite;

                        // Paths that are null or have no '[' are skipped, and the search moves on
                        // to the next property.
                        if (refPropertyAsExternalAssetPropertyValueModel.PropertyPath != null &&
                            refPropertyAsExternalAssetPropertyValueModel.PropertyPath.Contains('['))
                        {
                            //Check if this path contains indexers
                            string strPropertyPathWithoutIndexers = refPropertyAsExternalAssetPropertyValueModel.PropertyPath.Substring(0, refPropertyAsExternalAssetPropertyValueModel.PropertyPath.IndexOf('[')).TrimEnd('/');

                            ExternalAssetPropertyValueModel refRootBindingCandidate = new ExternalAssetPropertyValueModel()
                            {
                                Composite = refComposite,
                                PropertyPath = strPropertyPathWithoutIndexers,
                                IsBinding = true,
                            };

                            return refRootBindingCandidate;
                        }
                    }
                }
            }

            // When the visual itself has no match, the search recurses depth-first into the
            // visuals of a collection's visual providers and returns the first match.
            if (refContainableVisualModel is CollectionModel)
            {
                foreach (var refDataSource in (refContainableVisualModel as CollectionModel).Providers)
                {
                    if (refDataSource is VisualCollectionItemProviderModel)
                    {
                        ExternalAssetPropertyValueModel refRootBindingCandidate = GetRootCollectionBindingForModelTree((refDataSource as VisualCollectionItemProviderModel).Visual);
                        if (refRootBindingCandidate != null)
                        {
                            return refRootBindingCandidate;
                        }
                    }
                }
            }

            // Null means no indexed binding was found anywhere in the subtree.
            return null;
        }

        #endregion

        /// <summary>
        /// Any other model throws before the base class initialises anything.
        /// </summary>
        public override void Initialise(CompositeModel refCompositeModel)
        {
            if (refCompositeModel is CollectionModel)
            {
                base.Initialise(refCompositeModel);
            }
            else
                throw new Exception("Not a collection model !");
        }

        /// <summary>
        /// Matches by model reference and returns null when no entry matches. DataSources must be
        /// non-null, which holds only while a model is attached.
        /// </summary>
        public DesignCollectionDataSourceVM GetDataSourceFromModel(DataSourceCollectionItemProviderModel refDataSourceModel)
        {
            return DataSources.FirstOrDefault(item => item.Model == refDataSourceModel);
        }

        /// <summary>
        /// The styles come from the presentation definition, cast to
        /// DesignLocalPresentationDefinitionVM. When no presentation is open, the result is an
        /// empty list.
        /// </summary>
        public override System.Collections.Generic.List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStyleDefinitions(bool bIncludeNonBrowsable = false)
        {
            if(ServicesLocator.Resolve<IPresentationService>().Presentation != null)
                return (ServicesLocator.Resolve<IPresentationService>().Presentation.Definition as DesignLocalPresentationDefinitionVM).GetAvailableVisualStylesForCollections(bIncludeNonBrowsable);
            else
                return new List<AbstractDesignVisualStyleDefinition>();
        }

        /// <summary>
        /// Returns the design view models of the visual providers in provider order, skipping empty
        /// providers. Each is fetched under the caller's tag and not released here, so the caller
        /// releases it with RemoveReference and that tag.
        /// </summary>
        public List<DesignLocalVisualVM> GetCollectionVisuals(string strVisualsReferenceTag)
        {
            List<DesignLocalVisualVM> refVisualsList = new List<DesignLocalVisualVM>();
            foreach (var item in (Model as CollectionModel).Providers.OfType<VisualCollectionItemProviderModel>())
            {
                if (item.Visual != null)
                {
                    DesignLocalVisualVM refDesignLocalVisual = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(item.Visual, strVisualsReferenceTag) as DesignLocalVisualVM;
                    if (refDesignLocalVisual != null)
                    {
                        refVisualsList.Add(refDesignLocalVisual);
                    }
                }
            }

            return refVisualsList;
        }
        /// <summary>
        /// Only visual providers are counted, so data-source providers placed between them do not
        /// shift the index. For providers [Visual A, DataSource, Visual B], B is at 1. A visual
        /// that is not found gives -1.
        /// </summary>
        public int GetVisualPosition(DesignLocalVisualVM refVisual)
        {
            int i = 0;
            foreach (var item in (Model as CollectionModel).Providers.OfType<VisualCollectionItemProviderModel>())
            {
                if (item.Visual != null && item.Visual == refVisual.Model)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        /// <summary>
        /// The base visual is updated first, then each child visual, then each data source's Uri
        /// binding.
        /// </summary>
        public override void ChangeVisualContext(string strSourceContextPath, string strTargetContextPath)
        {
            base.ChangeVisualContext(strSourceContextPath, strTargetContextPath);

            var refCollectionModel = Model as CollectionModel;

            IEnumerable<ContainableVisualModel> refContainableVisuals = refCollectionModel.Providers
                .Where(item => item is VisualCollectionItemProviderModel)
                .Select(item => (item as VisualCollectionItemProviderModel).Visual);

            foreach (var refContainableVisual in refContainableVisuals)
            {
                // Each child view model is taken under a temporary tag and released as soon as its
                // context has changed.
                var refContainableVisualVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refContainableVisual, "DLCol_ChViCtx") as DesignLocalVisualVM;
                refContainableVisualVM.ChangeVisualContext(strSourceContextPath, strTargetContextPath);
                refContainableVisualVM.RemoveReference("DLCol_ChViCtx");
            }

            IEnumerable<DataSourceCollectionItemProviderModel> refProvidersCollection = refCollectionModel.Providers
                .Where(item => item is DataSourceCollectionItemProviderModel)
                .Select(item => item as DataSourceCollectionItemProviderModel);

            foreach (var refProviderModel in refProvidersCollection)
            {
                ChangeDataSourceProviderUriValueContext(refProviderModel, strSourceContextPath, strTargetContextPath);
            }
        }

        /// <summary>
        /// Moves a visual into this collection at nTargetIndex and returns the index the
        /// presentation model actually used.
        /// </summary>
        public int MoveVisual(DesignLocalVisualVM refItemToMove, int nTargetIndex)
        {
            DesignPropertiesSet refPropertiesSet = new DesignPropertiesSet();

            ContainableVisualModel refContainableItemToMove = refItemToMove.GetModel() as ContainableVisualModel;
            if (refContainableItemToMove != null)
            {
                VisualContext refOldContext = refContainableItemToMove.VisualContext;
                CollectionModel refOldCollectionModel = PresentationModelHelper.GetAncestor<CollectionModel>(refContainableItemToMove);

                // The configuration service is asked only when the item comes from a different
                // collection, so reordering within this collection adds no properties.
                if (refOldCollectionModel != null && Model != refOldCollectionModel)
                {
                    var refOldCollection = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refOldCollectionModel, "DLC_MV_IP") as DesignLocalCollectionVM;
                    if (ServicesLocator.HasService<IVisualConfigurationService>())
                    {
                        refPropertiesSet.Merge(ServicesLocator.Resolve<IVisualConfigurationService>().ConfigureItemMovedFromCollection(refOldCollection, this, refContainableItemToMove));
                    }
                    refOldCollection.RemoveReference("DLC_MV_IP");
                }

                // The presentation model performs the move and may change the index. The returned
                // value replaces nTargetIndex.
                nTargetIndex = ServicesLocator.Resolve<IPresentationService>().PresentationModel.MoveItem(refContainableItemToMove, Model as CollectionModel, nTargetIndex);


                // The context is read again after the move, so the old and new full paths passed
                // below differ.
                VisualContext refNewContext = refContainableItemToMove.VisualContext;
                DesignLocalVisualVM refDesignLocalVisualVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refContainableItemToMove, "DLCol_MvVi") as DesignLocalVisualVM;


                string strOldVisualPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refOldContext);
                string strNewVisualPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refNewContext);
                refDesignLocalVisualVM.ChangeVisualContext(strOldVisualPath, strNewVisualPath);
                refDesignLocalVisualVM.RemoveReference("DLCol_MvVi");

                // The collected properties are applied last. The set stays empty when there is no
                // configuration service or the item moved within this collection.
                refItemToMove.ApplyPropertiesSet(refPropertiesSet);

                return nTargetIndex;
            }

            // Anything that is not a ContainableVisualModel is left where it is, and the index
            // comes back unchanged.
            return nTargetIndex;
        }
        /// <summary>
        /// Moves a data-source provider by hand: it is removed from its current collection,
        /// inserted here, and then its design view model's context paths are rewritten.
        /// </summary>
        public int MoveDataSource(DesignCollectionDataSourceVM refItemToMove, int nTargetIndex)
        {
            DataSourceCollectionItemProviderModel refDataSourceModel = refItemToMove.Model;
            if (refDataSourceModel != null)
            {
                VisualContext refOldContext = refDataSourceModel.VisualContext;

                //Move the model
                CollectionModel refOldCollection = PresentationModelHelper.GetAncestor<CollectionModel>(refDataSourceModel);
                refOldCollection.Providers.Remove(refDataSourceModel);

                // The index is clamped after the removal. For example, with 3 providers left, a
                // target of 10 inserts at 3, the end; within the same collection, the removal has
                // already reduced the count.
                nTargetIndex = Math.Min(((CollectionModel)Model).Providers.Count, nTargetIndex);
                (Model as CollectionModel).Providers.Insert(nTargetIndex, refDataSourceModel);

                //Change the context
                VisualContext refNewContext = refDataSourceModel.VisualContext;
                // The view model is looked up after the insert, through DataSources, which tracks
                // this model's providers.
                DesignCollectionDataSourceVM refDesignDataSource = GetDataSourceFromModel(refDataSourceModel);

                string strOldVisualPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refOldContext);
                string strNewVisualPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refNewContext);

                refDesignDataSource.ChangeVisualContext(strOldVisualPath, strNewVisualPath);
            }

            return nTargetIndex;
        }
        #region SYNC
        /// <summary>
        /// Lets the configuration service turn an offset into properties for the visual. Without
        /// the service, an empty set is applied.
        /// </summary>
        public void ApplyOffsetToVisual(DesignLocalVisualVM refVisual, Point ptOffset)
        {
            DesignPropertiesSet refPropertiesSet = new DesignPropertiesSet();
            ContainableVisualModel refContainableVisualModel = refVisual.Model as ContainableVisualModel;
            if (refContainableVisualModel != null)
            {
                if (ServicesLocator.HasService<IVisualConfigurationService>())
                {
                    refPropertiesSet.Merge(ServicesLocator.Resolve<IVisualConfigurationService>().ConfigureItemWithOffset(this, refContainableVisualModel, ptOffset));
                }

                refVisual.ApplyPropertiesSet(refPropertiesSet);
            }
        }
        #endregion
        /// <summary>
        /// A child held directly by one of this collection's visual providers is cleaned up and its
        /// provider removed. Otherwise, any data source whose master is that child loses its
        /// master.
        /// </summary>
        public void DeleteChild(DesignLocalVisualVM refChild)
        {
            VisualCollectionItemProviderModel refParent = (refChild.Model as ContainableVisualModel).Parent as VisualCollectionItemProviderModel;
            if (refParent != null && (Model as CollectionModel).Providers.Contains(refParent))
            {
                // The ModelCleaner covers the whole presentation model. The child is registered
                // and processed before its provider is removed from the collection.
                ModelCleaner refCleaner = new ModelCleaner(ServicesLocator, ServicesLocator.Resolve<IPresentationService>().PresentationModel);
                refCleaner.RegisterDeprecatedModel(refChild.Model);
                refCleaner.Process(true);
                (Model as CollectionModel).RemoveVisualProvider(refParent, true);
            }
            else
            {
                CollectionModel refCurrentCollection = Model as CollectionModel;

                //Check if this item is the master of a datasource
                foreach (var refDataSource in refCurrentCollection.Providers.OfType<DataSourceCollectionItemProviderModel>())
                {
                    // Only masters that are VisualPropertyValueModel are checked, by reference to
                    // the child's model.
                    if (refDataSource.Master != null && refDataSource.Master is VisualPropertyValueModel &&
                        (refDataSource.Master as VisualPropertyValueModel).Composite == (refChild.Model as VisualModel))
                    {
                        refDataSource.Master = null;
                    }
                }
            }
        }
        #region SYNC
        /// <summary>
        /// Creates a data-source provider with an empty ContractModel and adds it to Providers. It
        /// then gives the provider a non-binding master whose composite is a new collection with
        /// Visual set to "Group".
        /// </summary>
        public void AddNewDataSource()
        {
            DataSourceCollectionItemProviderModel refNewDataSourceModel = new DataSourceCollectionItemProviderModel()
            {
                DataSource = new ContractModel(),
            };

            (Model as CollectionModel).Providers.Add(refNewDataSourceModel);

            // The master is set after the provider has been added to Providers.
            refNewDataSourceModel.Master = new VisualPropertyValueModel()
            {
                IsBinding = false,
            };

            //Add a dummy collection with a Group inside
            CollectionModel refDummyCollection = new CollectionModel()
            {
                Name = "Template for data feed",
                Visual = "Group",
            };

            (refNewDataSourceModel.Master as VisualPropertyValueModel).Composite = refDummyCollection;
        }
        /// <summary>
        /// Only the model is removed. The view model goes through the synchronized DataSources
        /// collection, and OnDataSourcesItemRemoved releases its tag.
        /// </summary>
        public void RemoveDataSource(DesignCollectionDataSourceVM refDataSource)
        {
            (Model as CollectionModel).Providers.Remove(refDataSource.Model);
        }

        /// <summary>
        /// Works like MoveVisual, but the target is a data-source provider, so the visual becomes
        /// that provider's master. A missing Uri may first be inferred from the visual's indexed
        /// bindings.
        /// </summary>
        public void SetVisualAsMaster(DesignLocalVisualVM refNewMasterItem, DataSourceCollectionItemProviderModel refDataSourceProvider)
        {
            DesignPropertiesSet refPropertiesSet = new DesignPropertiesSet();

            ContainableVisualModel refContainableItemToMove = refNewMasterItem.GetModel() as ContainableVisualModel;
            if (refContainableItemToMove != null)
            {
                VisualContext refOldContext = refContainableItemToMove.VisualContext;
                CollectionModel refOldCollectionModel = PresentationModelHelper.GetAncestor<CollectionModel>(refContainableItemToMove);

                // Unlike MoveVisual, the configuration service is asked even when the old
                // collection is this one.
                if (refOldCollectionModel != null)
                {
                    var refOldCollection = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refOldCollectionModel, "DLC_SVAM_IP") as DesignLocalCollectionVM;
                    if (ServicesLocator.HasService<IVisualConfigurationService>())
                    {
                        refPropertiesSet.Merge(ServicesLocator.Resolve<IVisualConfigurationService>().ConfigureItemMovedFromCollection(refOldCollection, this, refContainableItemToMove));
                    }
                    refOldCollection.RemoveReference("DLC_SVAM_IP");
                }

                // An existing Uri is kept. One is filled in only when the data source or its Uri
                // is missing and an indexed binding is found.
                if (refDataSourceProvider.DataSource == null || refDataSourceProvider.DataSource.Uri == null)
                {
                    //Try to see if we can create a new matching grouping node
                    var refBindingModel = GetRootCollectionBindingForModelTree(refContainableItemToMove);

                    if (refBindingModel != null)
                    {
                        if (refDataSourceProvider.DataSource == null)
                            refDataSourceProvider.DataSource = new ContractModel();
                        refDataSourceProvider.DataSource.Uri = refBindingModel;
                    }
                }

                // This overload takes the provider as the target and returns no index.
                ServicesLocator.Resolve<IPresentationService>().PresentationModel.MoveItem(refContainableItemToMove, refDataSourceProvider);


                VisualContext refNewContext = refContainableItemToMove.VisualContext;
                DesignLocalVisualVM refDesignLocalVisualVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refContainableItemToMove, "DLCol_SVAsM") as DesignLocalVisualVM;


                string strOldVisualPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refOldContext);
                string strNewVisualPath = ServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath(refNewContext);
                refDesignLocalVisualVM.ChangeVisualContext(strOldVisualPath, strNewVisualPath);
                refDesignLocalVisualVM.RemoveReference("DLCol_SVAsM");

                // Properties gathered from the configuration service are applied after the context
                // paths have been rewritten.
                refNewMasterItem.ApplyPropertiesSet(refPropertiesSet);
            }
        }

        #endregion
    }
}
