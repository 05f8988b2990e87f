/*
 * Keeps the editor's docked workspace in sync with its panels: four columns, two minimized side
 * bars with their floating columns, a main scene panel, floating panel windows and a toolbar.
 * Initialize reads persisted workspace settings and upgrades old versions before building the
 * columns and toolbar. It then loads the panels, puts each one into the container named by its
 * zone, and subscribes to zone changes so later moves relocate the panel. Commands reset the
 * layout, minimize or dock temporary panels, show or hide panels by settings key, and hide every
 * docked panel to maximize the scene. Dispose writes column widths back to the persisted settings
 * and releases every subscription and reference.
 */
using SellaNex.Composer.Common.Properties;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Composer.Common.Workspace
{
	/// <summary>
	/// A state machine whose state is pushed to every panel on each transition. Every bindable
	/// property below follows the same validate, store, handle, notify, raise sequence.
	/// </summary>
	public class WorkspaceLayoutManager : AbstractStateMachine, IWorkspaceLayoutManager
	{
		#region Constants
		/// <summary>
		/// Token that lets the maximize menu item be found again later so its header can switch
		/// between the two texts below.
		/// </summary>
		private const string MAXIMIZE_SCENE_MENU_TOKEN = "MAXIMIZE_SCENE_MENU";
		private const string MAXIMIZE_SCENE_MENU_HEADER = "Hide panels";
		private const string UNMAXIMIZE_SCENE_MENU_HEADER = "Show panels";
		#endregion

		#region Fields
		/// <summary>
		/// Holds the column widths and modes, plus per-panel settings keyed by the panel's type
		/// name, the same key the show, hide and toggle commands expect.
		/// </summary>
		protected WorkspaceSettings m_refSettings;
		protected IFWObservableCollection<IPanel> m_refPanels;
		protected MinimizedBarVM m_refLeftBar;
		protected MinimizedBarVM m_refRightBar;
		protected WorkspaceColumnVM m_refFirstColumn;
		protected WorkspaceColumnVM m_refSecondColumn;
		protected WorkspaceColumnVM m_refThirdColumn;
		protected WorkspaceColumnVM m_refFourthColumn;
		protected WorkspaceColumnVM m_refFloatingColumnLeft;
		protected WorkspaceColumnVM m_refFloatingColumnRight;
		protected IPanel m_refScenePanel;
		protected IFWObservableCollection<IPanel> m_refFloatingPanels;
		protected ToolbarVM m_refToolbar;
		protected IFWDelegateCommand m_refResetWorkspaceCommand;
		protected IFWDelegateCommand m_refMinimizeAllPanelsCommand;
		protected IFWDelegateCommand m_refDockAllPanelsCommand;

		/// <summary>
		/// Static, so views can bind to them without an instance; each constructed manager
		/// overwrites them, so they act on the settings of the last manager created.
		/// </summary>
		private static IFWDelegateCommand s_refShowPanelCommand;
		private static IFWDelegateCommand s_refHidePanelCommand;
		private static IFWDelegateCommand s_refTogglePanelVisibilityCommand;

		/// <summary>
		/// Mirrors FloatingPanels to one window per panel; rebuilt or disposed whenever
		/// FloatingPanels is replaced.
		/// </summary>
		protected IFWSynchronizedCollection<IPanel, WindowContent> m_lstFloatingPanelWindows;
		/// <summary>
		/// Null means the scene is not maximized; otherwise it lists the panels hidden by the
		/// maximize command, which are shown again on the next toggle.
		/// </summary>
		protected List<IPanel> m_lstVisiblePanelsBeforeMaximize;
		/// <summary>
		/// Set while the maximize command changes panel visibility, so OnColumnIsVisibleChanged
		/// ignores those changes and keeps the saved list.
		/// </summary>
		protected bool m_bIgnoreColumnVisibilityChanges;
		/// <summary>
		/// The play button added for the scene panel; its tooltip follows the preview platform
		/// flag.
		/// </summary>
		protected CommandToolbarItemVM m_refPlayToolbarCommand;
		#endregion

		#region Properties
		#region Settings
		public WorkspaceSettings Settings
		{
			get { return m_refSettings; }
			// The setter only proceeds when ValidateSettingsChange allows it. The field is stored
			// before HandleSettingsChanged runs, so the handler and UpgradeSettings see the new
			// value through the Settings property. Listeners are then notified through both the
			// property-changed notification and the typed event.
			set
			{
				var refOldValue = m_refSettings;
				if (ValidateSettingsChange(refOldValue, value))
				{
					m_refSettings = value;
					HandleSettingsChanged(refOldValue, m_refSettings);
					NotifyPropertyChanged("Settings");
					RaiseSettingsChanged(refOldValue, m_refSettings);
				}
			}
		}

		protected void RaiseSettingsChanged(WorkspaceSettings refOldValue, WorkspaceSettings refNewValue)
		{
			if (SettingsChanged!=null)
			{
				SettingsChanged(this, new IFWPropertyChangedEventArgs<WorkspaceSettings>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceSettings> SettingsChanged;

		/// <summary>
		/// Reference comparison only: assigning the same instance again does nothing, so no upgrade
		/// or event runs a second time.
		/// </summary>
		protected virtual bool ValidateSettingsChange(WorkspaceSettings refOldValue, WorkspaceSettings refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleSettingsChanged(WorkspaceSettings refOldValue, WorkspaceSettings refNewValue)
		{
			// Upgrades older settings one step at a time. For Version 0 the loop calls
			// UpgradeSettings(0, 1) once; then PreviousVersion becomes 0 and Version becomes 1.
			// Settings already at version 1 or higher are left unchanged.
			if (refNewValue != null)
			{
				if (refNewValue.Version < 1)
				{
					for (int i = refNewValue.Version; i < 1; ++i)
					{
						UpgradeSettings(i, i + 1);
					}
					// PreviousVersion is kept so LoadPanels can apply the same version steps to
					// each stored panel's settings.
					refNewValue.PreviousVersion = refNewValue.Version;
					refNewValue.Version = 1;
				}
			}
		}
		#endregion

		#region Panels
		public IFWObservableCollection<IPanel> Panels
		{
			get { return m_refPanels; }
			set
			{
				var refOldValue = m_refPanels;
				if (ValidatePanelsChange(refOldValue, value))
				{
					m_refPanels = value;
					HandlePanelsChanged(refOldValue, m_refPanels);
					NotifyPropertyChanged("Panels");
					RaisePanelsChanged(refOldValue, m_refPanels);
				}
			}
		}

		protected void RaisePanelsChanged(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
		{
			if (PanelsChanged!=null)
			{
				PanelsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanel>>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanel>> PanelsChanged;

		protected virtual bool ValidatePanelsChange(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandlePanelsChanged(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue) { }
		#endregion

		#region LeftBar
		public MinimizedBarVM LeftBar
		{
			get { return m_refLeftBar; }
			set
			{
				var refOldValue = m_refLeftBar;
				if (ValidateLeftBarChange(refOldValue, value))
				{
					m_refLeftBar = value;
					HandleLeftBarChanged(refOldValue, m_refLeftBar);
					NotifyPropertyChanged("LeftBar");
					RaiseLeftBarChanged(refOldValue, m_refLeftBar);
				}
			}
		}

		protected void RaiseLeftBarChanged(MinimizedBarVM refOldValue, MinimizedBarVM refNewValue)
		{
			if (LeftBarChanged!=null)
			{
				LeftBarChanged(this, new IFWPropertyChangedEventArgs<MinimizedBarVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<MinimizedBarVM> LeftBarChanged;

		protected virtual bool ValidateLeftBarChange(MinimizedBarVM refOldValue, MinimizedBarVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleLeftBarChanged(MinimizedBarVM refOldValue, MinimizedBarVM refNewValue) { }
		#endregion

		#region RightBar
		public MinimizedBarVM RightBar
		{
			get { return m_refRightBar; }
			set
			{
				var refOldValue = m_refRightBar;
				if (ValidateRightBarChange(refOldValue, value))
				{
					m_refRightBar = value;
					HandleRightBarChanged(refOldValue, m_refRightBar);
					NotifyPropertyChanged("RightBar");
					RaiseRightBarChanged(refOldValue, m_refRightBar);
				}
			}
		}

		protected void RaiseRightBarChanged(MinimizedBarVM refOldValue, MinimizedBarVM refNewValue)
		{
			if (RightBarChanged!=null)
			{
				RightBarChanged(this, new IFWPropertyChangedEventArgs<MinimizedBarVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<MinimizedBarVM> RightBarChanged;

		protected virtual bool ValidateRightBarChange(MinimizedBarVM refOldValue, MinimizedBarVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleRightBarChanged(MinimizedBarVM refOldValue, MinimizedBarVM refNewValue) { }
		#endregion

		#region FirstColumn
		public WorkspaceColumnVM FirstColumn
		{
			get { return m_refFirstColumn; }
			set
			{
				var refOldValue = m_refFirstColumn;
				if (ValidateFirstColumnChange(refOldValue, value))
				{
					m_refFirstColumn = value;
					HandleFirstColumnChanged(refOldValue, m_refFirstColumn);
					NotifyPropertyChanged("FirstColumn");
					RaiseFirstColumnChanged(refOldValue, m_refFirstColumn);
				}
			}
		}

		protected void RaiseFirstColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (FirstColumnChanged!=null)
			{
				FirstColumnChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceColumnVM> FirstColumnChanged;

		protected virtual bool ValidateFirstColumnChange(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Moves the OnColumnIsVisibleChanged subscription from the old column to the new one.
		/// Setting the column to null in Dispose therefore unsubscribes it.
		/// </summary>
		protected virtual void HandleFirstColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (refOldValue!=null)
			{
				refOldValue.IsVisibleChanged-=OnColumnIsVisibleChanged;
			}
			if (refNewValue!=null)
			{
				refNewValue.IsVisibleChanged+=OnColumnIsVisibleChanged;
			}
		}
		#endregion

		#region SecondColumn
		public WorkspaceColumnVM SecondColumn
		{
			get { return m_refSecondColumn; }
			set
			{
				var refOldValue = m_refSecondColumn;
				if (ValidateSecondColumnChange(refOldValue, value))
				{
					m_refSecondColumn = value;
					HandleSecondColumnChanged(refOldValue, m_refSecondColumn);
					NotifyPropertyChanged("SecondColumn");
					RaiseSecondColumnChanged(refOldValue, m_refSecondColumn);
				}
			}
		}

		protected void RaiseSecondColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (SecondColumnChanged!=null)
			{
				SecondColumnChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceColumnVM> SecondColumnChanged;

		protected virtual bool ValidateSecondColumnChange(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Same subscription handover as the first column.
		/// </summary>
		protected virtual void HandleSecondColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (refOldValue!=null)
			{
				refOldValue.IsVisibleChanged-=OnColumnIsVisibleChanged;
			}
			if (refNewValue!=null)
			{
				refNewValue.IsVisibleChanged+=OnColumnIsVisibleChanged;
			}
		}
		#endregion

		#region ThirdColumn
		public WorkspaceColumnVM ThirdColumn
		{
			get { return m_refThirdColumn; }
			set
			{
				var refOldValue = m_refThirdColumn;
				if (ValidateThirdColumnChange(refOldValue, value))
				{
					m_refThirdColumn = value;
					HandleThirdColumnChanged(refOldValue, m_refThirdColumn);
					NotifyPropertyChanged("ThirdColumn");
					RaiseThirdColumnChanged(refOldValue, m_refThirdColumn);
				}
			}
		}

		protected void RaiseThirdColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (ThirdColumnChanged!=null)
			{
				ThirdColumnChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceColumnVM> ThirdColumnChanged;

		protected virtual bool ValidateThirdColumnChange(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Same subscription handover as the first column.
		/// </summary>
		protected virtual void HandleThirdColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (refOldValue!=null)
			{
				refOldValue.IsVisibleChanged-=OnColumnIsVisibleChanged;
			}
			if (refNewValue!=null)
			{
				refNewValue.IsVisibleChanged+=OnColumnIsVisibleChanged;
			}
		}
		#endregion

		#region FourthColumn
		public WorkspaceColumnVM FourthColumn
		{
			get { return m_refFourthColumn; }
			set
			{
				var refOldValue = m_refFourthColumn;
				if (ValidateFourthColumnChange(refOldValue, value))
				{
					m_refFourthColumn = value;
					HandleFourthColumnChanged(refOldValue, m_refFourthColumn);
					NotifyPropertyChanged("FourthColumn");
					RaiseFourthColumnChanged(refOldValue, m_refFourthColumn);
				}
			}
		}

		protected void RaiseFourthColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (FourthColumnChanged!=null)
			{
				FourthColumnChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceColumnVM> FourthColumnChanged;

		protected virtual bool ValidateFourthColumnChange(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Same subscription handover as the first column.
		/// </summary>
		protected virtual void HandleFourthColumnChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (refOldValue!=null)
			{
				refOldValue.IsVisibleChanged-=OnColumnIsVisibleChanged;
			}
			if (refNewValue!=null)
			{
				refNewValue.IsVisibleChanged+=OnColumnIsVisibleChanged;
			}
		}
		#endregion

		#region FloatingColumnLeft
		public WorkspaceColumnVM FloatingColumnLeft
		{
			get { return m_refFloatingColumnLeft; }
			set
			{
				var refOldValue = m_refFloatingColumnLeft;
				if (ValidateFloatingColumnLeftChange(refOldValue, value))
				{
					m_refFloatingColumnLeft = value;
					HandleFloatingColumnLeftChanged(refOldValue, m_refFloatingColumnLeft);
					NotifyPropertyChanged("FloatingColumnLeft");
					RaiseFloatingColumnLeftChanged(refOldValue, m_refFloatingColumnLeft);
				}
			}
		}

		protected void RaiseFloatingColumnLeftChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (FloatingColumnLeftChanged!=null)
			{
				FloatingColumnLeftChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceColumnVM> FloatingColumnLeftChanged;

		protected virtual bool ValidateFloatingColumnLeftChange(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// The floating columns get no visibility subscription, so showing them never cancels a
		/// maximized scene.
		/// </summary>
		protected virtual void HandleFloatingColumnLeftChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue) { }
		#endregion

		#region FloatingColumnRight
		public WorkspaceColumnVM FloatingColumnRight
		{
			get { return m_refFloatingColumnRight; }
			set
			{
				var refOldValue = m_refFloatingColumnRight;
				if (ValidateFloatingColumnRightChange(refOldValue, value))
				{
					m_refFloatingColumnRight = value;
					HandleFloatingColumnRightChanged(refOldValue, m_refFloatingColumnRight);
					NotifyPropertyChanged("FloatingColumnRight");
					RaiseFloatingColumnRightChanged(refOldValue, m_refFloatingColumnRight);
				}
			}
		}

		protected void RaiseFloatingColumnRightChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue)
		{
			if (FloatingColumnRightChanged!=null)
			{
				FloatingColumnRightChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<WorkspaceColumnVM> FloatingColumnRightChanged;

		protected virtual bool ValidateFloatingColumnRightChange(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleFloatingColumnRightChanged(WorkspaceColumnVM refOldValue, WorkspaceColumnVM refNewValue) { }
		#endregion

        #region ScenePanel
        public IPanel ScenePanel
		{
			get { return m_refScenePanel; }
			set
			{
				var refOldValue = m_refScenePanel;
				if (ValidateScenePanelChange(refOldValue, value))
				{
					m_refScenePanel = value;
					HandleScenePanelChanged(refOldValue, m_refScenePanel);
					NotifyPropertyChanged("ScenePanel");
					RaiseScenePanelChanged(refOldValue, m_refScenePanel);
				}
			}
		}

		protected void RaiseScenePanelChanged(IPanel refOldValue, IPanel refNewValue)
		{
			if (ScenePanelChanged!=null)
			{
				ScenePanelChanged(this, new IFWPropertyChangedEventArgs<IPanel>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<IPanel> ScenePanelChanged;

		protected virtual bool ValidateScenePanelChange(IPanel refOldValue, IPanel refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// The scene panel is reached only through reflection. The old panel's
		/// UsePlayerWindowsChanged handler is removed. The new panel supplies the play command and
		/// the current platform flag, and it gets a handler that keeps the play tooltip current.
		/// </summary>
		protected virtual void HandleScenePanelChanged(IPanel refOldValue, IPanel refNewValue)
		{
			if (refOldValue!=null)
			{
				var usePlayerEvent=IFWReflection.GetEventInfo(refOldValue, "UsePlayerWindowsChanged");
				usePlayerEvent.UnregisterEventHandler(refOldValue, this, "OnPreviewPlatformChanged");
			}

			if (refNewValue != null)
			{
				// The "as" cast leaves the toolbar command null when the property does not hold an
				// IFWDelegateCommand.
				var refPreviewCommand=IFWReflection.GetValueOfProperty(refNewValue, "RunPreviewCommand") as IFWDelegateCommand;
                // Spacer at index 20, placed just before the play button at 21; the indexes fall
                // among those of the items added in InitializeToolbar.
                Toolbar.Items.Add(new EmptyToolbarItemVM()
                {
                    Index = 20,
                    Width = new GridLength(1, GridUnitType.Star),
                    MinWidth = 7,
                    MaxWidth = 20
                });

				m_refPlayToolbarCommand=new CommandToolbarItemVM()
				{
					Index=21,
					Command=refPreviewCommand,
					Tooltip="Play",
					Width = new GridLength(1, GridUnitType.Star),
					MinWidth = 64,
					MaxWidth = 90
				};
				// The unboxing cast requires the reflected property to hold a non-null bool. True
				// selects the Windows tooltip, and false selects the other platform's.
				var usePlayer=(bool)IFWReflection.GetValueOfProperty(refNewValue, "UsePlayerWindows");
				UpdatePlayCommandTooltip(usePlayer
					? SellaNex.Presentation.Common.Helpers.Platform.windows
					: SellaNex.Presentation.Common.Helpers.Platform.android);
				Toolbar.Items.Add(m_refPlayToolbarCommand);

				var usePlayerEvent=IFWReflection.GetEventInfo(refNewValue, "UsePlayerWindowsChanged");
				// The handler is bound by method name, so OnPreviewPlatformChanged must keep its
				// name and signature.
				usePlayerEvent.RegisterEventHandler(refNewValue, this, "OnPreviewPlatformChanged");
			}
		}
		#endregion

		#region FloatingPanels
		public IFWObservableCollection<IPanel> FloatingPanels
		{
			get { return m_refFloatingPanels; }
			set
			{
				var refOldValue = m_refFloatingPanels;
				if (ValidateFloatingPanelsChange(refOldValue, value))
				{
					m_refFloatingPanels = value;
					HandleFloatingPanelsChanged(refOldValue, m_refFloatingPanels);
					NotifyPropertyChanged("FloatingPanels");
					RaiseFloatingPanelsChanged(refOldValue, m_refFloatingPanels);
				}
			}
		}

		protected void RaiseFloatingPanelsChanged(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
		{
			if (FloatingPanelsChanged!=null)
			{
				FloatingPanelsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanel>>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanel>> FloatingPanelsChanged;

		protected virtual bool ValidateFloatingPanelsChange(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Each new floating panel collection gets its own synchronized window list. The old list
		/// is disposed first, so windows are never bound to a collection that is no longer in use.
		/// </summary>
		protected virtual void HandleFloatingPanelsChanged(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
		{
			if (refOldValue!=null)
			{
				// Assumes a window list was created earlier, which holds whenever the old
				// collection came through this setter.
				m_lstFloatingPanelWindows.Dispose();
				m_lstFloatingPanelWindows=null;
			}

			if (refNewValue!=null)
			{
				// CreateWindowForPanel and FinalizeRemoveWindowForPanel serve as the add and
				// remove callbacks that keep one window per floating panel.
				m_lstFloatingPanelWindows=new IFWSynchronizedCollection<IPanel, WindowContent>(refNewValue, CreateWindowForPanel, FinalizeRemoveWindowForPanel);
			}
		}
		#endregion

		#region Toolbar
		public ToolbarVM Toolbar
		{
			get { return m_refToolbar; }
			set
			{
				var refOldValue = m_refToolbar;
				if (ValidateToolbarChange(refOldValue, value))
				{
					m_refToolbar = value;
					HandleToolbarChanged(refOldValue, m_refToolbar);
					NotifyPropertyChanged("Toolbar");
					RaiseToolbarChanged(refOldValue, m_refToolbar);
				}
			}
		}

		protected void RaiseToolbarChanged(ToolbarVM refOldValue, ToolbarVM refNewValue)
		{
			if (ToolbarChanged!=null)
			{
				ToolbarChanged(this, new IFWPropertyChangedEventArgs<ToolbarVM>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<ToolbarVM> ToolbarChanged;

		protected virtual bool ValidateToolbarChange(ToolbarVM refOldValue, ToolbarVM refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Reference counting follows ownership: the manager adds a reference to the toolbar it
		/// holds and removes it when the toolbar is replaced or set to null.
		/// </summary>
		protected virtual void HandleToolbarChanged(ToolbarVM refOldValue, ToolbarVM refNewValue)
		{
			if (refOldValue!=null)
			{
				refOldValue.RemoveReference();
			}
			if (refNewValue!=null)
			{
				refNewValue.AddReference();
			}
		}
		#endregion

		#region ResetWorkspaceCommand
		public IFWDelegateCommand ResetWorkspaceCommand
		{
			get { return m_refResetWorkspaceCommand; }
			set
			{
				var refOldValue = m_refResetWorkspaceCommand;
				if (ValidateResetWorkspaceCommandChange(refOldValue, value))
				{
					m_refResetWorkspaceCommand = value;
					HandleResetWorkspaceCommandChanged(refOldValue, m_refResetWorkspaceCommand);
					NotifyPropertyChanged("ResetWorkspaceCommand");
					RaiseResetWorkspaceCommandChanged(refOldValue, m_refResetWorkspaceCommand);
				}
			}
		}

		protected void RaiseResetWorkspaceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
			if (ResetWorkspaceCommandChanged!=null)
			{
				ResetWorkspaceCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ResetWorkspaceCommandChanged;

		protected virtual bool ValidateResetWorkspaceCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleResetWorkspaceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue) { }
		#endregion

		#region MinimizeAllPanelsCommand
		public IFWDelegateCommand MinimizeAllPanelsCommand
		{
			get { return m_refMinimizeAllPanelsCommand; }
			set
			{
				var refOldValue = m_refMinimizeAllPanelsCommand;
				if (ValidateMinimizeAllPanelsCommandChange(refOldValue, value))
				{
					m_refMinimizeAllPanelsCommand = value;
					HandleMinimizeAllPanelsCommandChanged(refOldValue, m_refMinimizeAllPanelsCommand);
					NotifyPropertyChanged("MinimizeAllPanelsCommand");
					RaiseMinimizeAllPanelsCommandChanged(refOldValue, m_refMinimizeAllPanelsCommand);
				}
			}
		}

		protected void RaiseMinimizeAllPanelsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
			if (MinimizeAllPanelsCommandChanged!=null)
			{
				MinimizeAllPanelsCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> MinimizeAllPanelsCommandChanged;

		protected virtual bool ValidateMinimizeAllPanelsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleMinimizeAllPanelsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue) { }
		#endregion

		#region DockAllPanelsCommand
		public IFWDelegateCommand DockAllPanelsCommand
		{
			get { return m_refDockAllPanelsCommand; }
			set
			{
				var refOldValue = m_refDockAllPanelsCommand;
				if (ValidateDockAllPanelsCommandChange(refOldValue, value))
				{
					m_refDockAllPanelsCommand = value;
					HandleDockAllPanelsCommandChanged(refOldValue, m_refDockAllPanelsCommand);
					NotifyPropertyChanged("DockAllPanelsCommand");
					RaiseDockAllPanelsCommandChanged(refOldValue, m_refDockAllPanelsCommand);
				}
			}
		}

		protected void RaiseDockAllPanelsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
			if (DockAllPanelsCommandChanged!=null)
			{
				DockAllPanelsCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
			}
		}

		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DockAllPanelsCommandChanged;

		protected virtual bool ValidateDockAllPanelsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleDockAllPanelsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue) { }
		#endregion
		
		#region Static Properties
		/// <summary>
		/// These return whatever the latest constructor stored, and stay null until a manager has
		/// been created.
		/// </summary>
		public static IFWDelegateCommand ShowPanelCommand
		{
			get { return s_refShowPanelCommand; }
		}

		public static IFWDelegateCommand HidePanelCommand
		{
			get { return s_refHidePanelCommand; }
		}

		public static IFWDelegateCommand TogglePanelVisibilityCommand
		{
			get { return s_refTogglePanelVisibilityCommand; }
		}
        #endregion

        public IFWDelegateCommand ToggleMaximizeSceneCommand { get; protected set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Commands are created before Initialize so that menu items and bindings added later can
        /// use them.
        /// </summary>
        public WorkspaceLayoutManager()
		{
			ResetWorkspaceCommand=new IFWDelegateCommand(ExecuteResetWorkspaceCommand);
			MinimizeAllPanelsCommand=new IFWDelegateCommand(ExecuteMinimizeAllPanelsCommand);
			DockAllPanelsCommand=new IFWDelegateCommand(ExecuteDockAllPanelsCommand);
			s_refShowPanelCommand=new IFWDelegateCommand(ExecuteShowPanelCommand);
			s_refHidePanelCommand=new IFWDelegateCommand(ExecuteHidePanelCommand);
			s_refTogglePanelVisibilityCommand=new IFWDelegateCommand(ExecuteTogglePanelVisibilityCommand);
		    ToggleMaximizeSceneCommand = new IFWDelegateCommand(ExecuteToggleMaximizeSceneCommand);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The order matters. Services and the initializing state come first, then settings and
		/// their upgrade. Columns and toolbar are built next, because LoadPanels adds panels and
		/// panel controllers to them. Menu items are registered last.
		/// </summary>
		public override void Initialize(IIFWServicesLocator services, ComposerStatesContext context)
		{
			base.Initialize(services, context);
			// Registers this instance so other components can resolve the workspace layout
			// manager.
			ServicesLocator.Add<IWorkspaceLayoutManager>(this);
			base.GoToState(typeof(WorkspaceInitializingState), false);

			try
			{
				// Carries persisted user settings forward once, then clears the flag. A failure is
				// logged and loading continues with whatever settings are available.
				if (Properties.Settings.Default.CallUpgrade)
				{
					Properties.Settings.Default.Upgrade();
					Properties.Settings.Default.CallUpgrade=false;
				}
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "Fail to upgrade Workspace settings.", ex);
			}

			// With nothing stored yet, a fresh version-1 settings object is used, so
			// HandleSettingsChanged runs no upgrade.
			if (Properties.Settings.Default.WorkspaceSettings!=null)
			{
				Settings=Properties.Settings.Default.WorkspaceSettings;
			}
			else
			{
				Settings=new WorkspaceSettings() { Version=1 };
			}

			// Column widths and modes come from settings; assigning each column runs its handler,
			// which subscribes it to visibility changes.
			FirstColumn=new WorkspaceColumnVM() { Width=Settings.FirstColumnWidth, Mode=Settings.FirstColumnMode };
			SecondColumn=new WorkspaceColumnVM() { Width=Settings.SecondColumnWidth, Mode=Settings.SecondColumnMode };
			ThirdColumn=new WorkspaceColumnVM() { Width=Settings.ThirdColumnWidth, Mode=Settings.ThirdColumnMode };
			FourthColumn=new WorkspaceColumnVM() { Width=Settings.FourthColumnWidth, Mode=Settings.FourthColumnMode };
			LeftBar=new MinimizedBarVM(ServicesLocator);
			RightBar=new MinimizedBarVM(ServicesLocator);
			// The floating columns start with the widths of the first and fourth columns and
			// always use tabbed mode.
			FloatingColumnLeft=new WorkspaceColumnVM() { Width=Settings.FirstColumnWidth, Mode=WorkspaceColumnMode.Tabbed };
			FloatingColumnRight=new WorkspaceColumnVM() { Width=Settings.FourthColumnWidth, Mode=WorkspaceColumnMode.Tabbed };
			// The toolbar must exist before LoadPanels, which adds panel controllers and the scene
			// panel's play items to it.
			InitializeToolbar();
			LoadPanels();    

			MainMenuItemInfos menuItem_resetWorkspace=new MainMenuItemInfos();
			menuItem_resetWorkspace.Header="Reset workspace";
			menuItem_resetWorkspace.MenuCategory=MainMenuItemInfos.MenuCategories.WindowMenu;
			menuItem_resetWorkspace.IndexInMenu=1003;
			menuItem_resetWorkspace.Commands.Add(ResetWorkspaceCommand);

			ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(menuItem_resetWorkspace);

			var menuItem_maximzie=new MainMenuItemInfos();
			menuItem_maximzie.Token=MAXIMIZE_SCENE_MENU_TOKEN;
			menuItem_maximzie.Header=MAXIMIZE_SCENE_MENU_HEADER;
			menuItem_maximzie.MenuCategory=MainMenuItemInfos.MenuCategories.WindowMenu;
			menuItem_maximzie.IndexInMenu=99;
			// F12 toggles scene maximization through the same command as the menu item; the
			// shortcut is registered by the menu service.
			menuItem_maximzie.InputKey=Key.F12;
			menuItem_maximzie.AutoRegisterShortcut=true;
			menuItem_maximzie.Commands.Add(ToggleMaximizeSceneCommand);

			ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(menuItem_maximzie);
		}

		protected override void RegisterStates()
		{
			RegisterState(new WorkspaceInitializingState());
			RegisterState(new WorkspaceLoadingState());
			RegisterState(new WorkspaceNormalState());
			RegisterState(new WorkspaceIdleState());
			RegisterState(new WorkspaceClosedState());
		}

		/// <summary>
		/// Writes the column widths into the settings and saves them before the columns are
		/// released. Releasing then goes through the property setters, so every change handler runs
		/// its cleanup.
		/// </summary>
		public override void Dispose()
		{
			{
				try
				{
					// Widths must be read here, while the columns still exist; a save failure is
					// logged and disposal continues.
					Settings.FirstColumnWidth=FirstColumn.Width;
					Settings.SecondColumnWidth=SecondColumn.Width;
					Settings.ThirdColumnWidth=ThirdColumn.Width;
					Settings.FourthColumnWidth=FourthColumn.Width;
					Properties.Settings.Default.WorkspaceSettings=Settings;
					Properties.Settings.Default.Save();
				}
				catch (Exception ex)
				{
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to save workspace settings.", ex);
				}

				// Setting each column to null runs its change handler, which removes the
				// OnColumnIsVisibleChanged subscription.
				FirstColumn=null;
				SecondColumn=null;
				ThirdColumn=null;
				FourthColumn=null;
				LeftBar=null;
				RightBar=null;
				// Setting FloatingPanels to null disposes the synchronized window list through
				// HandleFloatingPanelsChanged.
				FloatingPanels=null;
				// Each panel is unsubscribed from zone changes and released, balancing the
				// AddReference and subscription made in LoadPanels.
				foreach (var panel in Panels)
				{
					panel.Settings.ZoneChanged-=OnPanelZoneChanged;
					panel.RemoveReference();
				}
				Panels.Clear();
				Panels=null;
				Toolbar=null;

				base.Dispose();
			}
		}

		/// <summary>
		/// Loads the panels from the player perspective provider and merges their settings with the
		/// stored ones. It then places each panel by zone, adds its controller to the toolbar and
		/// subscribes to its zone changes.
		/// </summary>
		protected void LoadPanels()
		{
			try
			{
				// The plug-ins service is resolved here but the rest of the method does not use
				// it.
				var pluginsService = ServicesLocator.Resolve<IIFWPlugInsService>();

				// FloatingPanels is assigned before any panel is placed, which creates the window
				// list that floating panels need.
				FloatingPanels=new IFWObservableCollection<IPanel>();
				Panels=new IFWObservableCollection<IPanel>(ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.GetPanelsV2());
				foreach (var panel in Panels)
				{
					panel.AddReference();
					panel.Load(ServicesLocator);

					PanelSettings panelSettings;
					// The key is the panel's full type name. When stored settings exist, they
					// replace the panel's own settings after taking its size limits and being
					// upgraded.
					if (Settings.TryGetValue(panel.GetType().ToString(), out panelSettings))
					{
						panelSettings.GetMaxMinItemSizeFrom(panel.Settings);
						// Uses PreviousVersion, which HandleSettingsChanged recorded before it
						// raised Version. For stored version 0 this calls
						// UpgradeSettings(settings, 0, 1) on the panel once.
						if (Settings.PreviousVersion < 1)
						{
							for (int i = Settings.PreviousVersion; i < 1; ++i)
							{
								panel.UpgradeSettings(panelSettings, i, i + 1);
							}
						}
						panel.Settings=panelSettings;
					}
					else
					{
						// For a panel seen for the first time, its own settings object is stored,
						// so later changes to it are saved with the workspace.
						Settings[panel.GetType().ToString()]=panel.Settings;
					}
					// Panels start with the manager's current state; HandleCurrentStateChanged
					// keeps them updated afterwards.
					panel.WorkspaceState=CurrentState;
					// A panel goes to exactly one place. A MainFrame panel becomes the scene
					// panel, which also adds the play items to the toolbar.
					switch (panel.Settings.Zone)
					{
						case PanelZone.FirstColumn:
							FirstColumn.Panels.Add(panel);
							break;

						case PanelZone.SecondColumn:
							SecondColumn.Panels.Add(panel);
							break;

						case PanelZone.ThirdColumn:
							ThirdColumn.Panels.Add(panel);
							break;

						case PanelZone.FourthColumn:
							FourthColumn.Panels.Add(panel);
							break;

						case PanelZone.MainFrame:
							ScenePanel=panel;
							break;

						case PanelZone.Floating:
							FloatingPanels.Add(panel);
							break;

						// A temporary panel starts hidden. Its side comes from PreviousDockZone:
						// the first or second column gives the left side, the third or fourth
						// gives the right, and anything else is logged and put on the left.
						case PanelZone.Temporary:
							panel.Settings.IsVisible=false;
							switch (panel.Settings.PreviousDockZone)
							{
								case PanelZone.FirstColumn:
								case PanelZone.SecondColumn:
									FloatingColumnLeft.Panels.Add(panel);
									LeftBar.Items.Add(panel);
									break;

								case PanelZone.ThirdColumn:
								case PanelZone.FourthColumn:
									FloatingColumnRight.Panels.Add(panel);
									RightBar.Items.Add(panel);
									break;

								case PanelZone.Floating:
								case PanelZone.MainFrame:
								case PanelZone.Temporary:
								case PanelZone.Undefined:
									IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unexpected temporary panel, don't on which side to put it. Default to left. Panel Name = '" + panel.Name + "'.");
									FloatingColumnLeft.Panels.Add(panel);
									LeftBar.Items.Add(panel);
									break;
							}
							break;

						// Undefined panels stay in Panels but are placed in no container.
						case PanelZone.Undefined:
							break;

						// Any zone value not listed throws, which the CompositionException handler
						// below does not catch.
						default:
							throw new ArgumentOutOfRangeException();
					}

					// A panel's controller, when it has one, joins the shared toolbar.
					if (panel.Controller!=null)
					{
						Toolbar.Items.Add(panel.Controller);
					}
					panel.Settings.ZoneChanged+=OnPanelZoneChanged;
				}
			}
			catch (CompositionException ex)
			{
				// Only composition failures are handled: they are logged and a blocking message
				// offers a single Exit action. Other exceptions propagate to the caller.
				IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error code 602: ",ex);
				this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
					ErrorRessourcesHelper.GetTitle(LicenseCheckCodes.Error_602,
						ErrorRessourcesHelper.ApplicationEnum.Composer),
					ErrorRessourcesHelper.GetMessage(LicenseCheckCodes.Error_602,
						ErrorRessourcesHelper.ApplicationEnum.Composer),
					"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
					null,
					new MessageBoxAction
					{
						Name = "Exit",
						DisplayName = "Exit",
						IsDefaultAction = true,
						Action = () =>
						{
							// The Exit action shuts the application down when one is running and
							// reports the action as handled.
							if (Application.Current!=null)
							{
								Application.Current.Shutdown();
							}
							return true;
						}
					});
			}
		}

		/// <summary>
		/// Handles one version step. Only the step from 0 changes anything: it sets the second
		/// column to split mode.
		/// </summary>
		protected void UpgradeSettings(int fromVersion, int toVersion)
		{
			if (fromVersion==0) //Settings version 1 is the default settings version
			{
				Settings.SecondColumnMode=WorkspaceColumnMode.Splitted;
			}
		}

		/// <summary>
		/// Relocates a panel when its zone changes. The sender is the panel's settings object,
		/// found by reference among the loaded panels. The panel is removed from the container of
		/// the old zone and then added to the container of the new one.
		/// </summary>
		void OnPanelZoneChanged(object sender, IFWPropertyChangedEventArgs<PanelZone> args)
		{
			var settings=sender as PanelSettings;
			// Settings not belonging to a loaded panel are ignored.
			var panel=Panels.FirstOrDefault(p => p.Settings==settings);
			if (panel!=null)
			{
				switch (args.OldValue)
				{
					case PanelZone.FirstColumn:
						FirstColumn.Panels.Remove(panel);
						break;

					case PanelZone.SecondColumn:
						SecondColumn.Panels.Remove(panel);
						break;

					case PanelZone.ThirdColumn:
						ThirdColumn.Panels.Remove(panel);
						break;

					case PanelZone.FourthColumn:
						FourthColumn.Panels.Remove(panel);
						break;

					case PanelZone.MainFrame:
						ScenePanel=null;
						break;

					case PanelZone.Floating:
						FloatingPanels.Remove(panel);
						break;

					// The side is chosen from the PreviousDockZone the settings hold at the time
					// of the event, using the same left and right rule as LoadPanels.
					case PanelZone.Temporary:
						switch (panel.Settings.PreviousDockZone)
						{
							case PanelZone.FirstColumn:
							case PanelZone.SecondColumn:
								FloatingColumnLeft.Panels.Remove(panel);
								LeftBar.Items.Remove(panel);
								break;

							case PanelZone.ThirdColumn:
							case PanelZone.FourthColumn:
								FloatingColumnRight.Panels.Remove(panel);
								RightBar.Items.Remove(panel);
								break;

							case PanelZone.Floating:
							case PanelZone.MainFrame:
							case PanelZone.Temporary:
							case PanelZone.Undefined:
								IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unexpected temporary panel, don't on which side to put it. Default to left. Panel Name = '" + panel.Name + "'.");
								FloatingColumnLeft.Panels.Remove(panel);
								LeftBar.Items.Remove(panel);
								break;
						}
						break;

					case PanelZone.Undefined:
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}

				// Same placement as LoadPanels. Example: a panel moved from FirstColumn to
				// Temporary with PreviousDockZone FirstColumn leaves FirstColumn.Panels and joins
				// FloatingColumnLeft.Panels and LeftBar.Items.
				switch (args.NewValue)
				{
					case PanelZone.FirstColumn:
						FirstColumn.Panels.Add(panel);
						break;

					case PanelZone.SecondColumn:
						SecondColumn.Panels.Add(panel);
						break;

					case PanelZone.ThirdColumn:
						ThirdColumn.Panels.Add(panel);
						break;

					case PanelZone.FourthColumn:
						FourthColumn.Panels.Add(panel);
						break;

					case PanelZone.MainFrame:
						ScenePanel=panel;
						break;

					case PanelZone.Floating:
						FloatingPanels.Add(panel);
						break;

					case PanelZone.Temporary:
						switch (panel.Settings.PreviousDockZone)
						{

							case PanelZone.FirstColumn:
							case PanelZone.SecondColumn:
								FloatingColumnLeft.Panels.Add(panel);
								LeftBar.Items.Add(panel);
								break;

							case PanelZone.ThirdColumn:
							case PanelZone.FourthColumn:
								FloatingColumnRight.Panels.Add(panel);
								RightBar.Items.Add(panel);
								break;

							case PanelZone.Floating:
							case PanelZone.MainFrame:
							case PanelZone.Temporary:
							case PanelZone.Undefined:
								IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unexpected temporary panel, don't on which side to put it. Default to left. Panel Name = '" + panel.Name + "'.");
								FloatingColumnLeft.Panels.Add(panel);
								LeftBar.Items.Add(panel);
								break;
						}
						break;

					case PanelZone.Undefined:
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Creates the toolbar and adds spacers and a search box at indexes 10, 15, 24, 25 and 26.
		/// These leave room for the scene panel's items at 20 and 21. Toolbar items supplied by the
		/// player perspective provider are loaded and appended after them.
		/// </summary>
		protected void InitializeToolbar()
		{
			Toolbar=new ToolbarVM(ServicesLocator);
            Toolbar.Items.Add(new EmptyToolbarItemVM()
            {
                Index = 10,
                Width = new GridLength(2, GridUnitType.Star),
                MinWidth = 14,
                MaxWidth = 40
            });

            Toolbar.Items.Add(new EmptyToolbarItemVM()
            {
                Index = 15,
                Width = new GridLength(2, GridUnitType.Star),
                MinWidth = 8,
                MaxWidth = 46
            });

            Toolbar.Items.Add(new EmptyToolbarItemVM()
            {
                Index = 24,
                Width = new GridLength(1, GridUnitType.Star),
                MinWidth = 7
            });

            Toolbar.Items.Add(new SearchToolbarItemVM()
            {
                Index = 25,
                Width = new GridLength(4, GridUnitType.Star),
                MinWidth = 100,
                MaxWidth = 230
            });

            Toolbar.Items.Add(new EmptyToolbarItemVM()
            {
                Index = 26,
                Width = new GridLength(1, GridUnitType.Star),
                MinWidth = 7
            });

            var playerAssembliesToolbarItemsList = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.GetToolbarItems();
			foreach (var playerAssembliesToolbarItem in playerAssembliesToolbarItemsList)
			{
				playerAssembliesToolbarItem.Load(ServicesLocator);
				Toolbar.Items.Add(playerAssembliesToolbarItem);
			}
		}


		/// <summary>
		/// A panel that is already a WindowContent is shown as is; any other panel is wrapped in a
		/// floating window.
		/// </summary>
		WindowContent CreateWindowForPanel(IPanel panel)
		{
			var windowContent=panel as WindowContent;
			if (windowContent==null)
			{
				windowContent=new FloatingPanelWindowVM() { Panel=panel };
			}
			this.ServicesLocator.Resolve<IDialogService>().ShowDialog(windowContent, false, true);
			// This reference is released in FinalizeRemoveWindowForPanel when the panel leaves the
			// floating collection.
			windowContent.AddReference();
			return windowContent;
		}

		/// <summary>
		/// Closes the window through its cancel command and then drops the reference taken when it
		/// was created.
		/// </summary>
		void FinalizeRemoveWindowForPanel(WindowContent window)
		{
			window.CancelCommand.Execute(null);
			window.RemoveReference();
		}

		/// <summary>
		/// If a column becomes visible while the scene is maximized, the saved panel list is
		/// discarded and the menu header reverts. The next toggle then maximizes again instead of
		/// restoring. Changes made by the toggle itself are skipped through the ignore flag.
		/// </summary>
		void OnColumnIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			if (m_bIgnoreColumnVisibilityChanges)
			{
				return;
			}
			if (args.NewValue && m_lstVisiblePanelsBeforeMaximize!=null)
			{
				m_lstVisiblePanelsBeforeMaximize.Clear();
				m_lstVisiblePanelsBeforeMaximize=null;
				ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(MAXIMIZE_SCENE_MENU_TOKEN, MAXIMIZE_SCENE_MENU_HEADER);
			}
		}
		#endregion

		#region Overriden Methods

		/// <summary>
		/// Column animation is switched off while each panel receives the new state and switched on
		/// again afterwards, so column changes caused by those assignments are not animated. Every
		/// step checks for null because transitions can happen before the columns exist or after
		/// Dispose.
		/// </summary>
		protected override void HandleCurrentStateChanged(ComposerState refOldValue, ComposerState refNewValue)
		{
			base.HandleCurrentStateChanged(refOldValue, refNewValue);
			if(FirstColumn!=null)
			{
				FirstColumn.AnimateVisibility=false;
            }
			if(SecondColumn!=null)
			{
				SecondColumn.AnimateVisibility=false;
            }

			if (ThirdColumn!=null)
			{
				ThirdColumn.AnimateVisibility=false;
			}
			if (FourthColumn!=null)
			{
				FourthColumn.AnimateVisibility=false;
			}

			if (Panels!=null)
			{
				foreach (var panel in Panels)
				{
					panel.WorkspaceState=refNewValue;
				}
			}
			if (FirstColumn!=null)
			{
				FirstColumn.AnimateVisibility=true;
			}
			if (SecondColumn!=null)
			{
				SecondColumn.AnimateVisibility=true;
			}
			if (ThirdColumn!=null)
			{
				ThirdColumn.AnimateVisibility=true;
			}
			if (FourthColumn!=null)
			{
				FourthColumn.AnimateVisibility=true;
			}
		}
		#endregion

		#region Commands

		/// <summary>
		/// Restores default panel settings and a fixed column layout. Columns first enter reset
		/// mode and leave it only after their width and mode are set.
		/// </summary>
		private void ExecuteResetWorkspaceCommand(object o)
		{
			//First expand columns to avoid setting default tabbed mode on a closed column
			if (FirstColumn!=null) FirstColumn.EnterResetMode();
			if (SecondColumn!=null) SecondColumn.EnterResetMode();
			if (ThirdColumn!=null) ThirdColumn.EnterResetMode();
			if (FourthColumn!=null) FourthColumn.EnterResetMode();

			foreach (var panel in Panels)
			{
				//Don't restore settings of the main frame
				if (panel.Settings.Zone!=PanelZone.MainFrame)
				{
					panel.Settings.ResetDefault();
					panel.SetDefaultSettingsValues();
				}
			}

			// After the reset, the first column takes the width of the first visible panel whose
			// default zone is the first column; if there is none, its width is left unchanged.
			var firstPanel=FirstColumn!=null ? Panels.Where(x => x.Settings!=null && x.Settings.Zone==PanelZone.FirstColumn && x.Settings.IsVisible).FirstOrDefault() : null;

			if (firstPanel!=null)
			{
				FirstColumn.Width=(int)firstPanel.Settings.Width;
			}

			if (FirstColumn!=null) FirstColumn.Mode=WorkspaceColumnMode.Tabbed;
			if (FirstColumn!=null) FirstColumn.ExitResetMode();

			// Example of the resulting defaults: second and third columns at 220 in split mode,
			// fourth at 220 tabbed, first tabbed.
			if (SecondColumn!=null) SecondColumn.Width=220;
			if (SecondColumn!=null) SecondColumn.Mode=WorkspaceColumnMode.Splitted;
			if (SecondColumn!=null) SecondColumn.ExitResetMode();

			if (ThirdColumn!=null) ThirdColumn.Width=220;
			if (ThirdColumn!=null) ThirdColumn.Mode=WorkspaceColumnMode.Splitted;
			if (ThirdColumn!=null) ThirdColumn.ExitResetMode();

			if (FourthColumn!=null) FourthColumn.Width=220;
			if (FourthColumn!=null) FourthColumn.Mode=WorkspaceColumnMode.Tabbed;
			if (FourthColumn!=null) FourthColumn.ExitResetMode();


			// The floating columns copy the width and mode of the first and fourth columns, so
			// minimized panels open with matching sizes.
			if (FloatingColumnLeft!=null && FirstColumn!=null)
			{
				FloatingColumnLeft.Width=FirstColumn.Width;
				FloatingColumnLeft.Mode=FirstColumn.Mode;
			}

			if (FloatingColumnRight!=null && FourthColumn!=null)
			{
				FloatingColumnRight.Width=FourthColumn.Width;
				FloatingColumnRight.Mode=FourthColumn.Mode;
			}
		}

		/// <summary>
		/// Only panels with temporary mode enabled are minimized; the others stay where they are.
		/// </summary>
		private void ExecuteMinimizeAllPanelsCommand(object o)
		{
			if (Panels!=null && Panels.Any())
			{
				foreach (var panel in Panels)
				{
					if (panel.IsTemporaryModeEnabled)
					panel.MinimizeCommand.Execute(null);
				}
			}
		}

		/// <summary>
		/// Docks every panel with temporary mode enabled and makes it visible.
		/// </summary>
		private void ExecuteDockAllPanelsCommand(object o)
		{
			if (Panels!=null && Panels.Any())
			{
				foreach (var panel in Panels)
				{
					if (panel.IsTemporaryModeEnabled)
					{
						panel.DockCommand.Execute(null);
						panel.IsVisible=true;
					}
				}
			}
		}


		/// <summary>
		/// The parameter is a panel settings key, meaning the panel's full type name. Blank or
		/// unknown keys are ignored, and the visibility change goes through the panel's settings.
		/// </summary>
		void ExecuteShowPanelCommand(object param)
		{
			var panelName=param as string;
			if (string.IsNullOrWhiteSpace(panelName))
			{
				return;
			}

			PanelSettings panel;
			if (Settings.TryGetValue(panelName, out panel))
			{
				panel.IsVisible=true;
			}
		}

		/// <summary>
		/// Same key rules as ExecuteShowPanelCommand.
		/// </summary>
		void ExecuteHidePanelCommand(object param)
		{
			var panelName=param as string;
			if (string.IsNullOrWhiteSpace(panelName))
			{
				return;
			}

			PanelSettings panel;
			if (Settings.TryGetValue(panelName, out panel))
			{
				panel.IsVisible=false;
			}
		}

		/// <summary>
		/// Flips visibility on the settings stored under the given key; same key rules as
		/// ExecuteShowPanelCommand.
		/// </summary>
		void ExecuteTogglePanelVisibilityCommand(object param)
		{
			var panelName=param as string;
			if (string.IsNullOrWhiteSpace(panelName))
			{
				return;
			}

			PanelSettings panel;
			if (Settings.TryGetValue(panelName, out panel))
			{
				panel.IsVisible=!panel.IsVisible;
			}
		}

        /// <summary>
        /// Toggles between hiding every visible docked panel except the scene and restoring exactly
        /// those panels. The menu header is switched to match each time.
        /// </summary>
        private void ExecuteToggleMaximizeSceneCommand(object o)
        {
			if (m_lstVisiblePanelsBeforeMaximize == null)
			{
				// The ignore flag stays set while visibility changes, so column visibility events
				// do not clear the list being built.
				m_bIgnoreColumnVisibilityChanges=true;
				m_lstVisiblePanelsBeforeMaximize=new List<IPanel>();
                foreach (var panel in Panels)
                {
                    // Floating panels and the scene panel stay untouched, and panels that were
                    // already hidden are not recorded, so restoring them later shows only what
                    // this toggle hid.
                    if (panel.IsVisible && !panel.IsFloating && panel!=ScenePanel)
                    {
                        panel.IsVisible = false;
						m_lstVisiblePanelsBeforeMaximize.Add(panel);
                    }
                }
				m_bIgnoreColumnVisibilityChanges=false;
				ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(MAXIMIZE_SCENE_MENU_TOKEN, UNMAXIMIZE_SCENE_MENU_HEADER);
			}
			else
			{
				// Restores the recorded panels under the ignore flag, then clears the list so the
				// next toggle maximizes again.
				m_bIgnoreColumnVisibilityChanges = true;
                foreach (var panel in m_lstVisiblePanelsBeforeMaximize)
                {
                    panel.IsVisible = true;
                }
				m_lstVisiblePanelsBeforeMaximize.Clear();
				m_lstVisiblePanelsBeforeMaximize =null;
				m_bIgnoreColumnVisibilityChanges=false;
				ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(MAXIMIZE_SCENE_MENU_TOKEN, MAXIMIZE_SCENE_MENU_HEADER);
			}
        }
		#endregion

		#region VM's events
		/// <summary>
		/// Bound by name to the scene panel's UsePlayerWindowsChanged event. True selects the
		/// Windows tooltip, and false selects the tablet and kiosk one.
		/// </summary>
		protected void OnPreviewPlatformChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			if(args.NewValue)
			{
				UpdatePlayCommandTooltip(SellaNex.Presentation.Common.Helpers.Platform.windows);
			}
			else
			{
				UpdatePlayCommandTooltip(SellaNex.Presentation.Common.Helpers.Platform.android);
			}
		}

		/// <summary>
		/// Does nothing before the play button exists, and platform values other than the two
		/// handled leave the tooltip unchanged.
		/// </summary>
		protected void UpdatePlayCommandTooltip(Platform platform)
		{
			if(m_refPlayToolbarCommand==null)
			{
				return;
			}
			switch (platform)
			{
				case Platform.windows:
					m_refPlayToolbarCommand.Tooltip="Play\n(Windows)";
					break;

				case Platform.android:
					m_refPlayToolbarCommand.Tooltip="Play\n(Tablets/Kiosks)";
					break;
			}
		}
		#endregion
	}
}
