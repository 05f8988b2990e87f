/*
 * Tracks one action model and exposes the trigger and composite found above it in the tree as
 * Trigger and TriggerOwner. Assigning Action moves the ModelPropertyModified subscription from the
 * old action to the new one and recomputes both ancestors. Each later modification reported by the
 * action recomputes them again. All three properties share one setter order: ignore an equal
 * value, store it, run the protected hook, send the named property notification, then raise the
 * typed old/new event.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    public class ActionArgumentReferenceContext : ReferenceContext 
    {
        #region Fields

        /// <summary>
        /// Written through the Action setter, which keeps the event subscription in step with this
        /// field.
        /// </summary>
        protected ActionModel m_refAction;
        /// <summary>
        /// UpdateActionInfos sets this and the owner field from Action's ancestors, and clears both
        /// when Action is null.
        /// </summary>
        protected TriggerModel m_refTrigger;
        protected CompositeModel m_refTriggerOwner;

        #endregion

        #region Properties

        public ActionModel Action
        {
            get { return m_refAction; }
            set
            {
                var refOldValue = m_refAction;

                // Assigning the current value does nothing, so HandleActionChanged's
                // unsubscribe/subscribe pair stays balanced and no duplicate events fire.
                if (refOldValue != value)
                {
                    m_refAction = value;

                    // The hook runs before the notifications. By the time PropertyChanged and
                    // ActionChanged fire, Trigger and TriggerOwner already match the new action,
                    // and their own change events have already been raised.
                    HandleActionChanged(refOldValue, m_refAction);

                    NotifyPropertyChanged("Action");

                    RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ActionModel> ActionChanged;

        protected void RaiseActionChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            if (ActionChanged != null)
            {
                ActionChanged(this, new IFWPropertyChangedEventArgs<ActionModel>(refOldValue, refNewValue));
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
        /// A null refAction equals the initial field, so the setter does nothing and Trigger and
        /// TriggerOwner stay null. Because the setter calls the virtual HandleActionChanged, an
        /// override in a derived class runs before that class's constructor body.
        /// </summary>
        public ActionArgumentReferenceContext(ActionModel refAction)
        {
            Action = refAction;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Any property modification on the watched action re-resolves both ancestors. The Trigger
        /// and TriggerOwner setters only raise events if the result differs.
        /// </summary>
        protected virtual void OnActionModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            UpdateActionInfos();
        }
        
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Detaching from the old action before attaching to the new one means only the current
        /// action can call UpdateActionInfos. An override that skips base must keep this pairing.
        /// </summary>
        protected virtual void HandleActionChanged(ActionModel refOldValue, ActionModel refNewValue)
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

        protected virtual void HandleTargetChanged(object refOldValue, object refNewValue)
        {
            
        }

        /// <summary>
        /// Each call walks up from Action twice. For example, moving the action under a different
        /// trigger changes Trigger and fires TriggerChanged, while an unchanged composite leaves
        /// TriggerOwner silent.
        /// </summary>
        protected virtual void UpdateActionInfos()
        {
            if (Action != null)
            {
                Trigger = Action.FindAncestor<TriggerModel>(true);
                TriggerOwner = Action.FindAncestor<CompositeModel>(true);
            }
            else
            {
                Trigger = null;
                TriggerOwner = null;
            }
        }

        #endregion

        #region Disposition

        /// <summary>
        /// Clearing Action first unsubscribes from the action. Through UpdateActionInfos it also
        /// nulls Trigger and TriggerOwner, raising their events, before base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            Action = null;
            
            base.Dispose();
        }

        #endregion
    }
}
