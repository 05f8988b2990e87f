/*
 * Wraps a two-node reference chain that pairs a target data source node at index 0 with a property
 * reference node at index 1, and exposes both as observable properties. Each setter stores the new
 * value, calls a virtual Handle hook, raises the generic property-changed notification and then a
 * typed event with the old and new values. The hooks are empty here, so subclasses can override
 * them to react when a node changes. IsReferenceChainValid accepts a chain only when both nodes
 * have the expected types and the property node has a DesignProperty.
 */
using System;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignDataSourceReferenceSummaryVM : DesignReferenceSummaryVM
    {
        #region Private fields
        /// <summary>
        /// Holds the node at index 1. It is typed by interface, so any node implementing
        /// IPropertyReferenceNode can occupy that position.
        /// </summary>
        protected IPropertyReferenceNode m_refBindingSourcePropertyReference;
        /// <summary>
        /// Holds the node at index 0 of the chain.
        /// </summary>
        protected DesignDataSourceReferenceNodeVM m_refTargetDataSourceReference;
        #endregion

        #region Public properties
        public IPropertyReferenceNode BindingSourcePropertyReference
        {
            get { return m_refBindingSourcePropertyReference; }
            set
            {
                IPropertyReferenceNode refOldValue = m_refBindingSourcePropertyReference;
                if (BindingSourcePropertyReference != value)
                {
                    m_refBindingSourcePropertyReference = value;
                    // The hook runs before both notifications, so any state an override updates is
                    // already in place when listeners receive PropertyChanged and the typed event.
                    HandleBindingSourcePropertyReferenceChanged(refOldValue, m_refBindingSourcePropertyReference);
                    NotifyPropertyChanged("BindingSourcePropertyReference");
                    RaiseBindingSourcePropertyReferenceChanged(refOldValue, m_refBindingSourcePropertyReference);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IPropertyReferenceNode> BindingSourcePropertyReferenceChanged;
        protected void RaiseBindingSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
            if (BindingSourcePropertyReferenceChanged != null)
            {
                BindingSourcePropertyReferenceChanged(this, new IFWPropertyChangedEventArgs<IPropertyReferenceNode>(refOldValue, refNewValue));
            }
        }

        public DesignDataSourceReferenceNodeVM TargetDataSourceReference
        {
            get { return m_refTargetDataSourceReference; }
            set
            {
                DesignDataSourceReferenceNodeVM refOldValue = m_refTargetDataSourceReference;
                if (TargetDataSourceReference != value)
                {
                    m_refTargetDataSourceReference = value;
                    // Follows the same order as the other setter: hook first, then the generic
                    // notification, then the typed event.
                    HandleTargetDataSourceReferenceChanged(refOldValue, m_refTargetDataSourceReference);
                    NotifyPropertyChanged("TargetDataSourceReference");
                    RaiseTargetDataSourceReferenceChanged(refOldValue, m_refTargetDataSourceReference);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignDataSourceReferenceNodeVM> TargetDataSourceReferenceChanged;
        protected void RaiseTargetDataSourceReferenceChanged(DesignDataSourceReferenceNodeVM refOldValue, DesignDataSourceReferenceNodeVM refNewValue)
        {
            if (TargetDataSourceReferenceChanged != null)
            {
                TargetDataSourceReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignDataSourceReferenceNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructor & Destructor

        public DesignDataSourceReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
            // Only the node count is checked here. The type and DesignProperty checks belong to
            // IsReferenceChainValid, which BuildReferenceSummary runs first. A node of the wrong
            // type leaves its property null through the as-cast.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                // Setting through the properties calls the virtual hooks from this constructor. An
                // override in a subclass therefore runs before that subclass's own constructor
                // body has executed.
                BindingSourcePropertyReference = refReferencesChain.ContextNodes.ElementAt(1) as IPropertyReferenceNode;
                TargetDataSourceReference = refReferencesChain.ContextNodes.ElementAt(0) as DesignDataSourceReferenceNodeVM;
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Empty by default. Overrides receive the old and new node after the field has been
        /// updated and before any notification is raised.
        /// </summary>
        protected virtual void HandleBindingSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
        }

        protected virtual void HandleTargetDataSourceReferenceChanged(DesignDataSourceReferenceNodeVM refOldValue, DesignDataSourceReferenceNodeVM refNewValue)
        {
        }

        #endregion

        #region Public Static Functions

        /// <summary>
        /// Example: a data source node at index 0 and a property node whose DesignProperty is null
        /// gives false, while the same chain with DesignProperty set gives true. The &amp;&amp;
        /// order means DesignProperty is read only after the cast result has been checked for null.
        /// </summary>
        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                IPropertyReferenceNode refPropertyReference = refReferencesChain.ContextNodes.ElementAt(1) as IPropertyReferenceNode;
                DesignDataSourceReferenceNodeVM refTargetDataSourceReference = refReferencesChain.ContextNodes.ElementAt(0) as DesignDataSourceReferenceNodeVM;

                return refPropertyReference != null && refPropertyReference.DesignProperty != null && refTargetDataSourceReference != null;
            }

            return false;
        }

        #endregion
    }
}
