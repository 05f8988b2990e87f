/*
 * Keeps a subset of a properties view's editors, chosen by property name and optional family.
 * Registered editors are tagged as belonging to the section and show their caption only for the
 * binding-values view type. Initialize sets the manager type, provider and view in that order,
 * then calls UpdateEditors. The provider and view setters hook change events, so structure changes
 * rerun UpdateEditors and editors are registered or unregistered as they are added to or removed
 * from the view. Each setter compares, may call a virtual hook, notifies, then raises a typed
 * change event carrying old and new values.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    public class PropertiesSectionEditorVM : IFWViewModel, IPropertiesSectionEditor
    {
        #region Properties

        protected NamedValueViewTypes m_refViewType;

        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            set
            {
                var oldValue = m_refViewType;
                if (m_refViewType != value)
                {
                    m_refViewType = value;
                    // The hook runs before notification, so listeners already see the registered
                    // editors' captions updated.
                    HandleViewTypeChanged(oldValue, m_refViewType);
                    NotifyPropertyChanged("ViewType");
                    RaiseViewTypeChanged(oldValue, m_refViewType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;

        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (ViewTypeChanged != null)
            {
                ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
            }
        }

        protected Extensibility.PropertiesManagerTypes m_refPropertiesManagerType;

        public Extensibility.PropertiesManagerTypes PropertiesManagerType
        {
            get { return m_refPropertiesManagerType; }
            set
            {
                var oldValue = m_refPropertiesManagerType;
                if (m_refPropertiesManagerType != value)
                {
                    m_refPropertiesManagerType = value;
                    // Unlike ViewType, PropertiesProvider and PropertiesView there is no hook
                    // here; changing the manager type only notifies and raises.
                    NotifyPropertyChanged("PropertiesManagerType");
                    RaisePropertiesManagerTypeChanged(oldValue, m_refPropertiesManagerType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Extensibility.PropertiesManagerTypes> PropertiesManagerTypeChanged;

        protected void RaisePropertiesManagerTypeChanged(Extensibility.PropertiesManagerTypes refOldValue, Extensibility.PropertiesManagerTypes refNewValue)
        {
            if (PropertiesManagerTypeChanged != null)
            {
                PropertiesManagerTypeChanged(this, new IFWPropertyChangedEventArgs<Extensibility.PropertiesManagerTypes>(refOldValue, refNewValue));
            }
        }

        protected Common.Interfaces.Providers.IPropertiesProvider m_refPropertiesProvider;

        public Common.Interfaces.Providers.IPropertiesProvider PropertiesProvider
        {
            get { return m_refPropertiesProvider; }
            set
            {
                var oldValue = m_refPropertiesProvider;
                if (m_refPropertiesProvider != value)
                {
                    m_refPropertiesProvider = value;
                    // The hook moves the reference and the structure-change subscription from the
                    // old provider to the new one before listeners are notified.
                    HandlePropertiesProviderChanged(oldValue, m_refPropertiesProvider);
                    NotifyPropertyChanged("PropertiesProvider");
                    RaisePropertiesProviderChanged(oldValue, m_refPropertiesProvider);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Common.Interfaces.Providers.IPropertiesProvider> PropertiesProviderChanged;

        protected void RaisePropertiesProviderChanged(Common.Interfaces.Providers.IPropertiesProvider refOldValue,
                                                      Common.Interfaces.Providers.IPropertiesProvider refNewValue)
        {
            if (PropertiesProviderChanged != null)
            {
                PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<Common.Interfaces.Providers.IPropertiesProvider>(refOldValue, refNewValue));
            }
        }

        protected PropertiesViewVM m_refPropertiesView;

        public PropertiesViewVM PropertiesView
        {
            get { return m_refPropertiesView; }
            set
            {
                var oldValue = m_refPropertiesView;
                if (m_refPropertiesView != value)
                {
                    m_refPropertiesView = value;
                    HandlePropertiesViewChanged(oldValue, m_refPropertiesView);
                    NotifyPropertyChanged("PropertiesView");
                    RaisePropertiesViewChanged(oldValue, m_refPropertiesView);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertiesViewVM> PropertiesViewChanged;

        protected void RaisePropertiesViewChanged(PropertiesViewVM refOldValue, PropertiesViewVM refNewValue)
        {
            if (PropertiesViewChanged != null)
            {
                PropertiesViewChanged(this, new IFWPropertyChangedEventArgs<PropertiesViewVM>(refOldValue, refNewValue));
            }
        }

        protected Common.Interfaces.Editors.IPropertiesSectionEditor m_refContainerSection;

        public Common.Interfaces.Editors.IPropertiesSectionEditor ContainerSection
        {
            get { return m_refContainerSection; }
            set
            {
                var oldValue = m_refContainerSection;
                if (m_refContainerSection != value)
                {
                    m_refContainerSection = value;
                    NotifyPropertyChanged("ContainerSection");
                    RaiseContainerSectionChanged(oldValue, m_refContainerSection);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IPropertiesSectionEditor> ContainerSectionChanged;

        protected void RaiseContainerSectionChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            if (ContainerSectionChanged != null)
            {
                ContainerSectionChanged(this, new IFWPropertyChangedEventArgs<IPropertiesSectionEditor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Maps a property name to a required family name; an empty or null family accepts any
        /// family. Filled by AddViewNameToRegister and read by HasViewToBeRegistered.
        /// </summary>
        protected Dictionary<string, string> m_mapViewToRegister = new Dictionary<string, string>();
        /// <summary>
        /// Editors currently tagged as section members; RegisterView adds to it and UnregisterView
        /// removes from it.
        /// </summary>
        protected List<NamedValueViewVM> m_lstRegisteredViews = new List<NamedValueViewVM>();

        #endregion //Properties

        #region Constructors

        public PropertiesSectionEditorVM()
        { }

        #endregion //Constructors

        #region Methods

        # region Event handlers

        /// <summary>
        /// Added items that are not NamedValueViewVM arrive here as null and are skipped.
        /// </summary>
        protected void OnPropertiesViewItemAdded(object sender, Events.IFWGenericEventArgs<object> e)
        {
            NamedValueViewVM oAddedNamedValueView = e.Param as NamedValueViewVM;
            if (oAddedNamedValueView != null && HasViewToBeRegistered(oAddedNamedValueView))
            {
                RegisterView(oAddedNamedValueView);
            }
        }

        protected void OnPropertiesViewItemRemoved(object sender, Events.IFWGenericEventArgs<object> e)
        {
            // No name filter is needed here: UnregisterView ignores null and any editor not in the
            // registered list.
            NamedValueViewVM oRemovedNamedValueView = e.Param as NamedValueViewVM;
            UnregisterView(oRemovedNamedValueView);
        }

        protected void OnPropertiesStructureChanged(object sender, System.EventArgs e)
        {
            // Lets a subclass fetch its editors again after the provider reports a structure
            // change.
            UpdateEditors();
        }

        #endregion //Event handlers

        # region Private Methods

        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            // Only registered editors change. Switching to eBindingValues sets ShowCaption true on
            // each of them, and any other value sets it false.
            foreach (NamedValueViewVM refNamedValueView in m_lstRegisteredViews)
            {
                refNamedValueView.ShowCaption = (refNewValue == NamedValueViewTypes.eBindingValues);
            }
        }

        protected virtual void HandlePropertiesProviderChanged(Common.Interfaces.Providers.IPropertiesProvider refOldValue, Common.Interfaces.Providers.IPropertiesProvider refNewValue)
        {
            // Each provider gets one AddReference when it becomes current and a RemoveReference
            // with the same key when replaced or cleared, paired with the structure-change
            // subscription.
            if (refOldValue != null)
            {
                refOldValue.PropertiesStructureChanged -= OnPropertiesStructureChanged;
                refOldValue.RemoveReference("PSEd_PP");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("PSEd_PP");
                refNewValue.PropertiesStructureChanged += OnPropertiesStructureChanged;
            }
        }

        protected virtual void HandlePropertiesViewChanged(PropertiesViewVM refOldValue, PropertiesViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Matching editors are unregistered before the handlers are detached, which
                // restores their Tag and caption.
                foreach (NamedValueViewVM refNamedValueView in refOldValue.Editors)
                {
                    if (HasViewToBeRegistered(refNamedValueView))
                    {
                        UnregisterView(refNamedValueView);
                    }
                }
                refOldValue.Editors.ItemAdded -= OnPropertiesViewItemAdded;
                refOldValue.Editors.ItemRemoved -= OnPropertiesViewItemRemoved;
            }

            if (refNewValue != null)
            {
                // The loop below covers editors already in the new view; ItemAdded covers those
                // added afterwards.
                refNewValue.Editors.ItemAdded += OnPropertiesViewItemAdded;
                refNewValue.Editors.ItemRemoved += OnPropertiesViewItemRemoved;
                foreach (NamedValueViewVM refNamedValueView in refNewValue.Editors)
                {
                    if (HasViewToBeRegistered(refNamedValueView))
                    {
                        RegisterView(refNamedValueView);
                    }
                }
            }
        }

        protected void RegisterView(NamedValueViewVM refView)
        {
            if (refView != null && m_lstRegisteredViews != null)
            {
                // Both the "SECTION" tag and the caption rule are undone by UnregisterView, which
                // sets Tag to null and ShowCaption back to true.
                refView.Tag = "SECTION";
                refView.ShowCaption = (ViewType == NamedValueViewTypes.eBindingValues);
                m_lstRegisteredViews.Add(refView);
            }
        }

        protected void UnregisterView(NamedValueViewVM refView)
        {
            // Contains makes this a no-op for editors never registered, so removing an unrelated
            // editor leaves its Tag and caption untouched.
            if (refView != null && m_lstRegisteredViews != null && m_lstRegisteredViews.Contains(refView))
            {
                refView.Tag = null;
                refView.ShowCaption = true;
                m_lstRegisteredViews.Remove(refView);
            }
        }

        /// <summary>
        /// True when the editor's property name or its mapped property name is a key in the
        /// register map, and that key's family is empty or equals the Family of the editor's
        /// definition. With map {"Name": ""}, an editor for Name matches whatever its family. With
        /// {"Name": "Text"}, it matches only when Family is "Text". A null map, as after Dispose,
        /// gives false.
        /// </summary>
        protected bool HasViewToBeRegistered(NamedValueViewVM refNamedValueView)
        {
            if (m_mapViewToRegister != null)
            {
                string strPropertyName;
                string strMappedPropertyName;
                refNamedValueView.GetMatchingPropertyNames(out strPropertyName, out strMappedPropertyName);
                if (strPropertyName != null && m_mapViewToRegister.ContainsKey(strPropertyName))
                {
                    var strFamilyName = m_mapViewToRegister[strPropertyName];
                    if (string.IsNullOrEmpty(strFamilyName) ||
                        ((refNamedValueView.Definition as DesignPropertyDefinitionVM).Family == strFamilyName))
                    {
                        return true;
                    }
                }
                // Reached when the plain name is absent or its family differs, so an editor can
                // still match through its mapped name.
                if (strMappedPropertyName != null && m_mapViewToRegister.ContainsKey(strMappedPropertyName))
                {
                    var strFamilyName = m_mapViewToRegister[strMappedPropertyName];
                    if (string.IsNullOrEmpty(strFamilyName) ||
                        ((refNamedValueView.Definition as DesignPropertyDefinitionVM).Family == strFamilyName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // to be overriden in subclass if necessary
        protected virtual void UpdateEditors()
        {
            // does nothing 
        }

        #endregion //Private Methods

        #region Public methods

        // Déclaration de la méthode virtuelle.
        public virtual void Initialize(Common.Interfaces.Providers.IPropertiesProvider refProvider, PropertiesViewVM refPropertiesView, Extensibility.PropertiesManagerTypes ePropertiesManagerType)
        {
            // UpdateEditors runs last so overrides can read both PropertiesProvider and
            // PropertiesView. Setting the view first registers the matching editors it already
            // holds.
            PropertiesManagerType = ePropertiesManagerType;
            PropertiesProvider = refProvider;
            PropertiesView = refPropertiesView;
            UpdateEditors();
        }

        public void AddViewNameToRegister(string strViewName, string strFamilyName = "")
        {
            // Indexer assignment, so adding the same name twice replaces its family instead of
            // throwing. A name added after PropertiesView is set affects only editors added later
            // or a later view.
            m_mapViewToRegister[strViewName] = strFamilyName;
        }

        #endregion //Public methods

        #region IDisposable Members

        public override void Dispose()
        {
            // Setting both to null runs the hooks that unregister editors, detach handlers and
            // release the provider reference. This must come before the map is cleared, since
            // HasViewToBeRegistered returns false once the map is null and editors would keep
            // their tag.
            PropertiesView = null;
            PropertiesProvider = null;

            m_mapViewToRegister = null;
            // Any editors still listed are dropped. Afterwards RegisterView and UnregisterView do
            // nothing, because both check for a null list.
            m_lstRegisteredViews.Clear();
            m_lstRegisteredViews = null;

            base.Dispose();
        }

        #endregion

        #endregion //Methods
    }
}
