/*
 * Holds a reference to a contract from elsewhere and adds a Domain string to what
 * CompositeReferenceModel keeps. Built from a ContractModel, it copies the contract's Domain when
 * that is not null; FillPropertiesFrom copies Domain from another SharedContractReferenceModel
 * after the base copy. Every Domain change runs the same steps: an overridable validation, storing
 * an interned string, an overridable handler, the property notification and then the DomainChanged
 * event.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Dependencies
{
    /// <summary>
    /// Reference to an exterior contract
    /// </summary>
    public class SharedContractReferenceModel : CompositeReferenceModel
    {
        #region Protected structures

        /// <summary>
        /// Backing field for Domain; writing it directly skips the handler, the property
        /// notification and DomainChanged.
        /// </summary>
        protected string m_strDomain;

        #endregion Protected structures

        #region Public properties

        /// <summary>
        /// Domain of the forein contract
        /// </summary>
        public string Domain
        {
            get { return m_strDomain; }
            set
            {
                var oldValue = m_strDomain;
                // By default only a real change passes, compared by string content, so an equal
                // domain raises nothing.
                if (ValidateDomainChange(oldValue, value))
                {
                    // Interning lets equal domain strings share one instance; null bypasses
                    // String.Intern, which rejects null.
                    m_strDomain = value != null ? String.Intern(value) : null;
                    // The handler sees the new field value before listeners are notified.
                    HandleDomainChanged(oldValue, m_strDomain);
                    NotifyPropertyChanged("Domain", oldValue, m_strDomain);
                    RaiseDomainChanged(oldValue, m_strDomain);
                }
            }
        }

        #endregion Public properties

        #region Events

        /// <summary>
        /// Occurs when the Domain property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DomainChanged;

        protected void RaiseDomainChanged(string refOldValue, string refNewValue)
        {
            // With no subscriber the event is not raised.
            if (DomainChanged != null)
            {
                DomainChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion Events

        #region Constructor

        public SharedContractReferenceModel()
        {
        }

        public SharedContractReferenceModel(ContractModel refSharedContractModel)
            : base(refSharedContractModel)
        {
            // A null contract domain leaves Domain at its initial null, with no events.
            if (refSharedContractModel.Domain != null)
            {
                Domain = refSharedContractModel.Domain;
            }
        }

        #endregion Constructor

        #region Validation methods

        /// <summary>
        /// Validates the Domain change
        /// </summary>
        protected virtual bool ValidateDomainChange(string refOldValue, string refRequestedValue)
        {
            // null replacing null is rejected like any equal pair.
            return refOldValue != refRequestedValue;
        }

        #endregion Validation methods

        #region Handle methods

        /// <summary>
        /// Occurs when the Domain property has changed
        /// </summary>
        protected virtual void HandleDomainChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion Handle methods

        #region Clone

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator = null)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            // For any other source type only the base copy is applied and Domain keeps its value.
            if (refObj is SharedContractReferenceModel)
            {
                var refSharedContractReferenceModelToCopy = refObj as SharedContractReferenceModel;
                // Assigned through the setter, so the copy raises notifications unless the domains
                // already match.
                Domain = refSharedContractReferenceModelToCopy.Domain;
            }
        }

        #endregion Clone
    }
}
