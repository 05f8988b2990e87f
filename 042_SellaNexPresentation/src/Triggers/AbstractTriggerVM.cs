/*
 * Base view model for a trigger that, when fired and its conditions pass, schedules each of its
 * action view models as a task. Assigning a TriggerModel builds action view models through a
 * synchronized collection tied to the model's "Actions". It also wraps the model's conditions in a
 * ConditionsListVM and subscribes to model changes, so derived classes can copy properties in
 * SynchronizeVMFromModel. Actions and the conditions list are reference counted on joining and
 * leaving, and they follow the trigger's attached object as it is attached or detached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SellaNex.Events;
using SellaNex.Assets.Attachments;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.Triggers.Conditions.List;
using SellaNex.Attributes;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Actions;
using SellaNex.Presentation.Actions.Navigation;
using SellaNex.Presentation.Actions.Services;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Animations;
using SellaNex.Presentation.Common.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Triggers
{
    public abstract class AbstractTriggerVM : IFWAttachmentVM, IModelConsumer<TriggerModel>, IModelConsumer
    {
        #region Fields

        protected IFWObservableCollection<AbstractActionVM> m_refActions;

        protected ConditionsListVM m_refConditionsList;

        /// <summary>
        /// Exists only while a model is set, and it is disposed and nulled when the model is
        /// replaced or cleared.
        /// </summary>
        protected IFWSynchronizedCollection<ActionModel, AbstractActionVM> m_refSyncActionsCollection;

        #endregion

        #region Properties

        [IFWRegisterChildrenCollectionAttribute]
        public IFWObservableCollection<AbstractActionVM> Actions
        {
            get { return m_refActions; }
            set
            {
                if (m_refActions != value)
                {
                    // Handlers are moved off the old collection so its later changes no longer
                    // touch this trigger.
                    if (m_refActions != null)
                    {
                        m_refActions.ItemAdded -= OnActionAdded;
                        m_refActions.ItemRemoved -= OnActionRemoved;
                    }

                    m_refActions = value;

                    if (m_refActions != null)
                    {
                        // Items already present get their reference here, because the handlers
                        // hooked below cannot see items added before they were attached.
                        foreach (AbstractActionVM refAction in m_refActions)
                        {
                            refAction.AddReference();
                        }

                        m_refActions.ItemAdded += OnActionAdded;
                        m_refActions.ItemRemoved += OnActionRemoved;
                    }

                    NotifyPropertyChanged("Actions");
                }
            }
        }

        [IFWRegisterChildAttribute]
        public ConditionsListVM ConditionsList
        {
            get { return m_refConditionsList; }
            set
            {
                ConditionsListVM refOldValue = m_refConditionsList;
                // After validation, the property notification, the reference handover in
                // HandleConditionsListChanged and the ConditionsListChanged event run in that
                // order.
                if (ValidateConditionsListChange(refOldValue, value))
                {
                    m_refConditionsList = value;
                    NotifyPropertyChanged("ConditionsList");
                    HandleConditionsListChanged(refOldValue, m_refConditionsList);
                    RaiseConditionsListChanged(refOldValue, m_refConditionsList);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ConditionsListVM> ConditionsListChanged;

        protected void RaiseConditionsListChanged(ConditionsListVM refOldValue, ConditionsListVM refNewValue)
        {
            if (this.ConditionsListChanged != null)
            {
                this.ConditionsListChanged(this, new IFWPropertyChangedEventArgs<ConditionsListVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Only a different instance passes by default, so assigning the same list does nothing.
        /// Overrides can veto a change.
        /// </summary>
        protected virtual bool ValidateConditionsListChange(ConditionsListVM refOldValue, ConditionsListVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Releases the old list and claims the new one, pointing the new one at the trigger's
        /// current attached object so it matches the actions.
        /// </summary>
        protected virtual void HandleConditionsListChanged(ConditionsListVM refOldValue, ConditionsListVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                refNewValue.AttachedObject = this.AttachedObject;
            }
        }

        #endregion

        #region Constructors and Destructors

        protected AbstractTriggerVM()
        {
            // Assigning through the property hooks the add and remove handlers from the start.
            this.Actions = new IFWObservableCollection<AbstractActionVM>();
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Each added action inherits the trigger's services locator and attached object and gains
        /// a reference. OnActionRemoved clears the attached object and releases that reference.
        /// </summary>
        protected void OnActionAdded(object sender, IFWGenericEventArgs<object> e)
        {
            AbstractActionVM refAction = ((AbstractActionVM)e.Param);
            refAction.ServicesLocator = this.ServicesLocator;
            refAction.AttachedObject = this.AttachedObject;
            refAction.AddReference();
        }

        protected void OnActionRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            AbstractActionVM refAction = ((AbstractActionVM)e.Param);
            refAction.AttachedObject = null;
            refAction.RemoveReference();
        }
        #endregion

        #region IFWAttachment members

        /// <summary>
        /// Pushes the new attachment down to every action and to the conditions list, and detaching
        /// below clears them all to null.
        /// </summary>
        protected override void HandleAttachmentAttached(IIFWAttachable refAttachable)
        {
            base.HandleAttachmentAttached(refAttachable);

            foreach (AbstractActionVM refAction in this.Actions)
            {
                refAction.AttachedObject = refAttachable;
            }

            if (ConditionsList != null)
            {
                ConditionsList.AttachedObject = refAttachable;
            }
        }

        protected override void HandleAttachmentDetached(IIFWAttachable refAttachable)
        {
            base.HandleAttachmentDetached(refAttachable);

            foreach (AbstractActionVM refAction in this.Actions)
            {
                refAction.AttachedObject = null;
            }

            if (ConditionsList != null)
            {
                ConditionsList.AttachedObject = null;
            }
        }

        #endregion

        /// <summary>
        /// Returns true only when tasks were registered. That needs at least one action, not being
        /// in design mode, a registered task scheduler service, and a conditions list that is
        /// absent or evaluates true.
        /// </summary>
        protected bool Trigger(IActionArguments refArguments)
        {
            if (Actions == null || Actions.Count == 0)
            {
                return false;
            }

            if (!PlayerRuntimeStatusHelper.IsInDesignMode(ServicesLocator)
                && ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWTasksSchedulerService>())
            {
                if (ConditionsList == null || ConditionsList.Evaluate(refArguments))
                {
                    // The array snapshot keeps the loop unaffected by actions added or removed
                    // while tasks are being registered.
                    var refActions = new AbstractActionVM[Actions.Count];

                    Actions.CopyTo(refActions, 0);

                    IIFWTasksSchedulerService service = ServicesLocator.Resolve<IIFWTasksSchedulerService>();
                    // All tasks are added inside one batch registration. Disposed actions are
                    // skipped without changing the result. Example: three actions with one
                    // disposed register two tasks and return true.
                    service.StartBatchTasksRegistrations();

                    ScheduledInvokeActionTask refActionTask;
                    foreach (var refAction in refActions)
                    {
                        if (!refAction.HasBeenDisposed)
                        {
                            refActionTask = new ScheduledInvokeActionTask(refAction, refArguments);
                            service.AddTask(refActionTask);
                        }
                    }

                    service.StopBatchTasksRegistrations();
                    return true;
                }
            }

            return false;
        }

        #region IFWDisposable members
        /// <summary>
        /// Actions is cleared while its handlers are still hooked, then nulled, which unhooks them.
        /// Setting ConditionsList to null releases the list through HandleConditionsListChanged.
        /// Setting Model to null disposes the synchronized collection and unsubscribes from the
        /// model.
        /// </summary>
        public override void Dispose()
        {
            AttachedObject = null;

            if (Actions != null)
            {
                Actions.Clear();

                Actions = null;
            }

            ConditionsList = null;

            Model = null;

            base.Dispose();
        }
        #endregion IFWDisposable members

        #region MVVM (Model)

        protected TriggerModel m_refModel;
        [IstarSync(skip = true)] 
        public TriggerModel Model
        {
            get { return m_refModel; }
            set
            {
                TriggerModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    // HandleModelChanged runs before the notification and event, so listeners see
                    // the rebuilt actions and conditions.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<TriggerModel> ModelChanged;

        protected void RaiseModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
            if (this.ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<TriggerModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The old model is fully unsubscribed and its synchronized collection disposed before the
        /// new one is wired. A null new model leaves ConditionsList as it was.
        /// </summary>
        protected virtual void HandleModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
                if (m_refSyncActionsCollection != null)
                {
                    m_refSyncActionsCollection.Dispose();

                    m_refSyncActionsCollection = null;
                }

                refOldValue.ConditionsListChanged -= OnModelConditionsListChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
                // CreateActionVMItem and FinalizeRemoveActionVM are handed to the synchronized
                // collection as its callbacks for the model's "Actions".
                m_refSyncActionsCollection = new IFWSynchronizedCollection<ActionModel, AbstractActionVM>(refNewValue, "Actions", CreateActionVMItem, FinalizeRemoveActionVM);
                ConditionsList = new ConditionsListVM(ServicesLocator, refNewValue.ConditionsList);

                refNewValue.ConditionsListChanged += OnModelConditionsListChanged;
            }
        }

        /// <summary>
        /// A replaced list on the model gets a fresh wrapper, while a null new list keeps the
        /// current ConditionsList.
        /// </summary>
        protected void OnModelConditionsListChanged(object sender, IFWPropertyChangedEventArgs<Model.Conditions.List.ConditionsListModel> args)
        {
            if (args.NewValue != null)
            {
                ConditionsList = new ConditionsListVM(ServicesLocator, args.NewValue);
            }
        }

        protected AbstractTriggerVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
        }

        protected AbstractTriggerVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, TriggerModel refTriggerModel)
            : this(refServicesLocator)
        {
            // AttachedObject is set before Model, so action view models created during model
            // assignment receive it through their constructors.
            this.AttachedObject = refAttachedObject;
            this.Model = refTriggerModel;
        }

        /// <summary>
        /// ActionsGroupModel is tested apart from the else-if chain, so a later match in the chain
        /// would overwrite the group view model.
        /// </summary>
        protected AbstractActionVM CreateActionVMItem(ActionModel refActionModel)
        {
            AbstractActionVM refActionVM = null;

            if (refActionModel is ActionsGroupModel)
            {
                refActionVM = new ActionsGroupVM(ServicesLocator, AttachedObject, refActionModel as ActionsGroupModel);
            }
            
            if (refActionModel is NavigateModel)
            {
                refActionVM = new NavigateActionVM(ServicesLocator, AttachedObject, refActionModel as NavigateModel);
            }
            else if (refActionModel is InvokeServiceModel)
            {
                refActionVM = new InvokeServiceActionVM(ServicesLocator, AttachedObject, refActionModel as InvokeServiceModel);
            }
            else if (refActionModel is ChangeLanguageModel)
            {
                refActionVM = new ChangeLanguageActionVM(ServicesLocator, AttachedObject, refActionModel as ChangeLanguageModel);
            }
            else if (refActionModel is CreateAssetModel)
            {
                refActionVM = new CreateAssetActionVM(ServicesLocator, AttachedObject, refActionModel as CreateAssetModel);
            }
            else if (refActionModel is LaunchApplicationModel)
            {
                refActionVM = new LaunchApplicationActionVM(ServicesLocator, AttachedObject, refActionModel as LaunchApplicationModel);
            }
            else if (refActionModel is ExitModel)
            {
                refActionVM = new ExitActionVM(ServicesLocator, AttachedObject, refActionModel as ExitModel);
            }
            else if (refActionModel is FlipPresentationModel)
            {
                refActionVM = new FlipPresentationActionVM(ServicesLocator, AttachedObject, refActionModel as FlipPresentationModel);
            }
            else if (refActionModel is RemoteActionModel)
            {
                refActionVM = new RemoteActionVM(ServicesLocator, AttachedObject, refActionModel as RemoteActionModel);
            }
            else if (refActionModel is CallUrlActionModel)
            {
                refActionVM = new CallUrlActionVM(ServicesLocator, AttachedObject, refActionModel as CallUrlActionModel);
            }

            // An unrecognised model yields null, and nothing is added or referenced.
            if (refActionVM != null)
            {
                Actions.Add(refActionVM);
                refActionVM.AddReference();
            }

            return refActionVM;
        }

        /// <summary>
        /// The action is removed only if still listed, but its reference is released in every case.
        /// </summary>
        protected void FinalizeRemoveActionVM(AbstractActionVM refActionVM)
        {
            if (Actions.Contains(refActionVM))
            {
                Actions.Remove(refActionVM);
            }

            refActionVM.RemoveReference();
        }

        /// <summary>
        /// Called with the property name on every PropertyChanged of the current model, so derived
        /// classes copy just that property.
        /// </summary>
        public abstract void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize);

        public bool PauseSynchronization { get; set; }
        public bool InitialazingPropertiesFromModel { get; set; }

        protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SynchronizeVMFromModel(e.PropertyName);
        }

        #endregion

        #region IModelConsumer implementation

        /// <summary>
        /// Exposes the trigger model untyped for callers of the non-generic IModelConsumer.
        /// </summary>
        public object GetModel()
        {
            return Model;
        }

        #endregion
    }
}
