/*
 * Resolves a trigger-condition-argument reference into design view models along a chain: reference
 * context to design composite, composite to trigger, trigger to comparison condition, and
 * condition to its left or right operand. Every link is a property whose setter calls a Handle
 * method. That method releases the previous object's reference, takes one on the new object and
 * resolves the next link, so setting or clearing an upper link cascades through all lower links
 * before the upper link's own change notification goes out. Two subscriptions re-run parts of the
 * chain: the composite's IsInitializedChanged re-resolves from the trigger down, and the context's
 * OperandTypeChanged re-picks only the operand.
 */
using SellaNex.SystemCore;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Extensions;
using SellaNex.Presentation.Model.Model.ReferenceContext;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignTriggerConditionArgumentReferenceNodeVM : DesignReferenceNodeVM<TriggerConditionArgumentReferenceContext>
    {
        #region Member

        /// <summary>
        /// Composite looked up from the context's Composite; its reference and IsInitializedChanged
        /// subscription follow the stored value.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }
            // Handle runs before NotifyPropertyChanged, so the trigger, condition and argument are
            // already rebuilt or cleared when DesignComposite listeners are told; an unchanged
            // value exits early.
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
        /// Trigger resolved from an initialized composite; changing it replaces the condition and,
        /// through that, the argument.
        /// </summary>
        protected DesignTriggerVM m_refDesignTrigger;
        public DesignTriggerVM DesignTrigger
        {
            get
            {
                return m_refDesignTrigger;
            }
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
        /// Condition taken from DesignTrigger by the context's ComparisonCondition; both candidate
        /// operands come from it.
        /// </summary>
        protected DesignTriggerConditionVM m_refDesignTriggerCondition;
        public DesignTriggerConditionVM DesignTriggerCondition
        {
            get
            {
                return m_refDesignTriggerCondition;
            }
            set
            {
                DesignTriggerConditionVM refOldValue = m_refDesignTriggerCondition;
                if (DesignTriggerCondition != value)
                {
                    m_refDesignTriggerCondition = value;
                    HandleDesignTriggerConditionChanged(refOldValue, m_refDesignTriggerCondition);
                    NotifyPropertyChanged("DesignTriggerCondition");
                    RaiseTriggerConditionChanged(refOldValue, m_refDesignTriggerCondition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionVM> DesignTriggerConditionChanged;
        protected void RaiseTriggerConditionChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            if (DesignTriggerConditionChanged != null)
            {
                DesignTriggerConditionChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The operand of DesignTriggerCondition selected by the context's OperandType, or null
        /// when no operand applies.
        /// </summary>
        protected DesignTriggerConditionArgumentVM m_refDesignTriggerConditionArgument;
        public DesignTriggerConditionArgumentVM DesignTriggerConditionArgument
        {
            get
            {
                return m_refDesignTriggerConditionArgument;
            }
            // Its handler only moves the reference, since nothing further depends on the argument.
            set
            {
                DesignTriggerConditionArgumentVM refOldValue = m_refDesignTriggerConditionArgument;
                if (DesignTriggerConditionArgument != value)
                {
                    m_refDesignTriggerConditionArgument = value;
                    HandleDesignTriggerConditionArgumentChanged(refOldValue, m_refDesignTriggerConditionArgument);
                    NotifyPropertyChanged("DesignTriggerConditionArgument");
                    RaiseDesignTriggerConditionArgumentChanged(refOldValue, m_refDesignTriggerConditionArgument);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionArgumentVM> DesignTriggerConditionArgumentChanged;
        protected void RaiseDesignTriggerConditionArgumentChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (DesignTriggerConditionArgumentChanged != null)
            {
                DesignTriggerConditionArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionArgumentVM>(refOldValue, refNewValue));
            }
        }

        #endregion


        #region Constructor
        public DesignTriggerConditionArgumentReferenceNodeVM(IIFWServicesLocator refServicesLocator, TriggerConditionArgumentReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The composite's initialization gates the whole lower chain: true resolves the trigger
        /// and everything after it, while false clears the trigger and so the condition and
        /// argument.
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
        /// Only the operand choice changes here, so the trigger and condition are kept. Example:
        /// OperandType goes from eLeft to eRight. The argument setter releases LeftOperand, takes
        /// RightOperand and notifies, unless both operands are the same instance, in which case
        /// nothing changes.
        /// </summary>
        protected void OnReferenceContextOperandTypeChanged(object sender, IFWPropertyChangedEventArgs<OperandTypes> args)
        {
            UpdateTriggerConditionArgument();
        }
        /// <summary>
        /// Clearing DesignTrigger before unsubscribing from and releasing the old composite tears
        /// down the lower links while their owner is still referenced. The new composite gets its
        /// reference and subscription before UpdateTrigger runs; if the composite is not yet
        /// initialized, UpdateTrigger only clears the trigger.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignTrigger = null;
                refOldValue.IsInitializedChanged -= OnDesignCompositeIsInitializedChanged;
                refOldValue.RemoveReference("DTCARN_HDCC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTCARN_HDCC");
                refNewValue.IsInitializedChanged += OnDesignCompositeIsInitializedChanged;
                UpdateTrigger();
            }
        }
        /// <summary>
        /// DesignTriggerCondition is cleared before the old trigger's reference goes, so the
        /// condition and argument are released first; a new trigger re-resolves the condition.
        /// </summary>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignTriggerCondition = null;
                refOldValue.RemoveReference("DTCARN_HDTC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTCARN_HDTC");
                UpdateTriggerCondition();
            }
        }
        /// <summary>
        /// Same shape one level down: the argument is cleared before the old condition is released,
        /// and a new condition re-selects the operand.
        /// </summary>
        protected virtual void HandleDesignTriggerConditionChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignTriggerConditionArgument = null;
                refOldValue.RemoveReference("DTCARN_HDTCC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTCARN_HDTCC");
                UpdateTriggerConditionArgument();
            }
        }
        /// <summary>
        /// Leaf handler: each argument this node stores gets one reference under this tag, and that
        /// reference is removed when the argument is replaced.
        /// </summary>
        protected virtual void HandleDesignTriggerConditionArgumentChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DTCARN_HDTCAC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTCARN_HDTCAC");
            }
        }
        #endregion
        #region Override / Overload Methods

        /// <summary>
        /// Base handling runs first. For an old context, the composite is cleared first, which
        /// tears down the chain, and OperandTypeChanged is unsubscribed after that. For a new
        /// context, the subscription is made before the lookup by refNewValue.Composite. The
        /// lookup's tag is released right after the setter has added its own reference, so the
        /// composite stays held through HandleDesignCompositeChanged.
        /// </summary>
        protected override void HandleReferenceContextChanged(TriggerConditionArgumentReferenceContext refOldValue, TriggerConditionArgumentReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                DesignComposite = null;
                refOldValue.OperandTypeChanged -= OnReferenceContextOperandTypeChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.OperandTypeChanged += OnReferenceContextOperandTypeChanged;
                DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.Composite, "DTCARN_HRCC");
                DesignComposite.RemoveReference("DTCARN_HRCC");
            }
        }

        #endregion

        /// <summary>
        /// bFoundTrigger records that a lookup ran, not that it succeeded, so a null from
        /// GetTriggerFromModel is stored as is. A missing context, a missing composite or an
        /// uninitialized composite clears the trigger.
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
        /// Mirrors UpdateTrigger one level lower: with a trigger present, the condition is whatever
        /// GetConditionFromModel returns for ReferenceContext.ComparisonCondition; otherwise it is
        /// cleared.
        /// </summary>
        protected void UpdateTriggerCondition()
        {
            bool bFoundCondition = false;
            if (ReferenceContext != null)
            {
                if (DesignTrigger != null)
                {
                    DesignTriggerCondition = DesignTrigger.GetConditionFromModel(ReferenceContext.ComparisonCondition);
                    bFoundCondition = true;
                }
            }

            if (!bFoundCondition)
            {
                DesignTriggerCondition = null;
            }
        }
        /// <summary>
        /// Once a condition and a context exist, this is a three-way choice: eLeft picks
        /// LeftOperand, eRight picks RightOperand, and any other OperandType leaves no argument. A
        /// missing condition or context also clears the argument, so a stale operand is not kept.
        /// </summary>
        protected void UpdateTriggerConditionArgument()
        {
            if (DesignTriggerCondition != null)
            {
                if (ReferenceContext != null)
                {
                    if (ReferenceContext.OperandType == OperandTypes.eLeft)
                    {
                        DesignTriggerConditionArgument = DesignTriggerCondition.LeftOperand;
                    }
                    else if (ReferenceContext.OperandType == OperandTypes.eRight)
                    {
                        DesignTriggerConditionArgument = DesignTriggerCondition.RightOperand;
                    }
                    else
                    {
                        DesignTriggerConditionArgument = null;
                    }
                }
                else
                {
                    DesignTriggerConditionArgument = null;
                }
            }
            else
            {
                DesignTriggerConditionArgument = null;
            }
        }
    }
}
