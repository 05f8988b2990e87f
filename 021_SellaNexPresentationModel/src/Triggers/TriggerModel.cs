/*
 * Trigger model: a named attachment that holds an ordered collection of action models and a
 * conditions list. Actions and ConditionsList follow the same validate, handle, notify and raise
 * sequence as the inherited properties. For Actions, the handle step moves the item-added and
 * item-removed subscriptions from the old collection to the new one, so per-item changes are
 * reported under the name Actions. The constructor registers a tree event handler that drops an
 * action reporting itself obsolete. RemoveAction exposes the outgoing action through
 * ActionBeingRemoved while the removal runs, and copying from another trigger clones its actions
 * and its conditions list.
 */
using SellaNex.Presentation.Model.Actions;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Presentation.Model.Triggers
{
    public class TriggerModel : AttachmentModel
    {
        protected IFWObservableCollectionEx<ActionModel> m_lstActions;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ActionModel> Actions
        {
            get { return m_lstActions; }
            set
            {
                IFWObservableCollectionEx<ActionModel> refOldValue = m_lstActions;
                if (ValidateActionsChange(refOldValue, value))
                {
                    m_lstActions = value;
                    HandleActionsChanged(refOldValue, m_lstActions); // Must be called before any notification/event raising
                    // Unlike the ComposerExtensions notification, this one passes the old and new
                    // collections along with the property name.
                    NotifyPropertyChanged("Actions", refOldValue, value);
                    RaiseActionsChanged(refOldValue, m_lstActions);
                }
            }
        }

        event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ActionModel>> ActionsChangedEvent;
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ActionModel>> ActionsChanged
        {
            add { ActionsChangedEvent += value; }
            remove { ActionsChangedEvent -= value; }
        }

        protected void RaiseActionsChanged(IFWObservableCollectionEx<ActionModel> refOldValue, IFWObservableCollectionEx<ActionModel> refNewValue)
        {
            if (ActionsChangedEvent != null)
            {
                ActionsChangedEvent(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ActionModel>>(refOldValue, refNewValue));
            }
        }

        protected ConditionsListModel m_refConditionsList;
        [IFWRegisterChild]
        public ConditionsListModel ConditionsList
        {
            get { return m_refConditionsList; }
            set
            {
                ConditionsListModel refOldValue = m_refConditionsList;
                if (ValidateConditionsListChange(refOldValue, value))
                {
                    m_refConditionsList = value;
                    HandleConditionsListChanged(refOldValue, m_refConditionsList); // Must be called before any notification/event raising
                    NotifyPropertyChanged("ConditionsList", refOldValue, value);
                    RaiseConditionsListChanged(refOldValue, m_refConditionsList);
                }
            }
        }

        event IFWPropertyChangedEventHandler<ConditionsListModel> ConditionsListChangedEvent;
        public event IFWPropertyChangedEventHandler<ConditionsListModel> ConditionsListChanged
        {
            add { ConditionsListChangedEvent += value; }
            remove { ConditionsListChangedEvent -= value; }
        }

        protected void RaiseConditionsListChanged(ConditionsListModel refOldValue, ConditionsListModel refNewValue)
        {
            if (ConditionsListChangedEvent != null)
            {
                ConditionsListChangedEvent(this, new IFWPropertyChangedEventArgs<ConditionsListModel>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateConditionsListChange(ConditionsListModel refOldValue, ConditionsListModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleConditionsListChanged(ConditionsListModel refOldValue, ConditionsListModel refNewValue) { }

        /// <summary>
        /// Set to the action passed to RemoveAction for the duration of that call and reset to null
        /// afterwards, including when the action is not in the list.
        /// </summary>
        public ActionModel ActionBeingRemoved { get; protected set; }

        public TriggerModel() : base()
        {
            // Set through the property so HandleActionsChanged subscribes to the new collection's
            // item events from the start. The old value is null, so only the subscribe branch
            // runs.
            Actions = new IFWObservableCollectionEx<ActionModel>();
            ConditionsList = new ConditionsListModel();
            ActionBeingRemoved = null;
            // Every trigger listens for the obsolete-action tree event so it can drop such actions
            // from its own list.
            AddTreeEventHandler(ActionModel.ObsoleteActionNotifiedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<ActionModel>>(OnObsoleteActionNotified));
        }

        public void OnObsoleteActionNotified(IFWTreeViewModel source, IFWTreeEventArgs<ActionModel> e)
        {
            Actions.Remove(e.Param);
            // Marking the event handled stops it from propagating further once this trigger has
            // removed the action.
            e.IsPropagating = false;
        }
        
        protected void OnActionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            base.NotifyItemRemovedFromCollection("Actions", e.Item, e.Position);
        }

        protected void OnActionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            base.NotifyItemAddedInCollection("Actions", e.Item, e.Position);
        }

        /// <summary>
        /// Condition item changes are reported under the name Conditions, not ConditionsList. These
        /// handlers are attached through HandleConditionsChanged.
        /// </summary>
        protected void OnConditionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            base.NotifyItemRemovedFromCollection("Conditions", e.Item, e.Position);
        }

        protected void OnConditionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            base.NotifyItemAddedInCollection("Conditions", e.Item, e.Position);
        }

        /// <summary>
        /// Override to accept or reject replacement of the actions collection. A false result
        /// leaves the old collection and its subscriptions in place.
        /// </summary>
        protected virtual bool ValidateActionsChange
        (IFWObservableCollectionEx<ActionModel> refOldValue, IFWObservableCollectionEx<ActionModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleActionsChanged
        (IFWObservableCollectionEx<ActionModel> refOldValue, IFWObservableCollectionEx<ActionModel> refNewValue)
        {
            // Detaching from the old collection first stops a replaced collection from still
            // forwarding its item changes to this trigger. A null on either side is skipped, as on
            // the first assignment, where the old value is null.
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnActionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnActionsItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnActionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnActionsItemAdded;
            }
        }

        protected virtual bool ValidateConditionsChange
        (IFWObservableCollectionEx<ConditionModel> refOldValue, IFWObservableCollectionEx<ConditionModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Same subscription handover as HandleActionsChanged, applied to a collection of condition
        /// models.
        /// </summary>
        protected virtual void HandleConditionsChanged
        (IFWObservableCollectionEx<ConditionModel> refOldValue, IFWObservableCollectionEx<ConditionModel> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnConditionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnConditionsItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnConditionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnConditionsItemAdded;
            }
        }

        protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is TriggerModel)
            {
                var refOther = refObj as TriggerModel;

                // A new collection is assigned through the setter, which attaches the item
                // handlers before the cloned actions are added, so each Add is reported as an item
                // addition. A null source collection leaves the copy empty.
                Actions = new IFWObservableCollectionEx<ActionModel>();
                if (refOther.Actions != null)
                {
                    foreach (var action in refOther.Actions)
                    {
                        Actions.Add(action.Clone(refServicesLocator) as ActionModel);
                    }
                }
                // The conditions list is cloned with the same locator rather than shared, so
                // editing the copy leaves the source's conditions untouched.
                ConditionsList = refOther.ConditionsList.Clone(refServicesLocator) as ConditionsListModel;
            }
        }

        public void RemoveAction(ActionModel refActionModel)
        {
            // Set before the membership check so the value is already visible while
            // PrepareRemoving and Remove run.
            ActionBeingRemoved = refActionModel;
            if (Actions.Contains(refActionModel))
            {
                // PrepareRemoving runs while the action is still in the list. Removal follows only
                // after preparation, and an action not in the list is left untouched.
                refActionModel.PrepareRemoving();
                Actions.Remove(refActionModel);
            }
            ActionBeingRemoved = null;
        }
    }
}
