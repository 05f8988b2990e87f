/*
 * Summarizes a trigger condition argument that is bound to a property, optionally through a
 * converter, by splitting a reference chain into its parts. The chain is read by fixed position:
 * index 0 is the condition argument, the last index is the binding source property and, in a
 * three-node chain, index 1 is the converter. The constructor assigns each part through its
 * notifying setter, then passes the property node to UpdateSourceInfos to fill in the inherited
 * source name and icon. IsReferenceChainValid checks the same layout more strictly, adding a
 * non-null DesignProperty requirement.
 */
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignTriggerConditionArgumentReferenceSummaryVM : DesignReferenceSummaryWithBindingSourceVM
    {
        #region Fields

        /// <summary>
        /// Holds the last node of the chain. It is null when the chain has neither two nor three
        /// nodes, or when that node does not implement IPropertyReferenceNode.
        /// </summary>
        protected IPropertyReferenceNode m_refBindingSourcePropertyReference;

        /// <summary>
        /// Set only from a three-node chain, so a two-node chain leaves it null and HasConverter
        /// false.
        /// </summary>
        protected DesignConverterReferenceNodeVM m_refConverterReference;

        protected DesignTriggerConditionArgumentReferenceNodeVM m_refTriggerConditionArgumentReference;
        #endregion Fields

        #region Properties

        //ISummaryWithBindingSourceProperty members
        public override IPropertyReferenceNode BindingSourcePropertyReference
        {
            get { return m_refBindingSourcePropertyReference; }
            set
            {
                // Every setter in this class follows the same order: capture the old value,
                // compare, store, call NotifyPropertyChanged with the property name, then raise
                // the typed event with the old and new values. An equal value raises neither
                // notification.
                IPropertyReferenceNode refOldValue = m_refBindingSourcePropertyReference;
                if (BindingSourcePropertyReference != value)
                {
                    m_refBindingSourcePropertyReference = value;
                    NotifyPropertyChanged("BindingSourcePropertyReference");
                    RaiseBindingSourcePropertyReferenceChanged(refOldValue, m_refBindingSourcePropertyReference);
                }
            }
        }
        
        public DesignConverterReferenceNodeVM ConverterReference
        {
            get { return m_refConverterReference; }
            set
            {
                DesignConverterReferenceNodeVM refOldValue = m_refConverterReference;
                if (ConverterReference != value)
                {
                    m_refConverterReference = value;
                    NotifyPropertyChanged("ConverterReference");
                    RaiseConverterReferenceChanged(refOldValue, m_refConverterReference);
                }
            }
        }
        public DesignTriggerConditionArgumentReferenceNodeVM TriggerConditionArgumentReference
        {
            get { return m_refTriggerConditionArgumentReference; }
            set
            {
                DesignTriggerConditionArgumentReferenceNodeVM refOldValue = m_refTriggerConditionArgumentReference;
                if (TriggerConditionArgumentReference != value)
                {
                    m_refTriggerConditionArgumentReference = value;
                    NotifyPropertyChanged("TriggerConditionArgumentReference");
                    RaiseTriggerConditionArgumentReferenceChanged(refOldValue, m_refTriggerConditionArgumentReference);
                }
            }
        }

        /// <summary>
        /// True only when a converter node was found at index 1 of a three-node chain, or was later
        /// assigned through ConverterReference.
        /// </summary>
        public override bool HasConverter
        {
            get { return ConverterReference != null; }
        }
        
        #endregion Properties

        #region Events
        
        /// <summary>
        /// Handlers of each typed event receive the sender and an argument object holding both the
        /// previous and the new node.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertyReferenceNode> BindingSourcePropertyReferenceChanged;

        public event IFWPropertyChangedEventHandler<DesignConverterReferenceNodeVM> ConverterReferenceChanged;
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionArgumentReferenceNodeVM> TriggerConditionArgumentReferenceChanged;
        
        protected void RaiseBindingSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
            if (BindingSourcePropertyReferenceChanged != null)
            {
                BindingSourcePropertyReferenceChanged(this, new IFWPropertyChangedEventArgs<IPropertyReferenceNode>(refOldValue, refNewValue));
            }
        }
        protected void RaiseConverterReferenceChanged(DesignConverterReferenceNodeVM refOldValue, DesignConverterReferenceNodeVM refNewValue)
        {
            if (ConverterReferenceChanged != null)
            {
                ConverterReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignConverterReferenceNodeVM>(refOldValue, refNewValue));
            }
        }
        protected void RaiseTriggerConditionArgumentReferenceChanged(DesignTriggerConditionArgumentReferenceNodeVM refOldValue, DesignTriggerConditionArgumentReferenceNodeVM refNewValue)
        {
            if (TriggerConditionArgumentReferenceChanged != null)
            {
                TriggerConditionArgumentReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionArgumentReferenceNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion Events
  
        public DesignTriggerConditionArgumentReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
            // Example: a chain of argument, converter and property has three nodes and takes the
            // second branch, so ConverterReference gets the middle node. A chain of argument and
            // property takes this branch and leaves ConverterReference null.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                // A node of the wrong type becomes null through the as cast rather than throwing,
                // so the constructor accepts chains that IsReferenceChainValid would reject.
                BindingSourcePropertyReference = refReferencesChain.ContextNodes.ElementAt(1) as IPropertyReferenceNode;
                TriggerConditionArgumentReference = refReferencesChain.ContextNodes.ElementAt(0) as DesignTriggerConditionArgumentReferenceNodeVM;
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                BindingSourcePropertyReference = refReferencesChain.ContextNodes.ElementAt(2) as IPropertyReferenceNode;
                ConverterReference = refReferencesChain.ContextNodes.ElementAt(1) as DesignConverterReferenceNodeVM;
                TriggerConditionArgumentReference = refReferencesChain.ContextNodes.ElementAt(0) as DesignTriggerConditionArgumentReferenceNodeVM;
                
            }

            // Runs for every chain length; when no property node was assigned it receives null,
            // and the source name and icon stay unset.
            UpdateSourceInfos(BindingSourcePropertyReference);
        }

        /// <summary>
        /// Unlike the constructor, this also requires the property node's DesignProperty to be
        /// non-null. A chain whose property node has no design property is therefore rejected even
        /// though a summary could still be built from it.
        /// </summary>
        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                var property = refReferencesChain.ContextNodes.ElementAt(1) as IPropertyReferenceNode;
                var triggerConditionArgRef = refReferencesChain.ContextNodes.ElementAt(0) as DesignTriggerConditionArgumentReferenceNodeVM;
                return property != null && property.DesignProperty != null && triggerConditionArgRef != null;
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                var property = refReferencesChain.ContextNodes.ElementAt(2) as IPropertyReferenceNode;
                var converter = refReferencesChain.ContextNodes.ElementAt(1) as DesignConverterReferenceNodeVM;
                var triggerConditionArgRef = refReferencesChain.ContextNodes.ElementAt(0) as DesignTriggerConditionArgumentReferenceNodeVM;

                // With three nodes, every position must hold the expected type, so a three-node
                // chain without a converter in the middle is rejected.
                return property != null && property.DesignProperty != null && converter != null && triggerConditionArgRef != null;
            }

            // Any other node count, including an empty chain, is invalid.
            return false;
        }
    }
}
