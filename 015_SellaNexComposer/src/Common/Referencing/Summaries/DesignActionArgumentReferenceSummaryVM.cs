using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    /// <summary>
    /// This class represents a value reference to an action argument (which will be converted, if necessary).
    /// It used to bind an argument instance value in the experience definition.
    /// </summary>
    public class DesignActionArgumentReferenceSummaryVM : DesignReferenceSummaryWithBindingSourceVM
    {
        #region Properties & Fields

        /// <summary> Property value changed event: raised when BindingSourcePropertyReference changes. </summary>
        public event IFWPropertyChangedEventHandler<IPropertyReferenceNode> BindingSourcePropertyReferenceChanged;
        /// <summary>
        /// Holds the last node of the chain, read at index 1 or 2 depending on whether a converter
        /// is present.
        /// </summary>
        protected IPropertyReferenceNode m_refBindingSourcePropertyReference;
        /// <summary>
        /// The source of the data associated with a design action argument instance,
        /// only if referenced by a lookup name (this is, using [lookup:...] reference).
        /// </summary>
        public override IPropertyReferenceNode BindingSourcePropertyReference
        {
            get
            {
                return m_refBindingSourcePropertyReference;
            }
            set
            {
                //1. Store Old value
                IPropertyReferenceNode refOldValue = m_refBindingSourcePropertyReference;

                // Comparison is by reference, so assigning the same node again raises neither the
                // property notification nor the typed event.
                if (this.BindingSourcePropertyReference != value)
                {
                    m_refBindingSourcePropertyReference = value;
                    // The untyped notification goes out before the typed event, so typed handlers
                    // already see the new value through the getter.
                    NotifyPropertyChanged("BindingSourcePropertyReference");

                    //3. Raise event
                    RaiseBindingSourcePropertyReferenceChanged(refOldValue, m_refBindingSourcePropertyReference);
                }
            }
        }
        /// <summary>
        /// This method raises our value changed event.
        /// </summary>
        /// <param name="refOldValue">property old value</param>
        /// <param name="refNewValue">property new value</param>
        protected void RaiseBindingSourcePropertyReferenceChanged(IPropertyReferenceNode refOldValue, IPropertyReferenceNode refNewValue)
        {
            // Handlers are checked and invoked in two separate reads of the event field; the event
            // is raised synchronously on the caller's thread.
            if (BindingSourcePropertyReferenceChanged != null)
            {
                BindingSourcePropertyReferenceChanged(this, new IFWPropertyChangedEventArgs<IPropertyReferenceNode>(refOldValue, refNewValue));
            }
        }

        /// <summary> Property value changed event: raised when ConverterReference changes. </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterReferenceNodeVM> ConverterReferenceChanged;
        protected DesignConverterReferenceNodeVM m_refConverterReference;
        /// <summary>
        /// Design converter, if referenced in the reference chain. Use HasConverter in order to check this.
        /// </summary>
        public DesignConverterReferenceNodeVM ConverterReference
        {
            get
            {
                return m_refConverterReference;
            }
            set
            {
                //1. Store Old value
                DesignConverterReferenceNodeVM refOldValue = m_refConverterReference;

                // Setting null removes the converter and turns HasConverter false, raising both
                // notifications like any other change.
                if (this.ConverterReference != value)
                {
                    m_refConverterReference = value;
                    NotifyPropertyChanged("ConverterReference");

                    //3. Raise event
                    RaiseConverterReferenceChanged(refOldValue, m_refConverterReference);
                }
            }
        }
        /// <summary>
        /// This method raises our value changed event.
        /// </summary>
        /// <param name="refOldValue">property old value</param>
        /// <param name="refNewValue">property new value</param>
        protected void RaiseConverterReferenceChanged(DesignConverterReferenceNodeVM refOldValue, DesignConverterReferenceNodeVM refNewValue)
        {
            if (ConverterReferenceChanged != null)
            {
                ConverterReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignConverterReferenceNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary> Property value changed event: raised when ActionArgumentReference changes. </summary>
        public event IFWPropertyChangedEventHandler<DesignActionArgumentReferenceNodeVM> ActionArgumentReferenceChanged;
        protected DesignActionArgumentReferenceNodeVM m_refActionArgumentReference;
        /// <summary>
        /// Design action argument.
        /// </summary>
        public DesignActionArgumentReferenceNodeVM ActionArgumentReference
        {
            get
            {
                return m_refActionArgumentReference;
            }
            set
            {
                //1. Store Old value
                DesignActionArgumentReferenceNodeVM refOldValue = m_refActionArgumentReference;

                // Same rule as the other references: only a different instance triggers the stored
                // value change, the notification and the event.
                if (this.ActionArgumentReference != value)
                {
                    m_refActionArgumentReference = value;
                    NotifyPropertyChanged("ActionArgumentReference");

                    //3. Raise event
                    RaiseActionArgumentReferenceChanged(refOldValue, m_refActionArgumentReference);
                }
            }
        }
        /// <summary>
        /// This method raises our value changed event.
        /// </summary>
        /// <param name="refOldValue">property old value</param>
        /// <param name="refNewValue">property new value</param>
        protected void RaiseActionArgumentReferenceChanged(DesignActionArgumentReferenceNodeVM refOldValue, DesignActionArgumentReferenceNodeVM refNewValue)
        {
            if (ActionArgumentReferenceChanged != null)
            {
                ActionArgumentReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentReferenceNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether this reference uses a converter.
        /// </summary>
        public override bool HasConverter
        {
            // Derived only from ConverterReference, so there is no separate notification when this
            // value changes.
            get { return this.ConverterReference != null; }
        }

        #endregion

        #region Construction
        public DesignActionArgumentReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain) 
            : base(refServicesLocator, refReferencesChain)
        {
            // The chain is read from the argument end: index 0 is always the action argument node
            // and the last index is always the binding source property; a converter, when present,
            // sits in the middle. Any other node count leaves all three references null.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                // The "as" casts never throw: a node of the wrong type simply yields null here, so
                // callers should check IsReferenceChainValid before relying on these references.
                this.BindingSourcePropertyReference = refReferencesChain.ContextNodes[1] as IPropertyReferenceNode;
                this.ActionArgumentReference = refReferencesChain.ContextNodes[0] as DesignActionArgumentReferenceNodeVM;
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                // With three nodes the property moves to index 2, so the converter at index 1 is
                // what HasConverter later reports.
                this.BindingSourcePropertyReference = refReferencesChain.ContextNodes[2] as IPropertyReferenceNode;
                this.ConverterReference = refReferencesChain.ContextNodes[1] as DesignConverterReferenceNodeVM;
                this.ActionArgumentReference = refReferencesChain.ContextNodes[0] as DesignActionArgumentReferenceNodeVM;
            }
            // Runs after the references are assigned so the source information reflects the
            // property just read from the chain; with an unsupported node count it receives null.
            this.UpdateSourceInfos(this.BindingSourcePropertyReference);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Indicates if the reference chain is valid. It does not use ResultValue, just DesignValues.
        /// </summary>
        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            // Mirrors the layouts accepted by the constructor: two nodes mean argument then
            // property, three mean argument, converter, then property. Any other count is invalid.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                IPropertyReferenceNode refPropertyReferenceNode = refReferencesChain.ContextNodes[1] as IPropertyReferenceNode;
                DesignActionArgumentReferenceNodeVM refActionArgumentReference = refReferencesChain.ContextNodes[0] as DesignActionArgumentReferenceNodeVM;
                // The property node must also resolve to a design property; a property node alone
                // with a null DesignProperty does not pass.
                if (refPropertyReferenceNode != null && refPropertyReferenceNode.DesignProperty != null && refActionArgumentReference != null)
                {
                    return true;
                }
            }
            else if (refReferencesChain.ContextNodes.Count() == 3)
            {
                IPropertyReferenceNode refPropertyReferenceNode = refReferencesChain.ContextNodes[2] as IPropertyReferenceNode;
                DesignConverterReferenceNodeVM refDesignConverter = refReferencesChain.ContextNodes[1] as DesignConverterReferenceNodeVM;
                DesignActionArgumentReferenceNodeVM refActionArgumentReference = refReferencesChain.ContextNodes[0] as DesignActionArgumentReferenceNodeVM;
                // In the three-node layout the middle node must be a converter; any other node
                // type there makes the chain invalid even if both ends are correct.
                if (refPropertyReferenceNode != null && refPropertyReferenceNode.DesignProperty != null && refDesignConverter != null && refActionArgumentReference != null)
                {
                    return true;
                }
            }
            // Reached for empty chains, wrong node counts and nodes of the wrong type.
            return false;
        }
        #endregion
    }
}
