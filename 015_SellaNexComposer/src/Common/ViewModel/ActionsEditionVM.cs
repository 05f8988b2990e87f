using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// ViewModel of ActionsEditionView.xaml, main class to create their associated editions.
    /// This class take a composite and a trigger and fill a list of editions for the actions in the trigger of the composite.
    /// </summary>
    public class ActionsEditionVM : IFWViewModel
    {
        #region Properties

        /// <summary>
        /// Services Container that you can access to retrieve easily all the services of the application.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #region DesignComposite

        /// <summary>
        /// Design composite being edited.
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get { return this.m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = this.m_refDesignComposite;
                if (this.m_refDesignComposite != value)
                {
                    this.m_refDesignComposite = value;
                    this.HandleDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                    this.NotifyPropertyChanged("DesignComposite");
                    this.RaiseDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                }
            }
        }

        /// <summary>
        ///  Identifies the DesignCompositeChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        /// <summary>
        ///  Raises the DesignCompositeChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of DesignComposite.</param>
        /// <param name="refOldValue">Old value of DesignComposite.</param>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (this.DesignCompositeChanged != null)
            {
                this.DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
        #endregion DesignComposite
        #region Trigger

        /// <summary>
        /// Trigger of the composite being edited.
        /// </summary>
        public DesignTriggerVM Trigger
        {
            get { return this.m_refTrigger; }
            set
            {
                DesignTriggerVM refOldValue = this.m_refTrigger;
                if (this.m_refTrigger != value)
                {
                    this.m_refTrigger = value;
                    this.HandleTriggerChanged(refOldValue, this.m_refTrigger);
                    this.NotifyPropertyChanged("Trigger");
                    this.RaiseTriggerChanged(refOldValue, this.m_refTrigger);
                }
            }
        }

        /// <summary>
        ///  Identifies the TriggerChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> TriggerChanged;

        /// <summary>
        ///  Raises the TriggerChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of Trigger.</param>
        /// <param name="refOldValue">Old value of Trigger.</param>
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (this.TriggerChanged != null)
            {
                this.TriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }
        #endregion Trigger
        #region ActionsSynthesis

        /// <summary>
        /// List that the edition of the actions of the selected trigger.
        /// </summary>
        public IFWObservableCollection<ActionSynthesisVM> ActionsSynthesis
        {
            get { return this.m_refActionsSynthesis; }
            set
            {
                IFWObservableCollection<ActionSynthesisVM> refOldValue = this.m_refActionsSynthesis;
                if (this.m_refActionsSynthesis != value)
                {
                    this.m_refActionsSynthesis = value;
                    this.HandleActionsSynthesisChanged(refOldValue, this.m_refActionsSynthesis);
                    this.NotifyPropertyChanged("ActionsSynthesis");
                    this.RaiseActionsSynthesisChanged(refOldValue, this.m_refActionsSynthesis);
                }
            }
        }

        /// <summary>
        ///  Identifies the ActionsSynthesisChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ActionSynthesisVM>> ActionsSynthesisChanged;

        /// <summary>
        ///  Raises the ActionsSynthesisChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of ActionsSynthesis.</param>
        /// <param name="refOldValue">Old value of ActionsSynthesis.</param>
        protected void RaiseActionsSynthesisChanged(IFWObservableCollection<ActionSynthesisVM> refOldValue, IFWObservableCollection<ActionSynthesisVM> refNewValue)
        {
            if (this.ActionsSynthesisChanged != null)
            {
                this.ActionsSynthesisChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ActionSynthesisVM>>(refOldValue, refNewValue));
            }
        }
        #endregion ActionsSynthesis
        #region EditedActionSynthesis

        /// <summary>
        /// Gets or sets EditedActionSynthesis.
        /// </summary>
        public ActionSynthesisVM EditedActionSynthesis
        {
            get { return this.m_refEditedActionSynthesis; }
            set
            {
                ActionSynthesisVM refOldValue = this.m_refEditedActionSynthesis;
                if (this.m_refEditedActionSynthesis != value)
                {
                    this.m_refEditedActionSynthesis = value;
                    this.HandleEditedActionSynthesisChanged(refOldValue, this.m_refEditedActionSynthesis);
                    this.NotifyPropertyChanged("EditedActionSynthesis");
                    this.RaiseEditedActionSynthesisChanged(refOldValue, this.m_refEditedActionSynthesis);
                }
            }
        }

        /// <summary>
        ///  Identifies the EditedActionSynthesisChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ActionSynthesisVM> EditedActionSynthesisChanged;

        /// <summary>
        ///  Raises the EditedActionSynthesisChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of EditedActionSynthesis.</param>
        /// <param name="refOldValue">Old value of EditedActionSynthesis.</param>
        protected void RaiseEditedActionSynthesisChanged(ActionSynthesisVM refOldValue, ActionSynthesisVM refNewValue)
        {
            if (this.EditedActionSynthesisChanged != null)
            {
                this.EditedActionSynthesisChanged(this, new IFWPropertyChangedEventArgs<ActionSynthesisVM>(refOldValue, refNewValue));
            }
        }
        #endregion EditedActionSynthesis
        #region ActionEdition

        /// <summary>
        /// Edition of an action in the selected trigger of the composite.
        /// </summary>
        public ActionEditionVM ActionEdition
        {
            get { return this.m_refActionEdition; }
            set
            {
                ActionEditionVM refOldValue = this.m_refActionEdition;
                if (this.m_refActionEdition != value)
                {
                    this.m_refActionEdition = value;
                    this.HandleActionEditionChanged(refOldValue, this.m_refActionEdition);
                    this.NotifyPropertyChanged("ActionEdition");
                    this.RaiseActionEditionChanged(refOldValue, this.m_refActionEdition);
                }
            }
        }

        /// <summary>
        ///  Identifies the ActionEditionChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ActionEditionVM> ActionEditionChanged;

        /// <summary>
        ///  Raises the ActionEditionChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of ActionEdition.</param>
        /// <param name="refOldValue">Old value of ActionEdition.</param>
        protected void RaiseActionEditionChanged(ActionEditionVM refOldValue, ActionEditionVM refNewValue)
        {
            if (this.ActionEditionChanged != null)
            {
                this.ActionEditionChanged(this, new IFWPropertyChangedEventArgs<ActionEditionVM>(refOldValue, refNewValue));
            }
        }
        #endregion ActionEdition
        #region HasActions

        /// <summary>
        /// Gets if there are edited actions or not.
        /// </summary>
        public bool HasActions
        {
            get { return this.m_refHasActions; }
            set
            {
                bool refOldValue = this.m_refHasActions;
                if (this.m_refHasActions != value)
                {
                    this.m_refHasActions = value;
                    this.HandleHasActionsChanged(refOldValue, this.m_refHasActions);
                    this.NotifyPropertyChanged("HasActions");
                    this.RaiseHasActionsChanged(refOldValue, this.m_refHasActions);
                }
            }
        }

        /// <summary>
        ///  Identifies the HasActionsChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasActionsChanged;

        /// <summary>
        ///  Raises the HasActionsChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of HasActions.</param>
        /// <param name="refOldValue">Old value of HasActions.</param>
        protected void RaiseHasActionsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.HasActionsChanged != null)
            {
                this.HasActionsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion HasActions
        #region IsEditingNewAction

        /// <summary>
        /// Gets if an action is being added in the composite or not.
        /// </summary>
        public bool IsEditingNewAction
        {
            get { return this.m_refIsEditingNewAction; }
            set
            {
                bool refOldValue = this.m_refIsEditingNewAction;
                if (this.m_refIsEditingNewAction != value)
                {
                    this.m_refIsEditingNewAction = value;
                    this.HandleIsEditingNewActionChanged(refOldValue, this.m_refIsEditingNewAction);
                    this.NotifyPropertyChanged("IsEditingNewAction");
                    this.RaiseIsEditingNewActionChanged(refOldValue, this.m_refIsEditingNewAction);
                }
            }
        }

        /// <summary>
        ///  Identifies the IsEditingNewActionChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsEditingNewActionChanged;

        /// <summary>
        ///  Raises the IsEditingNewActionChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of IsEditingNewAction.</param>
        /// <param name="refOldValue">Old value of IsEditingNewAction.</param>
        protected void RaiseIsEditingNewActionChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsEditingNewActionChanged != null)
            {
                this.IsEditingNewActionChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsEditingNewAction
        #region IsEditingMultipleActions

        /// <summary>
        /// Gets if there are muliple selected actions or not.
        /// </summary>
        public bool IsEditingMultipleActions
        {
            get { return this.m_refIsEditingMultipleActions; }
            set
            {
                bool refOldValue = this.m_refIsEditingMultipleActions;
                if (this.m_refIsEditingMultipleActions != value)
                {
                    this.m_refIsEditingMultipleActions = value;
                    this.HandleIsEditingMultipleActionsChanged(refOldValue, this.m_refIsEditingMultipleActions);
                    this.NotifyPropertyChanged("IsEditingMultipleActions");
                    this.RaiseIsEditingMultipleActionsChanged(refOldValue, this.m_refIsEditingMultipleActions);
                }
            }
        }

        /// <summary>
        ///  Identifies the IsEditingMultipleActionsChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsEditingMultipleActionsChanged;

        /// <summary>
        ///  Raises the IsEditingMultipleActionsChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of IsEditingMultipleActions.</param>
        /// <param name="refOldValue">Old value of IsEditingMultipleActions.</param>
        protected void RaiseIsEditingMultipleActionsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsEditingMultipleActionsChanged != null)
            {
                this.IsEditingMultipleActionsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsEditingMultipleActions
        #region ActionsScrollingOffset

        /// <summary>
        /// Gets the actions scrolling offset of the View.
        /// </summary>
        public double ActionsScrollingOffset
        {
            get { return this.m_refActionsScrollingOffset; }
            set
            {
                double refOldValue = this.m_refActionsScrollingOffset;
                if (this.m_refActionsScrollingOffset != value)
                {
                    this.m_refActionsScrollingOffset = value;
                    this.HandleActionsScrollingOffsetChanged(refOldValue, this.m_refActionsScrollingOffset);
                    this.NotifyPropertyChanged("ActionsScrollingOffset");
                    this.RaiseActionsScrollingOffsetChanged(refOldValue, this.m_refActionsScrollingOffset);
                }
            }
        }

        /// <summary>
        ///  Identifies the ActionsScrollingOffsetChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ActionsScrollingOffsetChanged;

        /// <summary>
        ///  Raises the ActionsScrollingOffsetChanged event.
        /// </summary>
        /// <param name="refNewValue">New value of ActionsScrollingOffset.</param>
        /// <param name="refOldValue">Old value of ActionsScrollingOffset.</param>
        protected void RaiseActionsScrollingOffsetChanged(double refOldValue, double refNewValue)
        {
            if (this.ActionsScrollingOffsetChanged != null)
            {
                this.ActionsScrollingOffsetChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion ActionsScrollingOffset
        #region Dependency Properties

        #region AddActionCommand

        /// <summary>
        /// Gets or sets AddActionCommand.
        /// </summary>
        public IFWDelegateCommand AddActionCommand
        {
            get { return this.m_refAddActionCommand; }
            set
            {
                if (this.m_refAddActionCommand != value)
                {
                    this.m_refAddActionCommand = value;
                    this.NotifyPropertyChanged("AddActionCommand");
                }
            }
        }
        #endregion AddActionCommand
        #region ShowPopupCommand

        /// <summary>
        /// Gets or sets ShowPopupCommand.
        /// </summary>
        public IFWDelegateCommand ShowPopupCommand
        {
            get { return this.m_refShowPopupCommand; }
            set
            {
                if (this.m_refShowPopupCommand != value)
                {
                    this.m_refShowPopupCommand = value;
                    this.NotifyPropertyChanged("ShowPopupCommand");
                }
            }
        }
        #endregion ShowPopupCommand
        #region MoveUpCommand

        /// <summary>
        /// Gets or sets MoveUpCommand.
        /// </summary>
        public IFWDelegateCommand MoveUpCommand
        {
            get { return this.m_refMoveUpCommand; }
            set
            {
                if (this.m_refMoveUpCommand != value)
                {
                    this.m_refMoveUpCommand = value;
                    this.NotifyPropertyChanged("MoveUpCommand");
                }
            }
        }
        #endregion MoveUpCommand
        #region MoveDownCommand

        /// <summary>
        /// Gets or sets MoveDownCommand.
        /// </summary>
        public IFWDelegateCommand MoveDownCommand
        {
            get { return this.m_refMoveDownCommand; }
            set
            {
                if (this.m_refMoveDownCommand != value)
                {
                    this.m_refMoveDownCommand = value;
                    this.NotifyPropertyChanged("MoveDownCommand");
                }
            }
        }
        #endregion MoveDownCommand

        #endregion Dependency Properties
        #endregion Properties

        #region Attributes

        /// <summary>
        /// Design composite being edited.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;

        /// <summary>
        /// Trigger of the composite being edited.
        /// </summary>
        protected DesignTriggerVM m_refTrigger;

        /// <summary>
        /// List that the edition of the actions of the selected trigger.
        /// </summary>
        protected IFWObservableCollection<ActionSynthesisVM> m_refActionsSynthesis;

        /// <summary>
        ///  Backing field of EditedActionSynthesis dependency property.
        /// </summary>
        protected ActionSynthesisVM m_refEditedActionSynthesis;

        /// <summary>
        /// Edition of an action in the selected trigger of the composite.
        /// </summary>
        protected ActionEditionVM m_refActionEdition;

        /// <summary>
        ///  Backing field of HasActions dependency property.
        /// </summary>
        protected bool m_refHasActions;

        /// <summary>
        ///  Backing field of IsEditingNewAction dependency property.
        /// </summary>
        protected bool m_refIsEditingNewAction;

        /// <summary>
        ///  Backing field of IsEditingMultipleActions dependency property.
        /// </summary>
        protected bool m_refIsEditingMultipleActions;

        /// <summary>
        ///  Backing field of ActionsScrollingOffset dependency property.
        /// </summary>
        protected double m_refActionsScrollingOffset;

        /// <summary>
        /// Backing field of AddActionCommand dependency property.
        /// </summary>
        protected IFWDelegateCommand m_refAddActionCommand;

        /// <summary>
        /// Backing field of ShowPopupCommand dependency property.
        /// </summary>
        protected IFWDelegateCommand m_refShowPopupCommand;

        /// <summary>
        /// Backing field of MoveUpCommand dependency property.
        /// </summary>
        protected IFWDelegateCommand m_refMoveUpCommand;

        /// <summary>
        /// Backing field of MoveDownCommand dependency property.
        /// </summary>
        protected IFWDelegateCommand m_refMoveDownCommand;

        /// <summary>
        /// Selection service
        /// </summary>
        protected ISelectionService m_refSelectionService;

        /// <summary>
        /// PopUpMenu service to show the popup menu
        /// </summary>
        protected IPopUpMenuService m_refPopUpMenuService;

        /// <summary>
        /// List for the composites selected in the workspace
        /// </summary>
        protected IFWObservableCollection<DesignLocalCompositeVM> m_lstSelectedComposites;

        /// <summary>
        /// List for the triggers selected in the workspace
        /// </summary>
        protected IFWObservableCollection<DesignTriggerVM> m_lstSelectedTriggers;

        /// <summary>
        /// List for the actions selected in the workspace
        /// </summary>
        protected IFWObservableCollection<DesignActionVM> m_lstSelectedActions;

        /// <summary>
        /// True to ignore add or remove actions in the Trigger.
        /// False to not.
        /// </summary>
        protected bool m_bIgnoreTriggerActionsChanges;

        /// <summary>
        /// True to ignore add or remove items in the list of action syntheses.
        /// False to not.
        /// </summary>
        protected bool m_bIgnoreActionsSynthesisChanges;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Constructor of ActionsEditionVM
        /// </summary>
        /// <param name="refServicesLocator">Services Container that you can access to retrieve easily all the services of the application</param>
        public ActionsEditionVM(IIFWServicesLocator refServicesLocator)
            : base()
        {
            // The selection service is resolved and subscribed before the selection views are
            // created, so a resolve failure leaves no views to dispose; the subscription is only
            // removed in Dispose.
            this.ServicesLocator = refServicesLocator;
            this.m_refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
            this.m_refSelectionService.SelectionChanged += this.OnSelectionChanged;

            this.m_refPopUpMenuService = this.ServicesLocator.Resolve<IPopUpMenuService>();

            // These three views follow the workspace selection filtered by type; they are owned
            // here and disposed in Dispose, after which they are null and any handler reading them
            // would throw.
            this.m_lstSelectedComposites = this.m_refSelectionService.CreateSelectionView<DesignLocalCompositeVM>();
            this.m_lstSelectedTriggers = this.m_refSelectionService.CreateSelectionView<DesignTriggerVM>();
            this.m_lstSelectedActions = this.m_refSelectionService.CreateSelectionView<DesignActionVM>();

            // Assigning through the property wires ItemAdded and ItemRemoved on the new
            // collection; assigning the field directly would leave syntheses without their request
            // handlers.
            this.ActionsSynthesis = new IFWObservableCollection<ActionSynthesisVM>();

            // Add is disabled while an empty synthesis (Action null) already exists, so at most
            // one placeholder row is created at a time.
            this.AddActionCommand = new IFWDelegateCommand(this.ExecuteAddAction, this.CanExecuteAddActionCommand);
            this.ShowPopupCommand = new IFWDelegateCommand(this.ExecuteShowPopup);
            this.MoveUpCommand = new IFWDelegateCommand(this.ExecuteMoveUpCommand, this.CanExecuteMoveUpCommand);
            this.MoveDownCommand = new IFWDelegateCommand(this.ExecuteMoveDownCommand, this.CanExecuteMoveDownCommand);
        }
        #endregion Constructors

        #region Methods

        #region Event Handling

        /// <summary>
        /// Called when selection has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            // The edition follows the one selected composite (selecting a trigger or an action selects
            // its composite too) and its one selected trigger, or else the trigger of its selected
            // actions; with none selected it keeps its trigger while that belongs to the composite.
            this.DesignComposite = this.m_lstSelectedComposites.Count() == 1 ? this.m_lstSelectedComposites.First() : null;
            DesignTriggerVM refSelectedTrigger = this.m_lstSelectedTriggers.Count() == 1 ? this.m_lstSelectedTriggers.First()
                : this.m_lstSelectedActions.Count() != 0 ? this.m_lstSelectedActions.First().Trigger : null;
            if (refSelectedTrigger != null || this.DesignComposite == null || this.Trigger == null || this.Trigger.OwnerModel != this.DesignComposite.Model)
            {
                this.Trigger = refSelectedTrigger;
            }

            // Any trigger or action being selected ends new-action mode;
            // HandleIsEditingNewActionChanged then drops an empty edited synthesis.
            if (this.m_lstSelectedTriggers.Count() != 0 || this.m_lstSelectedActions.Count() != 0)
            {
                this.IsEditingNewAction = false;
            }

            // Order matters: the edited synthesis is recomputed first, then the multi-selection
            // flag, which reads the same selected-actions view.
            this.UpdateEditedActionSynthesis();
            this.UpdateIsEditingMultipleActions();
        }
        #endregion Event Handling

        #region Event Handling of ActionsSynthesis

        /// <summary>
        /// Called when an action synthesis has been added to the list of action syntheses.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionsSynthesisItemAdded(object sender, IFWGenericEventArgs<Object> e)
        {
            (e.Param as ActionSynthesisVM).SelectionRequested += this.OnActionSynthesisSelectionRequested;
            (e.Param as ActionSynthesisVM).DeleteRequested += this.OnActionSynthesisDeleteRequested;
            (e.Param as ActionSynthesisVM).ShowPopupRequested += this.OnActionSynthesisShowPopupRequested;

            // During a full rebuild of the list the flag is set, so HasActions is computed once at
            // the end instead of on every added item.
            if (!this.m_bIgnoreActionsSynthesisChanges)
            {
                this.UpdateHasActions();
            }
        }

        /// <summary>
        /// Called when an action synthesis has been removed to the list of action syntheses.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionsSynthesisItemRemoved(object sender, IFWGenericEventArgs<Object> e)
        {
            (e.Param as ActionSynthesisVM).SelectionRequested -= this.OnActionSynthesisSelectionRequested;
            (e.Param as ActionSynthesisVM).DeleteRequested -= this.OnActionSynthesisDeleteRequested;
            (e.Param as ActionSynthesisVM).ShowPopupRequested -= this.OnActionSynthesisShowPopupRequested;

            // Removal also refreshes the edited synthesis because the removed one may have been
            // the edited one; during a rebuild this is skipped and done once afterwards.
            if (!this.m_bIgnoreActionsSynthesisChanges)
            {
                this.UpdateHasActions();
                this.UpdateEditedActionSynthesis();
            }
        }

        /// <summary>
        /// Called when the action of the edited ActionSynthesis has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Event arguments.</param>
        protected void OnEditedActionSynthesisActionChanged(object sender, IFWPropertyChangedEventArgs<DesignActionVM> args)
        {
            // A null new action means the synthesis was emptied, so nothing is selected; a
            // non-null one becomes the single selection.
            if (args.NewValue != null)
            {
                this.m_refSelectionService.Select(args.NewValue, true);
                // Update EditedActionSynthesis if there are more than 1 selected actions
                this.UpdateEditedActionSynthesis();
            }

            // Keeps the edition panel showing the same action as the edited synthesis;
            // EditedActionSynthesis is assumed non-null whenever ActionEdition is, since both are
            // set together in HandleEditedActionSynthesisChanged.
            if (this.ActionEdition != null)
            {
                this.ActionEdition.Action = this.EditedActionSynthesis.Action;
            }
        }
        #endregion Event Handling of ActionsSynthesis

        #region Event Handling of Trigger

        #region Event Handling of Trigger.Actions

        /// <summary>
        /// Called when an action has been added to the trigger.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnTriggerActionsItemAdded(object sender, IFWGenericEventArgs<Object> e)
        {
            // Changes made by this class itself set the ignore flag, so only outside edits to the
            // trigger rebuild the list and reselect.
            if (!this.m_bIgnoreTriggerActionsChanges)
            {
                this.UpdateActionsSynthesis(true);
            }
        }

        /// <summary>
        /// Called when an action has been removed from the trigger.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnTriggerActionsItemRemoved(object sender, IFWGenericEventArgs<Object> e)
        {
            if (!this.m_bIgnoreTriggerActionsChanges)
            {
                this.UpdateActionsSynthesis(true);
            }
        }
        #endregion Event Handling of Trigger.Actions
        #endregion Event Handling of Trigger

        #region Event Handling of ActionsEdition

        /// <summary>
        /// Called when a reset of the action is required.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionEditionRequestResetAction(object sender, EventArgs e)
        {
            // Resetting empties the edited slot, which removes its action from the trigger.
            this.ChangeEditedAction(null);
        }

        /// <summary>
        /// Called when a new action is required.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionEditionRequestSelectAction(object sender, IFWGenericEventArgs<DesignActionVM> e)
        {
            this.ChangeEditedAction(e.Param);
        }

        /// <summary>
        /// Changes the current action / synthesis
        /// </summary>
        /// <param name="refNewAction">The new DesignActionVM behind the EditedActionSynthesis</param>
        protected void ChangeEditedAction(DesignActionVM refNewAction)
        {
            // The trigger's own Actions events are muted while this method edits it, so the
            // synthesis list is not rebuilt underneath the edited synthesis.
            this.m_bIgnoreTriggerActionsChanges = true;

            List<AbstractModel> lstElemsToTrack = null;
            // When a new action is being added, the trigger model is tracked explicitly for undo
            // since its action list changes; otherwise no extra elements are tracked.
            if (this.IsEditingNewAction)
            {
                lstElemsToTrack = new List<AbstractModel>();
                lstElemsToTrack.Add(this.Trigger.Model);
            }
            // Everything up to TryStopActionRecording is recorded as one undoable step named
            // "Change an action".
            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Change an action", lstElemsToTrack);

            if (EditedActionSynthesis != null)
            {
                // Four cases: same action does nothing; old and new both set replaces in place;
                // empty slot plus new action adds it; clearing a set slot removes it from the
                // trigger. Clearing an already empty slot does nothing.
                if (EditedActionSynthesis.Action != refNewAction)
                {
                    if (refNewAction != null)
                    {
                        if (EditedActionSynthesis.Action != null)
                        {
                            // The trigger returns the action it now holds, and that is what the
                            // synthesis keeps, rather than refNewAction itself.
                            EditedActionSynthesis.Action = Trigger.ChangeAction(EditedActionSynthesis.Action, refNewAction);
                        }
                        else
                        {
                            EditedActionSynthesis.Action = Trigger.AddAction(refNewAction);
                        }
                    }
                    else
                    {
                        if (EditedActionSynthesis.Action != null)
                        {
                            Trigger.RemoveAction(EditedActionSynthesis.Action);
                            // Setting Action to null raises ActionChanged, which reaches
                            // OnEditedActionSynthesisActionChanged with a null new value and so
                            // selects nothing.
                            EditedActionSynthesis.Action = null;
                        }
                    }
                }
            }

            UndoHelper.TryStopActionRecording(this.ServicesLocator);

            // Reset only after recording stops; an exception before here would leave trigger
            // changes ignored.
            this.m_bIgnoreTriggerActionsChanges = false;
        }

        /// <summary>
        /// Called when selection on the action synthesis is required.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionSynthesisSelectionRequested(object sender, EventArgs e)
        {
            // Row selection: a plain click replaces the selection, Shift or Ctrl toggles the
            // action, and clicking the empty placeholder row starts a new action.
            if (sender is ActionSynthesisVM)
            {
                ActionSynthesisVM refActionSynthesis = sender as ActionSynthesisVM;

                if (refActionSynthesis.Action != null)
                {
                    if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        ServicesLocator.Resolve<ISelectionService>().Select(refActionSynthesis.Action, true);
                    }
                    else
                    {
                        if (!refActionSynthesis.Action.IsSelected)
                        {
                            ServicesLocator.Resolve<ISelectionService>().Select(refActionSynthesis.Action, false);
                        }
                        else if (this.m_lstSelectedActions.Count() != 1)
                        {
                            ServicesLocator.Resolve<ISelectionService>().Unselect(refActionSynthesis.Action);
                        }
                    }
                }
                else
                {
                    this.PrepareNewAction();
                }
            }
        }

        /// <summary>
        /// Called when deletion on the action synthesis is required.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionSynthesisDeleteRequested(object sender, EventArgs e)
        {
            // Deletion edits the trigger directly, so its Actions events are muted until the end
            // to avoid a full rebuild mid-delete.
            this.m_bIgnoreTriggerActionsChanges = true;

            ISelectableObject refNewSelectableObject = null;
            ActionSynthesisVM refActionSynthesis = sender as ActionSynthesisVM;

            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Delete an action");

            // The synthesis is removed and disposed before its action is deleted; its Action is
            // still readable afterwards here.
            this.ActionsSynthesis.Remove(refActionSynthesis);
            refActionSynthesis.Dispose();
            if (refActionSynthesis.Action != null)
            {
                // Delete returns the object to select next, holding a reference under this tag;
                // every branch below releases that tag once.
                refNewSelectableObject = refActionSynthesis.Action.Delete("AsEd_AcSyDelRq_Del");
            }

            // With no rows left, the returned object is only released, not selected, and the view
            // switches to adding a new action.
            if (this.ActionsSynthesis.Count() == 0)
            {
                if (refNewSelectableObject != null)
                    refNewSelectableObject.RemoveReference("AsEd_AcSyDelRq_Del");

                PrepareNewAction();
            }
            else
            {
                if (refNewSelectableObject != null)
                {
                    // Selection is made before the tag is released so the object is still
                    // referenced when the selection service takes it.
                    this.m_refSelectionService.Select(refNewSelectableObject, true);
                    refNewSelectableObject.RemoveReference("AsEd_AcSyDelRq_Del");
                }

                this.UpdateEditedActionSynthesis();
            }

            UndoHelper.TryStopActionRecording(this.ServicesLocator);

            this.m_bIgnoreTriggerActionsChanges = false;
        }

        /// <summary>
        /// Called when the popup service is required.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionSynthesisShowPopupRequested(object sender, EventArgs e)
        {
            this.ShowPopup();
        }
        #endregion Event Handling of ActionsEdition

        #region Event Handling of the Commands

        /// <summary>
        /// Called when the Add Action button is clicked and we want to create a new action.
        /// </summary>
        /// <param name="objParam">Not used parameterr</param>
        protected void ExecuteAddAction(object objParam)
        {
            this.PrepareNewAction();
        }

        /// <summary>
        /// Called to know if the add trigger action command can be executed or not.
        /// </summary>
        /// <param name="param">not used parameter</param>
        /// <returns>true if can be executed, false if not</returns>
        protected bool CanExecuteAddActionCommand(object param)
        {
            // True only when no empty placeholder row exists; an empty list also returns true.
            var refFirst = this.ActionsSynthesis.Where(item => item.Action == null).FirstOrDefault();
            return (refFirst == null);
        }

        /// <summary>
        /// Show the popup
        /// </summary>
        /// <param name="objParam">Not used</param>
        protected void ExecuteShowPopup(object objParam)
        {
            this.ShowPopup();
        }

        /// <summary>
        /// Moves up the selected action
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteMoveUpCommand(object param)
        {
            // Null only after Dispose.
            if (this.m_lstSelectedActions != null)
            {
                UndoHelper.TryStartActionRecording(this.ServicesLocator, "Moving action up");

                // Moving applies only to exactly one selected action; with none or several, an
                // empty undo step is still recorded.
                DesignActionVM refSelectedAction = this.m_lstSelectedActions.Count() == 1 ? this.m_lstSelectedActions.First() : null;
                if (refSelectedAction != null && refSelectedAction.Trigger != null)
                {
                    // The model is kept before the move because the move may rebuild the view
                    // models; reselecting by model finds the action at its new position.
                    ActionModel selectedActionModel = refSelectedAction.Model;
                    refSelectedAction.Trigger.MoveActionUp(refSelectedAction);

                    this.m_refSelectionService.Select(selectedActionModel, true);
                }

                UndoHelper.TryStopActionRecording(this.ServicesLocator);
            }
        }

        /// <summary>
        /// Determines if the MoveUpCommand can be executed
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool CanExecuteMoveUpCommand(object param)
        {
            if (this.m_lstSelectedActions != null)
            {
                DesignActionVM refSelectedAction = this.m_lstSelectedActions.Count() == 1 ? this.m_lstSelectedActions.First() : null;

                if (refSelectedAction != null && refSelectedAction.Trigger != null && refSelectedAction.Trigger.Actions != null)
                {
                    // IndexOf is greater than zero only for the second or later position; an
                    // action not in the list gives -1 and stays disabled.
                    if (refSelectedAction.Trigger.Actions.IndexOf(refSelectedAction) > 0)
                    {
                        // This is the second position or more, so we can decrease the position
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Moves down the selected action
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteMoveDownCommand(object param)
        {
            if (this.m_lstSelectedActions != null)
            {
                UndoHelper.TryStartActionRecording(this.ServicesLocator, "Moving action down");

                DesignActionVM refSelectedAction = this.m_lstSelectedActions.Count() == 1 ? this.m_lstSelectedActions.First() : null;
                if (refSelectedAction != null && refSelectedAction.Trigger != null)
                {
                    ActionModel selectedActionModel = refSelectedAction.Model;
                    refSelectedAction.Trigger.MoveActionDown(refSelectedAction);

                    this.m_refSelectionService.Select(selectedActionModel, true);
                }

                UndoHelper.TryStopActionRecording(this.ServicesLocator);
            }
        }

        /// <summary>
        /// Determines if the MoveDownCommand can be executed
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool CanExecuteMoveDownCommand(object param)
        {
            if (this.m_lstSelectedActions != null)
            {
                DesignActionVM refSelectedAction = this.m_lstSelectedActions.Count() == 1 ? this.m_lstSelectedActions.First() : null;

                if (refSelectedAction != null && refSelectedAction.Trigger != null && refSelectedAction.Trigger.Actions != null)
                {
                    // Example: with 3 actions, indices 0 and 1 can move down and index 2 cannot.
                    if (refSelectedAction.Trigger.Actions.IndexOf(refSelectedAction) < refSelectedAction.Trigger.Actions.Count() - 1)
                    {
                        // This is not the last position, so we can increase the position
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion Event Handling of the Commands

        /// <summary>
        /// Handling of DesignCompositeChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of DesignComposite.</param>
        /// <param name="refNewValue">New value of DesignComposite.</param>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The reference tag is released on the old composite and taken on the new one, so
                // each held composite carries exactly one "AsE_DC" reference from this class.
                refOldValue.RemoveReference("AsE_DC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("AsE_DC");
            }
        }

        /// <summary>
        /// Handling of TriggerChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of Trigger.</param>
        /// <param name="refNewValue">New value of Trigger.</param>
        protected virtual void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Handlers are detached before the reference is released so a released trigger can
                // no longer call back here.
                if (refOldValue.Actions != null)
                {
                    refOldValue.Actions.ItemAdded -= this.OnTriggerActionsItemAdded;
                    refOldValue.Actions.ItemRemoved -= this.OnTriggerActionsItemRemoved;
                }

                refOldValue.RemoveReference("AsE_Tr");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("AsE_Tr");

                if (refNewValue.Actions != null)
                {
                    refNewValue.Actions.ItemAdded += this.OnTriggerActionsItemAdded;
                    refNewValue.Actions.ItemRemoved += this.OnTriggerActionsItemRemoved;
                }
            }

            // HasActions is computed from the old list here and again inside
            // UpdateActionsSynthesis once the list is rebuilt.
            this.UpdateHasActions();
            // Called without reselection; the edited synthesis is left to the next selection
            // change.
            this.UpdateActionsSynthesis();
        }

        /// <summary>
        /// Handling of ActionsSynthesisChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of ActionsSynthesis.</param>
        /// <param name="refNewValue">New value of ActionsSynthesis.</param>
        protected virtual void HandleActionsSynthesisChanged(IFWObservableCollection<ActionSynthesisVM> refOldValue, IFWObservableCollection<ActionSynthesisVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemRemoved -= this.OnActionsSynthesisItemRemoved;
                refOldValue.ItemAdded -= this.OnActionsSynthesisItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemRemoved += this.OnActionsSynthesisItemRemoved;
                refNewValue.ItemAdded += this.OnActionsSynthesisItemAdded;
            }
        }

        /// <summary>
        /// Handling of EditedActionSynthesisChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of EditedActionSynthesis.</param>
        /// <param name="refNewValue">New value of EditedActionSynthesis.</param>
        protected virtual void HandleEditedActionSynthesisChanged(ActionSynthesisVM refOldValue, ActionSynthesisVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing ActionEdition disposes the old edition through
                // HandleActionEditionChanged.
                refOldValue.ActionChanged -= this.OnEditedActionSynthesisActionChanged;
                this.ActionEdition = null;
            }

            if (refNewValue != null)
            {
                refNewValue.ActionChanged += this.OnEditedActionSynthesisActionChanged;
                // Each new edited synthesis gets a fresh edition bound to the current composite;
                // the composite is read at this time, so a later DesignComposite change does not
                // reach it.
                this.ActionEdition = new ActionEditionVM(this.ServicesLocator)
                {
                    DesignComposite = this.DesignComposite,
                    Action = refNewValue.Action
                };
            }
        }

        /// <summary>
        ///  Handling of ActionEditionChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of ActionEdition.</param>
        /// <param name="refNewValue">New value of ActionEdition.</param>
        protected virtual void HandleActionEditionChanged(ActionEditionVM refOldValue, ActionEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RequestResetAction -= this.OnActionEditionRequestResetAction;
                refOldValue.RequestSelectAction -= this.OnActionEditionRequestSelectAction;
                // The edition is owned here: it is disposed whenever it is replaced or cleared.
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                refNewValue.RequestResetAction += this.OnActionEditionRequestResetAction;
                refNewValue.RequestSelectAction += this.OnActionEditionRequestSelectAction;
            }
        }

        /// <summary>
        /// Handling of HasActionsChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of HasActions.</param>
        /// <param name="refNewValue">New value of HasActions.</param>
        protected virtual void HandleHasActionsChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Handling of IsEditingNewActionChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of IsEditingNewAction.</param>
        /// <param name="refNewValue">New value of IsEditingNewAction.</param>
        protected virtual void HandleIsEditingNewActionChanged(bool refOldValue, bool refNewValue)
        {
            // Leaving new-action mode discards an edited placeholder that never received an
            // action, which also clears ActionEdition.
            if (!refNewValue && EditedActionSynthesis != null && EditedActionSynthesis.Action == null)
                EditedActionSynthesis = null;
        }

        /// <summary>
        /// Handling of IsEditingMultipleActionsChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of IsEditingMultipleActions.</param>
        /// <param name="refNewValue">New value of IsEditingMultipleActions.</param>
        protected virtual void HandleIsEditingMultipleActionsChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Handling of ActionsScrollingOffsetChanged.
        /// </summary>
        /// <param name="refOldValue">Old value of ActionsScrollingOffset.</param>
        /// <param name="refNewValue">New value of ActionsScrollingOffset.</param>
        protected virtual void HandleActionsScrollingOffsetChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Fill the list of actions syntheses
        /// </summary>
        /// <param name="bUpdateSelectedAction">Whether to select or not the selected action after completing the list.</param>
        protected void UpdateActionsSynthesis(bool bUpdateSelectedAction = false)
        {
            // The flag stops per-item HasActions updates while the list is cleared and refilled;
            // it is always reset at the end.
            this.m_bIgnoreActionsSynthesisChanges = true;
            // Old syntheses are disposed and removed; their ItemRemoved handlers still detach the
            // row events.
            this.ActionsSynthesis.ClearDisposingItems();

            // Without a composite, trigger or action list the list is left empty and HasActions is
            // not recomputed here.
            if (DesignComposite != null && this.Trigger != null && this.Trigger.Actions != null)
            {
                if (this.Trigger.Actions.Count() != 0)
                {
                    ActionSynthesisVM refNewItem;
                    foreach (DesignActionVM refDesignAction in this.Trigger.Actions)
                    {
                        // One synthesis per trigger action, in the trigger's order, so row
                        // positions match action indices.
                        refNewItem = new ActionSynthesisVM(this.ServicesLocator, this, this.DesignComposite);
                        refNewItem.Action = refDesignAction;
                        this.ActionsSynthesis.Add(refNewItem);
                    }
                }

                this.UpdateHasActions();

                if (bUpdateSelectedAction)
                {
                    this.UpdateEditedActionSynthesis();
                }
            }

            this.m_bIgnoreActionsSynthesisChanges = false;
        }

        /// <summary>
        /// Fill the Edited Action Synthesis.
        /// </summary>
        protected void UpdateEditedActionSynthesis()
        {
            // In new-action mode the existing empty row is reused, and one is appended only if
            // none exists, so at most one placeholder row exists.
            if (this.IsEditingNewAction)
            {
                this.EditedActionSynthesis = this.ActionsSynthesis.Where(item => item.Action == null).FirstOrDefault();

                if (this.EditedActionSynthesis == null)
                {
                    ActionSynthesisVM refNewActionSynthesis = new ActionSynthesisVM(this.ServicesLocator, this, this.DesignComposite);
                    refNewActionSynthesis.Action = null;
                    // This add happens outside any rebuild, so it updates HasActions through
                    // OnActionsSynthesisItemAdded.
                    this.ActionsSynthesis.Add(refNewActionSynthesis);

                    this.EditedActionSynthesis = refNewActionSynthesis;
                }
            }
            else if (this.m_lstSelectedActions.Count() == 1)
            {
                // The single selected action may belong to another trigger; then no row matches
                // and the edited synthesis becomes null.
                this.EditedActionSynthesis = this.ActionsSynthesis.Where(item => item.Action == this.m_lstSelectedActions.First()).FirstOrDefault();
            }
            else if (this.m_lstSelectedActions.Count() > 1)
            {
                // Several or no selected actions both leave nothing to edit, so the edition panel
                // is cleared.
                this.EditedActionSynthesis = null;
            }
            else if (this.m_lstSelectedActions.Count() == 0)
            {
                this.EditedActionSynthesis = null;
            }
        }

        /// <summary>
        /// Updates the HasActions value
        /// </summary>
        protected void UpdateHasActions()
        {
            this.HasActions = (this.ActionsSynthesis != null && this.ActionsSynthesis.Count() != 0);
        }

        /// <summary>
        /// Updates the IsEditingMultipleActions value
        /// </summary>
        protected void UpdateIsEditingMultipleActions()
        {
            this.IsEditingMultipleActions = (this.m_lstSelectedActions.Count() > 1);
        }

        /// <summary>
        /// Prepare to create or replace an action in the workspace.
        /// </summary>
        protected void PrepareNewAction()
        {
            // The flag is set before the update so UpdateEditedActionSynthesis picks or creates
            // the placeholder row.
            this.IsEditingNewAction = true;
            this.UpdateEditedActionSynthesis();

            // Triggers and actions are unselected last; OnSelectionChanged then sees none and
            // keeps new-action mode on.
            ServicesLocator.Resolve<ISelectionService>().Unselect(item => item is DesignTriggerVM || item is DesignActionVM);
        }

        /// <summary>
        /// Shows the PopupMenu
        /// </summary>
        public void ShowPopup()
        {
            // The menu is rebuilt from scratch each time, so items from an earlier popup never
            // remain.
            this.m_refPopUpMenuService.ClearMenuItems();

            ICopyPasteService refCopyPasteService = this.ServicesLocator.Resolve<ICopyPasteService>();

            // With actions selected the full menu is shown; Paste appears only when the clipboard
            // holds elements, leaving index 5 unused otherwise.
            if (this.m_lstSelectedActions.Count() != 0)
            {
                PopUpMenuItemInfos refMenuItemMoveUp = new PopUpMenuItemInfos();
                refMenuItemMoveUp.Header = "Move up";
                refMenuItemMoveUp.IndexInMenu = 0;
                refMenuItemMoveUp.Commands.Add(this.MoveUpCommand);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemMoveUp);

                PopUpMenuItemInfos refMenuItemMoveDown = new PopUpMenuItemInfos();
                refMenuItemMoveDown.Header = "Move down";
                refMenuItemMoveDown.IndexInMenu = 1;
                refMenuItemMoveDown.Commands.Add(this.MoveDownCommand);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemMoveDown);

                PopUpMenuItemInfos refMenuItemActionsSeparator = new PopUpMenuItemInfos();
                refMenuItemActionsSeparator.IsSeparator = true;
                refMenuItemActionsSeparator.IndexInMenu = 2;
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemActionsSeparator);

                PopUpMenuItemInfos refMenuItemCopy = new PopUpMenuItemInfos();
                refMenuItemCopy.Header = "Copy";
                refMenuItemCopy.InputKey = Key.C;
                refMenuItemCopy.InputModifierKeys = ModifierKeys.Control;
                refMenuItemCopy.IndexInMenu = 3;
                refMenuItemCopy.Commands.Add(refCopyPasteService.Copy);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemCopy);

                PopUpMenuItemInfos refMenuItemCut = new PopUpMenuItemInfos();
                refMenuItemCut.Header = "Cut";
                refMenuItemCut.InputKey = Key.X;
                refMenuItemCut.InputModifierKeys = ModifierKeys.Control;
                refMenuItemCut.IndexInMenu = 4;
                refMenuItemCut.Commands.Add(refCopyPasteService.Cut);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemCut);

                if (this.ServicesLocator.Resolve<ICopyPasteService>().CopiedElements != null && this.ServicesLocator.Resolve<ICopyPasteService>().CopiedElements.Count() != 0)
                {
                    PopUpMenuItemInfos refMenuItemPaste = new PopUpMenuItemInfos();
                    refMenuItemPaste.Header = "Paste";
                    refMenuItemPaste.InputKey = Key.V;
                    refMenuItemPaste.InputModifierKeys = ModifierKeys.Control;
                    refMenuItemPaste.IndexInMenu = 5;
                    refMenuItemPaste.Commands.Add(refCopyPasteService.Paste);
                    this.m_refPopUpMenuService.AddMenuItem(refMenuItemPaste);
                }

                PopUpMenuItemInfos refMenuItemDuplicate = new PopUpMenuItemInfos();
                refMenuItemDuplicate.Header = "Duplicate";
                refMenuItemDuplicate.InputKey = Key.D;
                refMenuItemDuplicate.InputModifierKeys = ModifierKeys.Control;
                refMenuItemDuplicate.IndexInMenu = 6;
                refMenuItemDuplicate.Commands.Add(refCopyPasteService.Duplicate);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemDuplicate);

                PopUpMenuItemInfos refMenuItemSeparator = new PopUpMenuItemInfos();
                refMenuItemSeparator.IsSeparator = true;
                refMenuItemSeparator.IndexInMenu = 7;
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemSeparator);

                PopUpMenuItemInfos refMenuItemDelete = new PopUpMenuItemInfos();
                refMenuItemDelete.Header = "Delete";
                refMenuItemDelete.InputKey = Key.Delete;
                refMenuItemDelete.InputModifierKeys = ModifierKeys.None;
                refMenuItemDelete.IndexInMenu = 8;
                refMenuItemDelete.Commands.Add(refCopyPasteService.Delete);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemDelete);

                PopUpMenuItemInfos refMenuItemSeparator2 = new PopUpMenuItemInfos();
                refMenuItemSeparator2.IsSeparator = true;
                refMenuItemSeparator2.IndexInMenu = 9;
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemSeparator2);

                PopUpMenuItemInfos refMenuItemSelectAll = new PopUpMenuItemInfos();
                refMenuItemSelectAll.Header = "Select all";
                refMenuItemSelectAll.InputKey = Key.A;
                refMenuItemSelectAll.InputModifierKeys = ModifierKeys.Control;
                refMenuItemSelectAll.IndexInMenu = 10;
                refMenuItemSelectAll.Commands.Add(refCopyPasteService.SelectAll);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemSelectAll);

                this.m_refPopUpMenuService.ShowPopUpMenu();
            }
            else if (this.ServicesLocator.Resolve<ICopyPasteService>().CopiedElements != null && this.ServicesLocator.Resolve<ICopyPasteService>().CopiedElements.Count() != 0)
            {
                PopUpMenuItemInfos refMenuItemPaste = new PopUpMenuItemInfos();
                refMenuItemPaste.Header = "Paste";
                refMenuItemPaste.InputKey = Key.V;
                refMenuItemPaste.InputModifierKeys = ModifierKeys.Control;
                refMenuItemPaste.IndexInMenu = 4;
                refMenuItemPaste.Commands.Add(refCopyPasteService.Paste);
                this.m_refPopUpMenuService.AddMenuItem(refMenuItemPaste);

                this.m_refPopUpMenuService.ShowPopUpMenu();
            }
        }


        #region IFWDisposable Membres
        /// <summary>
        /// To dispose used ressources
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing first stops selection events from reaching handlers that read the
            // views disposed just below.
            if (this.m_refSelectionService != null)
            {
                this.m_refSelectionService.SelectionChanged -= this.OnSelectionChanged;
            }

            if (this.m_lstSelectedComposites != null)
            {
                this.m_lstSelectedComposites.Dispose();
                this.m_lstSelectedComposites = null;
            }

            if (this.m_lstSelectedTriggers != null)
            {
                this.m_lstSelectedTriggers.Dispose();
                this.m_lstSelectedTriggers = null;
            }

            if (this.m_lstSelectedActions != null)
            {
                this.m_lstSelectedActions.Dispose();
                this.m_lstSelectedActions = null;
            }

            // Setting these to null runs the change handlers, releasing the "AsE_DC" and "AsE_Tr"
            // references and detaching trigger events.
            this.DesignComposite = null;
            this.Trigger = null;
            // Disposes every synthesis; the edited one, if any, is then cleared, which also
            // disposes the action edition.
            this.ActionsSynthesis.ClearDisposingItems();
            this.EditedActionSynthesis = null;
            this.ActionEdition = null;

            base.Dispose();
        }
        #endregion

        #endregion Methods
    }
}
