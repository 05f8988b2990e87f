/*
 * Resolves a trigger-argument reference context into design view models: the composite for the
 * context's Composite, the trigger inside it, and one argument of that trigger. Setters store the
 * value and let a Handle method swap tagged references and cascade, then notify bindings and raise
 * a typed change event. Clearing the composite therefore empties the trigger and then the
 * argument. For a condition-argument context, the argument is the condition argument whose
 * ConditionModel equals the context's ComparisonCondition, recomputed whenever the context's
 * OperandType changes. For any other context, the trigger's first argument is taken.
 */
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignTriggerArgumentReferenceNodeVM : DesignReferenceNodeVM<TriggerArgumentReferenceContext>
    {
        #region ViewModel Properties

        #region DesignComposite

        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                if (DesignComposite != value)
                {
                    // Stored before the handler runs because UpdateTrigger reads the property.
                    // Unchanged values skip the handler, the notification and the event.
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
                    // The handler runs UpdateTriggerArgument against the trigger just stored, so
                    // DesignTriggerArgument is already current when DesignTriggerChanged is
                    // raised.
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

        #region DesignTriggerArgument

        protected DesignTriggerArgumentVM m_refDesignTriggerArgument;
        public DesignTriggerArgumentVM DesignTriggerArgument
        {
            get { return m_refDesignTriggerArgument; }
            set
            {
                DesignTriggerArgumentVM refOldValue = m_refDesignTriggerArgument;
                if (DesignTriggerArgument != value)
                {
                    m_refDesignTriggerArgument = value;
                    HandleDesignTriggerArgumentChanged(refOldValue, m_refDesignTriggerArgument);
                    NotifyPropertyChanged("DesignTriggerArgument");
                    RaiseDesignTriggerArgumentChanged(refOldValue, m_refDesignTriggerArgument);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignTriggerArgumentVM> DesignTriggerArgumentChanged;
        protected void RaiseDesignTriggerArgumentChanged(DesignTriggerArgumentVM refOldValue, DesignTriggerArgumentVM refNewValue)
        {
            if (DesignTriggerArgumentChanged != null)
                DesignTriggerArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerArgumentVM>(refOldValue, refNewValue));
        }

        #endregion

        #endregion

        #region Constructors

        public DesignTriggerArgumentReferenceNodeVM(IIFWServicesLocator refServicesLocator, TriggerArgumentReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        { }

        #endregion

        #region Event handling

        /// <summary>
        /// Follows the held composite's initialization: true looks the trigger up, and false drops
        /// it, which also nulls DesignTriggerArgument.
        /// </summary>
        protected void OnDesignCompositeIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
                UpdateTrigger();
            else
                DesignTrigger = null;
        }

        /// <summary>
        /// Hooked only for condition-argument contexts. The new operand type itself is not read;
        /// the argument is simply matched again.
        /// </summary>
        protected void OnReferenceContextOperandTypeChanged(object sender, IFWPropertyChangedEventArgs<OperandTypes> args)
        {
            UpdateTriggerArgument();
        }

        #endregion

        #region Handling methods

        /// <summary>
        /// Clears DesignTrigger while the old composite is still held, then detaches the handler
        /// before removing the reference, so the old composite no longer drives this node.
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
                // Leaves DesignTrigger null while the composite is not initialized; the handler
                // just attached fills it in later.
                UpdateTrigger();
            }
        }

        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Dropping the argument before switching triggers means listeners see the old
                // argument, then null, then the new trigger's match.
                DesignTriggerArgument = null;
                refOldValue.RemoveReference("DTARN_HDTC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTARN_HDTC");
                UpdateTriggerArgument();
            }
        }

        protected virtual void HandleDesignTriggerArgumentChanged(DesignTriggerArgumentVM refOldValue, DesignTriggerArgumentVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.RemoveReference("DTARN_HDTAC");
            // Uses its own tag, separate from the trigger's, with a RemoveReference for every
            // AddReference as the value changes.
            if (refNewValue != null)
                refNewValue.AddReference("DTARN_HDTAC");
        }

        /// <summary>
        /// Base handling runs first. The OperandTypeChanged subscription then moves from the old
        /// context to the new one, so only the current context can cause a rematch.
        /// </summary>
        protected override void HandleReferenceContextChanged(TriggerArgumentReferenceContext refOldValue, TriggerArgumentReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                DesignComposite = null;
                if (refOldValue is TriggerConditionArgumentReferenceContext)
                    (refOldValue as TriggerConditionArgumentReferenceContext).OperandTypeChanged -= OnReferenceContextOperandTypeChanged;
            }
            if (refNewValue != null)
            {
                if (refNewValue is TriggerConditionArgumentReferenceContext)
                    (refNewValue as TriggerConditionArgumentReferenceContext).OperandTypeChanged += OnReferenceContextOperandTypeChanged; 
                // By the next line the setter has added its DCPRN_HDCC reference, so the tag
                // passed to GetDesignComposite is released at once.
                DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.Composite, "DCRN_HRCC");
                DesignComposite.RemoveReference("DCRN_HRCC");
            }
        }

        #endregion

        #region Update methods

        /// <summary>
        /// Requires a context and a composite that is initialized; otherwise DesignTrigger is set
        /// to null. This covers the gap between assigning a composite and its IsInitializedChanged
        /// firing true.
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
        /// With no trigger or context, the argument is null. A condition context picks the first
        /// DesignConditionTriggerArgumentVM whose ConditionModel == its ComparisonCondition. For
        /// example, arguments [plain, condition on C1, condition on C2] with C2 yield the third,
        /// and no match yields null. Any other context takes the first argument, or null when
        /// Arguments is empty.
        /// </summary>
        protected void UpdateTriggerArgument()
        {
            if (DesignTrigger != null && ReferenceContext != null)
            {
                if (ReferenceContext is TriggerConditionArgumentReferenceContext)
                    DesignTriggerArgument = DesignTrigger.Arguments.Where(item => item is DesignConditionTriggerArgumentVM && (item as DesignConditionTriggerArgumentVM).ConditionModel == (ReferenceContext as TriggerConditionArgumentReferenceContext).ComparisonCondition).FirstOrDefault();
                else
                    DesignTriggerArgument = DesignTrigger.Arguments.FirstOrDefault();
            }
            else
                DesignTriggerArgument = null;
        }

        #endregion
    }
}
