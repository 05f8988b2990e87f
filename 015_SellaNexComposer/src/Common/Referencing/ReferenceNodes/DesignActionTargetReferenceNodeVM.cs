/*
 * Resolves an action-target reference context into a chain of design view models: the composite
 * found for the context's TriggerOwner, the trigger inside that composite, and the action inside
 * that trigger. Each setter stores the new value and lets its Handle method release the old object
 * and hold the new one under a fixed tag. It then notifies bindings and raises a typed change
 * event. Clearing a link clears the links below it, so nulling DesignComposite also empties
 * DesignTrigger and, through it, DesignAction. Trigger lookup waits for the composite's
 * IsInitialized flag and reruns when that flag turns true.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignActionTargetReferenceNodeVM : DesignReferenceNodeVM<ActionTargetReferenceContext>
    {
        #region ViewModel Properties

        #region DesignComposite

        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                // The old value is captured before assignment so the handler and the event both
                // get the old/new pair. An equal value skips the handler, the notification and the
                // event.
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                if (DesignComposite != value)
                {
                    // Assigned before HandleDesignCompositeChanged because that handler calls
                    // UpdateTrigger, which reads DesignComposite and would otherwise see the old
                    // composite.
                    m_refDesignComposite = value;
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }

        #endregion

        #region DesignTrigger

        protected DesignTriggerVM m_refDesignTrigger;
        public DesignTriggerVM DesignTrigger
        {
            get { return m_refDesignTrigger; }
            set
            {
                DesignTriggerVM refOldValue = m_refDesignTrigger;
                if (DesignTrigger != value)
                {
                    m_refDesignTrigger = value;
                    HandleDesignTriggerChanged(refOldValue, m_refDesignTrigger);
                    NotifyPropertyChanged("DesignTrigger");
                    RaiseTriggerChanged(refOldValue, m_refDesignTrigger);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> DesignTriggerChanged;
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (DesignTriggerChanged != null)
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
        }

        #endregion

        #region DesignAction

        protected DesignActionVM m_refDesignAction;
        public DesignActionVM DesignAction
        {
            get { return m_refDesignAction; }
            set
            {
                DesignActionVM refOldValue = m_refDesignAction;
                if (DesignAction != value)
                {
                    m_refDesignAction = value;
                    HandleDesignActionChanged(refOldValue, m_refDesignAction);
                    NotifyPropertyChanged("DesignAction");
                    RaiseActionChanged(refOldValue, m_refDesignAction);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignActionVM> DesignActionChanged;
        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (DesignActionChanged != null)
                DesignActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
        }

        #endregion

        #endregion

        #region Constructors

        public DesignActionTargetReferenceNodeVM(IIFWServicesLocator refServicesLocator, ActionTargetReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        { }

        #endregion

        #region Event handling

        /// <summary>
        /// Subscribed only while a composite is held. True looks the trigger up again; false drops
        /// it, and dropping the trigger also nulls DesignAction.
        /// </summary>
        protected void OnDesignCompositeIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
                UpdateTrigger();
            else
                DesignTrigger = null;
        }

        #endregion

        #region Handling methods

        /// <summary>
        /// Release order matters: DesignTrigger is cleared while the old composite is still held,
        /// and the handler is detached before its reference is removed. After that, no
        /// IsInitializedChanged from the old composite reaches this node.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignTrigger = null;
                refOldValue.IsInitializedChanged -= OnDesignCompositeIsInitializedChanged;
                // Every AddReference in these handlers has a RemoveReference with the same tag
                // when the property moves on, so references taken by this node stay balanced.
                refOldValue.RemoveReference("DCPRN_HDCC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DCPRN_HDCC");
                refNewValue.IsInitializedChanged += OnDesignCompositeIsInitializedChanged;
                // Leaves DesignTrigger null if the new composite is not initialized yet; the
                // subscription just added fills it in later.
                UpdateTrigger();
            }
        }

        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // A trigger swap therefore moves DesignAction from the old action to null, then to
                // the new trigger's match. For example, trigger A holding action X, replaced by
                // trigger B, gives X, then null, then B's action for ReferenceContext.Action.
                DesignAction = null;
                refOldValue.RemoveReference("DTARN_HDTC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTARN_HDTC");
                UpdateAction();
            }
        }

        protected virtual void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.RemoveReference("DATRN_HDAC");
            if (refNewValue != null)
                refNewValue.AddReference("DATRN_HDAC");
        }

        /// <summary>
        /// Base handling runs first, then the chain is rebuilt from the top. The old context drops
        /// the composite, and with it the trigger and action; the new one looks up the composite
        /// for its TriggerOwner.
        /// </summary>
        protected override void HandleReferenceContextChanged(ActionTargetReferenceContext refOldValue, ActionTargetReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (refOldValue != null)
                DesignComposite = null;
            if (refNewValue != null)
            {
                DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.TriggerOwner, "DCRN_HRCC");
                // By this point the setter has added its own DCPRN_HDCC reference, so the tag
                // handed to GetDesignComposite is released at once.
                DesignComposite.RemoveReference("DCRN_HRCC");
            }
        }

        #endregion

        #region Update methods

        /// <summary>
        /// Looks the trigger up only when a context exists and a composite exists and is
        /// initialized; otherwise DesignTrigger becomes null. For example, a composite with
        /// IsInitialized false yields null until the initialized handler fires with true.
        /// </summary>
        protected void UpdateTrigger()
        {
            bool isProcessed = false;
            if (ReferenceContext != null && DesignComposite != null && DesignComposite.IsInitialized)
            {
                DesignTrigger = DesignComposite.GetTriggerFromModel(ReferenceContext.Trigger);
                isProcessed = true;
            }
            if (!isProcessed)
                DesignTrigger = null;
        }

        /// <summary>
        /// Same pattern one level down: the action is matched from ReferenceContext.Action within
        /// the current trigger, or set to null when no context or trigger exists.
        /// </summary>
        protected void UpdateAction()
        {
            bool isProcessed = false;
            if (ReferenceContext != null && DesignTrigger != null)
            {
                DesignAction = DesignTrigger.GetActionFromModel(ReferenceContext.Action);
                isProcessed = true;
            }
            if (!isProcessed)
                DesignAction = null;
        }

        #endregion
    }
}
