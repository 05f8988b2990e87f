using System;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using System.Windows;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Common
{
    public class ContentActionArgumentEditor : DefaultActionArgumentEditor
    {
        /// <summary>
        /// Held true while this editor itself calls DesignNamedValue.SetValue, marking those writes
        /// as the editor's own.
        /// </summary>
        protected bool m_bIgnoreDesignNamedValueChanges = false;
        /// <summary>
        /// Open-file dialog filter that UpdateResourceList builds as "&lt;family&gt;
        /// files|&lt;extensions&gt;"; while it is null the import command does nothing.
        /// </summary>
        protected String m_strFileFilters;
        /// <summary>
        /// Null when no IResourcesLibraryService is registered; the constructor subscribes to its
        /// ResourcesChanged event and Dispose unsubscribes.
        /// </summary>
        protected IResourcesLibraryService m_refResourcesLibraryService;
        /// <summary>
        /// True only while UpdateEditionValue copies the stored value into the editor, so
        /// HandleSelectedResourceChanged and HandleCustomValueChanged do not write it straight back
        /// to the model.
        /// </summary>
        protected bool b_mIgnoreSelectedResourceChange;
        /// <summary>
        /// Set during an import so that selecting the imported resource joins the import's undo
        /// action instead of opening its own.
        /// </summary>
        protected bool m_bIgnoreSelectedValueChangesUndoRedo = false;

        /// <summary>
        /// Holds either a DesignResourceDefinition taken from ResourceList or, for data, local and
        /// explicit values, the value's text; only a DesignResourceDefinition is written back to
        /// the model.
        /// </summary>
        protected object m_refSelectedResource = null;
        protected IFWObservableCollection<DesignResourceDefinition> m_refResourceList = null;
        protected string m_refResourceFamilyName = null;
        
        public object SelectedResource
        {
            get { return m_refSelectedResource; }
            // The change is stored and handled, which also updates CustomValue, before listeners
            // are notified; a rejected change leaves everything as it was.
            set
            {
                object refOldValue = m_refSelectedResource;
                if (ValidateSelectedResourceChange(refOldValue, value))
                {
                    m_refSelectedResource = value;
                    HandleSelectedResourceChanged(refOldValue, m_refSelectedResource);

                    NotifyPropertyChanged("SelectedResource");
                }
            }
        }

        /// <summary>
        /// Hook for derived editors to veto a selection; here every change is accepted, including
        /// the same value or null.
        /// </summary>
        protected virtual bool ValidateSelectedResourceChange(object refOldValue, object refRequestedValue)
        {
            return true;
        }

        protected string m_refCustomValue = "";

        public string CustomValue
        {
            get { return m_refCustomValue; }
            set
            {
                string refOldValue = m_refCustomValue;
                if (ValidateCustomValueChange(refOldValue, value))
                {
                    m_refCustomValue = value;
                    HandleCustomValueChanged(refOldValue, m_refCustomValue);

                    NotifyPropertyChanged("CustomValue");
                }
            }
        }

        /// <summary>
        /// Rejects unchanged text and null, empty or whitespace-only text, so such assignments keep
        /// the stored text and raise no notification.
        /// </summary>
        protected virtual bool ValidateCustomValueChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue &&
                                !string.IsNullOrWhiteSpace(refRequestedValue));
        }
       
        /// <summary>
        /// Resources of the current family, sorted by name; each UpdateResourceList replaces it
        /// with a new collection, so bindings see a property change rather than item changes.
        /// </summary>
        public IFWObservableCollection<DesignResourceDefinition> ResourceList
        {
            protected set
            {
                if (m_refResourceList != value)
                {
                    m_refResourceList = value;
                    NotifyPropertyChanged("ResourceList");
                }
            }
            get
            {
                return m_refResourceList;
            }
        }

        public string ResourceFamilyName
        {
            set
            {
                if (m_refResourceFamilyName != value)
                {
                    m_refResourceFamilyName = value;
                    NotifyPropertyChanged("ResourceFamilyName");
                }
            }
            get
            {
                return m_refResourceFamilyName;
            }
        }

        /// <summary>
        /// Raised only after a single-file import, once the new resource is selected and the undo
        /// action is closed.
        /// </summary>
        public event EventHandler ResourceImported;

        public void RaiseResourceImported()
        {
            if (ResourceImported != null)
            {
                ResourceImported(this, new EventArgs());
            }
        }

        public ContentActionArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
            // The library service is optional here; without it UpdateResourceList leaves
            // ResourceList null.
            if (ServicesLocator.HasService<IResourcesLibraryService>())
            {
                m_refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
                m_refResourcesLibraryService.ResourcesChanged += OnResourcesLibraryChanged;
            }

            // A content-argument definition names its resource family; for any other definition
            // the name stays null until the lookup below.
            if (Definition is DesignMethodActionContentArgumentDefinitionVM)
            {
                ResourceFamilyName = (Definition as DesignMethodActionContentArgumentDefinitionVM).ResourceFamily;
            }

            DesignResourceFamily refResourceFamily = ServicesLocator.Resolve<IResourceFamilyLibrary>().GetResourceFamilyByName(ResourceFamilyName);
            // A known family replaces the name with the family's own Name; an unknown or missing
            // family falls back to the argument definition's Name.
            if (refResourceFamily != null && !(refResourceFamily is UnknownDesignResourceFamily))
            {
                ResourceFamilyName = refResourceFamily.Name;
            }
            else if (Definition != null)
            {
                ResourceFamilyName = Definition.Name;
            }

            // Runs last so the family name is settled before the filter and the list are built
            // from it.
            UpdateResourceList();
        }

        /// <summary>
        /// Any change in the library reloads the list and re-reads the stored value, so the
        /// selection points into the new list.
        /// </summary>
        protected void OnResourcesLibraryChanged(object sender, EventArgs e)
        {
            UpdateResourceList();
        }

        IFWCommand m_refImportNewResourceCommand;
        /// <summary>
        /// Created on first read and reused afterwards; it can always execute, but it acts only
        /// once m_strFileFilters has been built.
        /// </summary>
        public IFWCommand ImportNewResourceCommand
        {
            get
            {
                if (m_refImportNewResourceCommand == null)
                {
                    m_refImportNewResourceCommand = new IFWDelegateCommand(
                        OnImportNewResourceCommand,
                        CanExecuteImportNewResourceCommand);
                }
                return m_refImportNewResourceCommand;
            }
        }

        private void OnImportNewResourceCommand(object param)
        {
            IDialogService refDialogService = ServicesLocator.Resolve<IDialogService>();
            IResourcesLibraryService refResoucesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();

            if (m_strFileFilters != null)
            {
                // Several files may be picked; how many are chosen decides below whether anything
                // gets selected.
                OpenFileDialogSettings refFileDialogSettings = new OpenFileDialogSettings
                {
                    Filters = m_strFileFilters,
                    Title = "Add Content",
                    Multiselection = true,
                    RestoreDirectory = true,
                    CheckFileExists = true,
                    CheckPathExists = true
                };

                if (refDialogService.ShowOpenFileDialog(refFileDialogSettings) == DialogResult.OK)
                {
                    bool m_bRaiseResourceImportedEvent = false;
                    // Everything up to the stop call is recorded as one undo action; the flag
                    // keeps HandleSelectedResourceChanged from starting a nested recording.
                    m_bIgnoreSelectedValueChangesUndoRedo = true;
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Add a resource from source property editor");
                    
                    // With exactly one file, the new resource becomes the selection, which writes
                    // it into the argument; with several files they are only added to the library.
                    if (refFileDialogSettings.FileNames.Count() == 1)
                    {
						String strFilePath = refFileDialogSettings.FileNames[0];

						SellaNex.Presentation.Model.Resources.ResourceModel refResourceModel =
							refResoucesLibraryService.AddResource(strFilePath, "");

                        // The list is reloaded first so that it contains the new resource before
                        // that resource is selected.
                        UpdateResourceList();
						SelectedResource = refResoucesLibraryService.GetResourceByModel(refResourceModel);
                        m_bRaiseResourceImportedEvent = true;
                    }
                    else
                    {
                        foreach (String strFilename in refFileDialogSettings.FileNames)
                        {
							refResoucesLibraryService.AddResource(strFilename, "");
                        }

                        UpdateResourceList();
                    }

                    // Recording stops and the flag is cleared before the event fires, so
                    // ResourceImported handlers run outside the import's undo action.
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                    m_bIgnoreSelectedValueChangesUndoRedo = false;

                    if (m_bRaiseResourceImportedEvent)
                    {
                        RaiseResourceImported();
                    }
                }
            }
        }

        private bool CanExecuteImportNewResourceCommand(object param)
        {
            return true;
        }

       protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            if (!m_bIgnoreEditionValueChanges)
            {
                if (DesignNamedValue != null)
                {
                    if (DesignNamedValue != null)
                    {
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Set action argument in editor");
                        m_bIgnoreDesignNamedValueChanges = true;
                        if (EditionValue == null)
                        {
                            DesignNamedValue.SetValue(new DesignDefaultValueVM());
                        }
                        else if (EditionValue.ToString().ToLower().StartsWith("player://resources/"))
                        {
                            string strResourceKey = EditionValue.ToString().Substring("player://resources/".Length);
                            ResourceModel refResourceModel = ServicesLocator.Resolve<IPresentationService>().PresentationModel
                                                                   .GetResourceByKey(strResourceKey);

                            if (refResourceModel != null)
                            {
                                DesignResourceValueVM refResourceValue = new DesignResourceValueVM(refResourceModel);
                                DesignNamedValue.SetValue(refResourceValue);
                            }
                            else
                            {
                                DesignNamedValue.SetValue(new DesignDefaultValueVM());
                            }
                        }
                        else if (EditionValue.ToString().ToLower().StartsWith("player://data/"))
                        {
                            string strDataRelativePath = EditionValue.ToString().Substring("player://data/".Length);
                            DataUriValueModel dataUri = new DataUriValueModel();
                            dataUri.DataRelativePath = strDataRelativePath;

                            DesignDataUriValueVM refDataValue = new DesignDataUriValueVM(dataUri);
                            DesignNamedValue.SetValue(refDataValue);
                        }
                        else if (EditionValue.ToString().ToLower().StartsWith("player://local/"))
                        {
                            string strLocalRelativePath = EditionValue.ToString().Substring("player://local/".Length);
                            LocalUriValueModel localUri = new LocalUriValueModel();
                            localUri.LocalRelativePath = strLocalRelativePath;

                            DesignLocalUriValueVM refLocalValue = new DesignLocalUriValueVM(localUri);
                            DesignNamedValue.SetValue(refLocalValue);
                        }
                        else
                        {
                            // Text with no known prefix, and any non-string value, is stored
                            // unchanged as an explicit value.
                            DesignExplicityValueVM refExplicitValue = new DesignExplicityValueVM(EditionValue);
                            DesignNamedValue.SetValue(refExplicitValue);
                        }
                        m_bIgnoreDesignNamedValueChanges = false;
                    }
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Turns text typed in the custom box into a stored value, using the same prefix rules as
        /// HandleEditionValueChanged. Text equal to the current selection's ToString() is skipped
        /// and leaves the stored value unchanged.
        /// </summary>
        protected virtual void HandleCustomValueChanged(string refOldValue, string refNewValue)
        {
            if (!b_mIgnoreSelectedResourceChange)
            {
                if (!String.IsNullOrWhiteSpace(refNewValue) && DesignNamedValue != null
                    && (SelectedResource == null || SelectedResource.ToString() != refNewValue))
                {
                    if (refNewValue != null)
                    {
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Set resource in editor");
                        m_bIgnoreDesignNamedValueChanges = true;
                        if (refNewValue.ToLower().StartsWith("player://resources/"))
                        {
                            string strResourceKey = refNewValue.Substring("player://resources/".Length);
                            ResourceModel refResourceModel = ServicesLocator.Resolve<IPresentationService>().PresentationModel
                                                                   .GetResourceByKey(strResourceKey);

                            if (refResourceModel != null)
                            {
                                DesignResourceValueVM refResourceValue = new DesignResourceValueVM(refResourceModel);
                                DesignNamedValue.SetValue(refResourceValue);
                            }
                            else
                            {
                                DesignNamedValue.SetValue(new DesignDefaultValueVM());
                            }
                        }
                        else if (refNewValue.ToLower().StartsWith("player://data/"))
                        {
                            string strDataRelativePath = refNewValue.Substring("player://data/".Length);
                            DataUriValueModel dataUri = new DataUriValueModel();
                            dataUri.DataRelativePath = strDataRelativePath;

                            DesignDataUriValueVM refDataValue = new DesignDataUriValueVM(dataUri);
                            DesignNamedValue.SetValue(refDataValue);
                        }
                        else if (refNewValue.ToLower().StartsWith("player://local/"))
                        {
                            string strLocalRelativePath = refNewValue.Substring("player://local/".Length);
                            LocalUriValueModel localUri = new LocalUriValueModel();
                            localUri.LocalRelativePath = strLocalRelativePath;

                            DesignLocalUriValueVM refLocalValue = new DesignLocalUriValueVM(localUri);
                            DesignNamedValue.SetValue(refLocalValue);
                        }
                        else
                        {
                            DesignExplicityValueVM refExplicitValue = new DesignExplicityValueVM(refNewValue);
                            DesignNamedValue.SetValue(refExplicitValue);
                        }
                        m_bIgnoreDesignNamedValueChanges = false;
                        UndoHelper.TryStopActionRecording(ServicesLocator);
                    }
                    else
                    {
                        m_bIgnoreDesignNamedValueChanges = true;
                        DesignNamedValue.SetValue(new DesignDefaultValueVM());
                        m_bIgnoreDesignNamedValueChanges = false;
                    }
                }
                else if (String.IsNullOrWhiteSpace(refNewValue) && DesignNamedValue != null)
                {
                    // Reached only for blank text with a named value; text equal to the selection
                    // leaves the stored value as it is.
                    m_bIgnoreDesignNamedValueChanges = true;
                    DesignNamedValue.SetValue(new DesignDefaultValueVM());
                    m_bIgnoreDesignNamedValueChanges = false;
                }
            }
        }

        /// <summary>
        /// Writes a chosen DesignResourceDefinition into the argument as a resource value that
        /// wraps its Model, inside its own undo action unless an import is running. Whatever the
        /// flags, a resource selection also sets CustomValue to the resource's name and moves the
        /// NameChanged subscription from the old resource to the new one, so a later rename updates
        /// the text box. String selections are not written back.
        /// </summary>
        protected virtual void HandleSelectedResourceChanged(object refOldValue, object refNewValue)
        {
            if (!b_mIgnoreSelectedResourceChange && refNewValue != null && DesignNamedValue != null && refNewValue is DesignResourceDefinition)
            {
                if (!m_bIgnoreSelectedValueChangesUndoRedo)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Set resource in editor");
                } 

                DesignResourceDefinition refNewResource = refNewValue as DesignResourceDefinition;
                DesignResourceValueVM refNewValueVM = new DesignResourceValueVM(refNewResource.Model);
                m_bIgnoreDesignNamedValueChanges = true;
                DesignNamedValue.SetValue(refNewValueVM);
                m_bIgnoreDesignNamedValueChanges = false;
                refNewResource.Refresh();
                if (!m_bIgnoreSelectedValueChangesUndoRedo)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
               
            }

            if (refNewValue != null && refNewValue is DesignResourceDefinition)
            {
                CustomValue = (refNewValue as DesignResourceDefinition).Name;
                (refNewValue as DesignResourceDefinition).NameChanged += OnResourceNameChanged;
            }

            if (refOldValue != null && refOldValue is DesignResourceDefinition)
            {
                (refOldValue as DesignResourceDefinition).NameChanged -= OnResourceNameChanged;
            }
        }
     
        protected override void UpdateEditionValue()
        {
            b_mIgnoreSelectedResourceChange = true;
            m_bIgnoreEditionValueChanges = true;
            if (DesignNamedValue != null && DesignNamedValue.Value != null)
            {
                if (DesignNamedValue.Value is DesignExplicityValueVM)
                {
                    EditionValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
                    if (EditionValue != null)
                    {
                        // For an explicit value, the selection and the custom text both become its
                        // text; with a null explicit value they keep their previous content.
                        SelectedResource = EditionValue.ToString();
                        CustomValue = EditionValue.ToString();
                    }
                }
                else if (DesignNamedValue.Value is DesignResourceValueVM)
                {
                    EditionValue =
                            "player://resources/" + ((DesignNamedValue.Value as DesignResourceValueVM).Resource != null
                                ? (DesignNamedValue.Value as DesignResourceValueVM).Resource.Key
                                : "");

                    // The selection becomes the list entry whose Model is the same object as the
                    // stored resource, or null if none matches; with a missing or empty list the
                    // selection is left as it was.
                    if (ResourceList != null && ResourceList.Count() > 0)
                    {
                        SelectedResource = ResourceList.Where(item => item.Model == (DesignNamedValue.Value as DesignResourceValueVM).Resource).FirstOrDefault();
                    }
                }
                else if (DesignNamedValue.Value is DesignDataUriValueVM)
                {
                    EditionValue =
                            "player://data/" + ((DesignNamedValue.Value as DesignDataUriValueVM).DataUri != null
                                ? (DesignNamedValue.Value as DesignDataUriValueVM).DataUri.DataRelativePath.ToString()
                                : "");

                    if (EditionValue != null)
                    {
                        // For data and local values the selection is the URI text itself rather
                        // than a list entry.
                        SelectedResource = EditionValue.ToString();
                        CustomValue = EditionValue.ToString();
                    }
                }
                else if (DesignNamedValue.Value is DesignLocalUriValueVM)
                {
                    EditionValue =
                            "player://local/" + ((DesignNamedValue.Value as DesignLocalUriValueVM).LocalUri != null
                                ? (DesignNamedValue.Value as DesignLocalUriValueVM).LocalUri.LocalRelativePath.ToString()
                                : "");

                    if (EditionValue != null)
                    {
                        SelectedResource = EditionValue.ToString();
                        CustomValue = EditionValue.ToString();
                    }
                }
            }
            else
            {
                // With no named value, or a named value holding null, the edition value and the
                // selection are cleared.
                EditionValue = null;
                SelectedResource = null;
                CustomValue = null;
            }

            m_bIgnoreEditionValueChanges = false;
            b_mIgnoreSelectedResourceChange = false;
        }

        /// <summary>
        /// Resolves the family by the current name and builds the file filter from its Name and
        /// ExtensionsFilter: "Image" with "*.png;*.jpg" gives "Image files|*.png;*.jpg". It then
        /// replaces ResourceList with the family's resources ordered by Name and re-reads the
        /// stored value, so the selection refers to an entry of the new list. Without the library
        /// service the list is null.
        /// </summary>
        protected virtual void UpdateResourceList()
        {
            IResourceFamilyLibrary refResourceFamilyLibrary = ServicesLocator.Resolve<IResourceFamilyLibrary>();

            DesignResourceFamily refResourceFamily = refResourceFamilyLibrary.GetResourceFamilyByName(ResourceFamilyName);
            
            m_strFileFilters = refResourceFamily.Name + " files|" + refResourceFamily.ExtensionsFilter;
            
            ResourceList = m_refResourcesLibraryService != null ? new IFWObservableCollection<DesignResourceDefinition>(m_refResourcesLibraryService.GetResourcesByFamilyName(ResourceFamilyName)) : null;

            if (ResourceList != null)
            {
                ResourceList = new IFWObservableCollection<DesignResourceDefinition>(ResourceList.OrderBy(resource => resource.Name));
            }

            UpdateEditionValue();
        }

        /// <summary>
        /// Raised when the resource inside the stored resource value changes; re-reading the value
        /// keeps the display in step.
        /// </summary>
        protected void OnSourcePropertyEditorResourceChanged(object sender, IFWPropertyChangedEventArgs<ResourceModel> args)
        {
            UpdateEditionValue();
        }

        /// <summary>
        /// After the base handling, keeps a single ResourceChanged subscription, always on the
        /// resource value that is currently stored.
        /// </summary>
        protected override void OnDesignNamedValueValueChanged(Object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnDesignNamedValueValueChanged(sender, args);

            if (args.OldValue != null && args.OldValue is DesignResourceValueVM)
            {
                (args.OldValue as DesignResourceValueVM).ResourceChanged -= OnSourcePropertyEditorResourceChanged;
            }
            if (args.NewValue != null && args.NewValue is DesignResourceValueVM)
            {
                (args.NewValue as DesignResourceValueVM).ResourceChanged += OnSourcePropertyEditorResourceChanged;
            }
        }

        /// <summary>
        /// Follows a rename of the selected resource; the new name goes through the CustomValue
        /// setter and its validation like typed text.
        /// </summary>
        void OnResourceNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            this.CustomValue = args.NewValue;
        }

        /// <summary>
        /// Detaching from the library first keeps later ResourcesChanged events from reaching this
        /// editor after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (m_refResourcesLibraryService != null)
            {
                m_refResourcesLibraryService.ResourcesChanged -= OnResourcesLibraryChanged;
                m_refResourcesLibraryService = null;
            }
            base.Dispose();
        }
    }
}
