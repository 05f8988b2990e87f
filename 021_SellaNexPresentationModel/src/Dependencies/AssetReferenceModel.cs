/*
 * Holds a reference to an asset from elsewhere and adds a Domain string to what
 * ContainableVisualReferenceModel keeps. Domain is filled from the asset's Domain data when built
 * from an AssetModel, and FillPropertiesFrom copies it from another AssetReferenceModel after the
 * base copy. Every Domain change runs the same steps: an overridable validation, storing an
 * interned string, an overridable handler, the property notification and finally the DomainChanged
 * event.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Dependencies
{
    /// <summary>
    /// Reference to an exterior asset
    /// </summary>
    public class AssetReferenceModel : ContainableVisualReferenceModel
    {
        #region Protected structures

        /// <summary>
        /// Backing field for Domain; writing it directly skips the handler, the property
        /// notification and DomainChanged, so go through the setter.
        /// </summary>
        protected string m_strDomain;

        #endregion Protected structures

        #region Public properties

        /// <summary>
        /// Domain of the forein asset
        /// </summary>
        public string Domain
        {
            get { return m_strDomain; }
            set
            {
                var oldValue = m_strDomain;
                // By default only a real change passes; string != compares content, so assigning
                // an equal domain raises nothing.
                if (ValidateDomainChange(oldValue, value))
                {
                    // Interning lets equal domain strings share one instance; null is kept apart
                    // because String.Intern rejects null.
                    m_strDomain = value != null ? String.Intern(value) : null;
                    // The handler runs after the field is updated and before any listener is told,
                    // so overrides see the new value first.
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
        public event IFWPropertyChangedEventHandler<String> DomainChanged;

        protected void RaiseDomainChanged(String refOldValue, String refNewValue)
        {
            // With no subscriber the event is simply not raised.
            if (DomainChanged != null)
            {
                DomainChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        #endregion Events

        #region Constructor

        public AssetReferenceModel()
        {
        }

        public AssetReferenceModel(AssetModel refAssetModel) : base(refAssetModel)
        {
            // Data is read with "as String", so non-string data gives null, which matches the
            // field's initial null and raises nothing.
            if (refAssetModel.Domain != null)
            {
                Domain = refAssetModel.Domain.Data as String;
            }
        }

        #endregion Constructor

        #region Validation methods

        /// <summary>
        /// Validates the Domain change
        /// </summary>
        protected virtual Boolean ValidateDomainChange(String refOldValue, String refRequestedValue)
        {
            // null replacing null is rejected like any equal pair.
            return refOldValue != refRequestedValue;
        }

        #endregion Validation methods

        #region Handle methods

        /// <summary>
        /// Occurs when the Domain property has changed
        /// </summary>
        protected virtual void HandleDomainChanged(String refOldValue, String refNewValue)
        {
        }

        #endregion Handle methods

        #region Clone

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator = null)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            // For any other source type only the base copy is applied and Domain keeps its value.
            if (refObj is AssetReferenceModel)
            {
                var refAssetReferenceModelToCopy = refObj as AssetReferenceModel;
                // Assigned through the setter, so the copy raises notifications unless the domains
                // already match.
                Domain = refAssetReferenceModelToCopy.Domain;
            }
        }

        #endregion Clone
    }
}
