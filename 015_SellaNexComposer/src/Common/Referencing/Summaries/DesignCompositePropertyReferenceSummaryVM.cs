/*
 * Builds a summary of one binding from a references chain: a source property reference, an
 * optional converter and a target composite property reference. The constructor reads the chain's
 * context nodes by position, with the target at index 0, the converter at index 1 when there are
 * three nodes, and the source last. It assigns each through its property setter, so each
 * assignment runs the virtual hook, the property notification and the typed change event. It then
 * calls UpdateSourceInfos with the source reference. IsReferenceChainValid checks the same
 * positional layout, and also requires the source's DesignProperty to be non-null.
 */
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignCompositePropertyReferenceSummaryVM : DesignReferenceSummaryWithBindingSourceVM
    {
        #region Properties

        #region BindingSourcePropertyReference

        /// <summary>
        /// Backing field for BindingSourcePropertyReference; writing it directly skips the hook,
        /// the notification and the change event.
        /// </summary>
        protected IPropertyReferenceNode m_refBindingSourcePropertyReference;
        public override IPropertyReferenceNode BindingSourcePropertyReference
        {
            get
            {
                return m_refBindingSourcePropertyReference; 
            }
            set
            {
                var refPreviousValue = m_refBindingSourcePropertyReference;
                // The previous value is captured before the overwrite so the hook and the event
                // both receive the old and new instances. The comparison is by reference, so
                // setting the same instance again does nothing.
                if (BindingSourcePropertyReference != value)
                {
                    m_refBindingSourcePropertyReference = value;
                    // The hook runs before NotifyPropertyChanged and before the typed event, so an
                    // override has already reacted to the new value when listeners are told.
                    HandleSourcePropertyReferenceChanged(refPreviousValue, m_refBindingSourcePropertyReference);
                    NotifyPropertyChanged("BindingSourcePropertyReference");
                    RaiseBindingSourcePropertyReferenceChanged(refPreviousValue, m_refBindingSourcePropertyReference);
                }                
            }
        }

        public event IFWPropertyChangedEventHandler<IPropertyReferenceNode> BindingSourcePropertyReferenceChanged;

        protected void RaiseBindingSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
            // With no subscribers the event is null and nothing is raised.
            if (BindingSourcePropertyReferenceChanged != null)
            {
                BindingSourcePropertyReferenceChanged(this, new IFWPropertyChangedEventArgs<IPropertyReferenceNode>(refOldValue, refNewValue));
            }
        }
        #endregion BindingSourcePropertyReference

        #region ConverterReference

        protected DesignConverterReferenceNodeVM m_refConverterReference;

        public DesignConverterReferenceNodeVM ConverterReference
        {
            get
            {
                return m_refConverterReference;
            }
            set
            {
                var refPreviousValue = m_refConverterReference;
                // Same pattern as the source setter: capture old, compare by reference, store, run
                // the hook, notify, then raise ConverterReferenceChanged.
                if (ConverterReference != value)
                {
                    m_refConverterReference = value;
                    HandleConverterReferenceChanged(refPreviousValue, m_refConverterReference);
                    NotifyPropertyChanged("ConverterReference");
                    RaiseConverterReferenceChanged(refPreviousValue, m_refConverterReference);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignConverterReferenceNodeVM> ConverterReferenceChanged;

        protected void RaiseConverterReferenceChanged(DesignConverterReferenceNodeVM refOldValue, DesignConverterReferenceNodeVM refNewValue)
        {
            if (ConverterReferenceChanged != null)
            {
                ConverterReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignConverterReferenceNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion ConverterReference

        #region BindingTargetPropertyReference

        protected DesignCompositePropertyReferenceNodeVM m_refBindingTargetPropertyReference;
        public DesignCompositePropertyReferenceNodeVM BindingTargetPropertyReference
        {
            get
            {
                return m_refBindingTargetPropertyReference; 
            }
            set
            {
                var refPreviousValue = m_refBindingTargetPropertyReference;
                // Same pattern again for the target; the hook called here is
                // HandleTargetPropertyReferenceReferenceChanged.
                if (BindingTargetPropertyReference != value)
                {
                    m_refBindingTargetPropertyReference = value;
                    HandleTargetPropertyReferenceReferenceChanged(refPreviousValue, m_refBindingTargetPropertyReference);
                    NotifyPropertyChanged("BindingTargetPropertyReference");
                    RaiseBindingTargetPropertyReferenceChanged(refPreviousValue, m_refBindingTargetPropertyReference);
                }                
            }
        }

        public event IFWPropertyChangedEventHandler<DesignCompositePropertyReferenceNodeVM> BindingTargetPropertyReferenceChanged;

        protected void RaiseBindingTargetPropertyReferenceChanged(DesignCompositePropertyReferenceNodeVM refOldValue, DesignCompositePropertyReferenceNodeVM refNewValue)
        {
            if (BindingTargetPropertyReferenceChanged != null)
            {
                BindingTargetPropertyReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignCompositePropertyReferenceNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion BindingTargetPropertyReference

        public override bool HasConverter
        {
            get
            {
                // True only when a converter is set; a two-node chain never assigns
                // ConverterReference, so it stays null and this returns false.
                return ConverterReference != null;
            }
        }

        #endregion Properties

        #region Constructors

        public DesignCompositePropertyReferenceSummaryVM(IIFWServicesLocator refServicesLocator,
            DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
            // The `as` casts yield null rather than throwing when a node has another type, so the
            // constructor accepts any chain. A chain of 3 nodes [target, converter, source] fills
            // all three properties. A chain of 1 or 4 nodes sets none, and UpdateSourceInfos then
            // receives null.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                //Binding target is first
                BindingSourcePropertyReference = refReferencesChain.ContextNodes[1] as IPropertyReferenceNode;
                BindingTargetPropertyReference = refReferencesChain.ContextNodes[0] as DesignCompositePropertyReferenceNodeVM;
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                //Binding target is first
                BindingSourcePropertyReference = refReferencesChain.ContextNodes[2] as IPropertyReferenceNode;
                ConverterReference = refReferencesChain.ContextNodes[1] as DesignConverterReferenceNodeVM;
                BindingTargetPropertyReference = refReferencesChain.ContextNodes[0] as DesignCompositePropertyReferenceNodeVM;
            }
            // Runs after all assignments, so it sees the final source reference, which may be
            // null.
            UpdateSourceInfos(this.BindingSourcePropertyReference);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Empty hooks for subclasses. The constructor assigns through the setters, so overrides
        /// are also called during base construction, before a derived constructor's body has run.
        /// </summary>
        protected virtual void HandleSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
        }

        protected virtual void HandleConverterReferenceChanged(DesignConverterReferenceNodeVM refOldValue, DesignConverterReferenceNodeVM refNewValue)
        {
        }

        protected virtual void HandleTargetPropertyReferenceReferenceChanged(DesignCompositePropertyReferenceNodeVM refOldValue, DesignCompositePropertyReferenceNodeVM refNewValue)
        {
        }

        /// <summary>
        /// Static check using the same node order as the constructor. For example, a three-node
        /// chain whose middle node is not a DesignConverterReferenceNodeVM returns false, as does a
        /// source node whose DesignProperty is null.
        /// </summary>
        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            //Must have either 2 or 3 deep reference nodes
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                var refBindingSourcePropertyReference = refReferencesChain.ContextNodes[1] as IPropertyReferenceNode;
                var refBindingTargetPropertyReference = refReferencesChain.ContextNodes[0] as DesignCompositePropertyReferenceNodeVM;
                if (refBindingSourcePropertyReference != null
                && refBindingSourcePropertyReference.DesignProperty != null &&
                refBindingTargetPropertyReference != null)
                {
                    return true;
                }
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                var refBindingSourcePropertyReference = refReferencesChain.ContextNodes[2] as IPropertyReferenceNode;
                var refConverterReference = refReferencesChain.ContextNodes[1] as DesignConverterReferenceNodeVM;
                var refBindingTargetPropertyReference = refReferencesChain.ContextNodes[0] as DesignCompositePropertyReferenceNodeVM;

                if (refBindingSourcePropertyReference != null && refBindingSourcePropertyReference.DesignProperty != null &&
                    refConverterReference != null &&
                    refBindingTargetPropertyReference != null)
                {
                    return true;
                }
            }
            // Reached for any node count other than 2 or 3, or when a type or DesignProperty check
            // fails.
            return false;
        }

        #endregion Methods
    }
}
