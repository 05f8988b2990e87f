/*
 * Lets the user bind a design property to a resource from the resource library, either by picking
 * an item from a name-sorted list or by typing a custom value, and writes that choice back into
 * the property's named value. The constructors resolve the library service, subscribe to its
 * change event, derive SourceTypeName from the resource family and build the list.
 * UpdateResourceList rebuilds the list and then calls UpdateEditionValue, which copies the
 * property's current value into SelectedResource, CustomValue and EditionValue while a flag stops
 * the change handlers from writing it back. User edits go through the Handle* methods, which wrap
 * each write in an undo action. The import command adds files or a folder to the library,
 * refreshes the list and selects the single new resource. Dispose removes the library
 * subscription.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using System;
using System.Linq;
using System.Web;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Each public property follows the same setter pattern: validate, store, run the Handle* hook,
    /// notify bindings, then raise the typed changed event carrying the old and new values.
    /// </summary>
    public class SourcePropertyEditor : DefaultPropertyEditor, ISourcePropertyEditor, IIFWReferencable
    {

        #region Constructors


        /// <summary>
        /// Does no setup: no service is resolved and no subscription is made, so every field keeps
        /// its default.
        /// </summary>
        public SourcePropertyEditor()
        {
        }


        /// <summary>
        /// Derives the owner from the property, the editable flag from the definition and the
        /// displayed type name from the resource family, then fills the list.
        /// </summary>
        public SourcePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty) :
            base(refServicesLocator, refProperty)
        {
            if (refProperty != null)
            {
                // The owner is set only for composite properties; a null owner turns off the
                // domain update in HandleSelectedResourceChanged, which needs an AssetModel owner.
                m_refOwner = refProperty is DesignCompositePropertyVM ? (refProperty as DesignCompositePropertyVM).OwnerModel : null;
            }

            if (Definition is DesignSourcePropertyDefinitionVM)
            {
                // Setting true runs UpdateEditionValue before any list exists, so a resource value
                // cannot be matched yet; UpdateResourceList at the end repeats the sync once the
                // list is built.
                AllowCustomValue = (Definition as DesignSourcePropertyDefinitionVM).IsEditable;
            }

            // Subscribe to the resource library service
            m_refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
            // Keeps the list current whenever the library changes; Dispose removes this handler.
            m_refResourcesLibraryService.ResourcesChanged += OnResourcesLibraryChanged;

            // UpdateResourceList passes this field as an IResourcePropertyDefinition for both the
            // filter string and the resource query; it is null when the definition is of another
            // type.
            m_refDesigPropertyDefinitionVM = Definition as DesignPropertyDefinitionVM;

            // An UnknownDesignResourceFamily is handled the same way as finding no family.
            DesignResourceFamily lFamily = ServicesLocator.Resolve<IResourceFamilyLibrary>().GetResourceFamilyForDefinition(Definition as IResourcePropertyDefinition);
            if (lFamily != null && !(lFamily is UnknownDesignResourceFamily))
            {
                SourceTypeName = lFamily.Name;
            }
            else
            {
                // Falls back to the definition's Name when no family is found.
                SourceTypeName = Definition.Name;
            }
            // Must run last, because it needs both the service and the definition field assigned
            // above.
            UpdateResourceList();
        }


        /// <summary>
        /// this constructor permits to pass the owner and the resource family name
        /// </summary>
        /// <param name="refServicesLocator"></param>
        /// <param name="refProperty"></param>
        /// <param name="refOwner"></param>
        /// <param name="strResourceFamily"></param>
        public SourcePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty, CompositeModel refOwner, string strResourceFamily) :
            base(refServicesLocator, refProperty)
        {
            // The owner is supplied by the caller rather than taken from the property.
            m_refOwner = refOwner;
            // The backing field already starts false, so ValidateAllowCustomValueChange rejects
            // this assignment and no handler or event runs.
            AllowCustomValue = false;
            m_refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
            m_refResourcesLibraryService.ResourcesChanged += OnResourcesLibraryChanged;
            // Has to be assigned before the lookup below, which finds the family by this name.
            ResourceFamily = strResourceFamily;
            m_refDesigPropertyDefinitionVM = Definition as DesignPropertyDefinitionVM;

            DesignResourceFamily lFamily = ServicesLocator.Resolve<IResourceFamilyLibrary>().GetResourceFamilyByName(ResourceFamily);
            if (lFamily != null && !(lFamily is UnknownDesignResourceFamily))
            {
                SourceTypeName = lFamily.Name;
            }
            else
            {
                // This fallback uses the definition's Description, whereas the other constructor
                // uses its Name.
                SourceTypeName = Definition.Description;
            }
            UpdateResourceList();
        }


        #endregion

        #region Properties


        /// <summary>
        /// Set on each UpdateResourceList call; when it is null the import command does nothing,
        /// and when it contains "Directory files" the command opens a folder browser instead of a
        /// file dialog.
        /// </summary>
        protected string m_strFileFilters;
        protected IResourcesLibraryService m_refResourcesLibraryService;
        protected DesignPropertyDefinitionVM m_refDesigPropertyDefinitionVM;
        protected CompositeModel m_refOwner;
        /// <summary>
        /// True while an import is under way, so HandleSelectedResourceChanged adds its change to
        /// the import's undo action instead of opening its own.
        /// </summary>
        protected bool m_bIgnoreSelectedValueChangesUndoRedo = false;

        #region AllowCustomValue

        protected bool m_refAllowCustomValue = false;

        public bool AllowCustomValue
        {
            get { return m_refAllowCustomValue; }
            set
            {
                bool lOldValue = m_refAllowCustomValue;
                // Rejects an assignment of the same value, so the hook, the notification and the
                // event fire only on a real change.
                if (ValidateAllowCustomValueChange(lOldValue, value))
                {
                    m_refAllowCustomValue = value;
                    HandleAllowCustomValueChanged(lOldValue, m_refAllowCustomValue);
                    NotifyPropertyChanged("AllowCustomValue");
                    RaiseAllowCustomValueChanged(lOldValue, m_refAllowCustomValue);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="AllowCustomValue"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowCustomValueChanged;

        /// <summary>
        /// Raise the <see cref="AllowCustomValueChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Property value before the change(s).</param>
        /// <param name="refNewValue">Property value after the change(s).</param>
        protected void RaiseAllowCustomValueChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowCustomValueChanged != null)
            {
                IFWPropertyChangedEventArgs<bool> args = new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue);
                AllowCustomValueChanged(this, args);
            }
        }

        /// <summary>
        /// Accepts the change only when the requested value differs from the current one.
        /// </summary>
        protected virtual bool ValidateAllowCustomValueChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region SelectedResource

        protected object m_refSelectedResource;

        /// <summary>
        /// Holds either a DesignResourceDefinition from ResourceList or a plain string (an explicit
        /// value or a decoded URL segment) set by UpdateEditionValue; only a
        /// DesignResourceDefinition is written back to the property.
        /// </summary>
        public object SelectedResource
        {
            get
            {
                return m_refSelectedResource;
            }
            set
            {
                object lOldValue = m_refSelectedResource;
                if (ValidateSelectedResourceChange(lOldValue, value))
                {
                    m_refSelectedResource = value;
                    HandleSelectedResourceChanged(lOldValue, m_refSelectedResource);
                    NotifyPropertyChanged("SelectedResource");
                    RaiseSelectedResourceChanged(lOldValue, m_refSelectedResource);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="SelectedResource"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> SelectedResourceChanged;

        /// <summary>
        /// Raise the <see cref="SelectedResourceChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Property value before the change(s).</param>
        /// <param name="refNewValue">Property value after the change(s).</param>
        protected void RaiseSelectedResourceChanged(object refOldValue, object refNewValue)
        {
            if (SelectedResourceChanged != null)
            {
                IFWPropertyChangedEventArgs<object> args = new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue);
                SelectedResourceChanged(this, args);
            }
        }

        protected virtual bool ValidateSelectedResourceChange(object refOldValue, object refRequestedValue)
        {
            // Rejects the same reference, and rejects clearing to null while the named value still
            // holds a value; for example, when the current resource is missing from the list, the
            // null returned by the lookup is rejected and the previous selection stays. Because
            // the parameters are typed object, two equal strings that are separate instances count
            // as different.
            return refOldValue != refRequestedValue && (refRequestedValue != null || DesignNamedValue == null || DesignNamedValue.Value == null);
        }

        #endregion

        #region CustomValue

        /// <summary>
        /// Starts as an empty string, but UpdateEditionValue can later set it to null.
        /// </summary>
        protected string m_refCustomValue = "";//empty string but not null

        public string CustomValue
        {
            get
            {
                return m_refCustomValue;
            }
            set
            {
                string lOldValue = m_refCustomValue;
                if (ValidateCustomValueChange(lOldValue, value))
                {
                    m_refCustomValue = value;
                    HandleCustomValueChanged(lOldValue, m_refCustomValue);
                    NotifyPropertyChanged("CustomValue");
                    RaiseCustomValueChanged(lOldValue, m_refCustomValue);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="CustomValue"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CustomValueChanged;

        /// <summary>
        /// Raise the <see cref="CustomValueChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Property value before the change(s).</param>
        /// <param name="refNewValue">Property value after the change(s).</param>
        protected void RaiseCustomValueChanged(string refOldValue, string refNewValue)
        {
            if (CustomValueChanged != null)
            {
                IFWPropertyChangedEventArgs<string> args = new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue);
                CustomValueChanged(this, args);
            }
        }

        protected virtual bool ValidateCustomValueChange(string refOldValue, string refRequestedValue)
        {
            // Strings compare by content here, so assigning the same text again triggers nothing.
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region ResourceList

        /// <summary>
        /// Stays null until the first UpdateResourceList call.
        /// </summary>
        protected IFWObservableCollection<DesignResourceDefinition> m_refResourceList = null;

        public IFWObservableCollection<DesignResourceDefinition> ResourceList
        {
            get { return m_refResourceList; }
            protected set
            {
                IFWObservableCollection<DesignResourceDefinition> lOldValue = m_refResourceList;
                // Compares by reference, so any newly built collection counts as a change even
                // when it holds the same items.
                if (m_refResourceList != value)
                {
                    m_refResourceList = value;
                    HandleResourceListChanged(lOldValue, m_refResourceList);
                    NotifyPropertyChanged("ResourceList");
                    RaiseResourceListChanged(lOldValue, m_refResourceList);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="ResourceList"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignResourceDefinition>> ResourceListChanged;

        /// <summary>
        /// Raise the <see cref="ResourceListChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Property value before the change(s).</param>
        /// <param name="refNewValue">Property value after the change(s).</param>
        protected void RaiseResourceListChanged(IFWObservableCollection<DesignResourceDefinition> refOldValue, IFWObservableCollection<DesignResourceDefinition> refNewValue)
        {
            if (ResourceListChanged != null)
            {
                IFWPropertyChangedEventArgs<IFWObservableCollection<DesignResourceDefinition>> args = new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignResourceDefinition>>(refOldValue, refNewValue);
                ResourceListChanged(this, args);
            }
        }
        #endregion

        #region SourceTypeName

        protected string m_refSourceTypeName = null;

        /// <summary>
        /// Display name for the kind of source being edited; it comes from the family name or from
        /// the definition.
        /// </summary>
        public string SourceTypeName
        {
            get
            {
                return m_refSourceTypeName;
            }
            set
            {
                string lOldValue = m_refSourceTypeName;
                if (ValidateSourceTypeNameChange(lOldValue, value))
                {
                    m_refSourceTypeName = value;
                    HandleSourceTypeNameChanged(lOldValue, m_refSourceTypeName);
                    NotifyPropertyChanged("SourceTypeName");
                    RaiseSourceTypeNameChanged(lOldValue, m_refSourceTypeName);
                }
            }
        }

        /// <summary>
        /// Event raised when the <see cref="SourceTypeName"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SourceTypeNameChanged;

        /// <summary>
        /// Raise the <see cref="SourceTypeNameChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Property value before the change(s).</param>
        /// <param name="refNewValue">Property value after the change(s).</param>
        protected void RaiseSourceTypeNameChanged(string refOldValue, string refNewValue)
        {
            if (SourceTypeNameChanged != null)
            {
                IFWPropertyChangedEventArgs<string> args = new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue);
                SourceTypeNameChanged(this, args);
            }
        }

        protected virtual bool ValidateSourceTypeNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        protected virtual void HandleSourceTypeNameChanged(string refOldValue, string refNewValue) { }


        #endregion


        #region ResourceFamily

        protected string m_refResourceFamily = null;

        /// <summary>
        /// Set only by the four-argument constructor; otherwise it stays null.
        /// </summary>
        protected string ResourceFamily
        {
            get
            {
                return m_refResourceFamily;
            }
            set
            {
                if (m_refResourceFamily != value)
                {
                    m_refResourceFamily = value;
                    NotifyPropertyChanged("ResourceFamily");
                }
            }
        }

        #endregion


        #region ImportResourceCommand

        IFWCommand m_refImportNewResourceCommand;

        /// <summary>
        /// Gets the ImportNewResourceCommand
        /// </summary>
        public IFWCommand ImportNewResourceCommand
        {
            get
            {
                // Built on first access and reused afterwards.
                if (m_refImportNewResourceCommand == null)
                    m_refImportNewResourceCommand = new IFWDelegateCommand(OnImportNewResourceCommand, CanExecuteImportNewResourceCommand);
                return m_refImportNewResourceCommand;
            }
        }

        /// <summary>
        /// A Method that retrieve new resource informations throw OpenFileDialog
        /// </summary>
        /// <param name="param">The parameter of the method</param>
        protected virtual void OnImportNewResourceCommand(object param)
        {
            IDialogService refDialogService = ServicesLocator.Resolve<IDialogService>();
            IResourcesLibraryService refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
            if (m_strFileFilters != null)
            {
                if (m_strFileFilters.Contains("Directory files"))
                {
                    IFolderBrowserResult refFolderBrowserResult = refDialogService.ShowFolderBrowserDialog("Select a directory", "", false);
                    if (refFolderBrowserResult.Result == DialogResult.OK)
                    {
                        //When you import a resource, it changes the resource value.
                        m_bIgnoreSelectedValueChangesUndoRedo = true;
                        // The flag is raised first, so the selection made below is recorded inside
                        // this single import action instead of in a nested one.
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Add a resource from source property editor", null, false);
                        ResourceModel lResource = refResourcesLibraryService.AddResource(refFolderBrowserResult.SelectedPath, "");
                        // Refreshes the list before selecting, so the list includes the resource
                        // that was just added.
                        UpdateResourceList();
                        SelectedResource = refResourcesLibraryService.GetResourceByModel(lResource);
                        UndoHelper.TryStopActionRecording(ServicesLocator, null);
                        m_bIgnoreSelectedValueChangesUndoRedo = false;
                        // Raised only after the undo action is closed and the flag is cleared.
                        RaiseResourceImported();
                    }
                }
                else
                {
                    OpenFileDialogSettings settings = new OpenFileDialogSettings
                    {
                        Filters = m_strFileFilters,
                        Title = "Add Content",
                        Multiselection = true,
                        RestoreDirectory = true,
                        CheckFileExists = true,
                        CheckPathExists = true
                    };
                    if (refDialogService.ShowOpenFileDialog(settings) == DialogResult.OK)
                    {
                        bool bSelectResource = false;
                        m_bIgnoreSelectedValueChangesUndoRedo = true;
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Add a resource from source property editor", null, false);
                        // With exactly one file, the new resource is added and selected and
                        // ResourceImported is raised; with several files, all are added but none
                        // is selected and the event is not raised.
                        if (settings.FileNames.Count() == 1)
                        {
                            String strFile = settings.FileNames[0];
                            ResourceModel lResource = refResourcesLibraryService.AddResource(strFile, "");
                            UpdateResourceList();
                            SelectedResource = refResourcesLibraryService.GetResourceByModel(lResource);
                            bSelectResource = true;
                        }
                        else
                        {
                            foreach (string strFile in settings.FileNames)
                            {
                                refResourcesLibraryService.AddResource(strFile, "");
                            }
                            UpdateResourceList();
                        }
                        UndoHelper.TryStopActionRecording(ServicesLocator, null);
                        m_bIgnoreSelectedValueChangesUndoRedo = false;
                        if (bSelectResource)
                        {
                            RaiseResourceImported();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if the ImportNewResourceCommand can be execute
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool CanExecuteImportNewResourceCommand(object param)
        {
            // The command is always enabled.
            return true;
        }

        public event EventHandler ResourceImported;
        /// <summary>
        /// Tells listeners that an import finished with a resource selected.
        /// </summary>
        public void RaiseResourceImported()
        {
            if (ResourceImported != null)
                ResourceImported(this, new EventArgs());
        }

        #endregion


        #endregion


        #region Methods

        /// <summary>
        /// Handler for the library's ResourcesChanged event; it rebuilds the list and resyncs the
        /// selection.
        /// </summary>
        protected void OnResourcesLibraryChanged(object sender, EventArgs e)
        {
            UpdateResourceList();
        }

        /// <summary>
        /// Fires when the resource inside the current DesignResourceValueVM changes; the editor
        /// resyncs from the property value.
        /// </summary>
        protected void OnSourcePropertyEditorResourceChanged(object sender, IFWPropertyChangedEventArgs<ResourceModel> args)
        {
            UpdateEditionValue();
        }

        /// <summary>
        /// Moves the ResourceChanged subscription from the old value to the new one, so only the
        /// value currently held is watched.
        /// </summary>
        protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnDesignNamedValueValueChanged(sender, args);
            if (args.OldValue != null && args.OldValue is DesignResourceValueVM)
                (args.OldValue as DesignResourceValueVM).ResourceChanged -= OnSourcePropertyEditorResourceChanged;

            if (args.NewValue != null && args.NewValue is DesignResourceValueVM)
                (args.NewValue as DesignResourceValueVM).ResourceChanged += OnSourcePropertyEditorResourceChanged;
        }


        /// <summary>
        /// Update the custom value when the resource name change
        /// </summary>
        private void OnResourceNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // Keeps the typed text in step when the selected resource is renamed;
            // HandleSelectedResourceChanged adds and removes this subscription.
            CustomValue = args.NewValue;
        }

        /// <summary>
        /// Update the resources list with the available resources from the resource pool
        /// </summary>
        protected virtual void UpdateResourceList()
        {
            // The filters are recomputed on each call, so a later import uses the current file
            // types.
            m_strFileFilters = m_refResourcesLibraryService.GetFiltersWithDescription(m_refDesigPropertyDefinitionVM as IResourcePropertyDefinition);
            ResourceList = new IFWObservableCollection<DesignResourceDefinition>(m_refResourcesLibraryService.GetResources(m_refDesigPropertyDefinitionVM as IResourcePropertyDefinition, false));
            if (ResourceList != null)
            {
                // The list is assigned twice, once unsorted and once sorted by Name, so
                // ResourceListChanged listeners see two changes per refresh.
                ResourceList = new IFWObservableCollection<DesignResourceDefinition>(ResourceList.OrderBy(resource => resource.Name));
            }
            // Resyncs afterwards, so the selection points at an item of the new list.
            UpdateEditionValue();
        }

        protected virtual void HandleAllowCustomValueChanged(bool refOldValue, bool refNewValue)
        {
            // Switching custom-value mode on or off resyncs the displayed values.
            UpdateEditionValue();
        }

        /// <summary>
        /// Empty hook that can be overridden.
        /// </summary>
        protected void HandleResourceListChanged(IFWObservableCollection<DesignResourceDefinition> refOldValue, IFWObservableCollection<DesignResourceDefinition> m_refResourceList)
        {

        }

        /// <summary>
        /// Writes typed text back as a DesignExplicityValueVM only when custom values are allowed,
        /// the text is not blank, a named value exists, and the text differs from the current
        /// selection's ToString; nothing is written during a sync from UpdateEditionValue.
        /// </summary>
        protected virtual void HandleCustomValueChanged(string refOldValue, string refNewValue)
        {
            if (!b_mIgnoreSelectedResourceChange)
            {


                if (AllowCustomValue && !string.IsNullOrWhiteSpace(refNewValue) && DesignNamedValue != null)
                {
                    if (SelectedResource == null || SelectedResource.ToString() != refNewValue)
                    {
                        if (refNewValue != null)
                        {
                            UndoHelper.TryStartActionRecording(ServicesLocator, "Set resource in editor", null, false);
                            DesignExplicityValueVM lNewValue = new DesignExplicityValueVM(refNewValue);
                            // The base-class ignore flag is set only for the duration of SetValue.
                            m_bIgnoreDesignPropertyValueChanges = true;
                            DesignNamedValue.SetValue(lNewValue);
                            m_bIgnoreDesignPropertyValueChanges = false;
                            UndoHelper.TryStopActionRecording(ServicesLocator, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a selection back only when it is a DesignResourceDefinition and the current value
        /// is null or one of the listed value kinds; any other kind of value, such as a binding, is
        /// left untouched.
        /// </summary>
        protected virtual void HandleSelectedResourceChanged(object refOldValue, object refNewValue)
        {
            if (!b_mIgnoreSelectedResourceChange && refNewValue != null && DesignNamedValue != null && refNewValue is DesignResourceDefinition)
            {
                if (DesignNamedValue.Value == null
                    || DesignNamedValue.Value is DesignDefaultValueVM
                    || DesignNamedValue.Value is DesignExplicityValueVM
                    || DesignNamedValue.Value is DesignLocalUriValueVM
                    || DesignNamedValue.Value is DesignDataUriValueVM
                    || DesignNamedValue.Value is DesignResourceValueVM
                    || DesignNamedValue.Value is DesignCmsResourceValueVM
                    )
                {
                    // Opens its own undo action unless an import already has one open.
                    if (!m_bIgnoreSelectedValueChangesUndoRedo)
                    {
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Set resource in editor", null, false);
                    }

                    var lResource = refNewValue as DesignResourceDefinition;
                    var lNewValue = new DesignResourceValueVM(lResource.Model);

                    m_bIgnoreDesignPropertyValueChanges = true;
                    DesignNamedValue.SetValue(lNewValue);
                    if (lResource.Family != null)
                    {
                        // When the resource's family reports a domain and the owner is an
                        // AssetModel, the owner's Domain is replaced only if it is missing or its
                        // Data differs from that domain.
                        string lStrDomain = lResource.Family.GetDomain(lResource.Name);
                        if (lStrDomain != null && m_refOwner != null && m_refOwner is AssetModel)
                        {
                            PropertyValueModel refDomainValue = (m_refOwner as AssetModel).Domain;
                            if (refDomainValue == null || !lStrDomain.Equals(refDomainValue.Data))
                            {
                                (m_refOwner as AssetModel).Domain = new ValuePropertyValueModel() { ExplicitValue = lStrDomain };
                            }
                        }
                    }
                    // Cleared before Refresh, so any value changes Refresh causes are handled
                    // normally.
                    m_bIgnoreDesignPropertyValueChanges = false;
                    lResource.Refresh();

                    if (!m_bIgnoreSelectedValueChangesUndoRedo)
                    {
                        UndoHelper.TryStopActionRecording(ServicesLocator, null);
                    }
                }
            }

            // Runs even during a sync, so UpdateEditionValue also updates the text and the rename
            // subscription; the CustomValue assignment does not write back because the ignore flag
            // blocks HandleCustomValueChanged.
            if (refNewValue != null && refNewValue is DesignResourceDefinition)
            {
                CustomValue = (refNewValue as DesignResourceDefinition).Name;
                (refNewValue as DesignResourceDefinition).NameChanged += OnResourceNameChanged;
            }
            // Drops the rename subscription on the previous resource, so only the current
            // selection is watched.
            if (refOldValue != null && refOldValue is DesignResourceDefinition)
            {
                (refOldValue as DesignResourceDefinition).NameChanged -= OnResourceNameChanged;
            }
        }

        /// <summary>
        /// Copies the property's current value into the editor's fields according to its kind,
        /// holding both ignore flags so that the setters below update the display without writing
        /// back to the property.
        /// </summary>
        protected override void UpdateEditionValue()
        {
            b_mIgnoreSelectedResourceChange = true;
            m_bIgnoreEditionValueChanges = true;
            if (DesignNamedValue != null)
            {
                if (DesignNamedValue.Value != null && DesignNamedValue.Value is DesignResourceValueVM)
                {
                    // If the list is missing or empty, the selection is left as it was.
                    if (ResourceList != null && ResourceList.Count > 0)
                        SelectedResource = ResourceList.Where(item => item.Model == (DesignNamedValue.Value as DesignResourceValueVM).Resource).FirstOrDefault();
                }
                else if (DesignNamedValue.Value != null && DesignNamedValue.Value is DesignExplicityValueVM)
                {
                    EditionValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
                    if (EditionValue != null)
                    {
                        // Assigns a string rather than a definition, so
                        // HandleSelectedResourceChanged does not write it back.
                        SelectedResource = EditionValue.ToString();
                        CustomValue = EditionValue.ToString();
                    }
                }
                else
                {
                    if (DesignNamedValue is DesignPropertyVM
                        && DesignNamedValue.Value is DesignBindingValueVM
                        && (DesignNamedValue as DesignPropertyVM).CurrentValue != null
                        && (DesignNamedValue as DesignPropertyVM).CurrentValue is Uri)
                    {
                        try
                        {
                            var sUrl = HttpUtility.UrlDecode(((DesignNamedValue as DesignPropertyVM).CurrentValue as Uri).Segments.LastOrDefault());
                            EditionValue = sUrl;
                            SelectedResource = sUrl;
                            CustomValue = sUrl;
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        // Clears all three; the null selection is accepted only when the named
                        // value's Value is itself null.
                        EditionValue = null;
                        SelectedResource = null;
                        CustomValue = null;
                    }
                }
            }
            // The flags are cleared in the reverse order from the order in which they were set.
            m_bIgnoreEditionValueChanges = false;
            b_mIgnoreSelectedResourceChange = false;
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Clears the list and the selection, then detaches from the library service so that the
        /// service's event no longer references this editor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ResourceList = null;
            SelectedResource = null;
            m_refResourcesLibraryService.ResourcesChanged -= OnResourcesLibraryChanged;
        }

        #endregion
        /// <summary>
        /// Raised by UpdateEditionValue so that HandleSelectedResourceChanged and
        /// HandleCustomValueChanged skip their write-back while the editor syncs from the property.
        /// </summary>
        protected bool b_mIgnoreSelectedResourceChange = false;
    }
}
