/*
 * Builds a composer-side view model from an external-asset descriptor. The constructor creates
 * empty Dependencies and ExternalAssets collections, stores the descriptor and calls Initialize.
 * Initialize copies the descriptor's name, title, category and description, then picks an icon
 * from the "icons" property, preferring x32 over x16. It also wraps each available external asset
 * and parses composerInfos.dependencies into FileDependencyDescriptor entries through
 * CreateDependency. CreateDependency throws on a malformed entry, which makes construction fail.
 * Initialize runs only from the constructor, so a Descriptor assigned later does not refresh the
 * derived properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using Google.Apis.Discovery;
using SellaNex.Assets.ExternalAssets;

namespace SellaNex.Composer.Common.ExternalAssets
{
    public class ComposerCatalogDescriptor : IFWViewModel
    {
        //general attributes of composer part
        #region attributes
        public const string c_strCOMPOSERINFOS = "composerInfos";
        /// <summary>
        /// Keys read from the descriptor's property dictionary. composerInfos maps to a dictionary
        /// whose dependencies entry is a list of maps, and each map has type, source and, for file
        /// types, target.
        /// </summary>
        public const string c_strDEPENDENCIES = "dependencies";
        public const string c_strDEPENDENCY_TYPE = "type";
        public const string c_strDEPENDENCY_SOURCE = "source";
        public const string c_strDEPENDENCY_TARGET = "target";
        
        /// <summary>
        /// Accepted values of the type key, compared case-sensitively in CreateDependency. Any
        /// other value raises "Invalid type".
        /// </summary>
        public const string c_strDEPENDENCY_TYPES_RUNTIMEDLL = "runtimeDLL";
        public const string c_strDEPENDENCY_TYPES_COMPOSERDLL = "composerDLL";
        public const string c_strDEPENDENCY_TYPES_DLL = "DLL";
        public const string c_strDEPENDENCY_TYPES_RUNTIMEFILE = "runtimeFile";
        public const string c_strDEPENDENCY_TYPES_COMPOSERFILE = "composerFile";

        public const string c_strNESTEDEXTERNALASSETS = "nestedExternalAssets";

        #endregion

        /// <summary>
        /// that name is the widget ID
        /// </summary>
        #region name value
        protected string m_refName;
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        #endregion

        #region display Name value
        protected string m_refDisplayName;
        public string DisplayName
        {
            get
            {
                return m_refDisplayName;
            }
            set
            {
                if (m_refDisplayName != value)
                {
                    m_refDisplayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        #endregion

        #region description value
        protected string m_refDescription;
        public string Description
        {
            get
            {
                return m_refDescription;
            }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        #endregion

        #region icon value
        protected Uri m_refIcon;
        /// <summary>
        /// Holds an absolute file Uri when the descriptor comes from a file, otherwise the icon
        /// path as given. It stays null when the descriptor names no x32 or x16 icon.
        /// </summary>
        public Uri Icon
        {
            get
            {
                return m_refIcon;
            }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        #endregion

        #region descriptor
        //more info come form descriptor other than composer developpers
        protected IIFWExternalAssetDescriptor m_refDescriptor;
        /// <summary>
        /// Assigning a new descriptor here raises only a change notification. Name, DisplayName,
        /// Icon, ExternalAssets and Dependencies keep the values taken from the first descriptor.
        /// </summary>
        public IIFWExternalAssetDescriptor Descriptor
        {
            get
            {
                return m_refDescriptor;
            }
            set
            {
                if (m_refDescriptor != value)
                {
                    m_refDescriptor = value;
                    NotifyPropertyChanged("Descriptor");
                }
            }
        }

        #endregion

        #region dependencies

        protected IFWObservableCollection<FileDependencyDescriptor> m_refDependencies;
        public IFWObservableCollection<FileDependencyDescriptor> Dependencies
        {
            get
            {
                return m_refDependencies;
            }
            set
            {
                // The old collection is captured so that DependenciesChanged, raised after the
                // property notification, can hand both collections to its subscribers.
                IFWObservableCollection<FileDependencyDescriptor> refOldValue = m_refDependencies;
                if (m_refDependencies != value)
                {
                    m_refDependencies = value;
                    NotifyPropertyChanged("Dependencies");
                    RaiseDependenciesChanged(refOldValue, m_refDependencies);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<FileDependencyDescriptor>> DependenciesChanged;
        /// <summary>
        /// Raised only when a different collection instance is assigned. Adding or removing items
        /// does not raise it.
        /// </summary>
        protected void RaiseDependenciesChanged(IFWObservableCollection<FileDependencyDescriptor> refOldValue, IFWObservableCollection<FileDependencyDescriptor> refNewValue)
        {
            if (DependenciesChanged != null)
            {
                DependenciesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<FileDependencyDescriptor>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region external assets 
        // external asset can contain virtual object : widgets or models
        protected IFWObservableCollection<ComposerExternalAssetDescriptor> m_refExternalAssets;
        public IFWObservableCollection<ComposerExternalAssetDescriptor> ExternalAssets
        {
            get
            {
                return m_refExternalAssets;
            }
            set
            {
                IFWObservableCollection<ComposerExternalAssetDescriptor> refOldValue = m_refExternalAssets;
                if (m_refExternalAssets != value)
                {
                    m_refExternalAssets = value;
                    // The subclass hook runs first, then the property notification, then the
                    // ExternalAssetsChanged event carrying the old and new collections.
                    HandleExternalAssetsChanged(refOldValue, m_refExternalAssets);
                    NotifyPropertyChanged("ExternalAssets");
                    RaiseExternalAssetsChanged(refOldValue, m_refExternalAssets);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ComposerExternalAssetDescriptor>> ExternalAssetsChanged;
        protected void RaiseExternalAssetsChanged(IFWObservableCollection<ComposerExternalAssetDescriptor> refOldValue, IFWObservableCollection<ComposerExternalAssetDescriptor> refNewValue)
        {
            if (ExternalAssetsChanged != null)
            {
                ExternalAssetsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ComposerExternalAssetDescriptor>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty here. It is virtual so that derived classes can react to a replaced collection
        /// before listeners are told about it.
        /// </summary>
        protected virtual void HandleExternalAssetsChanged(IFWObservableCollection<ComposerExternalAssetDescriptor> refOldValue, IFWObservableCollection<ComposerExternalAssetDescriptor> refNewValue)
        {
        }

        #endregion

        #region category

        protected string m_refCategory;

        public string Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }

        #endregion

        /// <summary>
        /// Both collections are created before Initialize, which clears and fills them.
        /// refDescriptor must be non-null because Initialize dereferences it straight away.
        /// </summary>
        public ComposerCatalogDescriptor(IIFWExternalAssetDescriptor refDescriptor)
        {
            this.Dependencies=new IFWObservableCollection<FileDependencyDescriptor>();
            this.ExternalAssets=new IFWObservableCollection<ComposerExternalAssetDescriptor>();
            this.Descriptor = refDescriptor;
            Initialize();
        }

        protected void Initialize()
        {
            this.Name =this.Descriptor.Name;
            this.DisplayName = this.Descriptor.Title;
            this.Category = this.Descriptor.Category;
            this.Description = this.Descriptor.Description;
            // The icons value only counts when it is a Dictionary<string, object>. Example:
            // {"x16":"a.png","x32":"b.png"} picks b.png, and a map with neither key leaves Icon
            // null.
            if (this.Descriptor.PropertyValuesDictionnary != null && this.Descriptor.PropertyValuesDictionnary.ContainsKey("icons"))
            {
                var iconsObject = this.Descriptor.PropertyValuesDictionnary["icons"] as Dictionary<string, object>;
                if (iconsObject != null)
                {
                    if (iconsObject.ContainsKey("x32"))
                    {
                        this.Icon = GetAbsoluteUriForPath(this.Descriptor.Source, iconsObject["x32"].ToString());
                    }
                    else if (iconsObject.ContainsKey("x16"))
                    {
                        this.Icon = GetAbsoluteUriForPath(this.Descriptor.Source, iconsObject["x16"].ToString());
                    }
                }                
            }

            //external assets
            this.Dependencies.Clear();
            // Clearing first stops a second call from adding duplicate entries.
            this.ExternalAssets.Clear();
            // Must return a non-null list, since the foreach would throw on null.
            List<IFWExternalAssetSummary> listAssets = this.Descriptor.GetAvailableExternalAssets();
            foreach (var anasset in listAssets)
            {
                this.ExternalAssets.Add(new ComposerExternalAssetDescriptor(this, anasset));
            }

            //dependencies
            if (this.Descriptor.PropertyValuesDictionnary != null && this.Descriptor.PropertyValuesDictionnary.ContainsKey(c_strCOMPOSERINFOS))
            {
                // Example of the expected shape: {"composerInfos": {"dependencies":
                // [{"type":"composerFile","source":"a.png","target":"img/a.png"}]}}. If
                // composerInfos is not a dictionary, or dependencies is not an
                // IEnumerable<object>, dependency parsing is skipped.
                var composerInfos = this.Descriptor.PropertyValuesDictionnary[c_strCOMPOSERINFOS] as Dictionary<string, object>;
                if (composerInfos != null && composerInfos.ContainsKey(c_strDEPENDENCIES))
                {
                    var dependenciesList = composerInfos[c_strDEPENDENCIES] as IEnumerable<object>;
                    if (dependenciesList !=null)
                    {
                        foreach (var dependencyObject in dependenciesList)
                        {
                            // List entries that are not dictionaries are silently skipped. A
                            // malformed dictionary, however, makes CreateDependency throw out of
                            // Initialize.
                            if (dependencyObject is Dictionary<string, object>)
                            {
                                var dependency = CreateDependency(dependencyObject as Dictionary<string, object>);
                                this.Dependencies.Add(dependency);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps one dependency entry to a descriptor. It needs both the type and source keys, and
        /// the file types also need target.
        /// </summary>
        private FileDependencyDescriptor CreateDependency(Dictionary<string, object> mapDependency)
        {
            if (mapDependency.ContainsKey(c_strDEPENDENCY_TYPE) && mapDependency.ContainsKey(c_strDEPENDENCY_SOURCE))
            {
                // With "as", a value that is not a string becomes null. A null type matches no
                // branch below and throws, while a null source is accepted and stored.
                string strType = mapDependency[c_strDEPENDENCY_TYPE] as string;
                string strSource = mapDependency[c_strDEPENDENCY_SOURCE] as string;

                // This initial value is always overwritten, because every branch either sets the
                // type or throws.
                DependencyTypes type=DependencyTypes.eComposerFile;

                if (strType == c_strDEPENDENCY_TYPES_RUNTIMEDLL)
                {
                    type = DependencyTypes.eTelveFenPlayerPlugIn;
                }
                else if (strType == c_strDEPENDENCY_TYPES_COMPOSERDLL)
                {
                    type = DependencyTypes.eTelveFenComposerPlugIn;
                }
                else if (strType == c_strDEPENDENCY_TYPES_RUNTIMEFILE)
                {
                    type = DependencyTypes.eRuntimeFile;
                }
                else if (strType == c_strDEPENDENCY_TYPES_COMPOSERFILE)
                {
                    type = DependencyTypes.eComposerFile;
                }
                else if (strType == c_strDEPENDENCY_TYPES_DLL)
                {
                    type = DependencyTypes.eDependencyPlugIn;
                }
                else
                {
                    throw new Exception("Invalid type");
                }



                FileDependencyDescriptor dependency=new FileDependencyDescriptor();
                dependency.DependencyType=type;
                dependency.SourceFileName=strSource;
                // Only runtime and composer files need a target. The three DLL types ignore any
                // target key.
                if (dependency.DependencyType == DependencyTypes.eRuntimeFile ||
                    dependency.DependencyType == DependencyTypes.eComposerFile)
                {
                    if (mapDependency.ContainsKey(c_strDEPENDENCY_TARGET))
                    {
                        dependency.TargetFileName = mapDependency[c_strDEPENDENCY_TARGET] as string;
                    }
                    else
                    {
                        throw new Exception("Missing target folder and name for file");
                    }
                }
                return dependency;
            }
            else
            {
                // Reached when the type or source key is missing. It reuses the same message as an
                // unknown type value.
                throw new Exception("Invalid type");
            }
        }

        /// <summary>
        /// Returns null for an empty path, and refSource must be non-null. Example: a source file
        /// C:\cat\desc.json and path "icons/i.png" give "C:\cat\icons/i.png". For a source that is
        /// not a file, the path is used as given, so a relative path stays relative.
        /// </summary>
        protected Uri GetAbsoluteUriForPath(Uri refSource, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            if (refSource.IsFile)
            {
                var fullPathParentFolder = Path.GetDirectoryName(refSource.LocalPath);
                return new Uri(fullPathParentFolder + "\\" + path, UriKind.RelativeOrAbsolute);
            }
            else
            {
                return new Uri(path, UriKind.RelativeOrAbsolute);
            }
        }
        /// <summary>
        /// The asset collection is emptied through ClearDisposingItems and then set to null, which
        /// raises ExternalAssetsChanged with a null new value. Dependencies and Descriptor are left
        /// untouched.
        /// </summary>
        public override void Dispose()
        {
            if (ExternalAssets != null)
            {
                this.ExternalAssets.ClearDisposingItems();
                this.ExternalAssets = null;
            }
            base.Dispose();
        }
    }
}
