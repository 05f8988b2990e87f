using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SellaNex.MVVM.ViewModel;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Templates;

namespace SellaNex.Presentation.Model.Resources
{
    /// <summary>
    /// Contains all the information about a resource model 
    /// </summary>
    public class ResourceModel : AbstractModel, IIFWResourceModel
    {
        #region Constants
        /// <summary>
        /// Resource type for string type (color, value)
        /// </summary>
        public const string StringType = "string";

        /// <summary>
        /// Resource type for uri type (image, video, font)
        /// </summary>
        public const string UriType = "uri";

        /// <summary>
        /// Resource type for font type
        /// </summary>
        public const string FontType = "font";

        /// <summary>
        /// Resource type for photoshop type
        /// </summary>
        public const string PhotoshopType = "photoshop";

        /// <summary>
        /// Resource type for generated type
        /// </summary>
        public const string GeneratedResourceType = "generated";

        /// <summary>
        /// Resource type for style
        /// </summary>
        public const string StyleType = "style";

        /// <summary>
        /// Tag for icon tags
        /// </summary>
        public const string IconTag = "icon";

        /// <summary>
        /// Resource type for snapshot
        /// </summary>
        public const string SpaceSnapshotType = "snapshot";

        /// <summary>
        /// Resource type for CMS
        /// </summary>
        public const string CMSType = "cms";

        #endregion

        #region Fields

        /// <summary>
        /// key
        /// </summary>
        protected string m_strKey;

        /// <summary>
        ///  Raised when the Key property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> KeyChanged;

        /// <summary>
        /// type
        /// </summary>
        protected string m_strType;

        /// <summary>
        ///  Raised when the type property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TypeChanged;
        /// <summary>
        /// m_refDefaultValue
        /// </summary>
        protected PropertyValueModel m_refDefaultValue;

        /// <summary>
        ///  Raised when the DefaultValue property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> DefaultValueChanged;

        /// <summary>
        /// m_refLanguageValues
        /// </summary>
        protected IFWObservableCollectionEx<ResourceLanguageValueModel> m_refLanguageValues;

        /// <summary>
        ///  Raised when the LanguageValues property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ResourceLanguageValueModel>> LanguageValuesChanged;

        /// <summary>
        /// m_refAlternateValues
        /// </summary>
        protected IFWObservableCollection<ResourceAlternateValueModel> m_refAlternateValues;

        /// <summary>
        ///  Raised when the AlternateValues property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ResourceAlternateValueModel>> AlternateValuesChanged;

        /// <summary>
        /// m_refDependencies
        /// </summary>
        protected IFWObservableCollectionEx<ResourceDependencyModel> m_refDependencies;

        /// <summary>
        ///  Raised when the Dependencies property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ResourceDependencyModel>> DependenciesChanged;


        /// <summary>
        /// m_refRuntimeData
        /// </summary>
        protected object m_refRuntimeData;


        /// <summary>
        /// m_refIsExternal
        /// </summary>
        protected bool m_refIsExternal;


        /// <summary>
        /// Name
        /// </summary>
        protected string m_refName = string.Empty;


        /// <summary>
        /// Length 
        /// </summary>
        protected long m_refLength = -1;


        /// <summary>
        /// width 
        /// </summary>
        protected double m_refWidth = -1;


        /// <summary>
        /// height 
        /// </summary>
        protected double m_refHeight = -1;


        /// <summary>
        /// lastModification date 
        /// </summary>
        protected DateTime? m_refLastModificationDate = null;

        /// <summary>
        /// Additionnals infos for resources
        /// </summary>
        protected Dictionary<string, string> m_refInfos;

        /// <summary>
        /// m_lstComposerExtensions
        /// </summary>
        protected IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> m_lstComposerExtensions;

        /// <summary>
        ///  Raised when the ComposerExtensions property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel>> ComposerExtensionsChanged;

        /// <summary>
        /// Defines the associated templates
        /// </summary>
        protected TemplatesCollectionModel m_strTemplates = null;

        /// <summary>
        /// Archive in which resource is embedded (in authoring data)
        /// </summary>
        protected string m_refArchive = string.Empty;

        /// <summary>
        /// Language value which has been set through the RuntimeStatus.Language property
        /// </summary>
        protected ResourceLanguageValueModel m_refRuntimeLanguageValue;

        /// <summary>
        /// Player RuntimeStatus service instance.
        /// </summary>
        protected IIFWRuntimeService m_refPlayerRuntimeStatusService;

        #endregion


        #region Properties

        /// <summary>
        /// Resource name (identifier)
        /// </summary>
        public string Key
        {
            // The stored key can differ from the value assigned, because a naming service, when
            // one is registered, may replace it with a unique key.
            get { return m_strKey; }
            set
            {
                var refOldValue = m_strKey;
                var refRequestedValue = value;

                // The naming service is only consulted when a services locator is attached and
                // offers it. Otherwise the requested key is used exactly as given.
                if (ServicesLocator != null && ServicesLocator.HasService<IPlayerNamingService>())
                {
                    // The key may be modified by the naming service
                    refRequestedValue = ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueResourceModelKey(this, value);
                }

                // Validation compares the old key with the key after the naming service has
                // adjusted it. If the service returns the current key, nothing is stored and no
                // notification is sent.
                if (ValidateKeyChange(refOldValue, refRequestedValue))
                {
                    m_strKey = refRequestedValue;

                    // The order is fixed: the virtual handler runs first, then the property
                    // notification, then the typed KeyChanged event. Listeners therefore always
                    // see the key already stored.
                    HandleKeyChanged(refOldValue, m_strKey);
                    NotifyPropertyChanged("Key", refOldValue, refRequestedValue);
                    RaiseKeyChanged(refOldValue, m_strKey);
                }
            }
        }

        /// <summary>
        /// Raises KeyChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseKeyChanged(string refOldValue, string refNewValue)
        {
            // The null check skips building the event arguments when nobody is subscribed.
            if (KeyChanged != null)
            {
                KeyChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Resource type
        /// </summary>
        public string Type
        {
            get { return m_strType; }
            set
            {
                var refOldValue = m_strType;
                if (ValidateTypeChange(refOldValue, value))
                {
                    // The type string is interned because resources share a small set of type
                    // names such as "uri" or "style". Interning lets equal names share one
                    // instance, and a null type stays null.
                    m_strType = value != null ? string.Intern(value) : null;

                    // As for the key, the handler runs before the change notification and the
                    // typed event.
                    HandleTypeChanged(refOldValue, m_strType);
                    NotifyPropertyChanged("Type", refOldValue, m_strType);
                    RaiseTypeChanged(refOldValue, m_strType);
                }
            }
        }

        /// <summary>
        /// Raises TypeChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseTypeChanged(string refOldValue, string refNewValue)
        {
            if (TypeChanged != null)
            {
                TypeChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets the available languages
        /// </summary>
        public ICollection<string> Languages
        {
            // This returns a fresh upper-cased copy of the language names on every call. Changing
            // the returned list does not affect the resource, and there is one entry per language
            // value, duplicates included.
            get
            {
                // When the language collection is null, callers get null rather than an empty
                // list.
                if (m_refLanguageValues == null)
                {
                    return null;
                }

                IList<string> lst = new List<string>();

                foreach (var resLanguage in m_refLanguageValues)
                {
                    // Upper-casing matches the case-insensitive comparisons used when picking the
                    // runtime language. For example, "fr" and "FR" both come back as "FR".
                    lst.Add(resLanguage.Name.ToUpper());
                }

                return lst;
            }
        }

        /// <summary>
        /// Default value
        /// </summary>
        [IFWRegisterChild()]
        public PropertyValueModel DefaultValue
        {
            get { return m_refDefaultValue; }
            set
            {
                var refOldValue = m_refDefaultValue;
                if (ValidateDefaultValueChange(refOldValue, value))
                {
                    // Storing the value before HandleDefaultValueChanged matters, because the
                    // handler reads DefaultValue to refresh RuntimeData.
                    m_refDefaultValue = value;

                    HandleDefaultValueChanged(refOldValue, m_refDefaultValue);
                    NotifyPropertyChanged("DefaultValue", refOldValue, value);
                    RaiseDefaultValueChanged(refOldValue, m_refDefaultValue);
                }
            }
        }

        /// <summary>
        /// Raises DefaultValueChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDefaultValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (DefaultValueChanged != null)
            {
                DefaultValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }
        

        /// <summary>
        /// Language values
        /// </summary>
        [IFWRegisterChildrenCollection()]
        public IFWObservableCollectionEx<ResourceLanguageValueModel> LanguageValues
        {
            get { return m_refLanguageValues; }
            set
            {
                var refOldValue = m_refLanguageValues;
                if (ValidateLanguageValuesChange(refOldValue, value))
                {
                    // The field must be set before HandleLanguageValuesChanged. That handler may
                    // pick a runtime language value through OnLanguageAdded, which reads the
                    // current collection state.
                    m_refLanguageValues = value;

                    HandleLanguageValuesChanged(refOldValue, m_refLanguageValues);
                    NotifyPropertyChanged("LanguageValues", refOldValue, value);
                    RaiseLanguageValuesChanged(refOldValue, m_refLanguageValues);
                }
            }
        }

        /// <summary>
        /// Raises LanguageValuesChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseLanguageValuesChanged(IFWObservableCollectionEx<ResourceLanguageValueModel> refOldValue, IFWObservableCollectionEx<ResourceLanguageValueModel> refNewValue)
        {
            if (LanguageValuesChanged != null)
            {
                LanguageValuesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ResourceLanguageValueModel>>(refOldValue, refNewValue));
            }
        }
       

        /// <summary>
        /// Alternate values.
        /// </summary>
        public IFWObservableCollection<ResourceAlternateValueModel> AlternateValues
        {
            get { return m_refAlternateValues; }
            set
            {
                var refOldValue = m_refAlternateValues;
                if (ValidateAlternateValuesChange(refOldValue, value))
                {
                    m_refAlternateValues = value;

                    HandleAlternateValuesChanged(refOldValue, m_refAlternateValues);
                    // Unlike the other collections, this notification does not carry the old and
                    // new values.
                    NotifyPropertyChanged("AlternateValues");
                    RaiseAlternateValuesChanged(refOldValue, m_refAlternateValues);
                }
            }
        }

        /// <summary>
        /// Raises AlternateValuesChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseAlternateValuesChanged(IFWObservableCollection<ResourceAlternateValueModel> refOldValue, IFWObservableCollection<ResourceAlternateValueModel> refNewValue)
        {
            if (AlternateValuesChanged != null)
            {
                AlternateValuesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ResourceAlternateValueModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the change of the AlternateValues property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>		
        protected virtual bool ValidateAlternateValuesChange(IFWObservableCollection<ResourceAlternateValueModel> refOldValue, IFWObservableCollection<ResourceAlternateValueModel> refRequestedValue)
        {
            // Reference comparison is used, so assigning the same collection instance again does
            // nothing.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleAlternateValuesChanged(IFWObservableCollection<ResourceAlternateValueModel> refOldValue, IFWObservableCollection<ResourceAlternateValueModel> refNewValue)
        {
        }

        /// <summary>
        /// Dependencies
        /// </summary>
        [IFWRegisterChildrenCollection()]
        public IFWObservableCollectionEx<ResourceDependencyModel> Dependencies
        {
            get { return m_refDependencies; }
            set
            {
                var refOldValue = m_refDependencies;
                if (ValidateDependenciesChange(refOldValue, value))
                {
                    m_refDependencies = value;

                    HandleDependenciesChanged(refOldValue, m_refDependencies);
                    NotifyPropertyChanged("Dependencies", refOldValue, value);
                    RaiseDependenciesChanged(refOldValue, m_refDependencies);
                }
            }
        }

        /// <summary>
        /// Raises DependenciesChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDependenciesChanged(IFWObservableCollectionEx<ResourceDependencyModel> refOldValue, IFWObservableCollectionEx<ResourceDependencyModel> refNewValue)
        {
            if (DependenciesChanged != null)
            {
                DependenciesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ResourceDependencyModel>>(refOldValue, refNewValue));
            }
        }

    
        /// <summary>
        /// Runtime data.
        /// </summary>
        public object RuntimeData
        {
            // This holds the data currently exposed to the player. It comes from the selected
            // language value when there is one, and from the default value otherwise.
            get { return m_refRuntimeData; }
            protected set
            {
                var refOldValue = m_refRuntimeData;
                // No equality check is made here. Every assignment raises both the notification
                // and the tree event, even when the data is unchanged.
                m_refRuntimeData = value;
                NotifyPropertyChanged("RuntimeData");

                // The runtime change travels as a tree event through RaiseEvent, not as a plain
                // CLR event. Subscribers are registered through the tree event handlers below.
                RaiseRuntimeDataChanged(refOldValue, value);
            }
        }

        /// <summary>
        /// Event is raised after runtime resource data changed
        /// </summary>
        public event IFWTreeEventHandler<IFWRuntimeDataChangedEventArgs> RuntimeDataChanged
        {
            add
            {
                // Handlers are stored in the tree event system under the shared
                // RuntimeDataChangedEvent key, not in a backing delegate field.
                AddTreeEventHandler(IFWRuntimeDataChangedEventArgs.RuntimeDataChangedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWRuntimeDataChangedEventArgs.RuntimeDataChangedEvent, value);
            }
        }


        /// <summary>
        /// Raises RuntimeDataChanged event with given value data
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseRuntimeDataChanged(object refOldValue, object refNewValue)
        {
            RaiseEvent(new IFWRuntimeDataChangedEventArgs(this, refOldValue, refNewValue));
        }

        /// <summary>
        /// Is the resource a copy of a remote one
        /// </summary>
        public bool IsExternal
        {
            get { return m_refIsExternal; }
            set
            {
                if (m_refIsExternal != value)
                {
                    m_refIsExternal = value;
                    NotifyPropertyChanged("IsExternal");
                }
            }
        }

        /// <summary>
        /// Optional resource name
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                var refOldValue = m_refName;
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name", refOldValue, value);
                }
            }
        }


        /// <summary>
        /// Resource length computed by the Asset service (-1 if not computed)
        /// </summary>
        public long Length
        {
            // -1 means the length has not been computed yet.
            get { return m_refLength; }
            set
            {
                var refOldValue = m_refLength;
                if (m_refLength != value)
                {
                    m_refLength = value;
                    NotifyPropertyChanged("Length", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Resource width computed by the Asset service (only uri type of resource - -1 if wasn't computed)
        /// </summary>
        public double Width
        {
            // -1 means the width has not been computed. Only uri resources get a computed width.
            get { return m_refWidth; }
            set
            {
                var refOldValue = m_refWidth;
                if (m_refWidth != value)
                {
                    m_refWidth = value;
                    NotifyPropertyChanged("Width", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Resource height computed by the Asset service (only uri type of resource - -1 if wasn't computed)
        /// </summary>
        public double Height
        {
            get { return m_refHeight; }
            set
            {
                var refOldValue = m_refHeight;
                if (m_refHeight != value)
                {
                    m_refHeight = value;
                    NotifyPropertyChanged("Height", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Last modification date computed by API (UTC)
        /// </summary>
        public DateTime? LastModificationDate
        {
            get { return m_refLastModificationDate; }
            set
            {
                var refOldValue = m_refLastModificationDate;
                if (m_refLastModificationDate != value)
                {
                    m_refLastModificationDate = value;
                    NotifyPropertyChanged("LastModificationDate", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Information fields relative to the resource
        /// </summary>
        public Dictionary<string, string> Infos
        {
            // The dictionary is stored by reference, and no change notification is raised when its
            // entries change in place.
            get { return m_refInfos; }
            set 
            { 
                // Every assignment notifies, even if the same dictionary is set again.
                m_refInfos = value;
                NotifyPropertyChanged("Infos");
            }
        }


        /// <summary>
        /// ComposerExtensions
        /// </summary>
        [IFWRegisterChildrenCollection()]
        public IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> ComposerExtensions
        {
            get { return m_lstComposerExtensions; }
            set
            {
                var refOldValue = m_lstComposerExtensions;
                if (ValidateComposerExtensionsChange(refOldValue, value))
                {
                    m_lstComposerExtensions = value;

                    HandleComposerExtensionsChanged(refOldValue, m_lstComposerExtensions);
                    NotifyPropertyChanged("ComposerExtensions", refOldValue, value);
                    RaiseComposerExtensionsChanged(refOldValue, m_lstComposerExtensions);
                }
            }
        }

        /// <summary>
        /// Raises ComposerExtensionsChanged event with given values
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> refNewValue)
        {
            if (ComposerExtensionsChanged != null)
            {
                ComposerExtensionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel>>(refOldValue, refNewValue));
            }
        }

        
        /// <summary>
        /// Gets or Sets the templates used for the resource
        /// </summary>
        [IFWRegisterChild()]
        public TemplatesCollectionModel Templates
        {
            get { return m_strTemplates; }
            set
            {
                // Only a change of reference is notified. Unlike the other child properties, no
                // typed event is raised here.
                var templates = m_strTemplates;
                if (templates != value)
                {
                    m_strTemplates = value;
                    NotifyPropertyChanged("Templates", templates, m_strTemplates);
                }
            }
        }

        /// <summary>
        /// Archive in which resource is embedded (in authoring data)
        /// </summary>
        public string Archive
        {
            get { return m_refArchive; }
            set
            {
                var refOldValue = m_refArchive;
                if (m_refArchive != value)
                {
                    m_refArchive = value;
                    NotifyPropertyChanged("Archive", refOldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the RuntimeLanguageValue which has been set through the RuntimeStatus.Language property
        /// </summary>
        protected ResourceLanguageValueModel RuntimeLanguageValue
        {
            get { return m_refRuntimeLanguageValue; }
            set
            {
                // This property decides where RuntimeData comes from. A non-null value means the
                // language-specific value wins; null means the resource falls back to
                // DefaultValue.
                ResourceLanguageValueModel refOldValue = m_refRuntimeLanguageValue;
                if (m_refRuntimeLanguageValue != value)
                {
                    m_refRuntimeLanguageValue = value;

                    // The handler is detached from the previous language value so that its later
                    // value changes no longer overwrite RuntimeData.
                    if (refOldValue != null)
                    {
                        refOldValue.ValueChanged -= OnRuntimeLanguageValuePropertyValueChanged;
                    }

                    if (m_refRuntimeLanguageValue != null)
                    {
                        // The language value may exist without a PropertyValueModel yet. In that
                        // case the runtime data becomes null instead of falling back to the
                        // default.
                        RuntimeData = m_refRuntimeLanguageValue.Value != null ? m_refRuntimeLanguageValue.Value.Data : null;

                        // Subscribing after RuntimeData is set means that replacing the language
                        // value's Value object refreshes RuntimeData. Changes of data inside that
                        // value arrive through OnAnyDataChanged instead.
                        m_refRuntimeLanguageValue.ValueChanged += OnRuntimeLanguageValuePropertyValueChanged;
                    }
                    else
                    {
                        // With no matching language, the player sees the default value's data, or
                        // null when there is no default value.
                        RuntimeData = DefaultValue != null ? DefaultValue.Data : null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the PlayerRuntimeStatus service instance.
        /// </summary>
        protected IIFWRuntimeService PlayerRuntimeStatusService
        {
            get { return m_refPlayerRuntimeStatusService; }
            set
            {
                // The old service is kept so that its language-change handler can be detached.
                // Otherwise a discarded service would keep driving this resource.
                IIFWRuntimeService refOldPlayerRuntimeStatusService = m_refPlayerRuntimeStatusService;
                if (m_refPlayerRuntimeStatusService != value)
                {
                    m_refPlayerRuntimeStatusService = value;

                    if (refOldPlayerRuntimeStatusService != null)
                    {
                        refOldPlayerRuntimeStatusService.RuntimeLanguageChanged -= OnPlayerRuntimeStatusLanguageChanged;
                    }

                    if (m_refPlayerRuntimeStatusService != null)
                    {
                        m_refPlayerRuntimeStatusService.RuntimeLanguageChanged += OnPlayerRuntimeStatusLanguageChanged;
                    }
                }

                // The runtime language is recomputed on every assignment, even when the service is
                // unchanged. Assigning the same service again is a way to force a refresh.
                UpdateRuntimeLanguage();
            }
        }


        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ResourceModel()
            : base()
        {
            // The collections are assigned through their setters so that the handlers attach the
            // add and remove subscriptions from the start.
            LanguageValues = new IFWObservableCollectionEx<ResourceLanguageValueModel>();
            Dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
            ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel>();

            // This tree handler catches data changes raised by any child PropertyValueModel.
            // OnAnyDataChanged then keeps only those coming from the active source.
            AddTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnAnyDataChanged));

            // These run the setters so the runtime-language wiring starts from a known empty
            // state. Setting the service runs UpdateRuntimeLanguage, which leaves no language
            // selected.
            RuntimeLanguageValue = null;
            PlayerRuntimeStatusService = null;
        }

        /// <summary>
        /// Raised when language added
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event args</param>
        protected void OnLanguageAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Items that are not ResourceLanguageValueModel are ignored entirely, including the
            // collection notification below.
            ResourceLanguageValueModel refLanguageValue = e.Item as ResourceLanguageValueModel;
            if (refLanguageValue != null)
            {
                // The name is watched so that renaming a language value can select or deselect it
                // as the runtime language.
                refLanguageValue.NameChanged += OnLanguageLanguageNameChanged;

                // An added value is only selected when no language is active yet. If two values
                // share the runtime language, the first one added wins. The names are compared
                // case-insensitively, so "en" matches a runtime language of "EN".
                if (RuntimeLanguageValue == null &&
                    PlayerRuntimeStatusService != null &&
                    refLanguageValue.Name.ToUpper() == PlayerRuntimeStatusService.RuntimeLanguage.ToUpper())
                {
                    RuntimeLanguageValue = refLanguageValue;
                }

                // The notification comes after the runtime selection, so observers of the
                // collection already see RuntimeData updated.
                NotifyItemAddedInCollection("LanguageValues", e.Item, e.Position);
            }
        }

        /// <summary>
        /// Raised when language removed
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event args</param>
        protected void OnLanguageRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // When removed, must also unregister following changes

            if (e.Item == RuntimeLanguageValue)
            {
                // Removing the active language value makes the resource fall back to DefaultValue.
                // No other value with the same language is searched for here.
                RuntimeLanguageValue = null;
            }

            NotifyItemRemovedFromCollection("LanguageValues", e.Item, e.Position);
        }

        /// <summary>
        /// Raised when ComposerExtensions removed
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event args</param>
        protected void OnComposerExtensionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            NotifyItemRemovedFromCollection("ComposerExtensions", e.Item, e.Position);
        }

        /// <summary>
        /// Raised when item added
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event args</param>
        protected void OnComposerExtensionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("ComposerExtensions", e.Item, e.Position);
        }

        /// <summary>
        /// Occurs when language name changed
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        private void OnLanguageLanguageNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ResourceLanguageValueModel resLanguage = sender as ResourceLanguageValueModel;
            // Without a runtime service there is no language to match, so renames are ignored.
            if (resLanguage != null && PlayerRuntimeStatusService != null)
            {
                // Renaming the active value always deselects it, whatever the new name is.
                // RuntimeData then falls back to the default until another language event selects
                // a value again.
                if (resLanguage == RuntimeLanguageValue)
                {
                    RuntimeLanguageValue = null;
                }
                else if (RuntimeLanguageValue == null && resLanguage.Name.ToUpper() == PlayerRuntimeStatusService.RuntimeLanguage.ToUpper())
                {
                    RuntimeLanguageValue = resLanguage;
                }
            }
        }

        /// <summary>
        /// Occurs when any data changed
        /// </summary>
        /// <param name="refSource">The event source.</param>
        /// <param name="e">The event data.</param>
        protected void OnAnyDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> e)
        {
            // Only data changes from the currently active source update RuntimeData. Changes from
            // the default value are ignored while a language value is active, and the reverse also
            // holds.
            if (RuntimeLanguageValue == null)
            {
                if (e.Source == DefaultValue)
                {
                    RuntimeData = e.Param;
                }
            }
            else
            {
                // Use specific language value
                if (e.Source == RuntimeLanguageValue)
                {
                    RuntimeData = e.Param;
                }
            }

            // Propagation always stops here, so data changes inside a resource never bubble above
            // it, whether they were used or not.
            e.IsPropagating = false;
        }

        /// <summary>
        /// Occurs when runtime value property value changed
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        private void OnRuntimeLanguageValuePropertyValueChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // This runs when the active language value gets a new PropertyValueModel, and exposes
            // that model's data.
            RuntimeData = args.NewValue != null ? args.NewValue.Data : null;
        }

        /// <summary>
        /// Occurs when language changed on playerRuntimeStatus service
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        protected void OnPlayerRuntimeStatusLanguageChanged(object sender, IFWGenericEventArgs<string> e)
        {
            // The event argument is not used. The current language is read again from the service.
            UpdateRuntimeLanguage();
        }




        #endregion

        #region Methods

        #region Validation Methods

        /// <summary>
        /// Validates the change of the Key property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>
        protected virtual bool ValidateKeyChange(string refOldValue, string refRequestedValue)
        {
            // Only a real change of key passes. Subclasses may add stricter rules by overriding
            // this.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Validates the change of the type property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>		
        protected virtual bool ValidateTypeChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Validates the change of the DefaultValue property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>		
        protected virtual bool ValidateDefaultValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Validates the change of the LanguageValues property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>		
        protected virtual bool ValidateLanguageValuesChange(IFWObservableCollectionEx<ResourceLanguageValueModel> refOldValue, IFWObservableCollectionEx<ResourceLanguageValueModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        

        /// <summary>
        /// Validates the change of the Dependencies property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>		
        protected virtual bool ValidateDependenciesChange(IFWObservableCollectionEx<ResourceDependencyModel> refOldValue, IFWObservableCollectionEx<ResourceDependencyModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Validates the change of the ComposerExtensions property value.
        /// </summary>
        /// <param name="refOldValue">The current property value.</param>
        /// <param name="refRequestedValue">The requested property value to validate.</param>
        /// <returns>
        /// <c>True</c> is the new value can replace the old value, <c>false</c> if it causes an error.
        /// </returns>		
        protected virtual bool ValidateComposerExtensionsChange(IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        #endregion

        #region Execution Methods


        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleKeyChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleTypeChanged(string refOldValue, string refNewValue)
        {
        }


        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleDefaultValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // Manage event
            if (RuntimeLanguageValue == null)
            {
                // A new default only reaches RuntimeData while no language value is active. With a
                // language selected, the default is stored but stays hidden from the player.
                RuntimeData = DefaultValue != null ? DefaultValue.Data : null;
            }
        }

        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleLanguageValuesChanged(IFWObservableCollectionEx<ResourceLanguageValueModel> refOldValue, IFWObservableCollectionEx<ResourceLanguageValueModel> refNewValue)
        {
            // The old collection is detached first, so that items added to it later no longer
            // affect this resource.
            if (refOldValue != null)
            {
                refOldValue.ItemAddedWithExtendedInfos -= OnLanguageAdded;
                refOldValue.ItemRemovedWithExtendedInfos -= OnLanguageRemoved;
            }

            if (refNewValue != null)
            {
                // Existing items are replayed through OnLanguageAdded before subscribing. Each
                // item is processed exactly once, which wires its name handler and may select it
                // as the runtime language.
                int index = 0;
                foreach (var resLanguageValue in refNewValue)
                {
                    OnLanguageAdded(refNewValue, new IFWItemAddedWithExtendedInfosEventArgs(resLanguageValue, index));
                    ++index;
                }

                // Subscribing after the replay keeps the replayed items from being handled twice.
                refNewValue.ItemAddedWithExtendedInfos += OnLanguageAdded;
                refNewValue.ItemRemovedWithExtendedInfos += OnLanguageRemoved;
            }
        }

        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleDependenciesChanged(IFWObservableCollectionEx<ResourceDependencyModel> refOldValue, IFWObservableCollectionEx<ResourceDependencyModel> refNewValue)
        {
        }

        /// <summary>
        /// Code executed when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old property value.</param>
        /// <param name="refNewValue">The new property value.</param>	
        protected virtual void HandleComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnComposerExtensionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnComposerExtensionsItemAdded;
            }


            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnComposerExtensionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnComposerExtensionsItemAdded;
            }
        }
        

        #endregion


        /// <summary>
        /// Occurs when services locator changed
        /// </summary>
        /// <param name="oldServicesLocator">The old services locator.</param>
        /// <param name="newServicesLocator">The new services locator.</param>
        protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // The base class runs first so that ServicesLocator already holds the new locator when
            // the runtime service is resolved.
            base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        
            // The service is reset before resolving. A locator without an IIFWRuntimeService, or
            // no locator at all, leaves the resource following DefaultValue.
            PlayerRuntimeStatusService = null;
            if (newServicesLocator != null)
            {
                if (newServicesLocator.HasService<IIFWRuntimeService>())
                {
                    PlayerRuntimeStatusService = newServicesLocator.Resolve<IIFWRuntimeService>();
                }
            }
        }

        /// <summary>
        /// Update RuntimeLanguageValue with current runtime language
        /// </summary>
        protected void UpdateRuntimeLanguage()
        {
            if (PlayerRuntimeStatusService != null)
            {
                string strCurrentLanguage = PlayerRuntimeStatusService.RuntimeLanguage;
                // The first language value whose name matches, ignoring case, becomes active. No
                // match gives null, and RuntimeData then falls back to DefaultValue.
                // LanguageValues must not be null here.
                RuntimeLanguageValue = LanguageValues.Where((item) => { return (item.Name.ToUpper() == strCurrentLanguage.ToUpper()); }).FirstOrDefault();
            }
            else
            {
                RuntimeLanguageValue = null;
            }
        }




        /// <summary>
        /// Fill the current instance properties with refObj (instance of current type) property values.
        /// </summary>
        /// <param name="refObj">The object which give the new values.</param>	
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ResourceModel)
            {
                var refSource = refObj as ResourceModel;

                // The key goes through the Key setter, so the naming service may give the copy a
                // different key from the source.
                Key = refSource.Key;

                // The default value is cleared first, so that a source without a default leaves
                // none on the copy.
                DefaultValue = null;
                if (refSource.DefaultValue != null)
                {
                    // The default value is deep-cloned with the given locator, so edits to the
                    // copy do not touch the source.
                    DefaultValue = refSource.DefaultValue.Clone(refServicesLocator) as PropertyValueModel;
                }

                Type = refSource.Type;

                // The Infos dictionary is shared by reference with the source, not copied.
                Infos = refSource.Infos;
                Archive = refSource.Archive;

                // A new collection is assigned before filling, so the copy starts with only the
                // cloned language values. Each one passes through OnLanguageAdded as it is added.
                LanguageValues = new IFWObservableCollectionEx<ResourceLanguageValueModel>();
                if (refSource.LanguageValues != null)
                {
                    foreach (var value in refSource.LanguageValues)
                    {
                        AddLanguageValue(value.Name, (value.Clone(refServicesLocator) as ResourceLanguageValueModel));
                    }
                }

                // Alternate values are cloned without a locator and appended to whatever the copy
                // already holds. AddAlternateValue creates the collection if needed.
                if (refSource.AlternateValues != null)
                {
                    foreach (var value in refSource.AlternateValues)
                    {
                        AddAlternateValue((value.Clone(null) as ResourceAlternateValueModel));
                    }
                }

                // Dependencies and composer extensions get new collections and clones made with a
                // null locator.
                Dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                if (refSource.Dependencies != null)
                {
                    foreach (var item in refSource.Dependencies)
                    {
                        Dependencies.Add(item.Clone(null) as ResourceDependencyModel);
                    }
                }

                ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensions.ComposerExtensionModel>();
                if (refSource.ComposerExtensions != null)
                {
                    foreach (var item in refSource.ComposerExtensions)
                    {
                        ComposerExtensions.Add(item.Clone(null) as ComposerExtensions.ComposerExtensionModel);
                    }
                }

                // Templates are only replaced when the source has some. Otherwise the copy keeps
                // its current templates.
                if (refSource.Templates != null)
                {
                    Templates = refSource.Templates.Clone(refServicesLocator) as TemplatesCollectionModel;
                }
            }
        }


        /// <summary>
        /// Completes the process of a mashup builder.
        /// </summary>
        /// <param name="refContext">The MashupBuilder processing context.</param>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // During mashup building the default value may be substituted. The result goes through
            // the setter, so RuntimeData updates when no language value is active.
            DefaultValue = refContext.ProcessPropertyValue(DefaultValue);
        }

        /// <summary>
        /// Completes the process of a mashup injector.
        /// </summary>
        /// <param name="refContext">The MashupInjector processing context.</param>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            // Mashup injection processes the default value the same way as mashup building.
            DefaultValue = refContext.ProcessPropertyValue(DefaultValue);
        }


        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        /// <returns>Return a new instance with copied values from the current one.</returns>
        public override object Clone(IIFWServicesLocator refServicesLocator = null)
        {
            var refInstance = base.Clone(refServicesLocator) as ResourceModel;

            // While a mashup build is running, the original and its clone are registered as a
            // pair, so that the build context can map references from one to the other.
            if (MashupBuilder.Context != null)
            {
                MashupBuilder.Context.RegisterMashupCloneForModel(this, refInstance);
            }

            return refInstance;
        }
        #endregion

        #region IIFWResourceModel Members



        /// <summary>
        /// Add or replace a language value - Par espace
        /// </summary>
        /// <param name="strLanguage"> language value name</param>
        /// <param name="languageValue"> language value or uri </param>
        public void AddLanguageValue(string strLanguage, object languageValue)
        {
            // Nothing happens when LanguageValues is null. The existing entries are never
            // replaced, so adding a language that is already present creates a second entry.
            if (LanguageValues != null)
            {
                // Check type
                if (languageValue is string)
                {
                    // Create the resourceLanguageValue
                    var resLanguageValue = new ResourceLanguageValueModel();
                    // A string value creates a new language value marked external, whose property
                    // is built by the factory. The locator is assigned so the new value can
                    // resolve services.
                    resLanguageValue.Name = strLanguage;
                    resLanguageValue.Value = PropertyValueModelFactory.CreateProperty(languageValue as string, ServicesLocator, true);
                    resLanguageValue.IsExternal = true;
                    resLanguageValue.ServicesLocator = ServicesLocator;
                    LanguageValues.Add(resLanguageValue);
                }
                else if (languageValue is ResourceLanguageValueModel)
                {
                    // Values of any other type are ignored without logging.
                    LanguageValues.Add(languageValue as ResourceLanguageValueModel);
                }
            }
        }

        /// <summary>
        /// Remove a language value
        /// </summary>
        /// <param name="strLanguage"> language value name</param>
        /// <param name="languageValue"> language value element to delete</param>
        public void RemoveLanguageValue(string strLanguage, object languageValue)
        {
            // Check type
            if (languageValue is ResourceLanguageValueModel && LanguageValues != null)
            {
                // The value is removed by reference only. The language name argument plays no part
                // in the match.
                if (LanguageValues.Contains(languageValue as ResourceLanguageValueModel))
                {
                    LanguageValues.Remove(languageValue as ResourceLanguageValueModel);
                }
            }

        }

        /// <summary>
        /// Removes a language
        /// </summary>
        /// <param name="strLanguage">Language value to be removed</param>
        public void RemoveLanguage(string strLanguage)
        {
            // Null, empty or whitespace names are ignored.
            if (!string.IsNullOrWhiteSpace(strLanguage))
            {
                // The lower-cased argument is compared with the stored name as is, so only names
                // stored in lower case can match. Only the first match is removed.
                var languageValueModel = LanguageValues.FirstOrDefault(
                    model => (strLanguage.ToLowerInvariant() == model.Name));

                if (languageValueModel != null)
                {
                    LanguageValues.Remove(languageValueModel);
                }
            }
        }

        /// <summary>
        /// Sets the language - Par espace
        /// </summary>
        /// <param name="language"> languageValue</param>
        public void SetLanguage(string language)
        {
            UpdateRuntimeLanguage();
        }

        /// <summary>
        /// Sets the default value - Par espace
        /// </summary>
        /// <param name="value"> defaultValue value</param>
        public void SetDefaultValue(object value)
        {
            // A string is turned into a property by the factory, and a PropertyValueModel is used
            // directly. Any other value, including null, only logs an error and keeps the current
            // default.
            if (value is string)
            {
                DefaultValue = PropertyValueModelFactory.CreateProperty(value as string, ServicesLocator, true);
            }
            else if (value is PropertyValueModel)
            {
                DefaultValue = (value as PropertyValueModel);
            }
            else
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Invalide value as DefaultValue for resource '" + Key + "'", IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Gets the value for a language - Par espace
        /// </summary>
        /// <param name="strLanguage">language value</param>
        public object GetValue(string strLanguage)
        {
            // A null collection yields null, the same as an unknown language.
            if (LanguageValues == null)
            {
                return null;
            }

            // Seek value for curent language
            var refResLanguage = LanguageValues.Where((item) => { return (item.Name.ToUpper() == strLanguage.ToUpper()); }).FirstOrDefault();

            // Return value
            if (refResLanguage != null)
            {
                // This returns the language's PropertyValueModel, not its data. The match is
                // case-insensitive and takes the first matching entry.
                return refResLanguage.Value;
            }

            return null;
        }

        /// <summary>
        /// Add an alternate value
        /// </summary>
        /// <param name="value">alternate value</param>
        public void AddAlternateValue(ResourceAlternateValueModel value)
        {
            // The collection is created lazily, because ClearAlternateValue sets it back to null.
            if (AlternateValues == null)
            {
                AlternateValues = new IFWObservableCollection<ResourceAlternateValueModel>();
            }

            AlternateValues.Add(value);
        }

        /// <summary>
        /// Remove an alternate value
        /// </summary>
        /// <param name="value">alternate value</param>
        public void RemoveAlternateValue(ResourceAlternateValueModel value)
        {
            if (AlternateValues == null)
            {
                return;
            }

            // The removed value is disposed after removal, so callers must not use it again.
            AlternateValues.Remove(value);
            value.Dispose();
        }

        /// <summary>
        /// Clear all alternate values
        /// </summary>
        public void ClearAlternateValue()
        {
            if (AlternateValues == null)
            {
                return;
            }

            // Clone array to loop on
            var lstAlternateModels = AlternateValues.ToList();

            // Loop on alternate values
            foreach (var resourceAlternateValueModel in lstAlternateModels)
            {
                RemoveAlternateValue(resourceAlternateValueModel);
            }

            // Setting null rather than leaving an empty collection raises AlternateValuesChanged
            // with a null new value.
            AlternateValues = null;
        }

        /// <summary>
        /// Gets composites referencers
        /// </summary>
        public List<CompositeModel> GetCompositeReferencers()
        {
            // No referencers gives an empty list, never null.
            if (m_lstReferencerModels == null) return new List<CompositeModel>();
            // Only referencers that are resource property values count. Each one reports its own
            // composites, so a composite reached through several of them appears several times.
            List<ResourcePropertyValueModel> refs = ReferencerModels.OfType<ResourcePropertyValueModel>().ToList();

            List<CompositeModel> result = new List<CompositeModel>();

            foreach (ResourcePropertyValueModel refNode in refs)
            {
                var compositeReferencers = refNode.GetCompositeReferencers();
                result.AddRange(compositeReferencers);
            }

            return result;
        }        

        /// <summary>
        /// Gets the number of styles we have on resource
        /// </summary>
        public int GetExperienceStyleReferencersCount()
        {
            if (ReferencerModels == null)
            {
                return 0;
            }

            // A style reference here is a templates collection whose parent is itself a resource.
            var containers = GetTemplatesCollectionReferencers();
            if (containers == null)
            {
                return 0;
            }

            return containers.Count(model => model.Parent is ResourceModel);
        }

        /// <summary>
        /// Gets all template collection that use this resource
        /// </summary>
        public List<TemplatesCollectionModel> GetTemplatesCollectionReferencers()
        {
            // Duplicates are kept when several property values lead to the same templates
            // collection.
            if (ReferencerModels == null) return new List<TemplatesCollectionModel>();
            List<ResourcePropertyValueModel> refs = ReferencerModels.OfType<ResourcePropertyValueModel>().ToList();

            List<TemplatesCollectionModel> result = new List<TemplatesCollectionModel>();

            foreach (ResourcePropertyValueModel refNode in refs)
            {
                var containers = refNode.GetTemplatesCollectionReferencers();
                result.AddRange(containers);
            }

            return result;
        }    


        #endregion

        #region IIFWReferencable Members

        /// <summary>
        /// Free current cloned + additional remove point
        /// </summary>
        public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            // The alternate values are cleared and disposed before the base class unreferences the
            // model. Their release then happens while the resource is still fully in place.
            ClearAlternateValue();
            base.RequestUnreferenceModel(refServicesLocator);
        }

        #endregion
    }
}
