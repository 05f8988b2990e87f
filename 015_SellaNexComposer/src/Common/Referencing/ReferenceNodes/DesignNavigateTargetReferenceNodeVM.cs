/*
 * Keeps a navigate-target reference resolved to live design view models by walking a chain: from
 * the reference context to its design composite, from the composite to a trigger, and from the
 * trigger to an action. Each link is a property whose setter calls a Handle method. That method
 * releases the old object's reference, takes one on the new object and resolves the next link, so
 * one assignment at the top rebuilds or clears everything below it. The trigger is looked up only
 * once the composite reports itself initialized, and an IsInitializedChanged subscription retries
 * the lookup later.
 */
using SellaNex.SystemCore;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Extensions;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignNavigateTargetReferenceNodeVM : DesignReferenceNodeVM<NavigateTargetReferenceContext>
    {
        #region Member

        /// <summary>
        /// Composite that owns the referenced trigger; it is assigned through DesignComposite so
        /// that its reference and IsInitializedChanged subscription stay paired with the stored
        /// value.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }
            // The Handle call runs before NotifyPropertyChanged, so the dependent trigger and
            // action are already updated when listeners hear about the new composite; assigning
            // the current value changes nothing.
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                if (DesignComposite != value)
                {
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
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Trigger found in the composite by the context's model trigger; it is null while the
        /// composite is missing or not initialized.
        /// </summary>
        protected DesignTriggerVM m_refDesignTrigger;
        public DesignTriggerVM DesignTrigger
        {
            get
            {
                return m_refDesignTrigger;
            }
            // Same order as DesignComposite: the cascade to DesignAction finishes before the
            // DesignTrigger notification and event go out.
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
            {
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Last link in the chain, resolved from DesignTrigger by the context's model action;
        /// nothing depends on it, so its handler only moves the reference.
        /// </summary>
        protected DesignActionVM m_refDesignAction;
        public DesignActionVM DesignAction
        {
            get
            {
                return m_refDesignAction;
            }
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
            {
                DesignActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }
        #endregion


        #region Constructor
        public DesignNavigateTargetReferenceNodeVM(IIFWServicesLocator refServicesLocator, NavigateTargetReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reacts to the composite's initialization flag: becoming initialized resolves the
        /// trigger, and losing it clears the trigger and, through it, the action.
        /// </summary>
        protected void OnDesignCompositeIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                UpdateTrigger();
            }
            else
            {
                DesignTrigger = null;
            }
        }
        /// <summary>
        /// The old composite's trigger is cleared before its subscription and reference are
        /// dropped, so the trigger's reference is released while its composite is still held. For a
        /// new composite the reference is taken before subscribing and resolving, so the trigger
        /// lookup runs on a held object.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignTrigger = null;
                refOldValue.IsInitializedChanged -= OnDesignCompositeIsInitializedChanged;
                refOldValue.RemoveReference("DCPRN_HDCC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DCPRN_HDCC");
                refNewValue.IsInitializedChanged += OnDesignCompositeIsInitializedChanged;
                UpdateTrigger();
            }
        }
        /// <summary>
        /// Clearing DesignAction first releases the action's reference before the trigger's.
        /// Storing a new trigger re-resolves the action, which replaces any action taken from the
        /// previous trigger.
        /// </summary>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignAction = null;
                refOldValue.RemoveReference("DTARN_HDTC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTARN_HDTC");
                UpdateAction();
            }
        }
        /// <summary>
        /// Only balances references: each action this node stores gets one reference under this
        /// tag, and that reference is removed when the action is replaced.
        /// </summary>
        protected virtual void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DNTRN_HDAC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DNTRN_HDAC");
            }
        }
        #endregion
        #region Override / Overload Methods

        /// <summary>
        /// Base handling runs first. Clearing DesignComposite for an old context tears down the
        /// trigger and action. For a new context the composite is looked up by TriggerOwner, and
        /// the tag given to the lookup is released right after the setter has added its own
        /// reference. What keeps the composite held is therefore the reference from
        /// HandleDesignCompositeChanged.
        /// </summary>
        protected override void HandleReferenceContextChanged(NavigateTargetReferenceContext refOldValue, NavigateTargetReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                DesignComposite = null;
            }
            if (refNewValue != null)
            {
                DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.TriggerOwner, "DCRN_HRCC");
                DesignComposite.RemoveReference("DCRN_HRCC");
            }
        }

        #endregion


        /// <summary>
        /// The flag records that a lookup ran, not that it found a trigger: with an initialized
        /// composite, DesignTrigger takes whatever GetTriggerFromModel returns, null included.
        /// Without a context or an initialized composite, the trigger is cleared.
        /// </summary>
        protected void UpdateTrigger()
        {
            bool bFoundTrigger = false;
            if (ReferenceContext != null)
            {
                if (DesignComposite != null
                    && DesignComposite.IsInitialized)
                {
                    DesignTrigger = DesignComposite.GetTriggerFromModel(ReferenceContext.Trigger);
                    bFoundTrigger = true;
                }
            }

            if (!bFoundTrigger)
            {
                DesignTrigger = null;
            }
        }
        /// <summary>
        /// Same pattern one level down: with a trigger present, the action is taken from it by
        /// ReferenceContext.Action; otherwise the action is cleared. Because
        /// HandleDesignTriggerChanged calls it, the new trigger is already stored when it runs.
        /// </summary>
        protected void UpdateAction()
        {
            bool bFoundAction = false;
            if (ReferenceContext != null)
            {
                if (DesignTrigger != null)
                {
                    DesignAction = DesignTrigger.GetActionFromModel(ReferenceContext.Action);
                    bFoundAction = true;
                }
            }

            if (!bFoundAction)
            {
                DesignAction = null;
            }
        }
    }
}
