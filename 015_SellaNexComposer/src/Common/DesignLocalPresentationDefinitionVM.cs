/*
 * Holds the design-time definition of a presentation: its folders, a catalogs pool, the converter
 * definitions it can use, and lookup tables of visual and container styles read from the player
 * wrapper. The constructor sets the folders first, builds the catalogs pool from them, then fills
 * the style tables and the converter list, in that order. Each settable property runs its Handle
 * method, then the property-changed notification, then its typed event, and only when the value
 * really changes. Converter definitions are reference-counted under the tag "DLPD_CD" for as long
 * as they sit in the current collection. Dispose releases the catalogs and drops both collections
 * and the folders.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SellaNex.SystemCore;
using SellaNex.Events;

using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Contracts;

using SellaNex.MVVM.ViewModel;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Wrapper;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.SystemCore.Reflection;
using Ionic.Zip;
using SellaNex.Composer.ExternalAssets.Repository;
using SellaNex.Composer.Common.ExternalAssets;
using Microsoft.Win32;
using SellaNex.Composer.Common.Interfaces.Services;

#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Style tables are filled once at construction and then served by the Get methods; converters
    /// can be refreshed later through InitializeOrUpdateAvailableConverterDefinitions.
    /// </summary>
    public class DesignLocalPresentationDefinitionVM : DesignLocalVisualDefinitionVM
    {
        #region Variables Members
        /// <summary>
        /// Backing field of AvailableCatalogs; built in the constructor from PresentationFolders
        /// and disposed in Dispose.
        /// </summary>
        protected DesignCatalogsPoolVM m_refAvailableCatalogs;
        /// <summary>
        /// Backing field of PresentationFolders; the converter scan reads its external-assets
        /// folder, so it must be set before that scan runs.
        /// </summary>
        protected FoldersDefinition m_refPresentationFolders;

        #region Available Capabilities and converters

        /// <summary>
        /// Asset visual styles grouped by the DomainName of each wrapper style info, each list in
        /// the order the wrapper returned them.
        /// </summary>
        protected Dictionary<string, List<AbstractDesignVisualStyleDefinition>> m_mapDomainComponentToVisualStyles = new Dictionary<string, List<AbstractDesignVisualStyleDefinition>>();
        /// <summary>
        /// Container styles grouped by the CollectionViewName of each wrapper container style info.
        /// </summary>
        protected Dictionary<string, List<AbstractDesignContainerStyleDefinition>> m_mapCollectionToContainerStyles = new Dictionary<string, List<AbstractDesignContainerStyleDefinition>>();
        /// <summary>
        /// Collection and space styles are flat lists because they are not keyed by any name.
        /// </summary>
        protected List<AbstractDesignVisualStyleDefinition> m_lstCollectionVisualStyles = new List<AbstractDesignVisualStyleDefinition>();
        protected List<AbstractDesignVisualStyleDefinition> m_lstSpaceVisualStyles = new List<AbstractDesignVisualStyleDefinition>();
        /// <summary>
        /// Backing field of AvailableConvertersDefinitions; every item in it holds a "DLPD_CD"
        /// reference while the collection is assigned here.
        /// </summary>
        protected IFWObservableCollection<DesignConverterDefinitionVM> m_refAvailableConvertersDefinitions;

        #endregion
        #endregion

        #region Events
        #endregion

        #region Properties
        public DesignCatalogsPoolVM AvailableCatalogs
        {
            get
            {
                return m_refAvailableCatalogs;
            }

            // Assigning the same instance does nothing; otherwise the composite manager is updated
            // before listeners hear of the change.
            set
            {
                DesignCatalogsPoolVM refOldValue = m_refAvailableCatalogs;
                if (m_refAvailableCatalogs != value)
                {
                    m_refAvailableCatalogs = value;
                    HandleAvailableCatalogsChanged(refOldValue, m_refAvailableCatalogs);
                    NotifyPropertyChanged("AvailableCatalogs");
                    RaiseAvailableCatalogsChanged(refOldValue, m_refAvailableCatalogs);
                }
            }
        } /** \brief The available catalogs model. */

        public event IFWPropertyChangedEventHandler<DesignCatalogsPoolVM> AvailableCatalogsChanged; /** \brief Occurs when available catalogs has been changed. */

        /// <summary>
        /// The null check covers the case with no subscribers, where invoking the delegate would
        /// throw.
        /// </summary>
        protected void RaiseAvailableCatalogsChanged(DesignCatalogsPoolVM refOldValue, DesignCatalogsPoolVM refNewValue)
        {
            if (AvailableCatalogsChanged != null)
            {
                AvailableCatalogsChanged(this, new IFWPropertyChangedEventArgs<DesignCatalogsPoolVM>(refOldValue, refNewValue));
            }
        }

        public FoldersDefinition PresentationFolders
        {
            get
            {
                return m_refPresentationFolders;
            }

            // Same pattern as AvailableCatalogs: handler, notification, then the typed event,
            // skipped when the value is unchanged.
            set
            {
                FoldersDefinition refOldValue = m_refPresentationFolders;
                if (m_refPresentationFolders != value)
                {
                    m_refPresentationFolders = value;
                    HandlePresentationFoldersChanged(refOldValue, m_refPresentationFolders);
                    NotifyPropertyChanged("PresentationFolders");
                    RaisePresentationFoldersChanged(refOldValue, m_refPresentationFolders);
                }
            }
        } /** \brief The presentation folders. */

        public event IFWPropertyChangedEventHandler<FoldersDefinition> PresentationFoldersChanged; /** \brief Occurs when presentation folders has been changed. */

        protected void RaisePresentationFoldersChanged(FoldersDefinition refOldValue, FoldersDefinition refNewValue)
        {
            if (PresentationFoldersChanged != null)
            {
                PresentationFoldersChanged(this, new IFWPropertyChangedEventArgs<FoldersDefinition>(refOldValue, refNewValue));
            }
        }

        public bool PlayOnly
        {
            get;
            set;
        }

        /** \brief Platform where you play the presentation */
        public SellaNex.Presentation.Common.Helpers.Platform Platform
        {
            get;
            set;
        }

        /** \brief Available converters definitions */
        public IFWObservableCollection<DesignConverterDefinitionVM> AvailableConvertersDefinitions
        {
            get
            {
                return m_refAvailableConvertersDefinitions;
            }

            // The handler moves the "DLPD_CD" references from the old collection's items to the
            // new one's before listeners are told.
            set
            {
                IFWObservableCollection<DesignConverterDefinitionVM> refOldValue = m_refAvailableConvertersDefinitions;
                if (m_refAvailableConvertersDefinitions != value)
                {
                    m_refAvailableConvertersDefinitions = value;
                    HandleAvailableConvertersDefinitionsChanged(refOldValue, m_refAvailableConvertersDefinitions);
                    NotifyPropertyChanged("AvailableConvertersDefinitions");
                    RaiseAvailableConvertersDefinitionsChanged(refOldValue, m_refAvailableConvertersDefinitions);
                }
            }
        } /** \brief The available converters definitions */

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignConverterDefinitionVM>> AvailableConvertersDefinitionsChanged; /** \brief Occurs when available converters definitions has been changed. */

        protected void RaiseAvailableConvertersDefinitionsChanged(IFWObservableCollection<DesignConverterDefinitionVM> refOldValue, IFWObservableCollection<DesignConverterDefinitionVM> refNewValue)
        {
            if (AvailableConvertersDefinitionsChanged != null)
            {
                AvailableConvertersDefinitionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignConverterDefinitionVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: AvailableCatalogs is built from PresentationFolders, and the
        /// converter collection must exist and be hooked before the converter scan adds to it, so
        /// that each added item gets its reference through ItemAdded. The style and converter steps
        /// read the inherited m_refPlayerPerspective, so it has to be usable once the base
        /// constructor returns.
        /// </summary>
        public DesignLocalPresentationDefinitionVM(IIFWServicesLocator refServicesLocator, PresentationModel refModel, FoldersDefinition refPresentationFolders)
            : base(refServicesLocator, refModel)
        {
            PresentationFolders = refPresentationFolders;
            AvailableCatalogs = new DesignCatalogsPoolVM(ServicesLocator, PresentationFolders);
            AvailableConvertersDefinitions = new IFWObservableCollection<DesignConverterDefinitionVM>();
            InitializeAvailableVisualStyleDefinitions();
            InitializeAvailableContainerStyleDefinitions();
            InitializeOrUpdateAvailableConverterDefinitions();
        }
        #endregion

        #region Methods
        protected void HandlePresentationFoldersChanged(FoldersDefinition refOldValue, FoldersDefinition refNewValue)
        {
        }

        /// <summary>
        /// The new pool goes to the composite manager when it is non-null, when no presentation is
        /// open, or when the open presentation's Definition is this object. Setting null on a
        /// definition that is not the current one therefore leaves the manager's pool alone; for
        /// example, disposing a second definition does not clear the catalogs of the presentation
        /// being edited.
        /// </summary>
        protected virtual void HandleAvailableCatalogsChanged(DesignCatalogsPoolVM refOldValue, DesignCatalogsPoolVM refNewValue)
        {
            DesignLocalPresentationVM refCurrentPresentation = ServicesLocator.Resolve<IPresentationService>().Presentation;
            if (refNewValue!=null || refCurrentPresentation==null || refCurrentPresentation.Definition == this)
                ServicesLocator.Resolve<IDesignCompositeManager>().SetAvailableCatalogsPool(refNewValue);
        }

        /// <summary>
        /// Each item of the old collection drops its "DLPD_CD" reference and each item of the new
        /// one gains it. After that, the ItemAdded and ItemRemoved subscriptions keep the count in
        /// step with later edits. In the constructor the new collection is empty, so only the
        /// subscriptions take effect there.
        /// </summary>
        protected virtual void HandleAvailableConvertersDefinitionsChanged(IFWObservableCollection<DesignConverterDefinitionVM> refOldValue, IFWObservableCollection<DesignConverterDefinitionVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (DesignConverterDefinitionVM refDesignConverterDefinitionVM in refOldValue)
                {
                    refDesignConverterDefinitionVM.RemoveReference("DLPD_CD");
                }
            }

            if (refNewValue != null)
            {
                foreach (DesignConverterDefinitionVM refDesignConverterDefinitionVM in refNewValue)
                {
                    refDesignConverterDefinitionVM.AddReference("DLPD_CD");
                }

                refNewValue.ItemAdded += OnAvailableConvertersDefinitionsItemAdded;
                refNewValue.ItemRemoved += OnAvailableConvertersDefinitionsItemRemoved;
            }
        }

        /// <summary>
        /// Reads the three kinds of visual style from the player wrapper and wraps each in a
        /// DesignVisualStyleDefinition. Asset styles are grouped by domain: for example, two infos
        /// with DomainName "A" and one with "B" give the entries A with two styles and B with one.
        /// The lists are not cleared first, so every call appends to them.
        /// </summary>
        protected void InitializeAvailableVisualStyleDefinitions()
        {
            List<WrapperAssetVisualStyleInfo> lstExistingAssetStyles = m_refPlayerPerspective.PlayerWrapper.GetAvailableAssetVisualStyles();

            foreach (WrapperAssetVisualStyleInfo refAssetStyleInfo in lstExistingAssetStyles)
            {
                // Creates the list on the first style seen for a domain, so the Add below always
                // finds an entry.
                if (!m_mapDomainComponentToVisualStyles.ContainsKey(refAssetStyleInfo.DomainName))
                {
                    m_mapDomainComponentToVisualStyles[refAssetStyleInfo.DomainName] = new List<AbstractDesignVisualStyleDefinition>();
                }

                m_mapDomainComponentToVisualStyles[refAssetStyleInfo.DomainName].Add(new DesignVisualStyleDefinition(ServicesLocator, refAssetStyleInfo));
            }

            {
                // The inner block only scopes the local list; collection styles have no key and
                // are kept in wrapper order.
                List<WrapperCollectionVisualStyleInfo> lstExistingCollectionStyles = m_refPlayerPerspective.PlayerWrapper.GetAvailableCollectionVisualStyles();

                foreach (WrapperCollectionVisualStyleInfo refCollectionStyleInfo in lstExistingCollectionStyles)
                {
                    m_lstCollectionVisualStyles.Add(new DesignVisualStyleDefinition(ServicesLocator, refCollectionStyleInfo));
                }
            }

            {
                List<WrapperSpaceVisualStyleInfo> lstExistingSpaceStyles = m_refPlayerPerspective.PlayerWrapper.GetAvailableSpaceVisualStyles();

                foreach (WrapperSpaceVisualStyleInfo refSpaceStyleInfo in lstExistingSpaceStyles)
                {
                    m_lstSpaceVisualStyles.Add(new DesignVisualStyleDefinition(ServicesLocator, refSpaceStyleInfo));
                }
            }
        }

        /// <summary>
        /// Groups the wrapper's container styles by collection view name in the same way; this
        /// table also is appended to on every call and never cleared.
        /// </summary>
        protected void InitializeAvailableContainerStyleDefinitions()
        {
            List<WrapperContainerStyleInfo> lstExistingContainerStyles = m_refPlayerPerspective.PlayerWrapper.GetAvailableContainerStyles();

            foreach (WrapperContainerStyleInfo refContainerStyleInfo in lstExistingContainerStyles)
            {
                if (!m_mapCollectionToContainerStyles.ContainsKey(refContainerStyleInfo.CollectionViewName))
                {
                    m_mapCollectionToContainerStyles[refContainerStyleInfo.CollectionViewName] = new List<AbstractDesignContainerStyleDefinition>();
                }

                m_mapCollectionToContainerStyles[refContainerStyleInfo.CollectionViewName].Add(new DesignContainerStyleDefinition(ServicesLocator, refContainerStyleInfo));
            }
        }

        /// <summary>
        /// Public and safe to call again: a definition is added only when no matching one is
        /// already in the collection, so a later call adds just the converters that have appeared
        /// since. Native converters come from the player wrapper; external ones come from the
        /// presentation service's repository and from a repository built on this presentation's
        /// external-assets folder.
        /// </summary>
        public void InitializeOrUpdateAvailableConverterDefinitions()
        {
            IDesignPartsLibrary refPartsLibrary = m_refPlayerPerspective.DesignPartsLibrary;

            // Native converters
            List<WrapperNativeConverterInfos> lstExistingNativeConvertersInfos = m_refPlayerPerspective.PlayerWrapper.GetAvailableNativeConverters();
            // Native converters count as present when an existing native definition has the same
            // MethodInfo.Name; the converter's Name is not compared.
            foreach (WrapperNativeConverterInfos refNativeConverter in lstExistingNativeConvertersInfos)
            {
                DesignNativeConverterDefinitionVM refNativeConverterDefinition = AvailableConvertersDefinitions.OfType<DesignNativeConverterDefinitionVM>().Where(item => item.MethodInfo.Name == refNativeConverter.MethodInfos.Name).FirstOrDefault();

                if (refNativeConverterDefinition == null)
                {
                    // Adding raises ItemAdded, which gives the new definition its "DLPD_CD"
                    // reference.
                    AvailableConvertersDefinitions.Add(refPartsLibrary.GetDesignNativeConverterDefinition(refNativeConverter.Name, refNativeConverter.MethodInfos));
                }
            }

            // External asset converters
            List<ComposerCatalogDescriptor> toTransformCatalogs = new List<ComposerCatalogDescriptor>();

            // Let's Get Catalogs from surface
            ExternalAssetsRepository refExternalAssetsService = ServicesLocator.Resolve<IPresentationService>().ExternalAssetsRepository;

            // The service repository can be null; then only the project's own external assets are
            // scanned.
            if (refExternalAssetsService != null)
                toTransformCatalogs.AddRange(refExternalAssetsService.CatalogDescriptors);

            // And now also from Project External Assets.
            ExternalAssetsRepository appExternalAssets = new SellaNex.Composer.ExternalAssets.Repository.ExternalAssetsRepository(ServicesLocator, new string[] { PresentationFolders.GetAbsoluteExternalAssetsFolder() });
            // A catalog seen in both repositories is walked twice, and the name checks below keep
            // its converters from being added twice.
            toTransformCatalogs.AddRange(appExternalAssets.CatalogDescriptors);

            foreach (ComposerCatalogDescriptor refCatalog in toTransformCatalogs)
            {
                foreach (ComposerExternalAssetDescriptor refExternalAssetDescriptor in refCatalog.ExternalAssets)
                {
                    // Only assets marked as converters are scanned; each of their converter
                    // methods becomes its own definition.
                    if (refExternalAssetDescriptor.Summary.IsConverter)
                    {
                        foreach (IFWMethodInfo refMethod in refExternalAssetDescriptor.Summary.ConverterMethods)
                        {
                            // Failures are caught per method, so one broken converter shows a
                            // message and the scan moves on to the next method and asset.
                            try
                            {
                                IFWComposerInfo refComposerInfo = (IFWComposerInfo)refMethod.GetMetadata("Composer");

                                // External definitions are matched on the pair of external asset
                                // name and method name, so two assets may expose methods with the
                                // same name.
                                DesignConverterDefinitionVM refExternalConverterDefinition = AvailableConvertersDefinitions.Where(item => item is DesignExternalAssetConverterDefinitionVM && (item as DesignExternalAssetConverterDefinitionVM).ExternalAssetName == refExternalAssetDescriptor.Summary.Name && (item as DesignExternalAssetConverterDefinitionVM).MethodInfo.Name == refMethod.Name).FirstOrDefault();

                                if (refExternalConverterDefinition == null)
                                {
                                    AvailableConvertersDefinitions.Add(refPartsLibrary.GetDesignExternalAssetConverterDefinition(refExternalAssetDescriptor, refMethod.Name, refMethod));
                                }
                            }
                            catch (Exception)
                            {
                                // The message names both the method and the asset so that the user
                                // can find the failing converter.
                                string strMessage = "Cannot load converter '" + refMethod.Name + "' from external asset '" + refExternalAssetDescriptor.Summary.Name + ".\n";
                                strMessage += "Please fix it and launch the composer again.";
                                // The message box is modal, so the scan pauses until the user
                                // closes it and there is one box for each failing method.
                                Microsoft.Windows.Controls.MessageBox.Show(strMessage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the reference count in step with items added after the collection was assigned.
        /// </summary>
        protected void OnAvailableConvertersDefinitionsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignConverterDefinitionVM).AddReference("DLPD_CD");
        }

        /// <summary>
        /// Counterpart of the add handler; every definition removed from the collection gives up
        /// its "DLPD_CD" reference.
        /// </summary>
        protected void OnAvailableConvertersDefinitionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignConverterDefinitionVM).RemoveReference("DLPD_CD");
        }

        /// <summary>
        /// Overrides the base check with a constant false, whatever the state of the catalogs or
        /// converters.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return false;
        }

        /// <summary>
        /// Unlike the style tables, loading indicators are not cached; each call asks the wrapper
        /// again and returns a fresh list.
        /// </summary>
        public List<DesignLoadingIndicatorDefinition> GetAvailableLoadingIndicators()
        {
            List<DesignLoadingIndicatorDefinition> lstLoadingIndicators = new List<DesignLoadingIndicatorDefinition>();

            var lstWrapperLoadingIndicators = m_refPlayerPerspective.PlayerWrapper.GetAvailableLoadingIndicators();
            foreach (WrapperLoadingIndicatorInfo wInfo in lstWrapperLoadingIndicators)
            {
                lstLoadingIndicators.Add(new DesignLoadingIndicatorDefinition(wInfo.Name, wInfo.DisplayName, wInfo.Preview));
            }
            return lstLoadingIndicators;
        }


        /// <summary>
        /// With bIncludeNonBrowsable the stored list itself is returned, so changes a caller makes
        /// to it change the table. Otherwise a new filtered list is built. An unknown domain gives
        /// a new empty list, never null.
        /// </summary>
        public List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStylesForDomainComponent(string strDomainComponentName, bool bIncludeNonBrowsable = false)
        {
            if (m_mapDomainComponentToVisualStyles.ContainsKey(strDomainComponentName))
            {
                if (bIncludeNonBrowsable)
                    return m_mapDomainComponentToVisualStyles[strDomainComponentName];
                else
                    return m_mapDomainComponentToVisualStyles[strDomainComponentName].Where(item => item.IsBrowsable).ToList();
            }

            return new List<AbstractDesignVisualStyleDefinition>();
        }

        /// <summary>
        /// Scans every domain for styles whose ViewName equals the given name and pairs each with
        /// its domain key. A view name used in domains A and B yields two pairs, one per domain;
        /// with bIncludeNonBrowsable false only browsable styles are kept.
        /// </summary>
        public List<KeyValuePair<string, AbstractDesignVisualStyleDefinition>> GetAssetVisualStylesForName(string strAssetViewName, bool bIncludeNonBrowsable = false)
        {
            List<KeyValuePair<string, AbstractDesignVisualStyleDefinition>> lstVisualStyles = new List<KeyValuePair<string, AbstractDesignVisualStyleDefinition>>();

            foreach (KeyValuePair<string, List<AbstractDesignVisualStyleDefinition>> visualStyles in m_mapDomainComponentToVisualStyles)
            {
                var candidates = visualStyles.Value.Where(item => item.ViewName == strAssetViewName).ToList();

                // When no style in this domain has the view name, the domain is skipped.
                if (candidates.Count() != 0)
                {
                    foreach (AbstractDesignVisualStyleDefinition style in candidates)
                    {
                        if (bIncludeNonBrowsable || style.IsBrowsable)
                        {
                            lstVisualStyles.Add(new KeyValuePair<string, AbstractDesignVisualStyleDefinition>(visualStyles.Key, style));
                        }
                    }
                }
            }

            return lstVisualStyles;
        }


        /// <summary>
        /// As with domain styles, including non-browsable ones returns the live list and filtering
        /// returns a copy.
        /// </summary>
        public List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStylesForCollections(bool bIncludeNonBrowsable = false)
        {
            if (bIncludeNonBrowsable)
                return m_lstCollectionVisualStyles;
            else
                return m_lstCollectionVisualStyles.Where(item => item.IsBrowsable).ToList();
        }

        /// <summary>
        /// Same rule for space styles: the live list when everything is wanted, a filtered copy
        /// otherwise.
        /// </summary>
        public List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStylesForSpaces(bool bIncludeNonBrowsable = false)
        {
            if (bIncludeNonBrowsable)
                return m_lstSpaceVisualStyles;
            else
                return m_lstSpaceVisualStyles.Where(item => item.IsBrowsable).ToList();
        }


        /// <summary>
        /// No browsable filter is applied here, and a known name returns the stored list itself,
        /// not a copy.
        /// </summary>
        public List<AbstractDesignContainerStyleDefinition> GetAvailableContainerStylesForCollection(string strCollectionName)
        {
            if (m_mapCollectionToContainerStyles.ContainsKey(strCollectionName))
            {
                return m_mapCollectionToContainerStyles[strCollectionName];
            }

            return new List<AbstractDesignContainerStyleDefinition>();
        }

        /// <summary>
        /// The default is the browsable style with the highest Priority. OrderBy keeps equal keys
        /// in their original order, so with priorities 1, 5, 5 the second 5 wins. An unknown
        /// domain, or one with no browsable style, gives null.
        /// </summary>
        public AbstractDesignVisualStyleDefinition GetDefaultVisualStyleForAsset(string strDomainComponentName)
        {
            if (m_mapDomainComponentToVisualStyles.ContainsKey(strDomainComponentName))
            {
                return m_mapDomainComponentToVisualStyles[strDomainComponentName].Where(item => item.IsBrowsable).OrderBy(item => item.Priority).LastOrDefault();
            }

            return null;
        }


        /// <summary>
        /// Same rule as for assets: the highest-priority browsable collection style, the later one
        /// on ties, or null.
        /// </summary>
        public AbstractDesignVisualStyleDefinition GetDefaultVisualStyleForCollection()
        {
            return m_lstCollectionVisualStyles.Where(item => item.IsBrowsable).OrderBy(item => item.Priority).LastOrDefault();
        }

        /// <summary>
        /// Same rule applied to the space styles.
        /// </summary>
        public AbstractDesignVisualStyleDefinition GetDefaultVisualStyleForSpace()
        {
            return m_lstSpaceVisualStyles.Where(item => item.IsBrowsable).OrderBy(item => item.Priority).LastOrDefault();
        }

        /// <summary>
        /// Resolves the definition that a converted property value uses. A value with no converter
        /// instance is matched by Name among native definitions. When the instance's data is an
        /// ExternalConvertersModel, it is matched by asset name and Name among external
        /// definitions. Any other instance data gives null, as does a ConverterName whose Data is
        /// not a string.
        /// </summary>
        public DesignConverterDefinitionVM GetConverterDefinitionFromConvertedPropertyValueModel(ConvertedPropertyValueModel refPropertyValueModel)
        {

            string strConverterName = refPropertyValueModel.ConverterName.Data as string;

            if (refPropertyValueModel.ConverterInstance == null)
            {
                return AvailableConvertersDefinitions.Where(item => item is DesignNativeConverterDefinitionVM && item.Name == strConverterName).FirstOrDefault();
            }

            ExternalConvertersModel refExternalAsset = refPropertyValueModel.ConverterInstance.Data as ExternalConvertersModel;
            if (refExternalAsset != null)
            {
                string strExternalAssetName = refExternalAsset.ExternalAssetName;
                return AvailableConvertersDefinitions.Where(item => item is DesignExternalAssetConverterDefinitionVM && (item as DesignExternalAssetConverterDefinitionVM).ExternalAssetName == strExternalAssetName && item.Name == strConverterName).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Releases the catalogs, converters definitions and folders held by this definition.
        /// </summary>
        public override void Dispose()
        {
            // The pool is disposed before the property is cleared. Setting null then goes through
            // HandleAvailableCatalogsChanged, which clears the composite manager's pool only when
            // no presentation is open or this object is its Definition.
            AvailableCatalogs.Dispose();
            AvailableCatalogs = null;

            // Setting null runs HandleAvailableConvertersDefinitionsChanged, which removes this
            // definition's "DLPD_CD" reference from every converter in the old collection.
            AvailableConvertersDefinitions = null;
            PresentationFolders = null;


            // The base is disposed last, after this class has let go of its own resources.
            base.Dispose();
        }
        #endregion
    }
}
