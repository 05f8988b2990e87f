using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using InteractivityPanel.Plugin.Composer.ViewModels.Panel.EventArgs;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace InteractivityPanel.Plugin.Composer.ViewModels
{
  /// <summary>
  /// Triggers Actions Panel, Provides information about model's relations
  /// </summary>
  [Export(typeof(IPanel))]
  [PanelTemplateAttribute(TemplateType = PanelTemplateType.Minimized, TemplateKey = "TriggersActionsPanel_MinimizedDataTemplate")]
  [AssociatedPerspectiveAttribute(Perspective = "HTML")]
  [AssociatedPerspectiveAttribute(Perspective = ".NET")]
  public partial class TriggersActionsPanel : AbstractPanel
  {
    #region Définition
    /// <see cref="IPanel.Name"/>
    public override string Name
    {
      get { return "Triggers and Actions"; }
    }

    /// <summary>
    /// Gets or Values the project templates
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWSynchronizedCollection<DesignTriggerVM, TriggerActionThumb> TriggerActionThumbs
    {
      get { return m_refTriggerActionThumbs; }
      set
      {
        m_refTriggerActionThumbs = value;
        NotifyPropertyChanged("TriggerActionThumbs");
      }
    }

    /// <summary>
    /// Gets the trigger action edition service
    /// </summary>
    public TriggerActionsEditionVM TriggerActionsEdition
    {
      get
      {
        // The edition service is resolved lazily on first read, and only when the locator exists
        // and offers the service. If the resolved service is not a TriggerActionsEditionVM, the
        // cast gives null and the lookup is tried again on the next read. Assigning through the
        // setter, not the field, makes the resolved value go through the reference and event
        // hookup.
        if (m_refTriggerActionsEdition == null && ServicesLocator != null && ServicesLocator.HasService<ITriggerActionWindowService>())
          TriggerActionsEdition = ServicesLocator.Resolve<ITriggerActionWindowService>() as TriggerActionsEditionVM;

        return m_refTriggerActionsEdition;
      }
      set
      {
        // The old value is captured before the field changes so that the handler and the event
        // both receive the previous instance. Subscribers are notified only after the references
        // have been moved.
        var refOldValue = m_refTriggerActionsEdition;
        if (m_refTriggerActionsEdition != value)
        {
          m_refTriggerActionsEdition = value;
          // Handlers run before NotifyPropertyChanged so that bindings reacting to the change see
          // the events already rewired.
          HandleTriggerActionsEditionChanged(refOldValue, m_refTriggerActionsEdition);
          NotifyPropertyChanged("TriggerActionsEdition");
          RaiseTriggerActionsEditionChanged(refOldValue, m_refTriggerActionsEdition);
        }
      }
    }

    /// <summary>
    /// Gets or values the DesignComposite model
    /// </summary>
    public DesignLocalCompositeVM DesignComposite
    {
      get { return m_refDesignComposite; }
      set
      {
        // The same pattern as TriggerActionsEdition applies: capture the old value, assign, rewire
        // in the handler, then notify bindings and raise the typed event. A repeated assignment of
        // the same composite does nothing.
        var refOldValue = m_refDesignComposite;
        if (m_refDesignComposite != value)
        {
          m_refDesignComposite = value;
          HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
          NotifyPropertyChanged("DesignComposite");
          RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
        }
      }
    }

    /// <summary>
    /// Gets or sets the composite's icons
    /// </summary>
    public string CompositeIcon
    {
      get { return m_strCompositeIcon; }
      set
      {
        if (m_strCompositeIcon != value)
        {
          m_strCompositeIcon = value;
          NotifyPropertyChanged("CompositeIcon");
        }
      }
    }

    /// <summary>
    /// Gets or sets the add trigger command
    /// </summary>
    public IFWDelegateCommand AddTrigger
    {
      get { return m_refAddTrigger; }
      set
      {
        var refOldValue = m_refAddTrigger;
        if (m_refAddTrigger != value)
        {
          m_refAddTrigger = value;
          NotifyPropertyChanged("AddTrigger");
          RaiseAddTriggerChanged(refOldValue, m_refAddTrigger);
        }
      }
    }

    /// <summary>
    /// Copy command.
    /// </summary>
    public IFWDelegateCommand CopyCommand { get; protected set; }

    /// <summary>
    /// Cut command.
    /// </summary>
    public IFWDelegateCommand CutCommand { get; protected set; }

    /// <summary>
    /// Paste command.
    /// </summary>
    public IFWDelegateCommand PasteCommand { get; protected set; }

    /// <summary>
    /// Delete command.
    /// </summary>
    public IFWDelegateCommand DeleteCommand { get; protected set; }

    /// <summary>
    /// Select all command.
    /// </summary>
    public IFWDelegateCommand SelectAllCommand { get; protected set; }

    /// <summary>
    /// Duplicate command.
    /// </summary>
    public IFWDelegateCommand DuplicateCommand { get; protected set; }

    /// <summary>
    /// Move Focus Command
    /// </summary>
    public IFWDelegateCommand MoveFocusCommand
    {
      get
      {
        if (m_refMoveFocusCommand == null)
          m_refMoveFocusCommand = new IFWDelegateCommand(OnMoveFocusCommand, CanExecuteMoveFocusCommand);
        return m_refMoveFocusCommand;
      }
    }

    private void OnMoveFocusCommand(object param)
    {
      // Focus always moves forward, to the next element in tab order.
      System.Windows.Input.FocusNavigationDirection direction = System.Windows.Input.FocusNavigationDirection.Next;
      TraversalRequest request = new TraversalRequest(direction);

      // Gets the element with keyboard focus.
      UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

      // Change keyboard focus.
      if (elementWithFocus != null)
        elementWithFocus.MoveFocus(request);
    }

    private bool CanExecuteMoveFocusCommand(object param)
    {
      // Focus moves only while the panel itself is focused, so the command does not take focus
      // away from other panels.
      return IsFocused;
    }

    /// <summary>
    /// Opens Triggers and Actions Windows.
    /// </summary>
    public IFWDelegateCommand OpenTriggersActionsWindowCommand
    {
      get
      {
        if (m_refOpenTriggersActionsWindowCommand == null)
          m_refOpenTriggersActionsWindowCommand = new IFWDelegateCommand(ExecuteOpenTriggersActionsWindowCommand, CanExecuteOpenTriggersActionsWindowCommand);

        return m_refOpenTriggersActionsWindowCommand;
      }
    }

    private void ExecuteOpenTriggersActionsWindowCommand(object param)
    {
    }

    private bool CanExecuteOpenTriggersActionsWindowCommand(object param)
    {
      return true;
    }

    public IFWDelegateCommand MoveUpCommand
    {
      get
      {
        if (m_refMoveUpCommand == null)
          m_refMoveUpCommand = new IFWDelegateCommand(ExecuteMoveUpCommand, CanExecuteMoveUpCommand);
        return m_refMoveUpCommand;
      }
    }

    public IFWDelegateCommand MoveDownCommand
    {
      get
      {
        if (m_refMoveDownCommand == null)
          m_refMoveDownCommand = new IFWDelegateCommand(ExecuteMoveDownCommand, CanExecuteMoveDownCommand);
        return m_refMoveDownCommand;
      }
    }
    #endregion

    #region Life cycle
    /// <summary>
    /// Creates a TriggersAndActionsPanel  
    /// </summary>
    public TriggersActionsPanel()
    {
      m_strCompositeIcon = string.Empty;

      PanelControllerVM refController = new PanelControllerVM(this);
      // Index and Symbol place the panel among the other panel controllers. Alt+T toggles it.
      refController.Index = 32;
      refController.Symbol = "TA";
      refController.HorizontalAlignment = HorizontalAlignment.Right;
      refController.MaxWidth = 77;
      refController.Icon = new System.Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/triggers_54_OFF.png", System.UriKind.RelativeOrAbsolute);
      refController.IconSelected = new System.Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/triggers_58_ON.png", System.UriKind.RelativeOrAbsolute);
      refController.IconOver = new System.Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/triggers_58_OFF.png", System.UriKind.RelativeOrAbsolute);
      refController.IconSelectedOver = new System.Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/triggers_58_ON.png", System.UriKind.RelativeOrAbsolute);
      refController.ShortcutKey = Key.T ;
      refController.ShortcutModifierKeys = ModifierKeys.Alt;
      Controller = refController;

      // Help
      Help = new SellaNex.Composer.Common.Workspace.Help.PanelHelpVM(this);

      IsDockingEnabled = true;
      IsTemporaryModeEnabled = true;

      TriggerActionThumbs = null;
      // Both are assigned through their setters so that property-change notifications fire. For
      // TriggerActionsEdition, null means the getter will try to resolve the service on first
      // read.
      TriggerActionsEdition = null;

      AddTreeEventHandler(ThumbDeletionRequestedEventArgs.Event, new IFWTreeEventHandler<ThumbDeletionRequestedEventArgs>(OnThumbDeletionRequested));

      AddTrigger = new IFWDelegateCommand(ExecuteAddTrigger, CanExecuteAddTrigger);
    }

    /// <summary>
    /// Method to load the panel data
    /// </summary>
    /// <param name="services">Services</param>
    public override void Load(IIFWServicesLocator services)
    {
      // Call of parent
      base.Load(services);

      // Copy paste service
      CopyCommand = base.ServicesLocator.Resolve<ICopyPasteService>().Copy;
      // Every command comes from the same service instance. The menu items and key shortcuts below
      // reuse these properties, so Load must run before either is used.
      CutCommand = base.ServicesLocator.Resolve<ICopyPasteService>().Cut;
      PasteCommand = base.ServicesLocator.Resolve<ICopyPasteService>().Paste;
      DeleteCommand = base.ServicesLocator.Resolve<ICopyPasteService>().Delete;
      DuplicateCommand = base.ServicesLocator.Resolve<ICopyPasteService>().Duplicate;
      SelectAllCommand = base.ServicesLocator.Resolve<ICopyPasteService>().SelectAll;

      // Gets the presentation service
      m_refPresentationService = base.ServicesLocator.Resolve<IPresentationService>();
      // These subscriptions are attached in Load.
      m_refPresentationService.RunPreviewEvent += OnRunPreviewEvent;
      m_refPresentationService.ExitPreviewEvent += OnExitPreviewEvent;

      // The selection service
      m_refSelectionService = base.ServicesLocator.Resolve<ISelectionService>();
      // This subscription is attached in Load.
      m_refSelectionService.SelectionChanged += OnSelectionChanged;

      // Collect the interactivity info
      m_lstSelectedComposites = m_refSelectionService.CreateSelectionView<DesignLocalCompositeVM>();
      m_lstSelectedTriggers = m_refSelectionService.CreateSelectionView<DesignTriggerVM>();
      m_lstSelectedActions = m_refSelectionService.CreateSelectionView<DesignActionVM>();

      // Adds the right panel
      refExtensionCommandService = base.ServicesLocator.Resolve<IExtensionCommandService>();

      // The names are keys through which other parts of the application look up these commands.
      refExtensionCommandService.AddCommand("TRIGGERS_WINDOW", AddTrigger);
      refExtensionCommandService.AddCommand("OPEN_TRIGGERS_WINDOW", OpenTriggersActionsWindowCommand);

      refMainMenuService = base.ServicesLocator.Resolve<IMainMenuService>();

      m_refPopUpMenuService = base.ServicesLocator.Resolve<IPopUpMenuService>();

      // Register for key
      m_refKeyShortcutService = base.ServicesLocator.Resolve<IKeyShortCutService>();

      // Shortcuts are registered with this panel as owner, using the copy/paste commands resolved
      // above. They must therefore be registered after those commands are assigned, or null
      // commands would be bound.
      m_refKeyShortcutService.RegisterKey(Key.C, ModifierKeys.Control, CopyCommand, this);
      m_refKeyShortcutService.RegisterKey(Key.V, ModifierKeys.Control, PasteCommand, this);
      m_refKeyShortcutService.RegisterKey(Key.Delete, ModifierKeys.None, DeleteCommand, this);
      m_refKeyShortcutService.RegisterKey(Key.X, ModifierKeys.Control, CutCommand, this);
      m_refKeyShortcutService.RegisterKey(Key.D, ModifierKeys.Control, DuplicateCommand, this);
      m_refKeyShortcutService.RegisterKey(Key.A, ModifierKeys.Control, SelectAllCommand, this);

      m_refInteractivityService = base.ServicesLocator.Resolve<IInteractivityService>();
      m_refAttachmentDesignLibrary = base.ServicesLocator.Resolve<IAttachmentDesignLibrary>();

      //In case of a given QueryService, this code allows the execution of a given command. 
      //The Command String refers to a command set within a configuration ( ShowCommand )
      if (ServicesLocator.HasService<IExtensionCommandService>())
      {
        ServicesLocator.Resolve<IExtensionCommandService>().AddCommand("ShowTriggersPanel", ShowCommand);
      }
    }

    /// <inheritdoc select="summary"/>
    public override void SetDefaultSettingsValues()
    {
      // These values should match UpgradeSettings so that new and upgraded layouts get the same
      // 277 to 800 width range.
      Settings.PanelIndex = 1;
      Settings.Height = 200;
      Settings.MinWidth = 277;
      Settings.MaxWidth = 800;
      Settings.MinHeight = 200;
      Settings.Zone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.FirstColumn;
    }

    /// <inheritdoc select="summary"/>
    public override void UpgradeSettings(SellaNex.Composer.Common.Workspace.Settings.PanelSettings panelSettings, int fromVersion, int toVersion)
    {
      // Only settings saved before versioning, version 0, receive the width limits. Later versions
      // are left as they are and keep the defaults from SetDefaultSettingsValues.
      if (fromVersion == 0)
      {
        //Define here the new values
        panelSettings.MinWidth = 277;
        panelSettings.MaxWidth = 800;
      }
    }

    /// <inheritdoc select="summary"/>
    protected override int GetVisibilityMenuIndex()
    {
      return 11;
    }

    protected virtual bool CanExecuteAddTrigger(object objParameter)
    {
      // Add trigger is enabled only when the composite's definition already contains at least one
      // trigger. An empty trigger list disables it.
      return DesignComposite != null && DesignComposite.Definition != null && DesignComposite.Definition.Triggers.FirstOrDefault() != null;
    }

    /// <summary>
    /// Adds the definition's default trigger to the composite and selects it, as one undo step.
    /// </summary>
    protected virtual void ExecuteAddTrigger(object objParameter)
    {
      if (DesignComposite != null)
      {
        var trigger = (DesignComposite.Definition as DesignLocalCompositeDefinitionVM).GetDefaultTrigger();
        if (trigger != null)
        {
          UndoHelper.TryStartActionRecording(base.ServicesLocator, "A new trigger");
          var triggerVM = DesignComposite.AddTrigger(trigger);
          base.ServicesLocator.Resolve<ISelectionService>().Select(triggerVM);
          UndoHelper.TryStopActionRecording(base.ServicesLocator);
        }
      }
    }

    /// <summary>
    /// Called when the DesignComposite has changed: moves the reference and the visual handler to the
    /// new composite, refreshes its icon and rebuilds the trigger thumbs.
    /// </summary>
    protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
    {
      if (refOldValue != null)
      {
        if (refOldValue.Model is SellaNex.Presentation.Model.Visuals.VisualModel)
          (refOldValue.Model as SellaNex.Presentation.Model.Visuals.VisualModel).VisualChanged -= OnModelVisualChanged;
        refOldValue.RemoveReference("TAP_DC");
      }

      if (refNewValue != null)
      {
        refNewValue.AddReference("TAP_DC");
        if (refNewValue.Model is SellaNex.Presentation.Model.Visuals.VisualModel)
          (refNewValue.Model as SellaNex.Presentation.Model.Visuals.VisualModel).VisualChanged += OnModelVisualChanged;
      }

      CompositeIcon = (refNewValue != null && refNewValue.IconsSet != null) ? refNewValue.IconsSet.SmallIcon : string.Empty;
      CreateModelAttachements();
    }
    #endregion

    #region Callback
    #region Command Callback
    /// <summary>
    /// Move up.
    /// </summary>
    /// <param name="param">Parameter.</param>
    private void ExecuteMoveUpCommand(object param)
    {
      // Start recording
      UndoHelper.TryStartActionRecording(base.ServicesLocator, "Moving trigger up", null, false);

      DesignTriggerVM refSelectedTrigger = null;
      AbstractModel refSelectedModel = null;
      // A single selected trigger takes precedence. Otherwise a single selected action moves its
      // owning trigger. Any other selection leaves both values null, which the CanExecute check is
      // meant to exclude.
      if (m_lstSelectedTriggers.Count() == 1)
      {
        refSelectedTrigger = m_lstSelectedTriggers.First();
        refSelectedModel = refSelectedTrigger.Model;
      }
      else if (m_lstSelectedActions.Count() == 1)
      {
        refSelectedTrigger = m_lstSelectedActions.First().Trigger;
        refSelectedModel = m_lstSelectedActions.First().Model;
      }

      // Recording starts before the move and stops after the reselect, so the move and the
      // selection change form one undo step.
      DesignComposite.MoveTriggerUp(refSelectedTrigger);

      // Reselect the previously selectedd trigger
      m_refSelectionService.Select(refSelectedModel, true);

      // Finish recording
      UndoHelper.TryStopActionRecording(base.ServicesLocator, null);
    }


    private bool CanExecuteMoveUpCommand(object param)
    {
      // These selection views exist only after Load, so before Load both move commands report that
      // they cannot run.
      if (m_lstSelectedTriggers != null && m_lstSelectedActions != null)
      {
        // This uses the same selection rule as the Execute methods: one trigger, or else the
        // trigger of one selected action.
        DesignTriggerVM refSelectedTrigger = m_lstSelectedTriggers.Count() == 1 ? m_lstSelectedTriggers.First() : null;
        // Selection of a trigger in the Panel
        if (refSelectedTrigger == null)
          refSelectedTrigger = m_lstSelectedActions.Count() == 1 ? m_lstSelectedActions.First().Trigger : null;

        // The trigger can move up only when its index is above 0. A trigger that is not in the
        // list gives -1 and is refused. For example, with three triggers, indexes 1 and 2 can move
        // up but index 0 cannot.
        if (refSelectedTrigger != null && DesignComposite != null && DesignComposite.Triggers != null
            && DesignComposite.Triggers.IndexOf(refSelectedTrigger) > 0)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Move down.
    /// </summary>
    /// <param name="param">Parameter.</param>
    private void ExecuteMoveDownCommand(object param)
    {
      // Start recording
      UndoHelper.TryStartActionRecording(base.ServicesLocator, "Moving trigger down", null, false);

      DesignTriggerVM refSelectedTrigger = null;
      AbstractModel refSelectedModel = null;
      if (m_lstSelectedTriggers.Count() == 1)
      {
        refSelectedTrigger = m_lstSelectedTriggers.First();
        refSelectedModel = refSelectedTrigger.Model;
      }
      else if (m_lstSelectedActions.Count() == 1)
      {
        refSelectedTrigger = m_lstSelectedActions.First().Trigger;
        refSelectedModel = m_lstSelectedActions.First().Model;
      }

      DesignComposite.MoveTriggerDown(refSelectedTrigger);

      // Reselect the previously selectedd trigger
      m_refSelectionService.Select(refSelectedModel, true);

      // Finish recording
      UndoHelper.TryStopActionRecording(base.ServicesLocator, null);
    }

    private bool CanExecuteMoveDownCommand(object param)
    {
      if (m_lstSelectedTriggers != null && m_lstSelectedActions != null)
      {
        DesignTriggerVM refSelectedTrigger = m_lstSelectedTriggers.Count() == 1 ? m_lstSelectedTriggers.First() : null;
        // Selection of a trigger in the Panel
        if (refSelectedTrigger == null)
          refSelectedTrigger = m_lstSelectedActions.Count() == 1 ? m_lstSelectedActions.First().Trigger : null;

        // The trigger can move down only when its index is below Count - 1. With three triggers,
        // indexes 0 and 1 can move down but index 2 cannot. A trigger that is not in the list
        // gives -1, which passes this test.
        if (refSelectedTrigger != null && DesignComposite != null && DesignComposite.Triggers != null
            && DesignComposite.Triggers.IndexOf(refSelectedTrigger) < DesignComposite.Triggers.Count() - 1)
          return true;
      }
      return false;
    }
    #endregion
    #region Event Callback
    /// <summary>
    /// Exit preview callback
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event arguments</param>
    private void OnExitPreviewEvent(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Run preview callback
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event arguments</param>
    private void OnRunPreviewEvent(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Selection changed
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="refArgs">Event arguments</param>
    protected void OnSelectionChanged(object sender, EventArgs refArgs)
    {
      // Empty the previous compositeVM
      if (m_lstSelectedComposites.Count() == 1)
      {
        DesignComposite = m_lstSelectedComposites.FirstOrDefault();
      }
      // Or set to null
      else
      {
        DesignComposite = null;
      }
    }

    /// <summary>
    /// Called when the user request the deletion of the thumb (key: [Delete])
    /// </summary>
    protected void OnThumbDeletionRequested(object sender, ThumbDeletionRequestedEventArgs refArgs)
    {
      if (DesignComposite != null)
      {
        if (refArgs.Thumb != null && refArgs.Thumb.DesignTrigger != null)
        {
          // Start recording
          UndoHelper.TryStartActionRecording(base.ServicesLocator, "Remote trigger ", null, false);

          // Delete interaction
          ISelectableObject refSelectableObject = refArgs.Thumb.DesignTrigger.Delete("TAP_TDR_Del", true);

          // Select the next interaction
          if (refSelectableObject != null)
          {
            m_refSelectionService.Select(refSelectableObject, true);
            // Delete was called with this same tag, so the tag is released only after the returned
            // object has been selected. Releasing it before Select could free the object while it
            // is still being selected. When Delete returns null there is nothing to select and
            // nothing to release.
            refSelectableObject.RemoveReference("TAP_TDR_Del");
          }

          // Finish recording
          UndoHelper.TryStopActionRecording(base.ServicesLocator, null);
        }
      }
    }

    /// <summary>
    /// Handle visual change.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="args">Event arguments.</param>
    protected void OnModelVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
    {
      if (DesignComposite != null && DesignComposite.IconsSet != null)
        CompositeIcon = DesignComposite.IconsSet.SmallIcon;
    }

    #region Events
    /// <summary>
    /// Event that is raised on Add trigger command change
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWDelegateCommand> AddTriggerChanged;
    #endregion

    protected void OnTriggerActionsEditionTriggerChanged(object sender, IFWPropertyChangedEventArgs<DesignTriggerVM> args)
    {
    }
    #endregion

    #region Event helpers
    /// <summary>
    /// Raise the change event for the TriggerActionsEdition property
    /// </summary>
    /// <param name="refOldValue">Old value</param>
    /// <param name="refNewValue">New value</param>
    protected void RaiseTriggerActionsEditionChanged(TriggerActionsEditionVM refOldValue, TriggerActionsEditionVM refNewValue)
    {
      if (TriggerActionsEditionChanged != null)
        TriggerActionsEditionChanged(this, new IFWPropertyChangedEventArgs<TriggerActionsEditionVM>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Raise the change event for the DesignComposite property
    /// </summary>
    /// <param name="refOldValue">Old value</param>
    /// <param name="refNewValue">New value</param>
    protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
    {
      if (DesignCompositeChanged != null)
        DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Raise the change event for the AddTrigger
    /// </summary>
    /// <param name="refOldValue">Old value</param>
    /// <param name="refNewValue">New value</param>
    protected void RaiseAddTriggerChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
    {
      if (AddTriggerChanged != null)
        AddTriggerChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
    }

    #region Event handlers
    /// <summary>
    /// Called when the TriggerActionsEdition model has changed
    /// </summary>
    /// <param name="refOldValue">Old TriggerActionsEdition model</param>
    /// <param name="refNewValue">New TriggerActionsEdition model</param>
    protected virtual void HandleTriggerActionsEditionChanged(TriggerActionsEditionVM refOldValue, TriggerActionsEditionVM refNewValue)
    {
      // The old edition model is unhooked and released before the new one is hooked. When the new
      // value is the same object, the setter never reaches this method, so the reference count is
      // never decremented and re-added on the same instance.
      if (refOldValue != null)
      {
        refOldValue.TriggerChanged -= new IFWPropertyChangedEventHandler<DesignTriggerVM>(OnTriggerActionsEditionTriggerChanged);
        refOldValue.RemoveReference("TAP_TAE");
      }

      if (refNewValue != null)
      {
        // The reference is taken before the handler is attached, and on the old value the order is
        // reversed. This keeps the subscription inside the span in which the panel holds the
        // object.
        refNewValue.AddReference("TAP_TAE");
        refNewValue.TriggerChanged += new IFWPropertyChangedEventHandler<DesignTriggerVM>(OnTriggerActionsEditionTriggerChanged);
      }
    }

    /// <summary>
    /// Create the model attachements
    /// </summary>
    protected void CreateModelAttachements()
    {
      // The previous synchronized collection is disposed before it is replaced, so its thumbs are
      // finalized and stop tracking the old composite.
      if (TriggerActionThumbs != null)
        TriggerActionThumbs.Dispose();

      if (DesignComposite != null)
      {
        // The collection keeps one thumb per trigger in the composite's "Triggers" property. It
        // filters with EvaluateTriggerThumbCreation, builds with CreateTriggerThumb and releases
        // with FinalizeTriggerThumb. When there is no composite, the old collection is disposed
        // but the property is not replaced.
        TriggerActionThumbs = new IFWSynchronizedCollection<DesignTriggerVM, TriggerActionThumb>(
          DesignComposite,
          "Triggers",
          EvaluateTriggerThumbCreation,
          CreateTriggerThumb,
          FinalizeTriggerThumb);
      }
    }

    /// <summary>
    /// Evaluate whether the thumb should be created
    /// </summary>
    /// <param name="refCandidate">Model candidate for Thumb creation</param>
    /// <returns>True if should be created, false otherwise</returns>
    protected bool EvaluateTriggerThumbCreation(DesignTriggerVM refCandidate)
    {
      if (refCandidate.Model != null)
      {
        // A trigger whose actions include any CreateAssetModel gets no thumb, so it is hidden from
        // this panel. A trigger whose Model is null also gets no thumb.
        return refCandidate.Model.Actions.Where(item => (item is CreateAssetModel)).Count() == 0 ? true : false;
      }
      return false;
    }


    /// <summary>
    /// Creates the trigger action thumb
    /// </summary>
    /// <param name="refSource">Source model</param>
    /// <returns>TriggerActionThumb Thumb created</returns>
    protected TriggerActionThumb CreateTriggerThumb(DesignTriggerVM refSource)
    {
      TriggerActionThumb refTriggerActionThumb = new TriggerActionThumb(base.ServicesLocator, TriggerActionsEdition, DesignComposite, refSource);
      // Every thumb holds this reference while it is in the synchronized collection.
      // FinalizeTriggerThumb removes the same tag, so the two calls must stay paired and use
      // identical strings.
      refTriggerActionThumb.AddReference("TAP_TAT");
      return refTriggerActionThumb;
    }

    /// <summary>
    /// Dispose the trigger action thumb
    /// </summary>
    /// <param name="refItem">TriggerActionThumb thumb</param>
    protected void FinalizeTriggerThumb(TriggerActionThumb refItem)
    {
      // This mirrors the AddReference in CreateTriggerThumb. Changing the tag in only one place
      // would leave a reference that is never released.
      refItem.RemoveReference("TAP_TAT");
    }
    #endregion
    #endregion
    #endregion

    #region PopUp Menu
    public void ElementShowPopUp()
    {
      // The shared menu service is cleared first so that items from a previous pop-up are not
      // mixed in.
      m_refPopUpMenuService.ClearMenuItems();

      PopUpMenuItemInfos menuItemInfo = new PopUpMenuItemInfos();
      // IndexInMenu sets the order, 0 to 12, with separators at 1, 4, 9 and 11. Items must keep
      // unique, increasing indexes when new ones are inserted.
      menuItemInfo.Header = "Edit";
      menuItemInfo.IndexInMenu = 0;
      menuItemInfo.Commands.Add(OpenTriggersActionsWindowCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfo);

      PopUpMenuItemInfos menuItemInfoSep1 = new PopUpMenuItemInfos();
      menuItemInfoSep1.IsSeparator = true;
      menuItemInfoSep1.IndexInMenu = 1;
      m_refPopUpMenuService.AddMenuItem(menuItemInfoSep1);

      PopUpMenuItemInfos menuItemInfoUp = new PopUpMenuItemInfos();
      menuItemInfoUp.Header = "Move up";
      menuItemInfoUp.IndexInMenu = 2;
      menuItemInfoUp.Commands.Add(MoveUpCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoUp);

      PopUpMenuItemInfos menuItemInfoDown = new PopUpMenuItemInfos();
      menuItemInfoDown.Header = "Move down";
      menuItemInfoDown.IndexInMenu = 3;
      menuItemInfoDown.Commands.Add(MoveDownCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoDown);

      PopUpMenuItemInfos menuItemInfoSep2 = new PopUpMenuItemInfos();
      menuItemInfoSep2.IsSeparator = true;
      menuItemInfoSep2.IndexInMenu = 4;
      m_refPopUpMenuService.AddMenuItem(menuItemInfoSep2);

      PopUpMenuItemInfos menuItemInfoCut = new PopUpMenuItemInfos();
      menuItemInfoCut.Header = "Cut";
      menuItemInfoCut.IndexInMenu = 5;
      // The key shown in the menu matches the shortcut registered in Load. Changing one without
      // the other makes the menu label wrong.
      menuItemInfoCut.InputKey = Key.X;
      menuItemInfoCut.InputModifierKeys = ModifierKeys.Control;
      menuItemInfoCut.Commands.Add(CutCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoCut);

      PopUpMenuItemInfos menuItemInfoCopy = new PopUpMenuItemInfos();
      menuItemInfoCopy.Header = "Copy";
      menuItemInfoCopy.IndexInMenu = 6;
      menuItemInfoCopy.InputKey = Key.C;
      menuItemInfoCopy.InputModifierKeys = ModifierKeys.Control;
      menuItemInfoCopy.Commands.Add(CopyCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoCopy);

      PopUpMenuItemInfos menuItemInfoPaste = new PopUpMenuItemInfos();
      menuItemInfoPaste.Header = "Paste";
      menuItemInfoPaste.IndexInMenu = 7;
      menuItemInfoPaste.InputKey = Key.V;
      menuItemInfoPaste.InputModifierKeys = ModifierKeys.Control;
      menuItemInfoPaste.Commands.Add(PasteCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoPaste);

      PopUpMenuItemInfos menuItemInfoDuplicate = new PopUpMenuItemInfos();
      menuItemInfoDuplicate.Header = "Duplicate";
      menuItemInfoDuplicate.InputKey = Key.D;
      menuItemInfoDuplicate.InputModifierKeys = ModifierKeys.Control;
      menuItemInfoDuplicate.IndexInMenu = 8;
      menuItemInfoDuplicate.Commands.Add(DuplicateCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoDuplicate);

      PopUpMenuItemInfos menuItemInfoSep3 = new PopUpMenuItemInfos();
      menuItemInfoSep3.IsSeparator = true;
      menuItemInfoSep3.IndexInMenu = 9;
      m_refPopUpMenuService.AddMenuItem(menuItemInfoSep3);

      PopUpMenuItemInfos menuItemInfoDelete = new PopUpMenuItemInfos();
      menuItemInfoDelete.Header = "Delete";
      menuItemInfoDelete.InputKey = Key.Delete;
      menuItemInfoDelete.InputModifierKeys = ModifierKeys.None;
      menuItemInfoDelete.IndexInMenu = 10;
      menuItemInfoDelete.Commands.Add(DeleteCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoDelete);

      PopUpMenuItemInfos menuItemInfoSep4 = new PopUpMenuItemInfos();
      menuItemInfoSep4.IsSeparator = true;
      menuItemInfoSep4.IndexInMenu = 11;
      m_refPopUpMenuService.AddMenuItem(menuItemInfoSep4);

      PopUpMenuItemInfos menuItemInfoSelectAll = new PopUpMenuItemInfos();
      menuItemInfoSelectAll.Header = "Select all";
      menuItemInfoSelectAll.InputKey = Key.A;
      menuItemInfoSelectAll.InputModifierKeys = ModifierKeys.Control;
      menuItemInfoSelectAll.IndexInMenu = 12;
      menuItemInfoSelectAll.Commands.Add(SelectAllCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoSelectAll);

      m_refPopUpMenuService.ShowPopUpMenu();
    }

    public void BackgroundShowPopUp()
    {
      // A click on empty space offers only Paste, since no item is selected for the other
      // commands.
      m_refPopUpMenuService.ClearMenuItems();

      PopUpMenuItemInfos menuItemInfoPaste = new PopUpMenuItemInfos();
      menuItemInfoPaste.Header = "Paste";
      menuItemInfoPaste.IndexInMenu = 0;
      menuItemInfoPaste.InputKey = Key.V;
      menuItemInfoPaste.InputModifierKeys = ModifierKeys.Control;
      menuItemInfoPaste.Commands.Add(PasteCommand);
      m_refPopUpMenuService.AddMenuItem(menuItemInfoPaste);

      m_refPopUpMenuService.ShowPopUpMenu();
    }
    #endregion

    #region Destroy
    /// <see cref="AbstractComposerViewModel.Dispose"/>
    public override void Dispose()
    {
      if (m_refSelectionService != null)
        m_refSelectionService.SelectionChanged -= OnSelectionChanged;

      if (m_refPresentationService != null)
      {
        m_refPresentationService.RunPreviewEvent -= OnRunPreviewEvent;
        m_refPresentationService.ExitPreviewEvent -= OnExitPreviewEvent;
      }

      // Dispose the selected composites
      if (m_lstSelectedComposites != null)
      {
        m_lstSelectedComposites.Dispose();
        m_lstSelectedComposites = null;
      }

      if (m_lstSelectedTriggers != null)
      {
        m_lstSelectedTriggers.Dispose();
        m_lstSelectedTriggers = null;
      }

      if (m_lstSelectedActions != null)
      {
        m_lstSelectedActions.Dispose();
        m_lstSelectedActions = null;
      }

      // Disposing the thumbs releases every thumb's reference through FinalizeTriggerThumb before
      // the property is cleared.
      if (TriggerActionThumbs != null)
      {
        TriggerActionThumbs.Dispose();
        TriggerActionThumbs = null;
      }

      // Assigning null through the setter unhooks TriggerChanged and releases the edition
      // reference before the base class disposes.
      TriggerActionsEdition = null;
      base.Dispose();
    }
    #endregion

    #region Fields
    // Composer services
    // ==========================

    /// <summary>
    /// Presentation service
    /// </summary>
    private IPresentationService m_refPresentationService;

    /// <summary>
    /// Selection services for filtering the trigger action thumbs
    /// </summary>
    private ISelectionService m_refSelectionService;

    /// <summary>
    /// The service to manipulate interactivity model
    /// </summary>
    private IInteractivityService m_refInteractivityService;

    /// <summary>
    /// Keyboard shortcut service
    /// </summary>
    private IKeyShortCutService m_refKeyShortcutService;

    /// <summary>
    /// Attachment design library service
    /// </summary>
    private IAttachmentDesignLibrary m_refAttachmentDesignLibrary;

    /// <summary>
    /// Footer Service to manage the button on the right and the left bottom corner
    /// </summary>
    private IMainMenuService refMainMenuService;

    /// <summary>
    /// Triggers window information, it should be added in config as well
    /// </summary>
    private IExtensionCommandService refExtensionCommandService;

    // Composer services

    // The menu services
    // ==========================

    /// <summary>
    /// PopUp menu service
    /// </summary>
    protected IPopUpMenuService m_refPopUpMenuService;

    // The menu services

    // The selection
    // ==========================

    /// <summary>
    /// Collection of all the composites actually selected
    /// </summary>
    protected IFWObservableCollection<DesignLocalCompositeVM> m_lstSelectedComposites;

    /// <summary>
    /// Collection of all the triggers actually selected
    /// </summary>
    protected IFWObservableCollection<DesignTriggerVM> m_lstSelectedTriggers;

    /// <summary>
    /// Collection of all the actions actually selected
    /// </summary>
    protected IFWObservableCollection<DesignActionVM> m_lstSelectedActions;
    // The selection

    // The Thumbs
    // ==========================

    /// <summary>
    /// Collection of trigger action thumb
    /// </summary>
    private IFWSynchronizedCollection<DesignTriggerVM, TriggerActionThumb> m_refTriggerActionThumbs;
    // The Thumbs

    // The edition panel
    // ==========================

    /// <summary>
    /// Trigger's edition mode
    /// </summary>
    protected TriggerActionsEditionVM m_refTriggerActionsEdition;
    /// <summary>
    /// Event that is raised on TriggerActionsEdition change
    /// </summary>
    public event IFWPropertyChangedEventHandler<TriggerActionsEditionVM> TriggerActionsEditionChanged;
    // The edition panel

    // Composite Information
    // ==========================

    /// <summary>
    /// Composite model 
    /// </summary>
    protected DesignLocalCompositeVM m_refDesignComposite;
    /// <summary>
    /// Event that is raised on DesignComposite change
    /// </summary>
    public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

    /// <summary>
    /// Handle the icon png for the composite toolbox item
    /// </summary>
    protected string m_strCompositeIcon;
    // Composite Information
    #endregion

    #region Fields
    /// <summary>
    /// Add trigger command
    /// </summary>
    protected IFWDelegateCommand m_refAddTrigger;

    /// <summary>
    /// Move focus command element
    /// </summary>
    private IFWDelegateCommand m_refMoveFocusCommand;

    /// <summary>
    /// Open Triggers/Actions window command
    /// </summary>
    private IFWDelegateCommand m_refOpenTriggersActionsWindowCommand;

    private IFWDelegateCommand m_refMoveUpCommand;

    private IFWDelegateCommand m_refMoveDownCommand;
    #endregion
  }
}
