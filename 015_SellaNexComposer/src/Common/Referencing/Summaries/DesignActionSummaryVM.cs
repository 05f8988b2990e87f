/*
 * Summarises one design action for display by copying its model, definition name, target name and
 * icon into observable properties, and by keeping a synchronized collection of reference summaries
 * for its arguments. Every setter follows one pattern: compare by reference, store the field, run
 * a virtual Handle hook, notify the property, then raise a typed event carrying the old and new
 * values. Setting Action drives everything else: HandleActionChanged tears down state from the
 * previous action and builds it for the new one. Two commands pass the target composite or the
 * action itself to the selection service, and Dispose clears Action so teardown runs before base
 * disposal.
 */
using System;
using System.Windows;

using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    /// <summary>
    /// The Action property is the single input; the other UI properties and the argument collection
    /// are derived from it.
    /// </summary>
    public class DesignActionSummaryVM : DesignSummaryVM
    {
        #region Attributes

        /// <summary>
        /// Backing field for Action; write it only through the property, or the teardown and setup
        /// in HandleActionChanged are skipped.
        /// </summary>
        protected DesignActionVM m_refAction;
        protected ActionModel m_refActionModel;
        protected string m_refActionName;
        protected string m_refTargetName;
        protected string m_refActionIcon;
        /// <summary>
        /// Rebuilt for each new action and null while no action is set.
        /// </summary>
        protected IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM> m_lstActionArgumentsSummaries;

        #endregion

        #region Constructors

        public DesignActionSummaryVM(IIFWServicesLocator refServicesLocator, DesignActionVM refAction)
            : base(refServicesLocator)
        {
            // Assigned through the property so HandleActionChanged builds the derived state; the
            // field starts null, so no teardown runs. Because the hook is virtual, an override
            // runs here before the derived class's constructor body.
            Action = refAction;

            // Both CanExecute delegates read Action at evaluation time, so they follow later
            // changes to the property.
            ShowTargetDetails = new IFWDelegateCommand(ExecuteShowTargetDetails, CanExecuteShowTargetDetails);
            ShowActionDetails = new IFWDelegateCommand(ExecuteShowActionDetails, CanExecuteShowActionDetails);
        }

        #endregion

        #region UI Properties

        public DesignActionVM Action
        {
            get
            {
                return m_refAction;
            }
            set
            {
                // The old value is captured before the store so the hook and the event can both
                // report it.
                DesignActionVM refOldValue = m_refAction;
                // Reference comparison: assigning the same instance again runs no hook and raises
                // nothing.
                if (m_refAction != value)
                {
                    m_refAction = value;
                    // The hook runs before notification, so by the time listeners hear about
                    // Action, ActionModel, ActionName, TargetName and the argument collection
                    // already describe the new action.
                    HandleActionChanged(refOldValue, m_refAction);

                    NotifyPropertyChanged("Action");

                    RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignActionVM> ActionChanged;

        /// <summary>
        /// Handlers receive this instance as sender and the old and new values; with no subscribers
        /// nothing is raised.
        /// </summary>
        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (ActionChanged != null)
                ActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
        }

        public ActionModel ActionModel
        {
            get
            {
                return m_refActionModel;
            }
            set
            {
                ActionModel refOldValue = m_refActionModel;
                if (m_refActionModel != value)
                {
                    m_refActionModel = value;
                    HandleActionModelChanged(refOldValue, m_refActionModel);

                    NotifyPropertyChanged("ActionModel");

                    RaiseActionModelChanged(refOldValue, m_refActionModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ActionModel> ActionModelChanged;

        protected void RaiseActionModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            if (ActionModelChanged != null)
                ActionModelChanged(this, new IFWPropertyChangedEventArgs<ActionModel>(refOldValue, refNewValue));
        }

        public string ActionName
        {
            get
            {
                return m_refActionName;
            }
            set
            {
                string refOldValue = m_refActionName;
                if (m_refActionName != value)
                {
                    m_refActionName = value;
                    HandleActionNameChanged(refOldValue, m_refActionName);

                    NotifyPropertyChanged("ActionName");

                    RaiseActionNameChanged(refOldValue, m_refActionName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ActionNameChanged;

        protected void RaiseActionNameChanged(string refOldValue, string refNewValue)
        {
            if (ActionNameChanged != null)
                ActionNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        public string TargetName
        {
            get
            {
                return m_refTargetName;
            }
            set
            {
                string refOldValue = m_refTargetName;
                if (m_refTargetName != value)
                {
                    m_refTargetName = value;
                    HandleTargetNameChanged(refOldValue, m_refTargetName);

                    NotifyPropertyChanged("TargetName");

                    RaiseTargetNameChanged(refOldValue, m_refTargetName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TargetNameChanged;

        protected void RaiseTargetNameChanged(string refOldValue, string refNewValue)
        {
            if (TargetNameChanged != null)
                TargetNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        public string ActionIcon
        {
            get
            {
                return m_refActionIcon;
            }
            set
            {
                string refOldValue = m_refActionIcon;
                if (m_refActionIcon != value)
                {
                    m_refActionIcon = value;
                    HandleActionIconChanged(refOldValue, m_refActionIcon);

                    NotifyPropertyChanged("ActionIcon");

                    RaiseActionIconChanged(refOldValue, m_refActionIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ActionIconChanged;

        protected void RaiseActionIconChanged(string refOldValue, string refNewValue)
        {
            if (ActionIconChanged != null)
                ActionIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Unlike the other properties, this setter has no Handle hook; HandleActionChanged assigns
        /// it directly.
        /// </summary>
        public IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM> ActionArgumentsSummaries
        {
            get
            {
                return m_lstActionArgumentsSummaries;
            }
            set
            {
                IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM> refOldValue = m_lstActionArgumentsSummaries;
                if (refOldValue != value)
                {
                    m_lstActionArgumentsSummaries = value;

                    NotifyPropertyChanged("ActionArgumentsSummaries");

                    RaiseActionArgumentsSummariesChanged(refOldValue, m_lstActionArgumentsSummaries);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM>> ActionArgumentsSummariesChanged;

        protected void RaiseActionArgumentsSummariesChanged(IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM> refNewValue)
        {
            if (ActionArgumentsSummariesChanged != null)
                ActionArgumentsSummariesChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM>>(refOldValue, refNewValue));
        }

        #endregion

        #region Commands

        public IFWDelegateCommand ShowTargetDetails { get; protected set; }

        public IFWDelegateCommand ShowActionDetails { get; protected set; }

        #endregion

        #region Private methods

        /// <summary>
        /// Handler for the action's ArgumentValueUpdated event; e.Param is the argument whose value
        /// changed, and the collection is asked to update its synchronisation for that one item.
        /// </summary>
        protected void OnActionArgumentValueChanged(object sender, Events.IFWGenericEventArgs<DesignActionArgumentVM> e)
        {
            ActionArgumentsSummaries.UpdateItemSynchronisation(e.Param);
        }

        #endregion

        #region Command methods

        public void ExecuteShowTargetDetails(object objParam)
        {
            // Re-checks the guard because this method is public and may be called without going
            // through the command.
            if (Action != null && CanExecuteShowTargetDetails(objParam))
                m_refSelectionService.Select(Action.Target as CompositeModel, true);
        }

        public bool CanExecuteShowTargetDetails(object objParam)
        {
            // The type check here is what makes the CompositeModel cast in
            // ExecuteShowTargetDetails non-null when the command runs.
            return Action != null && Action.Target != null && Action.Target is CompositeModel;
        }

        public void ExecuteShowActionDetails(object objParam)
        {
            // Selects the action view model itself, not its model or its target.
            if (Action != null && CanExecuteShowActionDetails(objParam))
                m_refSelectionService.Select(Action, true);
        }

        public bool CanExecuteShowActionDetails(object objParam)
        {
            return Action != null;
        }

        #endregion

        #region Property change methods

        /// <summary>
        /// Teardown of the old action runs before setup of the new one, so an action swap passes
        /// through a state where ActionModel, ActionName and TargetName are null, each raising its
        /// own change event.
        /// </summary>
        protected virtual void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Relies on the collection being non-null whenever an old action existed, which
                // holds because setup always creates it.
                ActionArgumentsSummaries.Dispose();
                ActionArgumentsSummaries = null;

                // Unsubscribing stops updates from the old action reaching the new collection.
                refOldValue.ArgumentValueUpdated -= OnActionArgumentValueChanged;

                // ActionIcon is not reset here; with a null new value it keeps the last action's
                // icon.
                ActionModel = null;
                ActionName = null;
                TargetName = null;
            }

            if (refNewValue != null)
            {
                ActionModel = refNewValue.Model;
                // Requires refNewValue.Definition to be non-null.
                ActionName = refNewValue.Definition.Name;

                if (refNewValue.Target != null)
                {
                    // A target that is neither CompositeModel nor RemoteCompositeModel leaves
                    // TargetName as it was after teardown, which is null.
                    if (refNewValue.Target is CompositeModel)
                        TargetName = (refNewValue.Target as CompositeModel).Name;
                    else if (refNewValue.Target is RemoteCompositeModel)
                        TargetName = (refNewValue.Target as RemoteCompositeModel).Name;
                }
                else
                {
                    TargetName = null;
                }

                // Reads Action instead of refNewValue; both are the same instance because the
                // setter stores the field before calling this hook.
                ActionIcon = Action.Definition.Icon;

                // Subscribed before the collection exists, so OnActionArgumentValueChanged expects
                // ActionArgumentsSummaries to be set by the time the action raises the event.
                refNewValue.ArgumentValueUpdated += OnActionArgumentValueChanged;

                // The collection is bound to the action's "Arguments" member, with this class's
                // filter, factory and removal finalizer as its callbacks.
                ActionArgumentsSummaries = new IFWSynchronizedCollection<DesignActionArgumentVM, DesignActionArgumentReferenceSummaryVM>(refNewValue,
                                                                                                                                           "Arguments",
                                                                                                                                           ActionArgumentSummaryEvaluationDelegate,
                                                                                                                                           CreateActionArgumentSummaryForDesignAction,
                                                                                                                                           FinalizeRemoveActionArgumentSummary);
            }
        }

        /// <summary>
        /// Empty hooks for subclasses, called after the field is stored and before the property
        /// notification.
        /// </summary>
        protected virtual void HandleActionModelChanged(ActionModel refOldValue, ActionModel refNewValue) { }

        protected virtual void HandleActionNameChanged(string refOldValue, string refNewValue) { }

        protected virtual void HandleActionIconChanged(string refOldValue, string refNewValue) { }

        protected virtual void HandleTargetNameChanged(string refOldValue, string refNewValue) { }

        /// <summary>
        /// An argument qualifies when its reference context passes
        /// DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation; the method returns that
        /// result unchanged.
        /// </summary>
        protected virtual bool ActionArgumentSummaryEvaluationDelegate(DesignActionArgumentVM refSource)
        {
            if (DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(refSource.GerReferenceContext()))
                return true;

            return false;
        }

        protected virtual DesignActionArgumentReferenceSummaryVM CreateActionArgumentSummaryForDesignAction(DesignActionArgumentVM refSource)
        {
            // The `as` cast yields null when the built summary is not a
            // DesignActionArgumentReferenceSummaryVM.
            return DesignReferenceSummaryVM.BuildReferenceSummary(ServicesLocator, refSource.GerReferenceContext(), false) as DesignActionArgumentReferenceSummaryVM;
        }

        /// <summary>
        /// Removed summaries are disposed here, so the collection's removal path owns their
        /// cleanup.
        /// </summary>
        protected virtual void FinalizeRemoveActionArgumentSummary(DesignActionArgumentReferenceSummaryVM refElement)
        {
            refElement.Dispose();
        }

        #endregion

        #region IFWDisposableObject Implementation

        public override void Dispose()
        {
            // Clearing Action runs the teardown branch of HandleActionChanged: it disposes the
            // argument collection, unsubscribes from the action and nulls the derived properties,
            // raising their change events, before the base class disposes.
            Action = null;

            base.Dispose();
        }

        #endregion
    }
}
