/*
 * Presents a design trigger as a summary view model. Assigning DesignTrigger copies the name and
 * icon from the trigger's definition. It also builds three synchronized collections that mirror
 * the trigger's arguments, actions and conditions, and each collection filters, creates and
 * disposes its items through the virtual delegate methods near the end of the class. Every
 * settable property follows the same order: store the field, run a virtual Handle hook where one
 * exists, notify bindings, then raise a typed changed event carrying old and new values. The
 * constructor subscribes to the selection service so TriggerIsSelected tracks the trigger's own
 * IsSelected, and the ShowTriggerDetails command pushes the trigger into that same service.
 * Dispose relies on clearing DesignTrigger to dispose the collections and unhook the trigger.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignTriggerSummaryVM : DesignSummaryVM
    {
        /// <summary>
        /// Backing field for DesignTrigger. Assigning it directly instead of through the property
        /// skips the teardown and rebuild in HandleDesignTriggerChanged, so the collections, name
        /// and icon would no longer match the trigger.
        /// </summary>
        protected DesignTriggerVM m_refDesignTrigger;
        /// <summary>
        /// Related Trigger
        /// </summary>
        public DesignTriggerVM DesignTrigger
        {
            get { return m_refDesignTrigger; }
            set
            {
                // The old value is captured before the field changes so the hook and the event
                // both receive old and new values.
                DesignTriggerVM refOldValue = m_refDesignTrigger;
                if (this.DesignTrigger != value)
                {
                    m_refDesignTrigger = value;
                    // The field is already updated at this point, so inside the hook DesignTrigger
                    // returns the new trigger. The hook runs before NotifyPropertyChanged, so
                    // bindings reacting to the notification see the rebuilt collections, name and
                    // icon.
                    this.HandleDesignTriggerChanged(refOldValue, m_refDesignTrigger);
                    this.NotifyPropertyChanged("DesignTrigger");
                    RaiseTriggerChanged(refOldValue, m_refDesignTrigger);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignTriggerVM> DesignTriggerChanged;

        /// <summary>
        /// Raises nothing when no handler is subscribed; the same null test guards every Raise
        /// method in this class.
        /// </summary>
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (DesignTriggerChanged != null)
            {
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }

        protected string m_refTriggerName;
        /// <summary>
        /// Trigger Name
        /// </summary>
        public string TriggerName
        {
            get { return m_refTriggerName; }
            set
            {
                string refOldValue = m_refTriggerName;
                // Strings compare by value here, so assigning an equal name does nothing: no hook,
                // no notification, no event.
                if (m_refTriggerName != value)
                {
                    m_refTriggerName = value;
                    this.HandleTriggerNameChanged(refOldValue, m_refTriggerName);
                    this.NotifyPropertyChanged("TriggerName");
                    RaiseTriggerNameChanged(refOldValue, m_refTriggerName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TriggerNameChanged;

        protected void RaiseTriggerNameChanged(string refOldValue, string refNewValue)
        {
            if (TriggerNameChanged != null)
            {
                TriggerNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_refTriggerIcon;
        /// <summary>
        /// Trigger Icon
        /// </summary>
        public string TriggerIcon
        {
            get { return m_refTriggerIcon; }
            set
            {
                string refOldValue = m_refTriggerIcon;
                if (m_refTriggerIcon != value)
                {
                    m_refTriggerIcon = value;
                    this.HandleTriggerIconChanged(refOldValue, m_refTriggerIcon);
                    this.NotifyPropertyChanged("TriggerIcon");
                    RaiseTriggerIconChanged(refOldValue, m_refTriggerIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TriggerIconChanged;

        protected void RaiseTriggerIconChanged(string refOldValue, string refNewValue)
        {
            if (TriggerIconChanged != null)
            {
                TriggerIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Set only through TriggerIsSelected, which UpdateIsSelected drives from the trigger's
        /// IsSelected.
        /// </summary>
        protected bool m_refTriggerIsSelected;
        /// <summary>
        /// Tells whether the trigger is selected or not
        /// </summary>
        public bool TriggerIsSelected
        {
            get { return m_refTriggerIsSelected; }
            set
            {
                bool refOldValue = m_refTriggerIsSelected;
                // Unlike the other properties, a change here has no typed changed event; only the
                // hook and NotifyPropertyChanged run.
                if (m_refTriggerIsSelected != value)
                {
                    m_refTriggerIsSelected = value;
                    this.HandleTriggerIsSelectedChanged(refOldValue, m_refTriggerIsSelected);
                    this.NotifyPropertyChanged("TriggerIsSelected");
                }
            }
        }

        /// <summary>
        /// Private delegate list behind the custom add and remove accessors of
        /// TriggerArgumentsSummariesChanged; the raise method below invokes it directly.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>> _TriggerArgumentsSummariesChanged;
        protected IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM> m_lstTriggerArgumentsSummaries;
        public IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM> TriggerArgumentsSummaries
        {
            get { return m_lstTriggerArgumentsSummaries; }
            set
            {
                var refOldValue = m_lstTriggerArgumentsSummaries;
                // Unlike Actions and Conditions, this setter calls no Handle hook; a change only
                // notifies and raises TriggerArgumentsSummariesChanged.
                if (refOldValue != value)
                {
                    m_lstTriggerArgumentsSummaries = value;
                    this.NotifyPropertyChanged("TriggerArgumentsSummaries");
                    RaiseTriggerArgumentsSummariesChanged(refOldValue, m_lstTriggerArgumentsSummaries);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>> TriggerArgumentsSummariesChanged
        {
            // Lock-free subscribe: the handler is combined into a snapshot of the list, and
            // CompareExchange publishes the result only if the field still holds that snapshot. If
            // another thread changed the field meanwhile, the value returned becomes the new
            // snapshot and the loop retries, so no concurrent subscription is lost.
            add
            {
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>> refExpectedHandler;
                var refCurrentHandler = _TriggerArgumentsSummariesChanged;
                do
                {
                    refExpectedHandler = refCurrentHandler;
                    var refNewHandler = (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>>)
                        Delegate.Combine(refExpectedHandler, value);
                    // CompareExchange returns the value it found in the field. The loop test casts
                    // to object so it checks reference identity, not delegate equality of
                    // invocation lists; two equal but distinct lists must still count as a lost
                    // race.
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>>>(ref _TriggerArgumentsSummariesChanged, refNewHandler, refExpectedHandler);
                }
                while (refCurrentHandler != (object)refExpectedHandler);
            }

            // Uses the same retry loop as add, with Delegate.Remove. Removing a handler that is
            // not subscribed leaves the list unchanged, and removing the last one stores null.
            remove
            {
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>> refExpectedHandler;
                var refCurrentHandler = _TriggerArgumentsSummariesChanged;
                do
                {
                    refExpectedHandler = refCurrentHandler;
                    var refNewHandler = (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>>)
                        Delegate.Remove(refExpectedHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>>>(ref _TriggerArgumentsSummariesChanged, refNewHandler, refExpectedHandler);
                }
                while (refCurrentHandler != (object)refExpectedHandler);
            }
        }

        /// <summary>
        /// Invokes the private field because an event with custom accessors cannot be invoked by
        /// its own name, even inside the class.
        /// </summary>
        protected void RaiseTriggerArgumentsSummariesChanged(IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM> refNewValue)
        {
            // The field is read twice, once for the null test and once for the call.
            // RaiseActionsChanged and RaiseConditionsChanged do the same.
            if (_TriggerArgumentsSummariesChanged != null)
            {
                _TriggerArgumentsSummariesChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Private delegate list for ActionsChanged, updated only through the lock-free accessors
        /// below.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>> _ActionsChanged;
        protected IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> m_refActions;
        /// <summary>
        /// Related Actions
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> Actions
        {
            get { return m_refActions; }
            set
            {
                IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> refOldValue = m_refActions;
                // On a change, HandleActionsChanged runs before notification, as in the other
                // setters.
                if (this.m_refActions != value)
                {
                    m_refActions = value;
                    this.HandleActionsChanged(refOldValue, m_refActions);
                    this.NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }
        /// <summary>
        /// Uses the same lock-free CompareExchange add and remove pattern as
        /// TriggerArgumentsSummariesChanged, applied to the actions collection type.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>> ActionsChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>> refExpectedHandler;
                var refCurrentHandler = _ActionsChanged;
                do
                {
                    refExpectedHandler = refCurrentHandler;
                    var refNewHandler = (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>>)
                        Delegate.Combine(refExpectedHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>>>(ref _ActionsChanged, refNewHandler, refExpectedHandler);
                }
                while (refCurrentHandler != (object)refExpectedHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>> refExpectedHandler;
                var refCurrentHandler = _ActionsChanged;
                do
                {
                    refExpectedHandler = refCurrentHandler;
                    var refNewHandler = (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>>)
                        Delegate.Remove(refExpectedHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>>>(ref _ActionsChanged, refNewHandler, refExpectedHandler);
                }
                while (refCurrentHandler != (object)refExpectedHandler);
            }
        }

        protected void RaiseActionsChanged(IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> refOldValue, IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> refNewValue)
        {
            if (_ActionsChanged != null)
            {
                _ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Private delegate list for ConditionsChanged, updated only through the lock-free
        /// accessors below.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>> _ConditionsChanged;
        protected IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> m_refConditions;
        /// <summary>
        /// Related Conditions
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> Conditions
        {
            get { return m_refConditions; }
            set
            {
                IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> refOldValue = m_refConditions;
                if (this.m_refConditions != value)
                {
                    m_refConditions = value;
                    this.HandleConditionsChanged(refOldValue, m_refConditions);
                    this.NotifyPropertyChanged("Conditions");
                    RaiseConditionsChanged(refOldValue, m_refConditions);
                }
            }
        }
        /// <summary>
        /// Uses the same lock-free CompareExchange add and remove pattern as
        /// TriggerArgumentsSummariesChanged, applied to the conditions collection type.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>> ConditionsChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>> refExpectedHandler;
                var refCurrentHandler = _ConditionsChanged;
                do
                {
                    refExpectedHandler = refCurrentHandler;
                    var refNewHandler = (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>>)
                        Delegate.Combine(refExpectedHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>>>(ref _ConditionsChanged, refNewHandler, refExpectedHandler);
                }
                while (refCurrentHandler != (object)refExpectedHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>> refExpectedHandler;
                var refCurrentHandler = _ConditionsChanged;
                do
                {
                    refExpectedHandler = refCurrentHandler;
                    var refNewHandler = (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>>)
                        Delegate.Remove(refExpectedHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>>>(ref _ConditionsChanged, refNewHandler, refExpectedHandler);
                }
                while (refCurrentHandler != (object)refExpectedHandler);
            }
        }

        protected void RaiseConditionsChanged(IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> refOldValue, IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> refNewValue)
        {
            if (_ConditionsChanged != null)
            {
                _ConditionsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Created in the constructor after DesignTrigger is assigned; its CanExecute only checks
        /// that a trigger is present.
        /// </summary>
        public IFWDelegateCommand ShowTriggerDetails { get; protected set; }

        #region Constructor
        /// <summary>
        /// Assigning DesignTrigger first runs HandleDesignTriggerChanged, a virtual call made
        /// before any derived constructor body, so overrides see derived fields still unset.
        /// Passing a null trigger leaves the collections, name and icon null.
        /// </summary>
        public DesignTriggerSummaryVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refTrigger)
            : base(refServicesLocator)
        {
            DesignTrigger = refTrigger;

            // The subscription to the selection service is made for the lifetime of this object.
            // Dispose removes it.
            m_refSelectionService.SelectionChanged += OnSelectionChanged;

            // The command pairs ExecuteShowTriggerDetails with CanExecuteShowTriggerDetails, so
            // the command is disabled whenever DesignTrigger is null.
            ShowTriggerDetails = new IFWDelegateCommand(ExecuteShowTriggerDetails, CanExecuteShowTriggerDetails);

            // Initial sync of TriggerIsSelected, since no SelectionChanged has fired yet; it does
            // nothing when refTrigger is null.
            this.UpdateIsSelected();
        }
        #endregion

        /// <summary>
        /// Handles the trigger's ArgumentValueUpdated, attached in HandleDesignTriggerChanged. It
        /// asks the arguments collection to resynchronize only the argument carried in e.Param, so
        /// that item's summary is brought in line with the argument's new value.
        /// </summary>
        protected void OnTriggerArgumentValueChanged(object sender, IFWGenericEventArgs<DesignTriggerArgumentVM> e)
        {
            TriggerArgumentsSummaries.UpdateItemSynchronisation(e.Param);
        }

        /// <summary>
        /// Every selection change, whatever object it concerns, re-reads the trigger's IsSelected;
        /// the event args are not inspected.
        /// </summary>
        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            this.UpdateIsSelected();
        }

        /// <summary>
        /// Repeats the CanExecute check so a direct call without a trigger returns quietly.
        /// Otherwise the trigger alone is wrapped in a one-item list and passed to the selection
        /// service.
        /// </summary>
        public void ExecuteShowTriggerDetails(object objParam)
        {
            if (DesignTrigger == null || CanExecuteShowTriggerDetails(objParam) == false)
                return;

            List<ISelectableObject> lstSelectableObjects = new List<ISelectableObject>();
            lstSelectableObjects.Add(DesignTrigger);
            m_refSelectionService.Select(lstSelectableObjects, true);
        }

        public bool CanExecuteShowTriggerDetails(object objParam)
        {
            return DesignTrigger != null;
        }

        /// <summary>
        /// Specific treatment for the DesignTrigger modification.
        /// </summary>
        /// <param name="refOldValue">The Design Trigger old value.</param>
        /// <param name="refNewValue">The Design Trigger new value.</param>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            // Teardown needs all three collections to exist whenever a trigger was set, which the
            // rebuild branch below provides. Each collection is disposed before it is set to null,
            // so the changed events report the disposed collection as the old value.
            if (refOldValue != null)
            {
                // Remove synchronized Actions
                this.Actions.Dispose();
                this.Actions = null;

                // Remove synchronized Conditions
                this.Conditions.Dispose();
                this.Conditions = null;

                // Remove synchronized Elements
                this.TriggerArgumentsSummaries.Dispose();
                this.TriggerArgumentsSummaries = null;
                // Unhooking the old trigger stops its argument updates from reaching a collection
                // that has just been disposed.
                refOldValue.ArgumentValueUpdated -= OnTriggerArgumentValueChanged;

                // Name and icon are cleared so that switching to null leaves no stale values; when
                // a new trigger follows, they are assigned again at once.
                TriggerName = null;
                TriggerIcon = null;
            }

            if (refNewValue != null)
            {
                // Reads through Definition, so any non-null trigger assigned here must carry a
                // Definition.
                TriggerName = DesignTrigger.Definition.Name;
                TriggerIcon = DesignTrigger.Definition.Icon;
                // The handler is attached before the arguments collection below exists. Each
                // collection is then built from refNewValue with a filter, a factory and a
                // finalizer defined further down, so overriding those methods changes which
                // summaries appear and how they are built and released.
                refNewValue.ArgumentValueUpdated += OnTriggerArgumentValueChanged;

                // Create synchronized Elements
                this.TriggerArgumentsSummaries = new IFWSynchronizedCollection<DesignTriggerArgumentVM, DesignTriggerArgumentReferenceSummaryVM>
                                        (refNewValue, "Arguments", TriggerArgumentSummaryEvaluationDelegate,
                                                                    CreateTriggerArgumentSummaryForDesignTrigger,
                                                                    FinalizeRemoveTriggerArgumentSummary);

                // Create synchronized Actions
                this.Actions = new IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM>
                                        (refNewValue, "Actions", ActionSummaryEvaluationDelegate,
                                                                    CreateActionSummaryForDesignAction,
                                                                    FinalizeRemoveActionSummary);

                // Create synchronized Conditions
                this.Conditions = new IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM>
                                        (refNewValue, "Conditions", ConditionSummaryEvaluationDelegate,
                                                                    CreateConditionSummaryForDesignCondition,
                                                                    FinalizeRemoveConditionSummary);
            }
        }

        /// <summary>
        /// Empty hooks that the setters call after the field changes and before notification, so
        /// subclasses can react to a change without subscribing to their own events.
        /// </summary>
        protected virtual void HandleTriggerNameChanged(string refOldValue, string refNewValue)
        {
            // Hook, nothing to do here
        }

        protected virtual void HandleTriggerIconChanged(string refOldValue, string refNewValue)
        {
            // Hook, nothing to do here
        }

        /// <summary>
        /// Called whenever UpdateIsSelected changes the flag, so it fires on selection-service
        /// changes as well as direct assignments.
        /// </summary>
        protected virtual void HandleTriggerIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Hook, nothing to do here
        }

        protected virtual void HandleActionsChanged(IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> refOldValue, IFWSynchronizedCollection<DesignActionVM, DesignActionSummaryVM> refNewValue)
        {
            // Hook, nothing to do here
        }

        protected virtual void HandleConditionsChanged(IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> refOldValue, IFWSynchronizedCollection<DesignTriggerConditionVM, DesignConditionSummaryVM> refNewValue)
        {
            // Hook, nothing to do here
        }

        /// <summary>
        /// Filter for the arguments collection: an argument gets a summary only when its reference
        /// context passes IsValidForReferenceSummaryCreation. The context is fetched again in the
        /// factory, not cached.
        /// </summary>
        protected virtual Boolean TriggerArgumentSummaryEvaluationDelegate(DesignTriggerArgumentVM refSource)
        {
            var arg = refSource;
            var objs = arg.GerReferenceContext();

            if (DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(objs))
            {
                return true;
            }
            return false;
        }

        protected virtual DesignTriggerArgumentReferenceSummaryVM CreateTriggerArgumentSummaryForDesignTrigger(DesignTriggerArgumentVM refSource)
        {
            // The as cast yields null when the built summary is not a
            // DesignTriggerArgumentReferenceSummaryVM.
            return (DesignReferenceSummaryVM.BuildReferenceSummary(this.ServicesLocator, refSource.GerReferenceContext(), false)) as DesignTriggerArgumentReferenceSummaryVM;
        }

        /// <summary>
        /// Removed argument summaries are disposed here, so nothing should keep using them after
        /// they leave the collection.
        /// </summary>
        protected virtual void FinalizeRemoveTriggerArgumentSummary(DesignTriggerArgumentReferenceSummaryVM refElement)
        {
            refElement.Dispose();
        }

        /// <summary>
        /// Actions are not filtered: every action of the trigger gets a summary.
        /// </summary>
        protected virtual Boolean ActionSummaryEvaluationDelegate(DesignActionVM refSource)
        {
            Boolean bCanCreateReferenceSummary = true;
            return bCanCreateReferenceSummary;
        }

        /// <summary>
        /// Each action summary shares this object's services locator.
        /// </summary>
        protected virtual DesignActionSummaryVM CreateActionSummaryForDesignAction(DesignActionVM refSource)
        {
            return new DesignActionSummaryVM(this.ServicesLocator, refSource);
        }

        /// <summary>
        /// Disposes action summaries as the collection removes them, including when the whole
        /// collection is disposed on a trigger change, if the collection finalizes its items then.
        /// </summary>
        protected virtual void FinalizeRemoveActionSummary(DesignActionSummaryVM refElement)
        {
            refElement.Dispose();
        }

        /// <summary>
        /// Conditions are not filtered: every condition of the trigger gets a summary.
        /// </summary>
        protected virtual Boolean ConditionSummaryEvaluationDelegate(DesignTriggerConditionVM refSource)
        {
            Boolean bCanCreateReferenceSummary = true;
            return bCanCreateReferenceSummary;
        }

        protected virtual DesignConditionSummaryVM CreateConditionSummaryForDesignCondition(DesignTriggerConditionVM refSource)
        {
            // Each condition summary shares this object's services locator.
            return new DesignConditionSummaryVM(this.ServicesLocator, refSource);
        }

        /// <summary>
        /// Disposes condition summaries as the collection removes them.
        /// </summary>
        protected virtual void FinalizeRemoveConditionSummary(DesignConditionSummaryVM refElement)
        {
            refElement.Dispose();
        }

        /// <summary>
        /// With no trigger set the flag keeps its last value; for example, true stays true after
        /// DesignTrigger is cleared.
        /// </summary>
        protected void UpdateIsSelected()
        {
            if (this.DesignTrigger == null)
                return;
            this.TriggerIsSelected = DesignTrigger.IsSelected;
        }

        /// <summary>
        /// Clearing DesignTrigger runs the teardown that disposes the three collections and unhooks
        /// ArgumentValueUpdated. The selection subscription is then removed before the base class
        /// disposes.
        /// </summary>
        public override void Dispose()
        {
            DesignTrigger = null;
            m_refSelectionService.SelectionChanged -= OnSelectionChanged;
            base.Dispose();
        }

        protected DesignReferencesChainVM m_refHandledReferenceChain;
    }
}
