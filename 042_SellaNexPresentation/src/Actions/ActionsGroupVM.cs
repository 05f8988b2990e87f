using SellaNex.Animations;
using SellaNex.Assets.Attachments;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.SystemCore;
using System;
using ServicesLocator = SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Describes a View model for an Actions group.
    /// </summary>
    public class ActionsGroupVM : AbstractActionVM
    {
        protected IFWObservableCollection<AbstractActionVM> m_refActions;

        #region Actions Property
        /// <summary>
        /// Gets or sets the Actions collection.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<AbstractActionVM> Actions
        {
            get { return m_refActions; }
            set
            {
                IFWObservableCollection<AbstractActionVM> oldValue = m_refActions;
                if (ValidateActionsChange(oldValue, value))
                {
                    m_refActions = value;

                    HandleActionsChanged(oldValue, m_refActions);

                    NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(oldValue, m_refActions);
                }
            }
        }

        /// <summary>
        /// Occurs when Actions has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<AbstractActionVM>> ActionsChanged;

        /// <summary>
        /// Raises the ActionsChanged event.
        /// </summary>
        protected void RaiseActionsChanged(IFWObservableCollection<AbstractActionVM> refOldValue, IFWObservableCollection<AbstractActionVM> refNewValue)
        {
            if (ActionsChanged != null)
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<AbstractActionVM>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the Actions modification request.
        /// </summary>
        /// <example>
        /// Reject every even numer.
        /// <code>
        /// return ((int)refRequestedValue % 2) != 0;
        /// </code>
        /// </example>
        protected virtual bool ValidateActionsChange(IFWObservableCollection<AbstractActionVM> refOldValue, IFWObservableCollection<AbstractActionVM> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the Actions modifications.
        /// </summary>
        protected virtual void HandleActionsChanged(IFWObservableCollection<AbstractActionVM> refOldValue, IFWObservableCollection<AbstractActionVM> refNewValue) { }

        #endregion

        /// <summary>
        /// Instantiate the VM with its <paramref name="refModel"/>, <see cref="ServicesLocator"/> and <see cref="AttachedObject"/>
        /// </summary>
        public ActionsGroupVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, SellaNex.Presentation.Model.Actions.ActionsGroupModel refModel)
          : base(refServicesLocator, refAttachedObject, refModel) { }

        /// <summary>
        /// Implementation of the Delegator pattern. Invokes all the actions of the group by calling #Invoke member function of each item in <see cref="Actions"/> collection.
        /// </summary>
        public override void Invoke(IActionArguments refArguments)
        {            
            // A copy is needed since the Actions collection can be modified while it is iterated.
            AbstractActionVM[] actions = new AbstractActionVM[Actions.Count];
            // The snapshot keeps the loop to the actions present when the group was triggered,
            // even if one of them edits the collection.
            Actions.CopyTo(actions, 0);

            // Registrations made between the start and stop calls are grouped as one batch for the
            // scheduler.
            IIFWTasksSchedulerService scheduler = ServicesLocator.Resolve<IIFWTasksSchedulerService>();
            // Grouping the tasks (enable the schedule of the ScheduledInvokeActionTask).
            scheduler.StartBatchTasksRegistrations();
            for(int i = 0 ; i < actions.Length ; ++i)
            {
                // The action can have been disposed by another one in the batch.
                if (!actions[i].HasBeenDisposed)
                {
                    ScheduledInvokeActionTask task = new ScheduledInvokeActionTask(actions[i], refArguments);
                    scheduler.AddTask(task);
                }
            }
            // Each StartBatchTasksRegistrations call is paired with this stop call; an exception
            // in the loop would skip it.
            scheduler.StopBatchTasksRegistrations();
        }

        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            // The old synchronised collection is disposed before the base handler swaps models, so
            // it stops tracking the old model's Actions list.
            if (refOldValue != null && Actions != null)
            {
                Actions.Dispose();
                Actions = null;
            }
            base.HandleModelChanged(refOldValue, refNewValue);
            // The new collection creates child view models from the model's Actions list and calls
            // FinalizeRemoveActionVM when an entry is removed.
            if (refNewValue != null)
                Actions = new IFWSynchronizedCollection<ActionModel, AbstractActionVM>(refNewValue, "Actions", CreateActionVM, FinalizeRemoveActionVM);
        }

        /// <summary>
        /// Create the matching VM from a given <see cref="ActionModel"/>.
        /// </summary>
        protected AbstractActionVM CreateActionVM(ActionModel refActionModel)
        {
            AbstractActionVM refResult = null;
            if (refActionModel is ActionsGroupModel)
            {
                // This is an if and not an else if, so a group model is still tested against the
                // chain below; none of those branches match it, and the group view model is kept.
                refResult = new ActionsGroupVM(ServicesLocator, AttachedObject, refActionModel as ActionsGroupModel);
            }
            if (refActionModel is NavigateModel)
            {
                refResult = new SellaNex.Presentation.Actions.Navigation.NavigateActionVM(ServicesLocator, AttachedObject, refActionModel as NavigateModel);
            }
            else if (refActionModel is InvokeServiceModel)
            {
                refResult = new SellaNex.Presentation.Actions.Services.InvokeServiceActionVM(ServicesLocator, AttachedObject, refActionModel as InvokeServiceModel);
            }
            else if (refActionModel is ChangeLanguageModel)
            {
                refResult = new ChangeLanguageActionVM(ServicesLocator, AttachedObject, refActionModel as ChangeLanguageModel);
            }
            else if (refActionModel is CreateAssetModel)
            {
                refResult = new CreateAssetActionVM(ServicesLocator, AttachedObject, refActionModel as CreateAssetModel);
            }
            else if (refActionModel is LaunchApplicationModel)
            {
                refResult = new LaunchApplicationActionVM(ServicesLocator, AttachedObject, refActionModel as LaunchApplicationModel);
            }
            else if (refActionModel is ExitModel)
            {
                refResult = new ExitActionVM(ServicesLocator, AttachedObject, refActionModel as ExitModel);
            }
            else if (refActionModel is FlipPresentationModel)
            {
                refResult = new FlipPresentationActionVM(ServicesLocator, AttachedObject, refActionModel as FlipPresentationModel);
            }
            else if (refActionModel is RemoteActionModel)
            {
                refResult = new SellaNex.Presentation.Actions.RemoteActionVM(ServicesLocator, AttachedObject, refActionModel as RemoteActionModel);
            }
            else if (refActionModel is CallUrlActionModel)
            {
                refResult = new CallUrlActionVM(ServicesLocator, AttachedObject, refActionModel as CallUrlActionModel);
            }

            // An unmatched model type leaves refResult null, so this call throws; each new type
            // needs a branch above.
            refResult.AddReference();
            return refResult;
        }
        protected void FinalizeRemoveActionVM(AbstractActionVM refActionVM)
        {
            // This releases the reference taken in CreateActionVM.
            refActionVM.RemoveReference();
        }
    }
}
