/*
 * Builds the preview window's own service locator, hooks the scene panel to the composer's
 * presentation and selection services, and keeps the panel's state in step with their events.
 * InitPreviewWindowServicesLocator empties any previous preview locator and then fills a new one.
 * A few services are taken from the composer's locator; the others are created new, and assemblies
 * are loaded from the presentation's folder. Load resolves the commands, caches the services that
 * the handlers below use, and subscribes those handlers. The handlers then keep the content size,
 * the preview mode, the selected space Model and the trigger thumbs current, and
 * HandleModelChanged rebuilds the thumbs through CreateModelAttachements.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using SellaNex.Animations;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Converters;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.Services;
using SellaNex.Assets.Librairies;
using SellaNex.Assets.Resolvers;
using SellaNex.Assets.Services;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Services;
using SellaNex.IO;
using SellaNex.Network;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.InterfaceAssets.JavaScript.Embedded;
using SellaNex.Presentation.Librairies;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.View;
using SellaNex.Presentation.ViewModel.Interpreter;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.Visuals.Services;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces.Timers;
using SellaNex.ServicesLocator.Loggers;
using SellaNex.ServicesLocator.Services;
using SellaNex.Services;
using SellaNex.Services.Timers;
using SellaNex.Settings;
using SellaNex.SystemCore;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;



using WMessageBox = Microsoft.Windows.Controls.MessageBox;

#endregion

namespace Scene.Plugin.Composer
{
	public partial class ScenePanelVM : AbstractScenePanelVM
	{
		#region Methods

		/// <summary>
		/// Empties the previous preview locator, if there is one, and then replaces it with a new
		/// one. It can therefore be called again before each preview, and every call sets up a new
		/// set of preview services.
		/// </summary>
		private void InitPreviewWindowServicesLocator()
		{
			if (PreviewWindowServicesLocator != null)
			{
				// Only the task scheduler, converters and invocation services are disposed before
				// removal here; every other service is only taken out of the locator.
				if (PreviewWindowServicesLocator.HasService<IIFWTasksSchedulerService>())
				{
					PreviewWindowServicesLocator.Resolve<IIFWTasksSchedulerService>().Dispose();
					PreviewWindowServicesLocator.Remove<IIFWTasksSchedulerService>();
				}

				PreviewWindowServicesLocator.Remove<IIFWPlugInsService>();
				PreviewWindowServicesLocator.Remove<IIFWLoggerService>();
				PreviewWindowServicesLocator.Remove<IIFWErrorService>();
				PreviewWindowServicesLocator.Remove<IIFWUriResolver>();
				PreviewWindowServicesLocator.Remove<IIFWBindingService>();

				if (PreviewWindowServicesLocator.HasService<IIFWConvertersService>())
				{
					PreviewWindowServicesLocator.Resolve<IIFWConvertersService>().Dispose();
					PreviewWindowServicesLocator.Remove<IIFWConvertersService>();
				}
				
				PreviewWindowServicesLocator.Remove<IIFWContractsLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWDomainComponentsLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWAssetViewsLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWViewControlsLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWContainersLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWCollectionViewsLibrary>();
				PreviewWindowServicesLocator.Remove<IPlayerNavigationService>();
				PreviewWindowServicesLocator.Remove<IIFWExportInterfaceService>();
				// Stops the remote control that a previous call may have started, before the new
				// locator gets its own instance and possibly starts it again.
				StopPreviewRemoteControl();
				PreviewWindowServicesLocator.Remove<IIFWStylesLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWTimerService>();
				PreviewWindowServicesLocator.Remove<IIFWCompositeControllerService>();
				PreviewWindowServicesLocator.Remove<IIFWVisualControlsFactory>();
				PreviewWindowServicesLocator.Remove<IIFWUriAliasesService>();
				PreviewWindowServicesLocator.Remove<IPlayerViewsLibrary>();
				PreviewWindowServicesLocator.Remove<IPlayerNamingService>();
				PreviewWindowServicesLocator.Remove<IPlayerDomainComponentsLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWRuntimeService>();

				if (PreviewWindowServicesLocator.HasService<IIFWInvokationService>())
				{
					PreviewWindowServicesLocator.Resolve<IIFWInvokationService>().Dispose();
					PreviewWindowServicesLocator.Remove<IIFWInvokationService>();
				}

				PreviewWindowServicesLocator.Remove<IIFWFileWatchersService>();
				PreviewWindowServicesLocator.Remove<IIFWInputVisualViewsLibrary>();
				PreviewWindowServicesLocator.Remove<IIFWExternalAssetDescriptorManager>();
				PreviewWindowServicesLocator.Remove<IIFWInputManagerService>();
				PreviewWindowServicesLocator.Remove<IPresentationModelService>();
			}

			// The old locator object is dropped here, so nothing that was left in it is reachable
			// through PreviewWindowServicesLocator afterwards.
			PreviewWindowServicesLocator = new IFWServicesLocator();
			// These two are the composer's own instances, so the preview shares plug-ins and
			// styles with the editor instead of creating copies.
			PreviewWindowServicesLocator.Add<IIFWPlugInsService>(ServicesLocator.Resolve<IIFWPlugInsService>());
			PreviewWindowServicesLocator.Add<IIFWStylesLibrary>(ServicesLocator.Resolve<IIFWStylesLibrary>());

			// The multiplexer passes each entry on to every logger added to it; here those are a
			// console logger and an Enterprise Library logger.
			IFWLoggerMultiplexerService loggerMultiplexerService = new IFWLoggerMultiplexerService();
			PreviewWindowServicesLocator.Add<IIFWLoggerService>(loggerMultiplexerService);

			IFWConsoleLoggerService consoleLoggerService = new IFWConsoleLoggerService
			{
				HasToLogWarnings = true,
				HasToLogErrors = true,
				HasToLogDebugInfos = false,
				HasToLogGeneralInfos = true
			};
			loggerMultiplexerService.AddLogger(consoleLoggerService);

			// Copies the console logger's flags, so both loggers log warnings, errors and general
			// information but not debug information.
			IFWEnterpriseLibraryLoggerService enterpriseLibraryLoggerService =
				new IFWEnterpriseLibraryLoggerService
				{
					HasToLogWarnings = consoleLoggerService.HasToLogWarnings,
					HasToLogErrors = consoleLoggerService.HasToLogErrors,
					HasToLogDebugInfos = consoleLoggerService.HasToLogDebugInfos,
					HasToLogGeneralInfos = consoleLoggerService.HasToLogGeneralInfos
				};
			loggerMultiplexerService.AddLogger(enterpriseLibraryLoggerService);

			// The assembly folders come from the presentation file, e.g. a FileName that resolves
			// to D:\p\show.xml gives D:\p and D:\p\Plugins.
			string absolutePath = IFWFileHelper.GetAbsolutePath(refPresentationService.FileName);
			string findAssembliesPath = Path.GetDirectoryName(absolutePath);
			string pluginAssembliesPath = findAssembliesPath + "\\Plugins";


			// Both loads share one try, so a ReflectionTypeLoadException from the presentation
			// folder skips the Plugins folder. Other exception types are not caught and leave the
			// method before any later service is added.
			try
			{
				IFWPlugInsHelper.LoadAssemblies(PreviewWindowServicesLocator, findAssembliesPath, null);
				IFWPlugInsHelper.LoadAssemblies(PreviewWindowServicesLocator, pluginAssembliesPath, null);
			}
			catch (ReflectionTypeLoadException rt)
			{
				// Warnings go to the composer's logger, not to the preview's new one. The message
				// collects every loader exception for the dialog, while each exception is also
				// logged on its own.
				string message = "Exception while loading assemblies from directory '" +
					findAssembliesPath + ": " + rt.Message;
				IFWLoggerHelper.WriteWarningEntry(ServicesLocator, message, IFWLogPriority.High);

				foreach (Exception loaderException in rt.LoaderExceptions)
				{
					message += "============ LoaderException while loading assemblies from directory '" +
						findAssembliesPath + ": " + loaderException.Message + "\n";
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator,
						"LoaderException while loading assemblies from directory '" +
						findAssembliesPath + ": " + loaderException.Message, IFWLogPriority.High);
				}

				// After the dialog, setup goes on with whatever assemblies did load, so the
				// preview can still run.
				WMessageBox.Show(message, "Plugins loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			// The error service gets the composer's locator. The services below are handed the new
			// preview locator instead, which is why they are added only after it exists.
			PreviewWindowServicesLocator.Add<IIFWErrorService>(new PlayerPreviewErrorService(ServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWUriResolver>(new IFWUriResolver(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWBindingService>(new PlayerBindingService(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWConvertersService>(new IFWConvertersService());
			PreviewWindowServicesLocator.Add<IIFWContractsLibrary>(new IFWContractsLibrary(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWDomainComponentsLibrary>(new IFWDomainComponentsLibrary(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWAssetViewsLibrary>(new IFWAssetViewsLibrary(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWViewControlsLibrary>(new IFWViewControlsLibrary(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWContainersLibrary>(new IFWContainersLibrary(PreviewWindowServicesLocator));
			// Layers and collections resolve their views through it, as in the composer's player perspective.
			PreviewWindowServicesLocator.Add<IIFWCollectionViewsLibrary>(new IFWCollectionViewsLibrary(PreviewWindowServicesLocator));
			// The player resolves these without a guard: navigation for its keys, its Exit action and the
			// remote control (the PresentationVM gives itself to it when created), and the export service
			// for the scatter containers' export button.
			PreviewWindowServicesLocator.Add<IPlayerNavigationService>(new PlayerNavigationService(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWExportInterfaceService>(new IFWExportInterfaceService());
			// The timer and invocation services are dispatcher-based instances. The invocation
			// service is one of the three that the next call disposes before removing it.
			PreviewWindowServicesLocator.Add<IIFWTimerService>(new IFWDispatcherTimerService());
			PreviewWindowServicesLocator.Add<IIFWInvokationService>(new IFWDispatcherInvokationService());
			// The task scheduler is the other disposed service. It is added after the timer and
			// invocation services, in the same locator it is given.
			PreviewWindowServicesLocator.Add<IIFWTasksSchedulerService>(new IFWTasksSchedulerService(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWCompositeControllerService>(new CompositeControllerService());
			PreviewWindowServicesLocator.Add<IIFWInputVisualViewsLibrary>(new IFWInputVisualViewsLibrary(PreviewWindowServicesLocator));
			PreviewWindowServicesLocator.Add<IIFWExternalAssetDescriptorManager>(new IFWExternalAssetDescriptorManager());

			// Initialisation du service de saisie
			IFWInputManagerService inputManagerService = new IFWInputManagerService();
			// Strings are mapped to the alphanumeric keyboard and numbers to the numeric keyboard.
			PreviewWindowServicesLocator.Add<IIFWInputManagerService>(inputManagerService);
			inputManagerService.SetInputVisualConfigurationForDataType(IFWInputDataType.String,
				"Keyboard", "Alphanumeric", null);
			inputManagerService.SetInputVisualConfigurationForDataType(IFWInputDataType.String,
				"Keyboard", "Alphanumeric", null);
			inputManagerService.SetInputVisualConfigurationForDataType(IFWInputDataType.Number,
				"Keyboard", "Numeric", null);

			IIFWVisualControlsFactory playerVisualControlsFactory = new PlayerVisualControlsFactory();
			PreviewWindowServicesLocator.Add<IIFWVisualControlsFactory>(playerVisualControlsFactory);

			IIFWUriAliasesService playerUriAliasesService = new PlayerUriAliasesService(PreviewWindowServicesLocator);
			PreviewWindowServicesLocator.Add<IIFWUriAliasesService>(playerUriAliasesService);

			IPlayerViewsLibrary playerViewsLibrary = new PlayerViewsLibrary(PreviewWindowServicesLocator);
			PreviewWindowServicesLocator.Add<IPlayerViewsLibrary>(playerViewsLibrary);
			IPlayerNamingService playerNamingService = new PlayerNamingService(PreviewWindowServicesLocator);
			PreviewWindowServicesLocator.Add<IPlayerNamingService>(playerNamingService);
			IPlayerDomainComponentsLibrary playerDomainComponentsLibrary = new PlayerDomainComponentsLibrary();
			PreviewWindowServicesLocator.Add<IPlayerDomainComponentsLibrary>(playerDomainComponentsLibrary);
			
			// HTML5 play mode is the opposite of UsePlayerWindows, so leaving player windows off
			// makes the runtime report HTML5 mode.
			PreviewWindowServicesLocator.Add<IIFWRuntimeService>(new PlayerRuntimeStatusService(false, false)
			{
				IsInHTML5PlayMode = !UsePlayerWindows
			});

			// Copies the composer runtime's local, file and data paths, so the preview resolves
			// files against the same locations as the editor.
			PreviewWindowServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath =
				ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
			PreviewWindowServicesLocator.Resolve<IIFWRuntimeService>().RuntimeFilePath =
				ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeFilePath;
			PreviewWindowServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath =
				ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;

			PreviewWindowServicesLocator.Add<IIFWFileWatchersService>(new IFWDefaultFileWatchersService());
			// Like plug-ins and styles, the client and server-restriction services are the
			// composer's instances and are shared.
			PreviewWindowServicesLocator.Add<IIFSClientService>(ServicesLocator.Resolve<IIFSClientService>());
			PreviewWindowServicesLocator.Add<IServerRestrictionsService>(ServicesLocator.Resolve<IServerRestrictionsService>());

			// Registers the JavaScript player service type under its NAME in the factory each time
			// the preview locator is built.
			IFWJavaScriptFactory.register(IFWJavaScriptPlayerService.NAME, typeof(IFWJavaScriptPlayerService));

			// The player's remote control sends remote actions and, when the RemoteControlPort setting
			// gives a port (the default -1 gives none), listens on it while the preview runs.
			PlayerRemoteControlService playerRemoteControlService = new PlayerRemoteControlService();
			PreviewWindowServicesLocator.Add<IPlayerRemoteControlService>(playerRemoteControlService);
			// Any port of zero or below leaves the service registered but not started, so remote
			// actions can still be sent while nothing listens.
			if (SellaNex.Presentation.ViewModel.Services.RemoteControl.RemoteControlHelper.GetWebservicesPort() > 0)
			{
				playerRemoteControlService.Start();
			}
		}

		/// <summary>
		/// Stops the preview's remote control web services and removes the service.
		/// </summary>
		private void StopPreviewRemoteControl()
		{
			// Does nothing when there is no locator yet or when the remote control was already
			// removed, so a repeated call has no effect.
			if (PreviewWindowServicesLocator != null && PreviewWindowServicesLocator.HasService<IPlayerRemoteControlService>())
			{
				PreviewWindowServicesLocator.Resolve<IPlayerRemoteControlService>().Stop();
				PreviewWindowServicesLocator.Remove<IPlayerRemoteControlService>();
			}
		}

		#region Load

		/// <summary>
		/// base.Load runs first, and every line below resolves from ServicesLocator.
		/// </summary>
		public override void Load(IIFWServicesLocator services)
		{
			base.Load(services);


			// The commands are bound to members of the composer's copy-paste and drag-and-drop
			// services, so executing them runs those services' logic.
			CopyCommand = ServicesLocator.Resolve<ICopyPasteService>().Copy;
			CutCommand = ServicesLocator.Resolve<ICopyPasteService>().Cut;
			PasteCommand = ServicesLocator.Resolve<ICopyPasteService>().Paste;
			DeleteCommand = ServicesLocator.Resolve<ICopyPasteService>().Delete;
			DuplicateCommand = ServicesLocator.Resolve<ICopyPasteService>().Duplicate;
			SelectAllCommand = ServicesLocator.Resolve<ICopyPasteService>().SelectAll;
			GroupCommand = ServicesLocator.Resolve<ICopyPasteService>().Group;
			UngroupCommand = ServicesLocator.Resolve<ICopyPasteService>().Ungroup;
			DropCommand = ServicesLocator.Resolve<IDragAndDropManager>().Drop;
			CreateCollectionCommand = ServicesLocator.Resolve<IDragAndDropManager>().CreateCollectionFromDroppedData;
			CopyPasteService = ServicesLocator.Resolve<ICopyPasteService>();

			// These cached references are what the event handlers below use.
			// refPresentationService also supplies FileName when the preview locator is built.
			refPresentationService = ServicesLocator.Resolve<IPresentationService>();
			refSelectionService = ServicesLocator.Resolve<ISelectionService>();
			refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
			m_refExtensionCommandService = ServicesLocator.Resolve<IExtensionCommandService>();

			TelveFenPlayerVM = new TelveFenPlayerVM(ServicesLocator);

			// Applies the selection that is current at load time, so Model and IsSequenceSelected
			// are right before the first change event arrives.
			refSelectionService.SelectedSequenceOrSpaceChanged += ScenePanelVM_SelectedTopicOrSpaceChanged;
			refSelectionService.SelectionChanged += OnSelectionChanged;
			
			INamedModel selectedModel = refSelectionService.GetSelectedSequenceOrSpace();
			UpdateSelectedSpaceOrSequence(selectedModel);
			refPresentationService.DeserializedEvent += PresentationService_DeserializedEvent;
			refPresentationService.DeserializedAndInitializedEvent += PresentationService_DeserializedAndInitializedEvent;
			refPresentationService.ClearedEvent += PresentationService_ClearedEvent;
			refPresentationService.EditionModeChangedEvent += OnEditionModeChangedEvent;
			refPresentationService.ResetSpaceViewportEvent += PresentationService_ResetSpaceViewportEvent;
			refPresentationService.PresentationChanged += PresentationService_PresentationChanged;
			refPresentationService.ModelChangedEvent += PresentationService_ModelChanged;

			AddMenuItems();
			InitializeKeyShortcuts();

			// The user-settings service is optional; without it this panel's settings are not
			// registered.
			if (ServicesLocator.HasService<IIFWUserSettingService>())
			{
				ServicesLocator.Resolve<IIFWUserSettingService>().AddSettings(this);
			}

			if (Application.Current != null)
			{
				var mainWindow = Application.Current.MainWindow;
			}

			// Publishes the preview command under the name RunPreview so extensions can find and
			// run it.
			ServicesLocator.Resolve<IExtensionCommandService>().AddCommand("RunPreview", RunPreviewCommand);

		}

		#endregion

		#region Settings

		/// <summary>
		/// By default the panel is visible and placed in the main frame zone.
		/// </summary>
		public override void SetDefaultSettingsValues()
		{
			Settings.IsVisible = true;
			Settings.Zone = PanelZone.MainFrame;
		}

		/// <summary>
		/// Does nothing, so stored panel settings are kept unchanged from any version to any
		/// version.
		/// </summary>
		public override void UpgradeSettings(SellaNex.Composer.Common.Workspace.Settings.PanelSettings panelSettings,
			int fromVersion, int toVersion)
		{
		}

		#endregion

		/// <summary>
		/// Acts only when edition mode turns off; turning it on is ignored. The reload runs at
		/// Background priority, so the waiting dialog can appear before the work starts. The ribbon
		/// refresh runs at the lower ContextIdle priority, so it follows the reload.
		/// </summary>
		private void OnEditionModeChangedEvent(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			if (!e.NewValue)
			{
				// Need to regenerate the runtime instance to apply modif is it was from edition model
				IWaitingDialogService waitingDialogSvc = ServicesLocator.Resolve<IWaitingDialogService>();
				waitingDialogSvc.Show();

				waitingDialogSvc.SetState("Reloading preview");
				waitingDialogSvc.SetTopMost(true);

				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// Forces a full collection of all generations before the new runtime instance
					// is built. After that, the dialog closes, the exit-preview event is raised
					// and the running flag is cleared, in that order.
					GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
					refPresentationService.GeneratePresentationRuntimeInstance();
					waitingDialogSvc.Close();
					refPresentationService.RaiseExitPreviewEvent();
					m_bIsPreviewRunning = false;
				}), DispatcherPriority.Background);

				// Redraw the ribbon to show correct preview only icon in it.
				if (Application.Current != null && Application.Current.MainWindow != null)
				{
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						CommandManager.InvalidateRequerySuggested();
						Application.Current.MainWindow.Activate();
					}), DispatcherPriority.ContextIdle);
				}
			}
		}

		protected void OnIsTabSelectedChanged(Boolean oldValue, Boolean newValue)
		{
		}

		/// <summary>
		/// Raises the change notification again so bindings on IsSceneVisible are re-read after the
		/// presentation is deserialized.
		/// </summary>
		private void PresentationService_DeserializedEvent(object sender, EventArgs e)
		{
			NotifyPropertyChanged("IsSceneVisible");
		}

		/// <summary>
		/// The startup space is selected once and then cleared, so later reloads do not select it
		/// again.
		/// </summary>
		private void PresentationService_DeserializedAndInitializedEvent(object sender, EventArgs e)
		{
			if (PreviewStartupSpace != null)
			{
				// Select the last space
				refSelectionService.Select(PreviewStartupSpace, true);
				PreviewStartupSpace = null;
			}

			NotifyPropertyChanged("IsSceneVisible");
		}

		/// <summary>
		/// Drops the stored preview state and the last adorner, and zooms to fill, so nothing from
		/// the cleared presentation stays in the panel.
		/// </summary>
		private void PresentationService_ClearedEvent(object sender, EventArgs e)
		{
			// Reset stored value
			PreviewStartupSpace = null;
			SelectedItemBeforePreview = null;

			ExecuteZoomToFillCommand(null);

			m_refLastSelectedAdorner = null;

			// Update sync properties
			NotifyPropertyChanged("IsSceneVisible");
		}

		/// <summary>
		/// Sets the translation to the smallest double. Together with a zoom of 1, this is how the
		/// viewport is sent back to its origin.
		/// </summary>
		private void PresentationService_ResetSpaceViewportEvent(object sender, EventArgs args)
		{
			// Zoom to 100%
			Zoom = 1;

			// Scroll to origin maximum (reset the translate)
			TranslateX = double.MinValue;
			TranslateY = double.MinValue;
		}

		/// <summary>
		/// Moves the width and height handlers from the old presentation model to the new one, so
		/// only the current presentation drives ContentWidth and ContentHeight. The content size is
		/// set from the new model at once, because the handlers fire only on later changes. The
		/// rulers-and-grids window is closed when an old presentation is replaced, and grids are
		/// set up for the new one.
		/// </summary>
		private void PresentationService_PresentationChanged(object sender, IFWPropertyChangedEventArgs<DesignLocalPresentationVM> e)
		{
			if (e.OldValue != null)
			{
				if (e.OldValue.Model is PresentationModel)
				{
					(e.OldValue.Model as PresentationModel).WidthChanged -= OnPresentationModelWidthChanged;
					(e.OldValue.Model as PresentationModel).HeightChanged -= OnPresentationModelHeightChanged;
				}

				if (RulersAndGridsVM != null)
				{
					ShowRulersAndGridsWindow = false;
					DisposeRulersAndGridsSetupWindow();
				}
			}

			if (e.NewValue != null)
			{
				if (e.NewValue.Model is PresentationModel)
				{
					ContentWidth = (e.NewValue.Model as PresentationModel).Width;
					ContentHeight = (e.NewValue.Model as PresentationModel).Height;
					(e.NewValue.Model as PresentationModel).WidthChanged += OnPresentationModelWidthChanged;
					(e.NewValue.Model as PresentationModel).HeightChanged += OnPresentationModelHeightChanged;
				}

				UpdatePreviewMode(e.NewValue.Platform);

				InitializeGrids();
			}
		}

		/// <summary>
		/// Reacts only when the sender is a PresentationService with a loaded presentation; in
		/// every other case the preview mode is left unchanged.
		/// </summary>
		private void PresentationService_ModelChanged(object sender, EventArgs e)
		{
			PresentationService presentationService = sender as PresentationService;
			if (presentationService != null && presentationService.Presentation != null)
			{
				UpdatePreviewMode(presentationService.Presentation.Platform);
			}
		}

		/// <summary>
		/// Keeps the panel's content width equal to the presentation model's width as it changes.
		/// </summary>
		private void OnPresentationModelWidthChanged(object sender, IFWPropertyChangedEventArgs<int> args)
		{
			ContentWidth = args.NewValue;
		}

		/// <summary>
		/// Keeps the panel's content height equal to the presentation model's height as it changes.
		/// </summary>
		private void OnPresentationModelHeightChanged(object sender, IFWPropertyChangedEventArgs<int> args)
		{
			ContentHeight = args.NewValue;
		}

		private void ScenePanelVM_SelectedTopicOrSpaceChanged(object sender, SelectionEventArgs e)
		{
			UpdateSelectedSpaceOrSequence(e.NewValue);
		}

		/// <summary>
		/// IsSequenceSelected is true only for a SequenceModel. Model takes the selection as a
		/// SpaceModel, so a sequence, another model or null gives a null Model and a null space
		/// name. The design-mode space name is pushed only while a presentation is loaded.
		/// </summary>
		private void UpdateSelectedSpaceOrSequence(INamedModel selectedModel)
		{
			if (selectedModel is SequenceModel)
			{
				IsSequenceSelected = true;
			}
			else
			{
				IsSequenceSelected = false;
			}

			Model = selectedModel as SpaceModel;
			string SpaceName = ((Model != null) ? Model.Name : null);

			if (refPresentationService.Presentation != null)
			{
				NotifyPropertyChanged("IsSceneVisible");
				PlayerRuntimeStatusHelper.SetCurrentSpaceNameInDesignMode(ServicesLocator, SpaceName);
			}
		}

		/// <summary>
		/// SpaceComposite is reset first, so a failed lookup leaves it null. The composite is
		/// fetched with the key "ScPn_HMC", which RemoveReference then releases right away. A null
		/// new model disposes the trigger thumbs. The manipulation manager always receives the
		/// current Model, even when it is null.
		/// </summary>
		protected virtual void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
			SpaceComposite = null;
			if (refNewValue != null)
			{
				// Retrieval of the corresponding composite.
				SpaceComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue, "ScPn_HMC");
				if (SpaceComposite != null)
				{
					SpaceComposite.RemoveReference("ScPn_HMC");
					CreateModelAttachements();
				}
			}
			else if (TriggerThumbs != null)
			{
				TriggerThumbs.Dispose();
			}

			if (SceneManipulationManager != null)
			{
				SceneManipulationManager.SpaceModel = Model as SellaNex.Presentation.Model.Visuals.SpaceModel;
			}
		}

		/// <summary>
		/// A non-null thumb replaces the selection with its space composite and its trigger
		/// together. Afterwards only the thumb that is now selected is marked selected; a null
		/// thumb clears the mark on all of them.
		/// </summary>
		private void HandleSelectedTriggerChanged(TriggerThumb refOldValue, TriggerThumb refNewValue)
		{
			if (refNewValue != null)
			{
				List<ISelectableObject> selectedObjects = new List<ISelectableObject>();
				selectedObjects.Add(SpaceComposite);
				selectedObjects.Add((refNewValue).Trigger);

				ServicesLocator.Resolve<ISelectionService>().Select(selectedObjects, true);
			}

			// Update selected state of all thumbs
			foreach (TriggerThumb currentThumb in TriggerThumbs)
			{
				currentThumb.IsSelected = ReferenceEquals(currentThumb, refNewValue);
			}
		}

		/// <summary>
		/// Disposes any previous thumb collection and, while a Model is set, builds a new one that
		/// follows the composite's Triggers. The three callbacks decide whether a trigger gets a
		/// thumb, create it and finalize it.
		/// </summary>
		protected void CreateModelAttachements()
		{
			if (TriggerThumbs != null)
			{
				TriggerThumbs.Dispose();
			}
			if (Model != null)
			{
				TriggerThumbs = new IFWSynchronizedCollection<DesignTriggerVM, TriggerThumb>(SpaceComposite,
				"Triggers",
				EvaluateTriggerThumbCreation,
				CreateTriggerThumb,
				FinalizeTriggerThumb);
			}
		}

		#endregion
	}
}
