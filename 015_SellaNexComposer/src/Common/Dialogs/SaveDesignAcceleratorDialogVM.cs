/*
 * Collects the metadata for a design accelerator and builds the mashup it will be saved as. The
 * constructor reads the current selection, runs a MashupBuilder over it to produce ResultMashup,
 * and lists that mashup's root external assets so the user can pick one as an alias. Picking an
 * alias refills the two description collections, whose IsIncluded flags the user can then toggle.
 * On submit, ConfigureResultMashupAndIcon copies the form fields into ResultMashup, prunes the
 * alias composite and picks an icon before the base class finishes the submit.
 */
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Network;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;

namespace SellaNex.Composer.Common.Dialogs
{
    /// <summary>
    /// Dialog content in a normal window. Each bindable property follows one setter pattern: a
    /// Validate check, assignment, a Handle hook, NotifyPropertyChanged, then a typed changed event
    /// carrying the old and new values.
    /// </summary>
    public class SaveDesignAcceleratorDialogVM : WindowContent
    {
        #region Properties

        /// <summary>
        /// Starts false. The constructor sets it to true only when the licence email ends with a
        /// fixed domain.
        /// </summary>
        protected bool m_refIsExpertMode;
        public bool IsExpertMode
        {
            get
            {
                return m_refIsExpertMode;
            }
            set
            {
                bool oldValue = m_refIsExpertMode;
                // The default validator accepts only a real change, so assigning the current value
                // fires no hook, notification or event.
                if (ValidateIsExpertModeChange(oldValue, value))
                {
                    m_refIsExpertMode = value;
                    // The hook runs before the notification, so anything it derives from the new
                    // value is already in place when bindings and listeners react.
                    HandleIsExpertModeChanged(oldValue, this.m_refIsExpertMode);
                    NotifyPropertyChanged("IsExpertMode");
                    RaiseIsExpertModeChanged(oldValue, this.m_refIsExpertMode);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsExpertModeChanged;
        protected void RaiseIsExpertModeChanged(bool refOldValue, bool refNewValue)
        {
            if (IsExpertModeChanged != null)
            {
                IsExpertModeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Virtual so a subclass can veto a change. Returning false leaves the field and every
        /// listener untouched.
        /// </summary>
        protected virtual bool ValidateIsExpertModeChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleIsExpertModeChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Folder chosen for the archive. The constructor seeds it from the stencils service, and
        /// it changes only through SelectLocationCommand or a direct set.
        /// </summary>
        protected string m_refLocationPath = "";
        public virtual string LocationPath
        {
            get
            {
                return m_refLocationPath;
            }
            set
            {
                string oldValue = m_refLocationPath;
                // Plain inequality stands in for a Validate hook here, so setting an equal string
                // raises nothing.
                if (oldValue != value)
                {
                    m_refLocationPath = value;
                    HandleLocationPathChanged(oldValue, this.m_refLocationPath);
                    NotifyPropertyChanged("LocationPath");
                    RaiseLocationPathChanged(oldValue, this.m_refLocationPath);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> LocationPathChanged;
        protected void RaiseLocationPathChanged(string refOldValue, string refNewValue)
        {
            if (LocationPathChanged != null)
            {
                LocationPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Required field: CanExecuteSubmitCommand refuses null, empty or whitespace-only names,
        /// and ConfigureResultMashupAndIcon reuses it as the base of the icon file name.
        /// </summary>
        protected string m_refName = "";
        public virtual string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                string oldValue = m_refName;
                if (oldValue != value)
                {
                    m_refName = value;
                    HandleNameChanged(oldValue, this.m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(oldValue, this.m_refName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Copied as is into ResultMashup.Author on submit. It may stay empty, since submit does
        /// not check it.
        /// </summary>
        protected string m_refAuthor = "";
        public virtual string Author
        {
            get
            {
                return m_refAuthor;
            }
            set
            {
                string oldValue = m_refAuthor;
                if (oldValue != value)
                {
                    m_refAuthor = value;
                    HandleAuthorChanged(oldValue, this.m_refAuthor);
                    NotifyPropertyChanged("Author");
                    RaiseAuthorChanged(oldValue, this.m_refAuthor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> AuthorChanged;
        protected void RaiseAuthorChanged(string refOldValue, string refNewValue)
        {
            if (AuthorChanged != null)
            {
                AuthorChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Copied into ResultMashup.Description on submit and, like Author, optional for submit.
        /// </summary>
        protected string m_refDescription = "";
        public virtual string Description
        {
            get
            {
                return m_refDescription;
            }
            set
            {
                string oldValue = m_refDescription;
                if (oldValue != value)
                {
                    m_refDescription = value;
                    HandleDescriptionChanged(oldValue, this.m_refDescription);
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(oldValue, this.m_refDescription);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;
        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Required like Name: a whitespace-only category keeps submit disabled.
        /// </summary>
        protected string m_refCategory = "";
        public virtual string Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                string oldValue = m_refCategory;
                if (oldValue != value)
                {
                    m_refCategory = value;
                    HandleCategoryChanged(oldValue, this.m_refCategory);
                    NotifyPropertyChanged("Category");
                    RaiseCategoryChanged(oldValue, this.m_refCategory);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;
        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (CategoryChanged != null)
            {
                CategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Computed on every read from the licence service. It is false when no licence instance
        /// exists, and true only when the edition level equals the fixed enterprise value.
        /// </summary>
        public virtual bool IsAllowedToCreateDA
        {
            // The null check comes first, so with no licence service the property yields false
            // instead of throwing.
            get { return IFWLicenseService.Instance != null && IFWLicenseService.Instance.EditionLevel == "ENTERPRISE"; }
        }
        public event IFWPropertyChangedEventHandler<bool> IsAllowedToCreateDAChanged;
        protected void RaiseIsAllowedToCreateDAChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAllowedToCreateDAChanged != null)
            {
                IsAllowedToCreateDAChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Text for the user explaining that creation needs a higher edition. It is built once in
        /// the constructor with an inline url markup tag around the edition name.
        /// </summary>
        protected string m_refWarningMessage = "";
        public virtual string WarningMessage
        {
            get
            {
                return m_refWarningMessage;
            }
            set
            {
                string oldValue = m_refWarningMessage;
                // This setter has no Handle hook and no typed event, only the plain property
                // notification.
                if (oldValue != value)
                {
                    m_refWarningMessage = value;

                    NotifyPropertyChanged("WarningMessage");
                }
            }
        }

       

        /// <summary>
        /// Submit stays disabled while this list holds any entry, as checked in
        /// CanExecuteSubmitCommand.
        /// </summary>
        List<string> errors = new List<string>();

        
        /// <summary>
        /// Filled in the constructor with the mashup's root external assets. These are the choices
        /// offered for MashupExternalAssetReferencedAsAlias.
        /// </summary>
        protected IFWObservableCollection<MashupExternalAssetModel> m_refAvailableMashupExternalAssets = new IFWObservableCollection<MashupExternalAssetModel>();
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the list of available mashup external assets", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWObservableCollection<MashupExternalAssetModel> AvailableMashupExternalAssets
        {
            get
            {
                return m_refAvailableMashupExternalAssets;
            }
            set
            {
                IFWObservableCollection<MashupExternalAssetModel> oldValue = m_refAvailableMashupExternalAssets;
                if (ValidateAvailableMashupExternalAssetsChange(oldValue, value))
                {
                    m_refAvailableMashupExternalAssets = value;
                    HandleAvailableMashupExternalAssetsChanged(oldValue, this.m_refAvailableMashupExternalAssets);
                    NotifyPropertyChanged("AvailableMashupExternalAssets");
                    RaiseAvailableMashupExternalAssetsChanged(oldValue, this.m_refAvailableMashupExternalAssets);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<MashupExternalAssetModel>> AvailableMashupExternalAssetsChanged;
        protected void RaiseAvailableMashupExternalAssetsChanged(IFWObservableCollection<MashupExternalAssetModel> refOldValue, IFWObservableCollection<MashupExternalAssetModel> refNewValue)
        {
            if (AvailableMashupExternalAssetsChanged != null)
            {
                AvailableMashupExternalAssetsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<MashupExternalAssetModel>>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAvailableMashupExternalAssetsChange(IFWObservableCollection<MashupExternalAssetModel> refOldValue, IFWObservableCollection<MashupExternalAssetModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Null means no alias. Setting a different asset runs
        /// HandleMashupExternalAssetReferencedAsAliasChanged, which rebuilds both alias description
        /// collections.
        /// </summary>
        protected MashupExternalAssetModel m_refMashupExternalAssetReferencedAsAlias = null;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the external asset that will be referenced as an alias", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public MashupExternalAssetModel MashupExternalAssetReferencedAsAlias
        {
            get
            {
                return m_refMashupExternalAssetReferencedAsAlias;
            }
            set
            {
                MashupExternalAssetModel oldValue = m_refMashupExternalAssetReferencedAsAlias;
                // Reference comparison: choosing the asset that is already selected does not
                // rebuild the description lists, so the user's IsIncluded choices survive.
                if (ValidateMashupExternalAssetReferencedAsAliasChange(oldValue, value))
                {
                    m_refMashupExternalAssetReferencedAsAlias = value;
                    HandleMashupExternalAssetReferencedAsAliasChanged(oldValue, this.m_refMashupExternalAssetReferencedAsAlias);
                    NotifyPropertyChanged("MashupExternalAssetReferencedAsAlias");
                    RaiseMashupExternalAssetReferencedAsAliasChanged(oldValue, this.m_refMashupExternalAssetReferencedAsAlias);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<MashupExternalAssetModel> MashupExternalAssetReferencedAsAliasChanged;

        protected void RaiseMashupExternalAssetReferencedAsAliasChanged(MashupExternalAssetModel refOldValue, MashupExternalAssetModel refNewValue)
        {
            if (MashupExternalAssetReferencedAsAliasChanged != null)
            {
                MashupExternalAssetReferencedAsAliasChanged(this, new IFWPropertyChangedEventArgs<MashupExternalAssetModel>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateMashupExternalAssetReferencedAsAliasChange(MashupExternalAssetModel refOldValue, MashupExternalAssetModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// One definition per property of the alias composite. Each one's IsIncluded flag decides
        /// on submit whether that property is kept.
        /// </summary>
        protected IFWObservableCollection<MashupAliasPropertyDefinition> m_refAliasPropertiesDescriptions = new IFWObservableCollection<MashupAliasPropertyDefinition>();
        public IFWObservableCollection<MashupAliasPropertyDefinition> AliasPropertiesDescriptions
        {
            get
            {
                return m_refAliasPropertiesDescriptions;
            }
            set
            {
                IFWObservableCollection<MashupAliasPropertyDefinition> oldValue = m_refAliasPropertiesDescriptions;
                if (ValidateAliasPropertiesDescriptionsChange(oldValue, value))
                {
                    m_refAliasPropertiesDescriptions = value;
                    HandleAliasPropertiesDescriptionsChanged(oldValue, this.m_refAliasPropertiesDescriptions);
                    NotifyPropertyChanged("AliasPropertiesDescriptions");
                    RaiseAliasPropertiesDescriptionsChanged(oldValue, this.m_refAliasPropertiesDescriptions);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<MashupAliasPropertyDefinition>> AliasPropertiesDescriptionsChanged;
        protected void RaiseAliasPropertiesDescriptionsChanged(IFWObservableCollection<MashupAliasPropertyDefinition> refOldValue, IFWObservableCollection<MashupAliasPropertyDefinition> refNewValue)
        {
            if (AliasPropertiesDescriptionsChanged != null)
            {
                AliasPropertiesDescriptionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<MashupAliasPropertyDefinition>>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAliasPropertiesDescriptionsChange(IFWObservableCollection<MashupAliasPropertyDefinition> refOldValue, IFWObservableCollection<MashupAliasPropertyDefinition> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Attachment counterpart of AliasPropertiesDescriptions, pruned the same way on submit.
        /// </summary>
        protected IFWObservableCollection<MashupAliasAttachmentDefinition> m_refAliasAttachmentsDescriptions = new IFWObservableCollection<MashupAliasAttachmentDefinition>();
        public IFWObservableCollection<MashupAliasAttachmentDefinition> AliasAttachmentsDescriptions
        {
            get
            {
                return m_refAliasAttachmentsDescriptions;
            }
            set
            {
                IFWObservableCollection<MashupAliasAttachmentDefinition> oldValue = m_refAliasAttachmentsDescriptions;
                if (ValidateAliasAttachmentsDescriptionsChange(oldValue, value))
                {
                    m_refAliasAttachmentsDescriptions = value;
                    HandleAliasAttachmentsDescriptionsChanged(oldValue, this.m_refAliasAttachmentsDescriptions);
                    NotifyPropertyChanged("AliasAttachmentsDescriptions");
                    RaiseAliasAttachmentsDescriptionsChanged(oldValue, this.m_refAliasAttachmentsDescriptions);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<MashupAliasAttachmentDefinition>> AliasAttachmentsDescriptionsChanged;
        protected void RaiseAliasAttachmentsDescriptionsChanged(IFWObservableCollection<MashupAliasAttachmentDefinition> refOldValue, IFWObservableCollection<MashupAliasAttachmentDefinition> refNewValue)
        {
            if (AliasAttachmentsDescriptionsChanged != null)
            {
                AliasAttachmentsDescriptionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<MashupAliasAttachmentDefinition>>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAliasAttachmentsDescriptionsChange(IFWObservableCollection<MashupAliasAttachmentDefinition> refOldValue, IFWObservableCollection<MashupAliasAttachmentDefinition> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Mashup generated from the selection in the constructor. Submit writes the form metadata
        /// into this same object rather than building a new one.
        /// </summary>
        protected ModelsMashupModel m_refResultMashup = null;
        public ModelsMashupModel ResultMashup
        {
            get
            {
                return m_refResultMashup;
            }
            set
            {
                ModelsMashupModel oldValue = m_refResultMashup;
                if (ValidateResultMashupChange(oldValue, value))
                {
                    m_refResultMashup = value;
                    HandleResultMashupChanged(oldValue, this.m_refResultMashup);
                    NotifyPropertyChanged("ResultMashup");
                    RaiseResultMashupChanged(oldValue, this.m_refResultMashup);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ModelsMashupModel> ResultMashupChanged;
        protected void RaiseResultMashupChanged(ModelsMashupModel refOldValue, ModelsMashupModel refNewValue)
        {
            if (ResultMashupChanged != null)
            {
                ResultMashupChanged(this, new IFWPropertyChangedEventArgs<ModelsMashupModel>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateResultMashupChange(ModelsMashupModel refOldValue, ModelsMashupModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Stays null unless set from outside or by ConfigureResultMashupAndIcon. Submit uses null
        /// to decide whether to render a thumbnail.
        /// </summary>
        protected BitmapFrame m_refResultMashupIcon = null;
        public BitmapFrame ResultMashupIcon
        {
            get
            {
                return m_refResultMashupIcon;
            }
            set
            {
                BitmapFrame oldValue = m_refResultMashupIcon;
                if (ValidateResultMashupIconChange(oldValue, value))
                {
                    m_refResultMashupIcon = value;
                    HandleResultMashupIconChanged(oldValue, this.m_refResultMashupIcon);
                    NotifyPropertyChanged("ResultMashupIcon");
                    RaiseResultMashupIconChanged(oldValue, this.m_refResultMashupIcon);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<BitmapFrame> ResultMashupIconChanged;
        protected void RaiseResultMashupIconChanged(BitmapFrame refOldValue, BitmapFrame refNewValue)
        {
            if (ResultMashupIconChanged != null)
            {
                ResultMashupIconChanged(this, new IFWPropertyChangedEventArgs<BitmapFrame>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateResultMashupIconChange(BitmapFrame refOldValue, BitmapFrame refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Models selected when the dialog opened. It feeds both the mashup builder and the icon
        /// thumbnail, so both reflect that moment and not later selection changes.
        /// </summary>
        protected List<AbstractModel> m_lstSelection = new List<AbstractModel>();
        #endregion

        #region Commands

        /// <summary>
        /// Opens a folder browser and stores the picked folder in LocationPath.
        /// </summary>
        [Browsable(false)]
        public virtual IFWDelegateCommand SelectLocationCommand
        {
            get
            {
                return m_cmdSelectLocationCommand;
            }
        }
       
        /// <summary>
        /// Created in the constructor. It stays null until then, so the getter returns null for any
        /// code that runs earlier.
        /// </summary>
        protected IFWDelegateCommand m_cmdSelectLocationCommand = null;
        [Browsable(false)]
        public virtual IFWDelegateCommand ClearMashupExternalAssetAliasCommand
        {
            get
            {
                return m_cmdClearMashupExternalAssetAliasCommand;
            }
        }
       
        /// <summary>
        /// Created in the constructor. It is enabled only while an alias is selected.
        /// </summary>
        protected IFWDelegateCommand m_cmdClearMashupExternalAssetAliasCommand = null;
        #endregion

        /// <summary>
        /// Supplies every service this dialog resolves: stencils, selection, dialogs, client and
        /// player perspective.
        /// </summary>
        IIFWServicesLocator m_refServicesLocator = null;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set { m_refServicesLocator = value; }
        }

        /// <summary>
        /// The order matters here: the services locator is stored first because every later step
        /// resolves services through it, and the selection must be read before the builder runs
        /// over it.
        /// </summary>
        public SaveDesignAcceleratorDialogVM(IIFWServicesLocator refServicesLocator)
            : base(WindowType.Normal)
        {
            this.ServicesLocator = refServicesLocator;

            this.Title = "Create Design Accelerators";

            // Matching is case-insensitive because the email is lowered first. A match pre-fills
            // Author and turns expert mode on.
            if (IFWLicenseService.Instance.CustomerEmail.ToLower().EndsWith("@sellanex.com"))
            {
                Author = "SellaNex S.A";
                IsExpertMode = true;
            }
            else
            {
                // The field already starts false, so this assignment passes no validation and
                // raises nothing. It only makes the intent explicit.
                IsExpertMode = false;
            }
            // Starts from the configured server base URL with a fixed page appended. This is the
            // plain link used when no client service is registered.
            string strMcUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/Pricing.aspx";

            // When a client service is registered, the plain URL is replaced by the auto-login
            // form it returns, so the link in WarningMessage opens with the user already signed
            // in.
            if (m_refServicesLocator != null && m_refServicesLocator.HasService<IIFSClientService>())
            {
                strMcUrl = m_refServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strMcUrl);
            }
            WarningMessage = "Design Accelerator creation requires [url=" + strMcUrl + "]Composer Enterprise[/url]";


            // The archive location defaults to the current stencil folder until the user browses
            // elsewhere.
            LocationPath = ServicesLocator.Resolve<IStencilsService>().GetCurrentStencilFolder();

            m_cmdSelectLocationCommand = new IFWDelegateCommand(ExecuteSelectLocationCommand, CanExecuteSelectLocationCommand);

            m_cmdClearMashupExternalAssetAliasCommand = new IFWDelegateCommand(ExecuteClearMashupExternalAssetAliasCommand, CanExecuteClearMashupExternalAssetAliasCommand);

            // Snapshot of the selection. Selection changes after this point do not affect the
            // mashup or the icon.
            m_lstSelection = ServicesLocator.Resolve<ISelectionService>().GetSelectedModels();

            // The builder gets the same locator so it can resolve its own services.
            MashupBuilder refBuilder = new MashupBuilder(m_refServicesLocator);

            // These four flags widen the generated mashup beyond the bare selection: unreferenced
            // external assets and resources are included, dependencies are added for unreferenced
            // items, and a reference to the current space is included.
            refBuilder.MashupUnreferencedExternalAssets = true;

            refBuilder.MashupUnreferencedResources = true;

            refBuilder.AddDependenciesForUnreferencedItems = true;

            refBuilder.MashupCurrentSpaceReference = true;

            // Assigning through the property runs its change pattern, so ResultMashupChanged fires
            // with null as the old value.
            ResultMashup = refBuilder.Generate(m_lstSelection);

            // The field is already null at this point, so the validator rejects the assignment and
            // the alias description lists stay empty.
            MashupExternalAssetReferencedAsAlias = null;

            // Cleared before filling so the list holds only this mashup's assets.
            AvailableMashupExternalAssets.Clear();

            // Only roots of the external asset type are offered as alias candidates. For example,
            // roots made of two visuals and one external asset give a single choice.
            foreach (MashupExternalAssetModel refModel in ResultMashup.Roots.OfType<MashupExternalAssetModel>())
            {
                AvailableMashupExternalAssets.Add(refModel);
            }
        }

        /// <summary>
        /// Does nothing when the dialog service cannot be resolved, so LocationPath stays
        /// unchanged.
        /// </summary>
        protected void ExecuteSelectLocationCommand(object objArguments)
        {
            IDialogService refDialogService = ServicesLocator.Resolve<IDialogService>();

            if (refDialogService == null)
            {
                return;
            }

            // The current LocationPath is passed as the folder the browser opens on.
            IFolderBrowserResult refFolderBrowser = refDialogService.ShowFolderBrowserDialog("Select archive root folder", LocationPath, true);

            // A cancelled dialog, or an OK with an empty path, keeps the previous location.
            if (refFolderBrowser.Result == DialogResult.OK && !string.IsNullOrEmpty(refFolderBrowser.SelectedPath))
            {
                LocationPath = refFolderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// The location can be changed at any time.
        /// </summary>
        protected bool CanExecuteSelectLocationCommand(object objArguments)
        {
            return true;
        }

        /// <summary>
        /// Setting null through the property runs the alias hook, which empties both description
        /// lists.
        /// </summary>
        protected void ExecuteClearMashupExternalAssetAliasCommand(object objArguments)
        {
            MashupExternalAssetReferencedAsAlias = null;
        }
        /// <summary>
        /// Nothing to clear when no alias is set.
        /// </summary>
        protected bool CanExecuteClearMashupExternalAssetAliasCommand(object objArguments)
        {
            return MashupExternalAssetReferencedAsAlias != null;
        }

        #region Command shall be exec

        /// <summary>
        /// Writes the form values into ResultMashup before the base submit runs, so whatever the
        /// base submit triggers sees the configured mashup.
        /// </summary>
        protected override void ExecuteSubmitCommand(object objArguments)
        {
            ConfigureResultMashupAndIcon();
            
            base.ExecuteSubmitCommand(objArguments);
        }

        /// <summary>
        /// All four conditions must hold. Example: with an enterprise licence, no errors and
        /// Category "Forms", a Name of "   " still yields false because whitespace-only counts as
        /// missing.
        /// </summary>
        protected override bool CanExecuteSubmitCommand(object objArguments)
        {
            return errors.Count == 0 && IsAllowedToCreateDA && !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Category);
        }

        #endregion

        /// <summary>
        /// Empty hooks like this one exist so subclasses can react to each property change before
        /// bindings are notified.
        /// </summary>
        protected virtual void HandleLocationPathChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleAuthorChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleDescriptionChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleAvailableMashupExternalAssetsChanged(IFWObservableCollection<MashupExternalAssetModel> refOldValue, IFWObservableCollection<MashupExternalAssetModel> refNewValue)
        {
        }

        /// <summary>
        /// Runs on every accepted alias change, including the change to null.
        /// </summary>
        protected virtual void HandleMashupExternalAssetReferencedAsAliasChanged(MashupExternalAssetModel refOldValue, MashupExternalAssetModel refNewValue)
        {
            // The lists are cleared even when the new alias is null, so no stale rows from the
            // previous asset remain.
            AliasPropertiesDescriptions.Clear();

            AliasAttachmentsDescriptions.Clear();

            if (refNewValue != null)
            {
                // Example: a composite with three properties and one attachment yields three
                // property rows and one attachment row, each wrapping the model object itself so
                // submit can remove that exact item.
                foreach (PropertyModel refProperty in refNewValue.Composite.Properties)
                {
                    AliasPropertiesDescriptions.Add(new MashupAliasPropertyDefinition(refProperty));
                }

                foreach (AttachmentModel refAttachment in refNewValue.Composite.Attachments)
                {
                    AliasAttachmentsDescriptions.Add(new MashupAliasAttachmentDefinition(refAttachment));
                }
            }
        }

        protected virtual void HandleAliasPropertiesDescriptionsChanged(IFWObservableCollection<MashupAliasPropertyDefinition> refOldValue, IFWObservableCollection<MashupAliasPropertyDefinition> refNewValue)
        {
        }

        protected virtual void HandleAliasAttachmentsDescriptionsChanged(IFWObservableCollection<MashupAliasAttachmentDefinition> refOldValue, IFWObservableCollection<MashupAliasAttachmentDefinition> refNewValue)
        {
        }

        protected virtual void HandleResultMashupChanged(ModelsMashupModel refOldValue, ModelsMashupModel refNewValue)
        {
        }

        protected virtual void HandleResultMashupIconChanged(BitmapFrame refOldValue, BitmapFrame refNewValue)
        {
        }

        #region Other

        /// <summary>
        /// Called from ExecuteSubmitCommand. The metadata must be copied before the icon step,
        /// because the icon file name is built from ResultMashup.Name after it has been overwritten
        /// here.
        /// </summary>
        protected void ConfigureResultMashupAndIcon()
        {
            ResultMashup.Name = Name;

            ResultMashup.Author = Author;

            ResultMashup.Description = Description;

            ResultMashup.Category = Category;

            // The same case-insensitive domain test as in the constructor. A match gives a fixed
            // author id; anything else gives the licence user id as text.
            if(IFWLicenseService.Instance.CustomerEmail.ToLower().EndsWith("@sellanex.com"))
            {
                ResultMashup.AuthorId = "SellaNex";
            }
            else
            {
                ResultMashup.AuthorId = IFWLicenseService.Instance.UserId.ToString();
            }

            // Without an alias, the asset composites are left untouched.
            if (MashupExternalAssetReferencedAsAlias != null)
            {
                // Marks the chosen asset with the alias constant defined on
                // DesignLocalExternalAssetVM.
                MashupExternalAssetReferencedAsAlias.ContextAlias = DesignLocalExternalAssetVM.c_strALIAS_ASSOCIATED_IA;

                foreach (MashupAliasPropertyDefinition refAliasPropertyDefinition in AliasPropertiesDescriptions)
                {
                    // Items the user left unchecked are removed directly from the alias composite
                    // inside ResultMashup, so a submit changes the mashup itself.
                    if (!refAliasPropertyDefinition.IsIncluded)
                    {
                        MashupExternalAssetReferencedAsAlias.Composite.Properties.Remove(refAliasPropertyDefinition.Property);
                    }
                }

                foreach (MashupAliasAttachmentDefinition refAliasAttachmentDefinition in AliasAttachmentsDescriptions)
                {
                    if (!refAliasAttachmentDefinition.IsIncluded)
                    {
                        MashupExternalAssetReferencedAsAlias.Composite.Attachments.Remove(refAliasAttachmentDefinition.Attachment);
                    }
                }
            }

            // A preset icon is kept and only its file name is set. Otherwise a thumbnail is
            // attempted.
            if (ResultMashupIcon == null)
            {
                // Only the first VisualModel in selection order is used. Non-visual selections are
                // skipped, and with no visual selected the icon and ResultMashup.Icon are left as
                // they were.
                VisualModel refFirstSelectedVisualModel = m_lstSelection.Where(item => item is VisualModel).FirstOrDefault() as VisualModel;

                if (refFirstSelectedVisualModel != null)
                {
                    BitmapFrame refMashupIcon = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.CreatePngThumbnail(refFirstSelectedVisualModel);

                    // When thumbnail creation returns null, no icon is stored and
                    // ResultMashup.Icon keeps its previous value.
                    if (refMashupIcon != null)
                    {
                        ResultMashupIcon = refMashupIcon;
                        // The file name follows the mashup name, e.g. Name "Header" gives
                        // "Header.png".
                        ResultMashup.Icon = ResultMashup.Name + ".png";
                    }
                }
            }
            else
            {
                // The same naming rule applies to an icon that was supplied before submit.
                ResultMashup.Icon = ResultMashup.Name + ".png";
            }
        }
        #endregion
    }
}
