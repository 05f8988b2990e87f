/*
 * Keeps a list of reference summaries for the two operands of a trigger condition. Setting
 * Condition runs HandleConditionChanged, which moves the ArgumentValueUpdated subscription from
 * the old condition to the new one and swaps the summaries collection.
 * UpdateConditionArgumentSummaries then rebuilds that collection from the left and right operands,
 * and runs again whenever the condition reports an argument value update. Setting Condition to
 * null, as Dispose does, empties the collection with ClearDisposingItems, drops it and detaches
 * the handler.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignConditionSummaryVM : DesignSummaryVM
    {
        #region Datamembers

        #region Condition property

        protected DesignTriggerConditionVM m_refCondition = null;
        /// <summary>
        /// Gets or sets the Condition interface element
        /// </summary>
        public DesignTriggerConditionVM Condition
        {
            get
            {
                return m_refCondition;
            }
            set
            {
                var refOldValue = m_refCondition;
                // Work happens only when the value actually changes. The handler runs before the
                // notification and the event, so listeners already see the rebuilt
                // ConditionArgumentsSummaries when they are told Condition changed.
                if (m_refCondition != value)
                {
                    m_refCondition = value;
                    //## Call the handler
                    HandleConditionChanged(refOldValue, m_refCondition);
                    //## Notify property change
                    NotifyPropertyChanged("Condition");
                    //## Raise event
                    RaiseConditionChanged(refOldValue, m_refCondition);
                }
            }
        }

        /// <summary>
        /// Event raised when Condition property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionVM> ConditionChanged;
        /// <summary>
        /// Method used to raise the ConditionChanged event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseConditionChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            //## Call the event handler
            if (ConditionChanged != null)
            {
                ConditionChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ConditionArgumentsSummaries property

        /// <summary>
        /// Stays null until a non-null Condition is set. While it is null,
        /// UpdateConditionArgumentSummaries does nothing.
        /// </summary>
        protected IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM> m_lstConditionArgumentsSummaries = null;
        /// <summary>
        /// Gets or sets the ConditionArgumentsSummaries interface element
        /// </summary>
        public IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM> ConditionArgumentsSummaries
        {
            get
            {
                return m_lstConditionArgumentsSummaries;
            }
            set
            {
                var refOldValue = m_lstConditionArgumentsSummaries;
                // Unlike Condition, this setter calls no handler and leaves the items of the old
                // collection alone. HandleConditionChanged empties that collection with
                // ClearDisposingItems before it sets this property to null.
                if (m_lstConditionArgumentsSummaries != value)
                {
                    m_lstConditionArgumentsSummaries = value;
                    //## Notify property change
                    NotifyPropertyChanged("ConditionArgumentsSummaries");
                    //## Raise event
                    RaiseConditionArgumentsSummariesChanged(refOldValue, m_lstConditionArgumentsSummaries);
                }
            }
        }

        /// <summary>
        /// Event raised when ConditionArgumentsSummaries property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM>> ConditionArgumentsSummariesChanged;
        /// <summary>
        /// Method used to raise the ConditionArgumentsSummariesChanged event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseConditionArgumentsSummariesChanged(IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM> refOldValue, IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM> refNewValue)
        {
            //## Call the event handler
            if (ConditionArgumentsSummariesChanged != null)
            {
                ConditionArgumentsSummariesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The services locator used to query services</param>
        /// <param name="refCondition">The condition design object</param>
        public DesignConditionSummaryVM(IIFWServicesLocator refServicesLocator, DesignTriggerConditionVM refCondition)
            : base(refServicesLocator)
        {
            // Assigning through the setter means a non-null condition is subscribed to and its
            // summaries are built during construction. A null condition leaves
            // ConditionArgumentsSummaries null.
            Condition = refCondition;
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// The whole list is rebuilt on any argument update; which argument changed, carried in e,
        /// is not used.
        /// </summary>
        protected void OnConditionArgumentValueUpdated(object sender, IFWGenericEventArgs<DesignTriggerConditionArgumentVM> e)
        {
            UpdateConditionArgumentSummaries();
        }
        #endregion

        #region Handlers

        protected virtual void HandleConditionChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The collection is emptied with ClearDisposingItems before the reference is
                // dropped. The old condition's summaries therefore do not outlive it.
                ConditionArgumentsSummaries.ClearDisposingItems();
                ConditionArgumentsSummaries = null;

                // After this, updates from the old condition no longer rebuild this object's list.
                refOldValue.ArgumentValueUpdated -= OnConditionArgumentValueUpdated;
            }
            if (refNewValue != null)
            {
                // The subscription is made before the list is first built, and the new collection
                // is assigned before UpdateConditionArgumentSummaries runs. Otherwise the null
                // guard in that method would skip the initial build.
                refNewValue.ArgumentValueUpdated += OnConditionArgumentValueUpdated;

                ConditionArgumentsSummaries = new IFWObservableCollection<DesignTriggerConditionArgumentReferenceSummaryVM>();
                UpdateConditionArgumentSummaries();
            }
        }

        protected virtual void HandleTargetNameChanged(string refOldValue, string refNewValue)
        {

        }
        #endregion

        /// <summary>
        /// Updates the datamembers referring reference to trigger design properties
        /// </summary>
        protected void UpdateConditionArgumentSummaries()
        {
            // Condition is read below without its own null check. This relies on
            // HandleConditionChanged creating the collection only while a non-null condition is
            // set.
            if (ConditionArgumentsSummaries != null)
            {
                // Each rebuild starts from an empty list, disposing the previous summaries. The
                // list therefore holds at most two entries, one per operand.
                ConditionArgumentsSummaries.ClearDisposingItems();
                // A summary is added only if the operand exists, has a reference context, and that
                // context passes IsValidForReferenceSummaryCreation. For example, a valid left
                // operand and a missing right operand give a list of one entry.
                if (Condition.LeftOperand != null && Condition.LeftOperand.GerReferenceContext() != null && DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(Condition.LeftOperand.GerReferenceContext()))
                {
                    // The built summary is cast with as, so a summary of another type is added as
                    // null.
                    DesignTriggerConditionArgumentReferenceSummaryVM refSumm = DesignReferenceSummaryVM.BuildReferenceSummary(ServicesLocator, Condition.LeftOperand.GerReferenceContext(), false) as DesignTriggerConditionArgumentReferenceSummaryVM;
                    ConditionArgumentsSummaries.Add(refSumm);
                }
                // The right operand goes through the same three checks independently of the left
                // one, and its summary is added second.
                if (Condition.RightOperand != null && Condition.RightOperand.GerReferenceContext() != null && DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(Condition.RightOperand.GerReferenceContext()))
                {
                    DesignTriggerConditionArgumentReferenceSummaryVM refSumm = DesignReferenceSummaryVM.BuildReferenceSummary(ServicesLocator, Condition.RightOperand.GerReferenceContext(), false) as DesignTriggerConditionArgumentReferenceSummaryVM;
                    ConditionArgumentsSummaries.Add(refSumm);
                }
            }
        }

        public override void Dispose()
        {
            // Clearing Condition first runs HandleConditionChanged with a null new value. That
            // disposes the summaries and unsubscribes from the condition before the base disposal
            // runs.
            this.Condition = null;
            base.Dispose();
        }
    }
}
