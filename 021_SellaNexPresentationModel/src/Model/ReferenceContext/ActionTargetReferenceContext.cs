/*
 * Tracks one InvokeServiceModel and exposes the trigger and composite found above it in the tree
 * as Trigger and TriggerOwner. Both are recomputed whenever Action is reassigned or the action
 * reports a property modification. Action, Trigger and TriggerOwner use the same setter order:
 * skip an equal value, store it, run the protected hook, raise the named property notification,
 * then the typed old/new event. Clearing Action leaves Trigger and TriggerOwner at their last
 * resolved values. The update path is not virtual, so subclasses react only through the Handle
 * hooks.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    public class ActionTargetReferenceContext : ReferenceContext 
    {
        #region Fields

        /// <summary>
        /// Changed only through the Action setter, so the ModelPropertyModified subscription
        /// follows the stored model.
        /// </summary>
        protected InvokeServiceModel m_refAction;
        protected TriggerModel m_refTrigger;
        protected CompositeModel m_refTriggerOwner;
        
        #endregion

        #region Properties

        public InvokeServiceModel Action
        {
            get { return m_refAction; }
            set
            {
                var refOldValue = m_refAction;

                // Assigning the current value does nothing, which keeps subscribe and unsubscribe
                // calls paired and suppresses repeated notifications.
                if (refOldValue != value)
                {
                    m_refAction = value;

                    // The hook runs first, so listeners of PropertyChanged and ActionChanged
                    // already see Trigger and TriggerOwner resolved for the new action.
                    HandleActionChanged(refOldValue, m_refAction);

                    NotifyPropertyChanged("Action");

                    RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<InvokeServiceModel> ActionChanged;

        protected void RaiseActionChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            if (ActionChanged != null)
            {
                ActionChanged(this, new IFWPropertyChangedEventArgs<InvokeServiceModel>(refOldValue, refNewValue));
            }
        }

        public TriggerModel Trigger
        {
            get { return m_refTrigger; }
            set
            {
                var refOldValue = m_refTrigger;

                if (refOldValue != value)
                {
                    m_refTrigger = value;

                    HandleTriggerChanged(refOldValue, m_refTrigger);

                    NotifyPropertyChanged("Trigger");

                    RaiseTriggerChanged(refOldValue, m_refTrigger);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<TriggerModel> TriggerChanged;

        protected void RaiseTriggerChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
            if (TriggerChanged != null)
            {
                TriggerChanged(this, new IFWPropertyChangedEventArgs<TriggerModel>(refOldValue, refNewValue));
            }
        }

        public CompositeModel TriggerOwner
        {
            get { return m_refTriggerOwner; }
            set
            {
                var refOldValue = m_refTriggerOwner;

                if (refOldValue != value)
                {
                    m_refTriggerOwner = value;

                    HandleTriggerOwnerChanged(refOldValue, m_refTriggerOwner);

                    NotifyPropertyChanged("TriggerOwner");

                    RaiseTriggerOwnerChanged(refOldValue, m_refTriggerOwner);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CompositeModel> TriggerOwnerChanged;

        protected void RaiseTriggerOwnerChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (TriggerOwnerChanged != null)
            {
                TriggerOwnerChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }
        
        #endregion

        #region Constructors

        /// <summary>
        /// A null refAction leaves every property null, because the setter sees no change. The
        /// virtual HandleActionChanged runs here, so a derived override executes before the derived
        /// constructor body.
        /// </summary>
        public ActionTargetReferenceContext(InvokeServiceModel refAction)
        {
            Action = refAction;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-resolves the ancestors after any modification of the action, for example after it is
        /// moved to another trigger. Events fire only for values that changed.
        /// </summary>
        protected void OnActionModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            UpdateActionInfos();
        }
        
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Unsubscribing the old model before subscribing the new one keeps exactly one model wired
        /// to this context.
        /// </summary>
        protected virtual void HandleActionChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnActionModelPropertyModified;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnActionModelPropertyModified;
            }

            UpdateActionInfos();
        }

        protected virtual void HandleTriggerChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {

        }

        protected virtual void HandleTriggerOwnerChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {

        }

        /// <summary>
        /// With a null Action nothing is assigned. After Dispose or after setting Action to null,
        /// Trigger and TriggerOwner still hold the previous action's ancestors, and no change
        /// events fire for them.
        /// </summary>
        protected void UpdateActionInfos()
        {
            if (Action != null)
            {
                Trigger = Action.FindAncestor<TriggerModel>(true);
                TriggerOwner = Action.FindAncestor<CompositeModel>(true);
            }
        }

        #endregion

        #region Disposition

        /// <summary>
        /// Setting Action to null detaches the handler from the action before base disposal.
        /// Trigger and TriggerOwner are not cleared by this step.
        /// </summary>
        public override void Dispose()
        {
            Action = null;
            
            base.Dispose();
        }

        #endregion
    }
}
