/*
 * Wraps a two-node reference chain whose node at index 0 is an action target and whose node at
 * index 1 is a composite binding source, and exposes both nodes as observable properties.
 * IsReferenceChainValid and the constructor read the same two positions, so a chain that passes
 * the check gives two non-null properties. Each setter stores the value, raises the generic
 * property-changed notification and then a typed event that carries the old and new values.
 */
using System;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignActionTargetReferenceSummaryVM : DesignReferenceSummaryVM
    {
        #region Private fields
        /// <summary>
        /// Holds the node at index 1 of the chain. It stays null when the chain does not have
        /// exactly two nodes or when that node is not a composite reference.
        /// </summary>
        protected DesignCompositeReferenceNodeVM m_refBindingSourceReference;
        /// <summary>
        /// Holds the node at index 0 of the chain. It stays null under the same conditions as the
        /// binding source field.
        /// </summary>
        protected DesignActionTargetReferenceNodeVM m_refActionTargetReference;
        #endregion

        #region Public properties
        public DesignCompositeReferenceNodeVM BindingSourceReference
        {
            get { return m_refBindingSourceReference; }
            set
            {
                // The old value is captured before assignment so the typed event can report both
                // sides of the change. Assigning the reference already held raises nothing.
                DesignCompositeReferenceNodeVM refOldValue = m_refBindingSourceReference;
                if (BindingSourceReference != value)
                {
                    m_refBindingSourceReference = value;
                    NotifyPropertyChanged("BindingSourceReference");
                    RaiseBindingSourceReferenceChanged(refOldValue, m_refBindingSourceReference);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignCompositeReferenceNodeVM> BindingSourceReferenceChanged;
        /// <summary>
        /// This is called only after the field holds the new value, so handlers that read
        /// BindingSourceReference see refNewValue.
        /// </summary>
        protected void RaiseBindingSourceReferenceChanged(DesignCompositeReferenceNodeVM refOldValue, DesignCompositeReferenceNodeVM refNewValue)
        {
            if (BindingSourceReferenceChanged != null)
            {
                BindingSourceReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignCompositeReferenceNodeVM>(refOldValue, refNewValue));
            }
        }

        public DesignActionTargetReferenceNodeVM ActionTargetReference
        {
            get { return m_refActionTargetReference; }
            set
            {
                DesignActionTargetReferenceNodeVM refOldValue = m_refActionTargetReference;
                if (ActionTargetReference != value)
                {
                    m_refActionTargetReference = value;
                    NotifyPropertyChanged("ActionTargetReference");
                    RaiseActionTargetReferenceChanged(refOldValue, m_refActionTargetReference);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignActionTargetReferenceNodeVM> ActionTargetReferenceChanged;
        /// <summary>
        /// Mirrors RaiseBindingSourceReferenceChanged: the typed event fires after the field and
        /// the generic notification are updated.
        /// </summary>
        protected void RaiseActionTargetReferenceChanged(DesignActionTargetReferenceNodeVM refOldValue, DesignActionTargetReferenceNodeVM refNewValue)
        {
            if (ActionTargetReferenceChanged != null)
            {
                ActionTargetReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignActionTargetReferenceNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructor & Destructor

        public DesignActionTargetReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
            // Any count other than two leaves both properties null. Assigning through the setters
            // rather than the fields also raises NotifyPropertyChanged for each node that is set.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                BindingSourceReference = refReferencesChain.ContextNodes.ElementAt(1) as DesignCompositeReferenceNodeVM;
                ActionTargetReference = refReferencesChain.ContextNodes.ElementAt(0) as DesignActionTargetReferenceNodeVM;
            }
        }

        #endregion

        #region Public Static Functions

        /// <summary>
        /// Returns true only for exactly two nodes, with index 0 a
        /// DesignActionTargetReferenceNodeVM and index 1 a DesignCompositeReferenceNodeVM. A
        /// three-node chain gives false, and so does a two-node chain whose index 1 node fails the
        /// as-cast. BuildReferenceSummary calls this before it constructs the summary.
        /// </summary>
        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                DesignCompositeReferenceNodeVM refCompositeReference = refReferencesChain.ContextNodes.ElementAt(1) as DesignCompositeReferenceNodeVM;
                DesignActionTargetReferenceNodeVM refActionTargetReference = refReferencesChain.ContextNodes.ElementAt(0) as DesignActionTargetReferenceNodeVM;

                return refCompositeReference != null && refActionTargetReference != null;
            }

            return false;
        }

        #endregion
    }
}
