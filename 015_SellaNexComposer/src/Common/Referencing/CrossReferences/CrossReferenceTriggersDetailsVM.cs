/*
 * Keeps, for one owner composite, a list of cross-reference detail view models, one for each
 * design trigger that the filter accepts. Setting the owner composite disposes any previous
 * synchronized collection and creates a new one from the composite, the name "Triggers", and three
 * delegates that filter, create and dispose each detail. Each property setter runs its internal
 * handler first, then raises the binding notification, then raises a typed event carrying the old
 * and new values. Dispose clears the owner, which tears the collection down through that same
 * path.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
    public class CrossReferenceTriggersDetailsVM : IFWViewModel
    {
        #region Properties and Events

        #region OwnerComposite

        protected DesignLocalCompositeVM m_refOwnerComposite;

        public DesignLocalCompositeVM OwnerComposite
        {
            get { return m_refOwnerComposite; }
            set
            {
                // The old value is captured before assignment so the handler and the event both
                // receive the previous and the new composite.
                DesignLocalCompositeVM refOldValue = m_refOwnerComposite;
                if (m_refOwnerComposite != value)
                {
                    m_refOwnerComposite = value;

                    // The handler runs before any notification, so listeners to OwnerComposite
                    // already see the rebuilt Triggers collection.
                    HandleOwnerCompositeChanged(refOldValue, m_refOwnerComposite);
                    NotifyPropertyChanged("OwnerComposite");
                    RaiseOwnerCompositeChanged(refOldValue, m_refOwnerComposite);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> OwnerCompositeChanged;

        protected void RaiseOwnerCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (OwnerCompositeChanged != null)
            {
                OwnerCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        #endregion OwnerComposite

        #region Triggers

        protected IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> m_refTriggers;

        public IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> Triggers
        {
            get { return m_refTriggers; }
            set
            {
                IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> refOldValue = m_refTriggers;
                // Assigning the same instance again does nothing: no handler call and no events.
                if (m_refTriggers != value)
                {
                    m_refTriggers = value;

                    HandleTriggersChanged(refOldValue, m_refTriggers);
                    NotifyPropertyChanged("Triggers");
                    RaiseTriggersChanged(refOldValue, m_refTriggers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM>> TriggersChanged;

        protected void RaiseTriggersChanged(IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> refOldValue, IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> refNewValue)
        {
            if (TriggersChanged != null)
            {
                TriggersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM>>(refOldValue, refNewValue));
            }
        }

        #endregion Triggers

        #region ServicesLocator

        public IIFWServicesLocator ServicesLocator
        { get; protected set; }

        #endregion ServicesLocator

        #endregion Properties and Events

        public CrossReferenceTriggersDetailsVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite)
        {
            ServicesLocator = refServicesLocator;
            // The composite is assigned through the property, so a non-null composite builds
            // Triggers right away, while null leaves Triggers null.
            OwnerComposite = refComposite;
        }

        #region Internal Handling

        protected virtual void HandleOwnerCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Triggers is assumed non-null here; that holds because every earlier non-null owner
            // created a collection in the branch below.
            if (refOldValue != null)
            {
                // The collection is disposed before it is dropped, and assigning null then raises
                // TriggersChanged with the disposed collection as the old value.
                Triggers.Dispose();
                Triggers = null;
            }

            if (refNewValue != null)
            {
                Triggers = new IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM>(refNewValue,
                                                                                                        "Triggers",
                                                                                                        TriggerDetailEvaluationDelegate,
                                                                                                        CreateTriggerDetailForDesignTrigger,
                                                                                                        FinalizeRemoveTriggerDetail);
            }
        }

        protected virtual void HandleTriggersChanged(IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> refOldValue, IFWSynchronizedCollection<DesignTriggerVM, CrossReferenceTriggerDetailVM> refNewValue)
        {
        }

        /// <summary>
        /// Accepts every trigger; an override can return false to leave a trigger without a detail.
        /// </summary>
        protected virtual bool TriggerDetailEvaluationDelegate(DesignTriggerVM refSource)
        {
            // Nothing specific
            return true;
        }

        protected virtual CrossReferenceTriggerDetailVM CreateTriggerDetailForDesignTrigger(DesignTriggerVM refSource)
        {
            // Each detail receives the locator and the owner composite current at creation time.
            return new CrossReferenceTriggerDetailVM(ServicesLocator, OwnerComposite, refSource);
        }

        protected virtual void FinalizeRemoveTriggerDetail(CrossReferenceTriggerDetailVM refElement)
        {
            // Details removed by the collection are disposed here, so the collection owns the
            // detail instances it created.
            refElement.Dispose();
        }

        #endregion Internal Handling

        #region Dispose

        public override void Dispose()
        {
            // Clearing the owner runs HandleOwnerCompositeChanged, which disposes the collection
            // and its details before the base cleanup runs.
            OwnerComposite = null;

            base.Dispose();
        }

        #endregion Dispose
    }
}
