/*
 * Lists interface assets from an external-assets repository, plus two built-in entries, and adds
 * the user's selection to the current design presentation. Load resolves services, hooks the
 * drag-and-drop events, registers the show command, seeds the built-in items and then builds the
 * repository from a user folder and an installation folder. Setting Repository mirrors its
 * descriptors into Items through a synchronized collection. Items entering Items get their request
 * events hooked and, when unavailable, are also filed into one of two extra categories. Selected
 * items are routed by type to external-asset, CMS data store or shared-contract creation, and the
 * panel then hides and clears the selection. Excel workbooks, picked in a dialog or dropped, are
 * copied into the presentation's external-assets folder, a descriptor is generated and read from
 * the copy, and the assets it lists are created in the presentation.
 */
#region Includes

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.SystemCore;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.ExternalAssets.Repository;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Licensing;
using SellaNex.Monitoring;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;

#endregion

namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
	/// <summary>
	/// Class defining an view model of the repository of external assets
	/// </summary>
	[Export(typeof(IPanel))]
	[AssociatedPerspective(Perspective = "HTML")]
	[AssociatedPerspective(Perspective = ".NET")]
	public class InterfaceAssetsRepositoryPanel : PanelItemsCollectionVM
	{
		#region Constants

		/// <summary>
		/// The available extensions for excel files opening when using the dialog
		/// </summary>
		protected const string ExcelOpenFileFilter = "Excel file (*.xlsx)|*.xlsx";

		#endregion

		#region Fields

		/// <summary>
		/// The services that manages the ONLY instance of the presentation
		/// </summary>
		protected IPresentationService m_refPresentationService = null;

		/// <summary>
		/// The drag and drop manager
		/// </summary>
		protected IDragAndDropManager m_refDragAndDropManager = null;

		/// <summary>
		/// The synchronized collection of new external assets descriptors in Repository
		/// </summary>
		protected IFWSynchronizedCollection<ComposerExternalAssetDescriptor, AbstractRepositoryInterfaceAssetPanelItem> m_refRepositorySynchronizedItems = null;

		/// <summary>
		/// The unavailable category for external assets in repository
		/// </summary>
		protected UnavailableExternalAssetCategoryVM m_refUnavailableItemsCategory = null;

        /// <summary>
        /// The untestable category for external assets in repository
        /// </summary>
        protected UntestableExternalAssetCategoryVM m_refUntestableItemsCategory = null;

		#endregion


		#region Properties

		/// <summary>
		/// @copydoc IPanel.Name
		/// </summary>
		public override string Name
		{
			get
			{
				return "Select an Interface Asset";
			}
		}

		#endregion

		#region Properties : Repository

		/// <summary>
		/// Backing field for the Repository property
		/// </summary>
		protected ExternalAssetsRepository m_refRepository = null;

		/// <summary>
		/// Gets or sets the external assets repository
		/// </summary>
		public ExternalAssetsRepository Repository
		{
			get
			{
				return m_refRepository;
			}
			set
			{
				// The old value is captured before assignment so HandleRepositoryChanged can
				// detach from and clear the previous repository's synchronized collection.
				ExternalAssetsRepository refOldValue = m_refRepository;
				// Reference comparison: assigning the same instance does nothing, so the
				// synchronized collection is not rebuilt. A distinct instance always triggers a
				// full rebuild of the mirrored items.
				if (!Object.ReferenceEquals(m_refRepository, value))
				{
					m_refRepository = value;
					// Order matters: HandleRepositoryChanged rebuilds Items before PropertyChanged
					// and RepositoryChanged fire, so listeners already see the new repository's
					// items.
					HandleRepositoryChanged(refOldValue, m_refRepository);
					this.NotifyPropertyChanged("Repository");
					this.RaiseRepositoryChanged(refOldValue, m_refRepository);
				}
			}
		}

		/// <summary>
		/// Sets the method to be called when the External Assets Repository changes.
		/// </summary>
		public event IFWPropertyChangedEventHandler<ExternalAssetsRepository> RepositoryChanged;

		/// <summary>
		/// Raise the RepositoryChanged event.
		/// </summary>
		/// <param name="refOldValue">The old repository</param>
		/// <param name="refNewValue">The new repository</param>
		protected void RaiseRepositoryChanged(ExternalAssetsRepository refOldValue, ExternalAssetsRepository refNewValue)
		{
			// Skips raising when there are no subscribers; handlers receive both the old and the
			// new repository.
			if (this.RepositoryChanged != null)
			{
				this.RepositoryChanged(this, new IFWPropertyChangedEventArgs<ExternalAssetsRepository>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region Properties : Presentation

		/// <summary>
		/// Backing field for the Presentation property
		/// </summary>
		protected DesignLocalPresentationVM m_refPresentation = null;

		/// <summary>
		/// Gets or sets the local presentation
		/// </summary>
		public DesignLocalPresentationVM Presentation
		{
			get
			{
				return m_refPresentation;
			}
			set
			{
				DesignLocalPresentationVM refOldValue = m_refPresentation;
				// Same pattern as Repository. HandlePresentationChanged is empty here, so only the
				// two notifications happen unless a subclass overrides it.
				if (!Object.ReferenceEquals(m_refPresentation, value))
				{
					m_refPresentation = value;
					HandlePresentationChanged(refOldValue, m_refPresentation);
					this.NotifyPropertyChanged("Presentation");
					this.RaisePresentationChanged(refOldValue, m_refPresentation);
				}
			}
		}

		/// <summary>
		/// Sets the method to be called when the Presentation changes.
		/// </summary>
		public event IFWPropertyChangedEventHandler<DesignLocalPresentationVM> PresentationChanged;

		/// <summary>
		/// Raise the PresentationChanged event.
		/// </summary>
		/// <param name="refOldValue">The old presentation</param>
		/// <param name="refNewValue">The new presentation</param>
		protected void RaisePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
		{
			if (this.PresentationChanged != null)
			{
				this.PresentationChanged(this, new IFWPropertyChangedEventArgs<DesignLocalPresentationVM>(refOldValue, refNewValue));
			}
		}

		#endregion
   
		#region Properties : BuyLink
	
        /// <summary>
        /// Gets the customer email address
        /// </summary>
        public string CustomerEmail
        {
            get
            {
                // Falls back to an empty string when no license service instance exists.
                return IFWLicenseService.Instance != null ? IFWLicenseService.Instance.CustomerEmail : String.Empty;
            }
        }

        /// <summary>
        /// Gets the customer version
        /// </summary>
        public string EditionLevel
        {
            get
            {
                // Returns null, not an empty string, when there is no license service.
                // AddExcelExternalAsset checks IsNullOrEmpty before comparing with "FREE", so
                // monitoring reports are skipped in that case.
                return IFWLicenseService.Instance != null ? IFWLicenseService.Instance.EditionLevel.ToString() : null;
            }
        }
        #endregion

        #region Properties : AddSelectedItemsCommand

        /// <summary>
        /// Backing field for the AddSelectedItemsCommand property
        /// </summary>
        protected IFWDelegateCommand m_refAddSelectedItemsCommand = null;

        /// <summary>
        /// Gets or sets the command for add selected items to the Experience Tree.
        /// </summary>
        public IFWDelegateCommand AddSelectedItemsCommand
        {
            get
            {
                return m_refAddSelectedItemsCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refAddSelectedItemsCommand;
                // The default validation rejects only a reassignment of the same reference, so
                // setting the current command again raises no notifications. Subclasses can
                // override it to refuse other changes as well.
                if (this.ValidateAddSelectedItemsCommandChange(refOldValue, value))
                {
                    m_refAddSelectedItemsCommand = value;
                    this.HandleAddSelectedItemsCommandChanged(refOldValue, m_refAddSelectedItemsCommand);
                    this.NotifyPropertyChanged("AddSelectedItemsCommand");
                    this.RaiseAddSelectedItemsCommandChanged(refOldValue, m_refAddSelectedItemsCommand);
                }
            }
        }

        /// <summary>
        /// Sets the method to be called when the value of the AddSelectedItemsCommand property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> AddSelectedItemsCommandChanged;

        /// <summary>
        /// Raise the AddSelectedItemsCommandChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseAddSelectedItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.AddSelectedItemsCommandChanged != null)
            {
                this.AddSelectedItemsCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the value of AddSelectedItemsCommand property before the change.
        /// </summary>
        /// <param name="refOldValue">The current value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>False to cancel the change</returns>
        protected virtual bool ValidateAddSelectedItemsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // True only when the references differ; null replacing null counts as no change.
            return (!Object.ReferenceEquals(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Called when the value of AddSelectedItemsCommand property has already changed.
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleAddSelectedItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {}

        #endregion

        #region Properties : CloseCommand

        /// <summary>
        /// Backing field for the CloseCommand property
        /// </summary>
        protected IFWDelegateCommand m_refCloseCommand = null;

        /// <summary>
        /// Gets or sets the command for Close the Panel.
        /// </summary>
        public IFWDelegateCommand CloseCommand
        {
            get
            {
                return m_refCloseCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refCloseCommand;
                // Same validation, handler and notification sequence as AddSelectedItemsCommand.
                if (this.ValidateCloseCommandChange(refOldValue, value))
                {
                    m_refCloseCommand = value;
                    this.HandleCloseCommandChanged(refOldValue, m_refCloseCommand);
                    this.NotifyPropertyChanged("CloseCommand");
                    this.RaiseCloseCommandChanged(refOldValue, m_refCloseCommand);
                }
            }
        }

        /// <summary>
        /// Sets the method to be called when the value of the CloseCommand property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> CloseCommandChanged;

        /// <summary>
        /// Raise the CloseCommandChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseCloseCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.CloseCommandChanged != null)
            {
                this.CloseCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the value of CloseCommand property before the change.
        /// </summary>
        /// <param name="refOldValue">The current value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>False to cancel the change</returns>
        protected virtual bool ValidateCloseCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (!Object.ReferenceEquals(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Called when the value of CloseCommand property has already changed.
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleCloseCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {}

        #endregion

		#region Constructors


		/// <summary>
		/// Constructor
		/// </summary>
		public InterfaceAssetsRepositoryPanel()
			: base()
		{
			// Multiple selection is needed because AddInterfaceAssetsToExperience walks every
			// selected item and adds them all in one pass.
			this.AllowMultipleSelection = true;

            // Both commands are created before Load runs. Their handlers use ServicesLocator and
            // Presentation, which are only populated by Load, so they must not execute earlier.
            this.AddSelectedItemsCommand = new IFWDelegateCommand(ExecuteAddSelectedItemsCommand);

            this.CloseCommand = new IFWDelegateCommand(ExecuteCloseCommand);

			// Default sort is by SortName, ascending, and it is also applied to categories. It is
			// added to SortModes and then activated.
			PanelSortMode defaultSortMode = new PanelSortMode()
			{
				ApplyToCategories = true,
				PropertyPath = "SortName", 
				Ascending = true
			};
			this.SortModes.Add(defaultSortMode);
			defaultSortMode.IsActive = true;

			// The help view model starts visible; SetDefaultSettingsValues also forces the help
			// settings visible when they exist.
			this.Help = new SellaNex.Composer.Common.Workspace.Help.PanelHelpVM(this)
							{
								IsVisible = true
							};
		}

		#endregion

		#region Methods : Load

		/// <summary>
		/// @copydoc ILoadableComponent.Load
		/// </summary>
		/// <param name="services">The field that defines the current services locator</param>
		public override void Load(IIFWServicesLocator services)
		{
			// The base Load runs first so that ServicesLocator is set before any Resolve call
			// below.
			base.Load(services);

			// Items is replaced with a fresh collection before the built-in entries and repository
			// items are added, so nothing from an earlier state survives a reload.
			this.Items = new IFWObservableCollection<IPanelItemVM>();
			m_refPresentationService = this.ServicesLocator.Resolve<IPresentationService>();
			m_refDragAndDropManager = this.ServicesLocator.Resolve<IDragAndDropManager>();

			// The drag-and-drop manager is optional. Without it, drops are not handled and Excel
			// imports skip the DropExternalAsset step.
			if(m_refDragAndDropManager != null)
			{
				m_refDragAndDropManager.PanelItemDropped += OnPanelItemDropped;
				m_refDragAndDropManager.ExcelFilesDropped += OnExcelFilesDropped;
			}

			// Registers the panel's show command under this key with the extension command
			// service, so the panel can be opened through that service.
			this.ServicesLocator.Resolve<IExtensionCommandService>().AddCommand("SHOW_IA_REPOSITORY_COMMAND", this.ShowCommand);
			
			// Order matters: the built-in Excel and analytics entries are added and Presentation
			// is set before InitializeRepository appends the repository's items and hands the
			// repository to the presentation service.
			InitializeAvailableInterfaceAssets();
		    InitializeRepository();
		}

		#endregion

		#region Methods : Settings

		/// <summary>
		/// @copydoc IPanel.SetDefaultSettingsValues
		/// </summary>
		public override void SetDefaultSettingsValues()
		{
			// The item size starts at the maximum of 65, so items are shown at full size by
			// default.
			this.Settings.ItemsSettings.MaxItemSize = 65;
			this.Settings.ItemsSettings.ItemsSize = this.Settings.ItemsSettings.MaxItemSize;

            // Default panel geometry is 500 by 700, with a minimum of 250 by 300.
            this.Settings.Width = 500.0;
            this.Settings.Height = 700.0;
            this.Settings.MinWidth = 250.0;
            this.Settings.MinHeight = 300.0;

            this.Settings.Zone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.FirstColumn;

			// HelpSettings may be null, so help visibility is forced only when the settings object
			// exists.
			if (this.Settings.HelpSettings != null)
			{
				this.Settings.HelpSettings.IsVisible = true;
			}
		}

		/// <summary>
		/// @copydoc IPanel.UpgradeSettings
		/// </summary>
		/// <param name="panelSettings">The field defining the settings of the current panel</param>
		/// <param name="fromVersion">The current version of Composer</param>
		/// <param name="toVersion">The version of Composer to upgrade to</param>
		public override void UpgradeSettings(SellaNex.Composer.Common.Workspace.Settings.PanelSettings panelSettings, int fromVersion, int toVersion)
		{
			
		}

		#endregion

		#region Methods

		/// <summary>
		/// Called when the categories of the current InterfaceAssetsRepositoryPanel changed.
		/// </summary>
		/// <param name="refOldValue">The old InterfaceAssetsRepository.Items</param>
		/// <param name="refNewValue">The new InterfaceAssetsRepository.Items</param>
		protected override void HandleCategoriesChanged(IFWObservableCollection<IPanelItemsCategoryVM> refOldValue, IFWObservableCollection<IPanelItemsCategoryVM> refNewValue)
		{
			// When an old categories collection is replaced, the references to the two special
			// categories are dropped because they belonged to that old collection.
			if (refOldValue != null)
			{
				m_refUnavailableItemsCategory = null;
                m_refUntestableItemsCategory = null;
			}

			// The special categories are added through this.Categories after the base handler has
			// processed the change.
			base.HandleCategoriesChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				// Each new categories collection gets fresh unavailable and untestable categories,
				// expanded from the start. OnItemAdded and OnItemRemoved keep them filled.
				m_refUnavailableItemsCategory = new UnavailableExternalAssetCategoryVM();
				m_refUnavailableItemsCategory.IsExpanded = true;
				this.Categories.Add(m_refUnavailableItemsCategory);
			    
                m_refUntestableItemsCategory = new UntestableExternalAssetCategoryVM();
                m_refUntestableItemsCategory.IsExpanded = true;
                this.Categories.Add(m_refUntestableItemsCategory);
			}
		}
		
		#endregion

		#region IFWService overload

		#region Methods

		/// <summary>
		/// Called when a new item has been added to the current sub-service.
		/// </summary>
		/// <param name="sender">The item that triggers the event</param>
		/// <param name="args">The parameter of the event</param>
		protected override void OnItemAdded(object sender, IFWGenericEventArgs<object> args)
		{
			// The base handling runs first; only then are the item's events hooked and the item
			// filed into a special category.
			base.OnItemAdded(sender, args);

		    // Only repository asset items carry the request events. Both the built-in entries and
		    // the repository entries qualify, and any other panel item gets base handling only.
		    var refPanelItem = args.Param as AbstractRepositoryInterfaceAssetPanelItem;

			if (refPanelItem != null)
			{
				// Each item can ask the panel to add its external asset, a data store or a shared
				// contract, or to close. OnItemRemoved unhooks the same four handlers, so these
				// two lists must stay paired.
				refPanelItem.ExternalAssetToAddToPresentation += OnExternalAssetToAddToPresentationTreeEvent;
				refPanelItem.DataStoreInstanceToAddToPresentation += OnDataStoreInstanceToAddToPresentation;
				refPanelItem.SharedContractInstanceToAddToPresentation += OnSharedContractInstanceToAddToPresentation;
				refPanelItem.ClosePanelEvent += OnClosePanelEvent;

				// Unavailable items are filed by reason. If a plugin is needed, the item goes to
				// untestable; otherwise, if it requires a higher edition, it goes to unavailable.
				// The plugin test wins when both flags are set, and an unavailable item with
				// neither flag joins no special category.
				if (!refPanelItem.IsAvailable)
				{
					if (refPanelItem.IsPluginNeeded)
					{
                        // The category is null while no categories collection exists; the item is
                        // then listed only in Items.
                        if (m_refUntestableItemsCategory != null)
                        {
                            m_refUntestableItemsCategory.Items.Add(refPanelItem);
                        }
					}
					else if (refPanelItem.IsHigherEdition)
					{
						if (m_refUnavailableItemsCategory != null)
						{
							m_refUnavailableItemsCategory.Items.Add(refPanelItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when an item is about to be removed from the current sub-service.
		/// </summary>
		/// <param name="sender">The item that triggers the event</param>
		/// <param name="args">The parameter of the event</param>
		protected override void OnItemRemoved(object sender, IFWGenericEventArgs<object> args)
		{
			// Base handling runs first, then the item is unhooked and taken out of its special
			// category.
			base.OnItemRemoved(sender, args);

		    var refPanelItem = args.Param as AbstractRepositoryInterfaceAssetPanelItem;

			if (refPanelItem != null)
			{
				refPanelItem.ExternalAssetToAddToPresentation -= OnExternalAssetToAddToPresentationTreeEvent;
				refPanelItem.DataStoreInstanceToAddToPresentation -= OnDataStoreInstanceToAddToPresentation;
				refPanelItem.SharedContractInstanceToAddToPresentation -= OnSharedContractInstanceToAddToPresentation;
				refPanelItem.ClosePanelEvent -= OnClosePanelEvent;

				// Uses the same flag tests as OnItemAdded, so the item leaves the category it was
				// filed into when it was added.
				if (!refPanelItem.IsAvailable)
				{
					if (refPanelItem.IsPluginNeeded)
					{
                        if (m_refUntestableItemsCategory != null)
                        {
                            m_refUntestableItemsCategory.Items.Remove(refPanelItem);
                        }
					}
					else if (refPanelItem.IsHigherEdition)
					{
						if (m_refUnavailableItemsCategory != null)
						{
							m_refUnavailableItemsCategory.Items.Remove(refPanelItem);
						}
					}
				}
			}
		}

		#endregion

		#endregion

		#region IIFWObservableObject overload

		#region Methods

		/// <summary>
		/// Create a PanelItemsCategoryVM instance with the given name
		/// </summary>
		/// <param name="categoryName">Name of the category to create</param>
		/// <returns>The category instance</returns>
		protected override IPanelItemsCategoryVM CreateCategory(string categoryName)
		{
			// Categories created by the base panel are external-asset categories.
			return new ExternalAssetCategoryVM(categoryName);
		}

		#endregion

		#endregion

		#region Event Handlers

		/// <summary>
		/// Handle Presentation's changes
		/// </summary>
		/// <param name="sender">The object that thrown the event</param>
		/// <param name="e">The new Presentation</param>
		protected void OnPresentationChanged(object sender, IFWPropertyChangedEventArgs<DesignLocalPresentationVM> e)
		{
			// Keeps Presentation in step with the presentation service; this handler is subscribed
			// in InitializeAvailableInterfaceAssets.
			this.Presentation = e.NewValue;
		}

		protected void OnExternalAssetToAddToPresentationTreeEvent(object sender, IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem> args)
		{
			// Passes true, so an Excel entry among the selected items is added as an ordinary
			// external asset instead of opening the file dialog.
			AddInterfaceAssetsToExperience(true);
		}

		protected void OnDataStoreInstanceToAddToPresentation(object sender, IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem> args)
		{
			// A data store is created only when the presentation model has no CMS items yet; a
			// missing model counts as having none.
			var refPresentationModel = this.ServicesLocator.Resolve<IPresentationService>().PresentationModel;
			AddDataStoreInstance(args.Param, refPresentationModel != null ? refPresentationModel.CMSItems.Any() : false);
			// The panel closes whether or not a data store was created.
			ClosePanel();
		}

		protected void OnSharedContractInstanceToAddToPresentation(object sender, IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem> args)
		{
			// The created contract is not used here, and the panel closes regardless of the
			// outcome.
			AddSharedContract(args.Param);
			ClosePanel();
		}

		protected void OnClosePanelEvent(object sender, IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem> e)
		{
			ClosePanel();
		}

		protected void OpenExcelFiles()
		{
			// The dialog is limited to .xlsx files and single selection. FileNames is read only
			// after OK, and the loop runs once for each chosen file.
			var refDialogService = this.ServicesLocator.Resolve<IDialogService>();
			var openFileDialogSettings = new OpenFileDialogSettings
												{
													Filters = InterfaceAssetsRepositoryPanel.ExcelOpenFileFilter,
													Title = "Import Excel file",
													Multiselection = false,
													RestoreDirectory = true,
													CheckFileExists = true,
													CheckPathExists = true
												};

			var dialogResult = refDialogService.ShowOpenFileDialog(openFileDialogSettings);
			if (dialogResult == DialogResult.OK)
			{
				foreach (var strFile in openFileDialogSettings.FileNames)
				{
					// Each workbook import is recorded as its own undo action.
					UndoHelper.TryStartActionRecording(this.ServicesLocator, "Add Excel external asset.");

					// External asset
					AddExcelExternalAsset(strFile);

					// AddExcelExternalAsset catches exceptions from its import steps, so recording
					// is also stopped after a failed import.
					UndoHelper.TryStopActionRecording(this.ServicesLocator);
				}
			}
		}

		protected void OnRepositorySynchronizedItemAdded(object sender, IFWGenericEventArgs<object> args)
		{
			// Repository items that appear after the initial fill are pushed into Items, which
			// runs OnItemAdded for them.
			var pItem = args.Param as AbstractRepositoryInterfaceAssetPanelItem;
			if (pItem != null)
			{
				// Items arriving here are added without the converter check applied during the
				// initial fill in HandleRepositoryChanged.
				this.Items.Add(pItem);
			}
		}

		protected void OnRepositorySynchronizedItemRemoved(object sender, IFWGenericEventArgs<object> args)
		{
			var pItem = args.Param as AbstractRepositoryInterfaceAssetPanelItem;
			if (pItem != null)
			{
				// Removing the item from Items runs OnItemRemoved, which unhooks its events and
				// takes it out of any special category.
				this.Items.Remove(pItem);
			}
		}

		#endregion Event Handlers

		#region Handlers

		private void OnPanelItemDropped(object sender, IFWGenericEventArgs<IPanelItemVM> e)
		{
			// For a dropped repository entry with a drop target, the asset is created first and
			// then set as the dragged data before Drop runs, so the target receives the created
			// asset instead of the repository entry. Other repository items that are not
			// ExternalAssetsRepositoryItemVM run their own AddExternalAssetToPresentation command.
			if (e.Param is ExternalAssetsRepositoryItemVM)
			{
				if (m_refDragAndDropManager != null && m_refDragAndDropManager.DropTarget != null)
				{
					var refExternalAsset = AddExternalAsset(m_refDragAndDropManager.DraggedData as ExternalAssetsRepositoryItemVM);

					m_refDragAndDropManager.SetDraggedData(refExternalAsset);
					m_refDragAndDropManager.Drop.Execute(null);
				}
				else
				{
					// Without a drop target, the asset is only created in the presentation.
					AddExternalAsset(m_refDragAndDropManager.DraggedData as ExternalAssetsRepositoryItemVM);
				}
			}
			else if (e.Param is AbstractRepositoryInterfaceAssetPanelItem)
			{
				(e.Param as AbstractRepositoryInterfaceAssetPanelItem).AddExternalAssetToPresentation.Execute(null);
			}
		}

		private void OnExcelFilesDropped(object sender, IFWGenericEventArgs<List<string>, List<string>> args)
		{
			// FirstParam lists the dropped workbook paths, and SecondParam lists extra dropped
			// files copied beside each workbook. Each workbook runs through its own import.
			if ((args.FirstParam != null) && args.FirstParam.Any())
			{
				foreach (var strExcelPath in args.FirstParam)
				{
					// Excel (external asset + EA data store)
					AddExcelExternalAsset(strExcelPath, args.SecondParam);
				}
			}
		}
		#endregion Handlers

		#region Commands

		private void ExecuteAddSelectedItemsCommand(object param)
		{
		    // Uses the default flag of false, so a selected Excel entry opens the file dialog.
		    AddInterfaceAssetsToExperience();
		}

        private void ExecuteCloseCommand(object param)
        {
            // Closing only hides the panel and clears the selection; the items and their hooks
            // remain.
            this.ClosePanel();
        }

		#endregion

		#region Private methods

		private void InitializeRepository()
		{

            // The built-in assets folder is Resources\Interface Assets beside this assembly. If no
            // directory can be taken from the assembly location, the folder path stays empty.
            String executionPath = Path.GetDirectoryName(GetType().Assembly.Location);
            String interfaceAssetsFolder = String.Empty;
            if (executionPath != null)
			{
                interfaceAssetsFolder = System.IO.Path.Combine(executionPath, @"Resources", @"Interface Assets");
			}

            // The user folder sits under the user's Personal (Documents) folder and is created if
            // missing. If creation fails, the error is reported through the file exception service
            // and the method returns early, so Repository stays unset.
            String userInterfaceAssetsFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), @"TelveFen", @"Interface Assets");
            var refFileExceptionService = this.ServicesLocator.Resolve<IFileExceptionService>();
            if (!Directory.Exists(userInterfaceAssetsFolder))
            {
                try
                {
                    Directory.CreateDirectory(userInterfaceAssetsFolder);
                }
                catch (UnauthorizedAccessException unauthorizedException)
                {
                    refFileExceptionService.InformFileError("Unable to initialize the Interface Assets", unauthorizedException);
                    return;
                }
                catch (IOException ioException)
                {
                    refFileExceptionService.InformFileError("Unable to initialize the Interface Assets", ioException);
                    return;
                }
            }
            
            // The user folder is listed first, then the installation folder, and the repository
            // receives them in that order.
            string[] directoryList = new string[] { userInterfaceAssetsFolder, interfaceAssetsFolder };
            this.Repository = new ExternalAssetsRepository(this.ServicesLocator, directoryList);
			// The presentation service receives the same repository instance.
			// m_refPresentationService was resolved earlier in Load.
			m_refPresentationService.ExternalAssetsRepository = this.Repository;
		}

		private void InitializeAvailableInterfaceAssets()
		{
			// The two built-in entries are listed regardless of what the repository contains.
			this.Items.Add(new ExcelExternalAssetsRepositoryItemVM(this.ServicesLocator));
            this.Items.Add(new EnterpriseAnalyticsExternalAssetsRepositoryItemVM(this.ServicesLocator));

            // Re-resolves the service already obtained in Load. Presentation is taken from it here
            // and kept current through the PresentationChanged subscription.
            m_refPresentationService = this.ServicesLocator.Resolve<IPresentationService>();
			this.Presentation = m_refPresentationService.Presentation;

			m_refPresentationService.PresentationChanged += OnPresentationChanged;
		}

		/// <summary>
		/// Handles repository's change.
		/// </summary>
		/// <param name="refOldValue">The old repository</param>
		/// <param name="refNewValue">The new repository</param>
		protected virtual void HandleRepositoryChanged(ExternalAssetsRepository refOldValue, ExternalAssetsRepository refNewValue)
		{
			// For the old repository, the handlers are unsubscribed first. Then each mirrored item
			// is removed from Items, which runs OnItemRemoved, and the synchronized collection is
			// disposed and cleared.
			if (refOldValue != null)
			{
				if (m_refRepositorySynchronizedItems != null)
				{
					m_refRepositorySynchronizedItems.ItemAdded -= OnRepositorySynchronizedItemAdded;
					m_refRepositorySynchronizedItems.ItemRemoved -= OnRepositorySynchronizedItemRemoved;

					// Clear items
					foreach(var repositoryItem in m_refRepositorySynchronizedItems)
					{
						this.Items.Remove(repositoryItem);
					}

					m_refRepositorySynchronizedItems.Dispose();
					m_refRepositorySynchronizedItems = null;
				}
			}

			if (refNewValue != null)
			{
				// The synchronized collection follows the repository's "ExternalAssetDescriptors"
				// property. For each descriptor, the evaluate callback decides whether to keep it
				// (always yes here), the create callback builds an item, and the finalize callback
				// disposes items on the main thread.
				m_refRepositorySynchronizedItems = new IFWSynchronizedCollection<ComposerExternalAssetDescriptor, AbstractRepositoryInterfaceAssetPanelItem>(
					refNewValue
					, "ExternalAssetDescriptors"
					, EvaluateExternalAssetItemCreation
					, CreateExternalAssetItem
					, FinalizeExternalAssetItem);
				
				// The initial fill skips descriptors whose summary marks them as converters.
				// Handlers are subscribed only after this loop, so existing entries are not added
				// a second time through OnRepositorySynchronizedItemAdded.
				foreach(var repositoryItem in m_refRepositorySynchronizedItems)
				{
					if (!(repositoryItem as ExternalAssetsRepositoryItemVM).Descriptor.Summary.IsConverter)
						this.Items.Add(repositoryItem);
				}

				m_refRepositorySynchronizedItems.ItemAdded += OnRepositorySynchronizedItemAdded;
				m_refRepositorySynchronizedItems.ItemRemoved += OnRepositorySynchronizedItemRemoved;
			}
		}

		/// <summary>
		/// Handles model's change.
		/// </summary>
		/// <param name="refOldValue">The old model</param>
		/// <param name="refNewValue">The new model</param>
		protected virtual void HandlePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
		{
		}

		/// <summary>
		/// Evaluates an external asset item candidate.
		/// </summary>
		/// <param name="refCandidate">The external asset item candidate</param>
		/// <returns>True to keep the external asset item candidate</returns>
		protected bool EvaluateExternalAssetItemCreation(ComposerExternalAssetDescriptor refCandidate)
		{
			// Every descriptor is accepted, so each one in the repository gets an item.
			return true;
		}

		/// <summary>
		/// Create an external asset item from a source
		/// </summary>
		/// <param name="refSource">The external asset descriptor</param>
		/// <returns>The corresponding external asset item</returns>
		protected ExternalAssetsRepositoryItemVM CreateExternalAssetItem(ComposerExternalAssetDescriptor refSource)
		{
			// Each descriptor becomes an ExternalAssetsRepositoryItemVM bound to this panel's
			// services locator.
			return new ExternalAssetsRepositoryItemVM(ServicesLocator, refSource);
		}

		/// <summary>
		/// Finalize an external asset item
		/// </summary>
		/// <param name="refItem">The external asset item</param>
		protected void FinalizeExternalAssetItem(AbstractRepositoryInterfaceAssetPanelItem refItem)
		{
            // Item disposal is marshalled to the main thread. Without an invocation service, the
            // item is not disposed here.
            if (this.ServicesLocator.HasService<IIFWInvokationService>())
            {
                var refInvoker = this.ServicesLocator.Resolve<IIFWInvokationService>();
                refInvoker.InvokeOnMainThread(() => refItem.Dispose());
            }
		}

        private void ClosePanel()
        {
            // The selection is cleared before hiding, so reopening the panel starts with nothing
            // selected.
            this.UnselectAllItems();

            this.IsVisible = false;
        }

        private void AddInterfaceAssetsToExperience(bool bHasExcelAlreadyBeenAdded = false)
        {
            // Selected items are split into three lists by type. CMS default and analytics entries
            // are tested before the general case, so they never reach AddExternalAsset.
            var lstExfAssetItemsToAdd = new IFWObservableCollection<AbstractRepositoryInterfaceAssetPanelItem>();
			var lstDataStoreInstanceToAdd = new IFWObservableCollection<AbstractRepositoryInterfaceAssetPanelItem>();
			var lstSharedContractInstanceToAdd = new IFWObservableCollection<AbstractRepositoryInterfaceAssetPanelItem>();
            foreach (var item in this.Items)
            {
				if (item is AbstractRepositoryInterfaceAssetPanelItem && (item as AbstractRepositoryInterfaceAssetPanelItem).IsSelected)
				{
                    if (item is CMSDefaultExternalAssetsRepositoryItemVM)
                    {
                        lstDataStoreInstanceToAdd.Add(item as CMSDefaultExternalAssetsRepositoryItemVM);
                    }
                    else if (item is EnterpriseAnalyticsExternalAssetsRepositoryItemVM)
                    {
                        lstSharedContractInstanceToAdd.Add(item as EnterpriseAnalyticsExternalAssetsRepositoryItemVM);
                    }
                    else
                    {
                        lstExfAssetItemsToAdd.Add(item as AbstractRepositoryInterfaceAssetPanelItem);
                    }
				}
            }

			// Nothing is added without a presentation, but the panel still closes at the end.
			if (m_refPresentation != null && lstExfAssetItemsToAdd.Any())
            {
                foreach (var item in lstExfAssetItemsToAdd)
                {
                    // An Excel entry with the flag false opens the dialog instead of being added
                    // directly. For example, selecting Excel and one repository asset opens the
                    // dialog once and adds the other asset normally.
                    if (item is ExcelExternalAssetsRepositoryItemVM && !bHasExcelAlreadyBeenAdded)
                    {
                        OpenExcelFiles();
                    }
                    else
                    {
                        // AddExternalAsset records its own undo action for the assets it creates.
                        AddExternalAsset(item);
                    }
                }
            }

            if (m_refPresentation != null && lstDataStoreInstanceToAdd.Any())
            {
				// Evaluated once before the loop; a missing presentation model counts as having no
				// CMS items.
				var bCMSModelAlreadyExisting = this.ServicesLocator.Resolve<IPresentationService>().PresentationModel != null ? this.ServicesLocator.Resolve<IPresentationService>().PresentationModel.CMSItems.Any() : false;
                foreach (var item in lstDataStoreInstanceToAdd)
                {
                    // Each data store addition is recorded as its own undo action, and the same
                    // applies to shared contracts below.
                    UndoHelper.TryStartActionRecording(this.ServicesLocator, "Add DataStore instance.");

					AddDataStoreInstance(item, bCMSModelAlreadyExisting); 
						
                    UndoHelper.TryStopActionRecording(this.ServicesLocator);
                }
            }

            if (m_refPresentation != null && lstSharedContractInstanceToAdd.Any())
            {
                foreach (var item in lstSharedContractInstanceToAdd)
                {
                    UndoHelper.TryStartActionRecording(this.ServicesLocator, "Add shared contract instance.");

                    AddSharedContract(item); 
						
                    UndoHelper.TryStopActionRecording(this.ServicesLocator);
                }
            }
            
            this.ClosePanel();
        }

		private DesignLocalExternalAssetVM AddExternalAsset(AbstractRepositoryInterfaceAssetPanelItem refRepositoryItem)
		{
			DesignLocalExternalAssetVM refExternalAsset = null;

			// The catalog is looked up by the descriptor's name among the presentation's available
			// catalogs. A catalog that is already registered is reused without deployment.
			var refCatalogDescriptor = refRepositoryItem.GetCatalogDescriptor();
			var refCatalog = (this.Presentation.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.GetDesignCatalogByName(refCatalogDescriptor.Name);

			// Catalog doesn't exist => add
			if (refCatalog == null)
			{
				string strCatalogPath = null;

				// Items that need deployment are copied into the presentation's external-assets
				// folder by Repository.Deploy, which returns the catalog path. Other items use the
				// descriptor's source path in place. A null path leaves the catalog null, and
				// nothing is added.
				if (refRepositoryItem.NeedsDeployment)
				{
					// Retrieve external asset and deploy in presentation external assets folder
					string strPresentationExternalAssetsFolder = (this.Presentation.Definition as DesignLocalPresentationDefinitionVM).PresentationFolders.GetAbsoluteExternalAssetsFolder();
					strCatalogPath = this.Repository.Deploy(refCatalogDescriptor, strPresentationExternalAssetsFolder);
				}
				else
				{
					strCatalogPath = refCatalogDescriptor.Descriptor.Source.LocalPath;
				}

				// Retrieve catalog
				if (strCatalogPath != null)
				{
					refCatalog = (this.Presentation.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.RegisterAvailableCatalog(strCatalogPath);
				}
			}

			// Catalog exists => add external asset
			if (refCatalog != null)
			{
				// Each descriptor is looked up in the catalog by its summary name, and names not
				// found are skipped. The method returns the last asset created, or null if none
				// was created.
				var externalAssetDescriptorCollection = refRepositoryItem.GetExternalAssetDescriptors();

				// All assets of one repository item are recorded as a single undo action.
				UndoHelper.TryStartActionRecording(this.ServicesLocator, "Add External assets.");

				foreach (var refExternalAssetDescriptor in externalAssetDescriptorCollection)
				{
					DesignCatalogExternalAssetVM refCatalogExternalAsset = refCatalog.GetExternalAsset(refExternalAssetDescriptor.Summary.Name);
					if (refCatalogExternalAsset != null)
					{
						refExternalAsset = this.Presentation.CreateExternalAsset(refCatalogExternalAsset);
					}
				}

				UndoHelper.TryStopActionRecording(this.ServicesLocator);
			}

			return refExternalAsset;
		}

        private void AddDataStoreInstance(AbstractRepositoryInterfaceAssetPanelItem refDataStoreItem, bool bCMSAlreadyExisting = false)
        {
            // Only CMS default items create a data store, and only when no CMS items exist yet;
            // the store is built from a new, empty CMSModel.
            if (this.Presentation != null && refDataStoreItem is CMSDefaultExternalAssetsRepositoryItemVM && !bCMSAlreadyExisting)
            {
                this.Presentation.CreateCmsDataStore(new CMSModel());
            }
        }

        private DesignLocalSharedContractVM AddSharedContract(AbstractRepositoryInterfaceAssetPanelItem refRepositoryItem)
        {
            DesignLocalSharedContractVM refSharedContract = null;

            // Needs an analytics entry and a PresentationModel. The contract is looked up by
            // domain and created, named "Data Tracking", only when absent. If it already exists,
            // null is returned and nothing is created.
            if (this.Presentation != null && refRepositoryItem is EnterpriseAnalyticsExternalAssetsRepositoryItemVM && this.Presentation.Model is PresentationModel)
            {
                var refContractModel = (this.Presentation.Model as PresentationModel).GetContractByDomain("EnterpriseAnalytics");
                if (refContractModel == null)
                {
                    refContractModel = new ContractModel();
                    refContractModel.Name = "Data Tracking";
                    refContractModel.Domain = "EnterpriseAnalytics";
                    refSharedContract = this.Presentation.CreateSharedContract(refContractModel);
                } 
            }
            return refSharedContract;
        }
		
		private DesignLocalExternalAssetVM AddExcelExternalAsset(string strExcelPath, List<string> lstAdditionalFiles = null)
		{
			DesignLocalExternalAssetVM refExternalAsset = null;

			string strOutputExcelFolder = null;
			string strOutputExcelFile = null;
			var bExcelAlreadyExist = false;

			try
			{
				// Create an output folder (with uniquename + excel extension)
				var externalAssetsPresentationPath = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteExternalAssetsFolder();
				// The output folder is named after the workbook plus its extension without the
				// dot. For example, folder A and workbook Sales.xlsx give A\Sales_xlsx. A path
				// with no extension makes Substring(1) throw, which the catch below turns into the
				// error message.
				strOutputExcelFolder = externalAssetsPresentationPath + "\\"
										+ Path.GetFileNameWithoutExtension(strExcelPath) + "_" + Path.GetExtension(strExcelPath).Substring(1);

				// Existence is recorded before creating the folder. It marks a re-import under the
				// same workbook name, which only refreshes the files and reports an update. It
				// also keeps the error path from deleting a folder that existed before this
				// import.
				bExcelAlreadyExist = Directory.Exists(strOutputExcelFolder);
				Directory.CreateDirectory(strOutputExcelFolder);
				
				// Copy the original excel file in this
				strOutputExcelFile = strOutputExcelFolder + "\\" + System.IO.Path.GetFileName(strExcelPath);
				// An existing copy of the workbook is overwritten.
				System.IO.File.Copy(strExcelPath, strOutputExcelFile, true);

				// Copy additional files
				CopyExcelAdditionalFiles(strOutputExcelFolder, lstAdditionalFiles);

				// Generate IIFD file
				var strOutputDescriptorPath = strOutputExcelFolder + "\\" + System.IO.Path.GetFileNameWithoutExtension(strExcelPath) + ".ifd";
				var refDescriptorManager = this.ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
				// The descriptor is generated beside the copied workbook; in the example above,
				// this gives A\Sales_xlsx\Sales.ifd.
				refDescriptorManager.GenerateDescriptor(strOutputExcelFile, strOutputDescriptorPath);

				// Only a first import reads the descriptor and creates assets; a re-import just
				// refreshes the folder's files in place.
				if (!bExcelAlreadyExist)
				{
					// Validate and retrieve the external IIFD descriptor
					var refExternalAssetDescriptor = refDescriptorManager.ReadDescriptor(new Uri(strOutputDescriptorPath, UriKind.RelativeOrAbsolute), false);

					// The declared available catalog's path: in Presentation Dir
					var refCatalogDescriptor = new ComposerCatalogDescriptor(refExternalAssetDescriptor);

					// Same catalog lookup as AddExternalAsset. When the catalog is missing, it is
					// registered from the descriptor's source path without any deployment step.
					var refCatalog = (this.Presentation.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.GetDesignCatalogByName(refCatalogDescriptor.Name);
					if (refCatalog == null)
					{
						var strCatalogPath = refCatalogDescriptor.Descriptor.Source.LocalPath;
						if (strCatalogPath != null)
						{
							refCatalog = (this.Presentation.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.RegisterAvailableCatalog(strCatalogPath);
						}
					}

					if ((refCatalog != null) && (refCatalogDescriptor != null)
						&& (refCatalogDescriptor.ExternalAssets != null))
					{
						var externalAssetDescriptorCollection = refCatalogDescriptor.ExternalAssets;

						foreach (var refAssetDescriptor in externalAssetDescriptorCollection)
						{
							var refCatalogExternalAsset = refCatalog.GetExternalAsset(refAssetDescriptor.Summary.Name);
							if (refCatalogExternalAsset != null)
							{
								refExternalAsset = this.Presentation.CreateExternalAsset(refCatalogExternalAsset);
								// Each created asset is also handed to the drag-and-drop manager
								// when one is present.
								if (m_refDragAndDropManager != null && refExternalAsset != null)
								{
									m_refDragAndDropManager.DropExternalAsset(refExternalAsset);
								}
							}
						}
					}

					// Monitoring
					if (!String.IsNullOrEmpty(EditionLevel) && EditionLevel == "FREE" && this.ServicesLocator.HasService<IIFWMonitoringService>())
					{
						// Sent only when the edition level is "FREE" and a monitoring service is
						// registered. A first import reports EXCEL_IMPORT and a re-import reports
						// EXCEL_UPDATE, both with information read from the generated descriptor.
						var strExcelInfos = this.Presentation.GetExcelInfos(strOutputDescriptorPath);
						this.ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("EXCEL_IMPORT", 0, strExcelInfos, true);
					}
				}
				else if (!String.IsNullOrEmpty(EditionLevel) && EditionLevel == "FREE" && this.ServicesLocator.HasService<IIFWMonitoringService>())
				{
					var strExcelInfos = this.Presentation.GetExcelInfos(strOutputDescriptorPath);
					this.ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("EXCEL_UPDATE", 0, strExcelInfos, true);
				}
			}
			catch (Exception e)
			{
				// clear directory
				if (!String.IsNullOrEmpty(strOutputExcelFolder) && Directory.Exists(strOutputExcelFolder) && !bExcelAlreadyExist)
				{
					// Delete (recursivly) all the files in this
					try
					{
						// Cleanup applies only to a folder this import created. Deletion failures
						// are swallowed, so the original error is still logged and shown.
						this.ServicesLocator.Resolve<IFileService>().DeleteFolder(strOutputExcelFolder, this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder());
					}
					catch (Exception)
					{
					}
				}

				// The error is logged at high priority, then shown in a message box with the
				// exception details and a single OK action.
				IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error opening the Excel file", e, IFWLogPriority.High);
				
				var refDialogService = this.ServicesLocator.Resolve<IDialogService>();
				const string Caption = "Import Excel file";
				string strMessage = "Error opening the Excel file : " + strExcelPath;
				const string IconUri = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png";
				refDialogService.ShowMessageBox(Caption, strMessage, IconUri, new MessageBoxDetails
																				{
																					Exception = e
																				}, new[] {MessageBoxAction.OK});
			}

			// After a failure, this is the last asset created before the exception, or null.
			return refExternalAsset;
		}

		private void CopyExcelAdditionalFiles(string strOutputExcelFolder, List<string> lstAdditionalFiles)
		{
			// A null or empty list copies nothing.
			if (lstAdditionalFiles != null && lstAdditionalFiles.Any())
			{
				foreach (var strFilePath in lstAdditionalFiles)
				{
					try
					{
						// Files are copied only when their lowercased extension is in the
						// authorized list. Directories are copied with the same extension filter,
						// and paths that exist as neither are ignored. A failure on one path is
						// logged and the rest continue.
						if (File.Exists(strFilePath))
						{
							// A same-named file already in the output folder is overwritten.
							var strOutputFilePath = strOutputExcelFolder + "\\" + System.IO.Path.GetFileName(strFilePath);
							var strFileExtension = System.IO.Path.GetExtension(strFilePath);

							if (PresentationModelHelper.AUTHORIZED_IA_EXTENSIONS.Contains(strFileExtension.ToLowerInvariant()))
							{
								File.Copy(strFilePath, strOutputFilePath, true);
							}
						}
						else if (Directory.Exists(strFilePath))
						{
							var strOutputFolderPath = strOutputExcelFolder + "\\" + System.IO.Path.GetFileName(strFilePath);

							IFWFileHelper.CopyDirectoryWithOptions(strFilePath, strOutputFolderPath, true, PresentationModelHelper.AUTHORIZED_IA_EXTENSIONS);
						}
					}
					catch (Exception e)
					{
						IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Could not copy " + strFilePath + " to the XP at " + strOutputExcelFolder, e, IFWLogPriority.High);
					}
				}
			}
		}

		private void UnselectAllItems()
		{
			// Only repository asset items have their IsSelected flag cleared; other panel items
			// are left untouched.
			foreach (IPanelItemVM panelItem in Items)
			{
				if (panelItem is AbstractRepositoryInterfaceAssetPanelItem)
					(panelItem as AbstractRepositoryInterfaceAssetPanelItem).IsSelected = false;
			}
		}
		#endregion
	}
}
