/*
 * Resolves, for an action-argument reference context, a chain of design view models. The chain
 * runs from the local composite that owns the trigger, to the trigger inside it, to the action in
 * that trigger, and finally to one argument of that action. Each link is a property whose setter
 * runs a Handle...Changed method. Clearing the old value there first nulls the next link down;
 * setting a new one takes a named reference on it and calls the next Update... method, so a change
 * at any level rebuilds everything below it. The trigger is looked up only once the composite
 * reports it is initialized, and a service-invocation context's argument is looked up again
 * whenever that context's parameter changes.
 */
using System;
using System.Linq;

using SellaNex.Composer.Common.Interfaces.Services;

using SellaNex.MVVM.ViewModel;

using SellaNex.Presentation.Model.Model.ReferenceContext;

using SellaNex.ServicesLocator.Interfaces;

using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignActionArgumentReferenceNodeVM : DesignReferenceNodeVM<ActionArgumentReferenceContext>
    {

        #region DesignComposite

        /// <summary>
        /// Top of the chain; every other link is derived from it and is cleared when it is
        /// replaced.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;

        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;

                // The handler runs before both notifications, so listeners hearing of a new
                // composite already see the trigger, action and argument below it recomputed.
                if (DesignComposite != value)
                {
                    m_refDesignComposite = value;
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);

                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }

        /// <summary>
        /// Passes both the old and the new value, which the name-only NotifyPropertyChanged call
        /// does not.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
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

                // Same order as DesignComposite: cascade first, then notify.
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
            {
                DesignActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DesignActionArgument

        /// <summary>
        /// Last link of the chain; nothing in this class is derived from it.
        /// </summary>
        protected DesignActionArgumentVM m_refDesignActionArgument;

        public DesignActionArgumentVM DesignActionArgument
        {
            get { return m_refDesignActionArgument; }
            set
            {
                DesignActionArgumentVM refOldValue = m_refDesignActionArgument;

                if (DesignActionArgument != value)
                {
                    m_refDesignActionArgument = value;
                    HandleDesignActionArgumentChanged(refOldValue, m_refDesignActionArgument);


                    NotifyPropertyChanged("DesignActionArgument");
                    RaiseDesignActionArgumentChanged(refOldValue, m_refDesignActionArgument);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> DesignActionArgumentChanged;
        protected void RaiseDesignActionArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (DesignActionArgumentChanged != null)
            {
                DesignActionArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
            }
        }

        #endregion


        public DesignActionArgumentReferenceNodeVM(IIFWServicesLocator refServicesLocator, ActionArgumentReferenceContext refReferenceContext) : base(refServicesLocator, refReferenceContext)
        {

        }

        #region Methods
        #region Event Handlers

        /// <summary>
        /// Subscribed in HandleDesignCompositeChanged. A true value looks the trigger up; a false
        /// value clears it, which in turn clears the action and the argument.
        /// </summary>
        protected void OnDesignCompositeIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if(args.NewValue)
            {
                UpdateTrigger();
            }
            else
            {
                DesignTrigger = null;
            }
        }

        /// <summary>
        /// Subscribed only for InvokeServiceActionArgumentReferenceContext. A new parameter name
        /// selects another argument of the same action, so only the last link is recomputed.
        /// </summary>
        protected void OnReferenceContextParameterChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateActionArgument();
        }

        #endregion

        /// <summary>
        /// For the old composite the trigger is cleared first (cascading to the argument), then the
        /// initialization handler is detached, and only then is the reference released. The new
        /// composite is referenced before subscribing, and UpdateTrigger runs at once so that an
        /// already-initialized composite is handled.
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
        /// Clearing the old trigger nulls DesignAction, which nulls DesignActionArgument before the
        /// old trigger's reference is released.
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
        /// Same pattern one level lower: the old action's argument is dropped before its reference
        /// is released.
        /// </summary>
        protected virtual void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignActionArgument = null;
                refOldValue.RemoveReference("DInvSAARN_HDAC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DInvSAARN_HDAC");
                UpdateActionArgument();
            }
        }

        /// <summary>
        /// Only moves the named reference from the old argument to the new one.
        /// </summary>
        protected virtual void HandleDesignActionArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DInvSAARN_HDAAC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DInvSAARN_HDAAC");
            }
        }

        /// <summary>
        /// Base handling runs first; then the old composite is dropped, cascading through every
        /// link, and the parameter handler is detached before the new chain is resolved.
        /// </summary>
        protected override void HandleReferenceContextChanged(ActionArgumentReferenceContext refOldValue, ActionArgumentReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                DesignComposite = null;
                if (refOldValue is InvokeServiceActionArgumentReferenceContext)
                {
                    (refOldValue as InvokeServiceActionArgumentReferenceContext).ParameterChanged -= OnReferenceContextParameterChanged;
                }
            }

            if (refNewValue != null)
            {
                // Only service-invocation contexts carry a parameter to follow; other contexts,
                // such as ActionDelayReferenceContext, get no subscription.
                if (refNewValue is InvokeServiceActionArgumentReferenceContext)
                {
                    (refNewValue as InvokeServiceActionArgumentReferenceContext).ParameterChanged += OnReferenceContextParameterChanged;
                }

                // The composite is obtained under one tag and released under that same tag right
                // after assignment. By then the setter has already taken its own reference under
                // another tag, so the one this node keeps is the setter's.
                DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.TriggerOwner, "DCRN_HRCC");
                DesignComposite.RemoveReference("DCRN_HRCC");
            }
        }

        /// <summary>
        /// Example: the context is set and the composite exists, but IsInitialized is false, so the
        /// trigger becomes null. When IsInitializedChanged later reports true, this runs again and
        /// finds the trigger through GetTriggerFromModel(ReferenceContext.Trigger).
        /// </summary>
        protected void UpdateTrigger()
        {
            bool bIsDesignTriggerUpdated = false;
            if (ReferenceContext != null && DesignComposite != null && DesignComposite.IsInitialized)
            {
                DesignTrigger = DesignComposite.GetTriggerFromModel(ReferenceContext.Trigger);
                bIsDesignTriggerUpdated = true;
            }

            // Any failed precondition clears the trigger, which cascades to the action and the
            // argument.
            if (!bIsDesignTriggerUpdated)
            {
                DesignTrigger = null;
            }
        }

        /// <summary>
        /// Finds the design action that matches ReferenceContext.Action in the current trigger;
        /// with no context or no trigger, the action, and so the argument, is cleared.
        /// </summary>
        protected void UpdateAction()
        {
            bool bIsDesignActionUpdated = false;
            if (ReferenceContext != null && DesignTrigger != null)
            {
                DesignAction = DesignTrigger.GetActionFromModel(ReferenceContext.Action);
                bIsDesignActionUpdated = true;
            }

            if (!bIsDesignActionUpdated)
            {
                DesignAction = null;
            }
        }

        /// <summary>
        /// For InvokeServiceActionArgumentReferenceContext, the argument chosen is the one whose
        /// method-parameter definition has the same name as Parameter; a blank Parameter or no
        /// match leaves the argument null. For ActionDelayReferenceContext, the first
        /// DesignDelayActionArgumentVM is taken, and null if none exists. Any other context type
        /// also ends with null.
        /// </summary>
        protected void UpdateActionArgument()
        {
            bool bIsDesignActionArgumentUpdated = false;
            if (DesignAction != null && ReferenceContext != null)
            {
                if (ReferenceContext is InvokeServiceActionArgumentReferenceContext)
                {
                    string sParameter = (ReferenceContext as InvokeServiceActionArgumentReferenceContext).Parameter;

                    if (!string.IsNullOrWhiteSpace(sParameter))
                    {
                        // The loop does not stop at a match, so if several arguments share the
                        // name the last one is kept; each assignment moves the named reference.
                        foreach (DesignActionArgumentVM item in DesignAction.Arguments)
                        {
                            // The type test skips definitions that are not
                            // IDesignMethodActionArgumentDefinition before ParameterInfo is read.
                            if ((item.Definition is IDesignMethodActionArgumentDefinition) && (item.Definition as IDesignMethodActionArgumentDefinition).ParameterInfo.Name == sParameter)
                            {
                                DesignActionArgument = item;
                                bIsDesignActionArgumentUpdated = true;
                            }
                        }
                    }
                }
                else if (ReferenceContext is ActionDelayReferenceContext)
                {
                    DesignActionArgument = DesignAction.Arguments.FirstOrDefault(item => item is DesignDelayActionArgumentVM);
                    bIsDesignActionArgumentUpdated = true;
                }
            }

            if (!bIsDesignActionArgumentUpdated)
            {
                DesignActionArgument = null;
            }
        }

        #endregion
    }
}
