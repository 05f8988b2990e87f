using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// Property value that takes its data from a resource reference; Data returns the Resource
    /// reference itself, not a resolved value.
    /// </summary>
    public class ResourceReferencePropertyValueModel : PropertyValueModel
    {
        #region Protected structures

        /// <summary>
        /// The field holds the child reference, registered through the attribute on Resource, and
        /// cloned rather than shared when this value is copied.
        /// </summary>
        protected ResourceReferenceModel m_refResource;

        #endregion Protected structures

        #region Public properties

        public override object Data
        {
            get { return Resource; }
        }

        /// <summary>
        /// Reference of the resource that this property uses when retrieving its value
        /// </summary>
        [IFWRegisterChild]
        public ResourceReferenceModel Resource
        {
            get { return m_refResource; }
            set
            {
                var oldValue = m_refResource;
                // When validation accepts a change, the hook, the property notification and
                // ResourceChanged run in that order, and DataChanged is raised last because Data
                // mirrors Resource.
                if (ValidateResourceChange(oldValue, value))
                {
                    m_refResource = value;
                    HandleResourceChanged(oldValue, m_refResource);
                    NotifyPropertyChanged("Resource", oldValue, value);
                    RaiseResourceChanged(oldValue, m_refResource);
                    // DataChanged is raised after ResourceChanged so that Data consumers only see
                    // the change once the typed listeners have been told.
                    RaiseDataChanged();
                }
            }
        }

        #endregion Public properties

        #region Events

        /// <summary>
        /// Occurs when the Resource property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<ResourceReferenceModel> ResourceChanged;

        protected void RaiseResourceChanged(ResourceReferenceModel refOldValue, ResourceReferenceModel refNewValue)
        {
            if (ResourceChanged != null)
            {
                ResourceChanged(this, new IFWPropertyChangedEventArgs<ResourceReferenceModel>(refOldValue, refNewValue));
            }
        }

        #endregion Events

        #region Validation methods

        /// <summary>
        /// Validates the property resource change
        /// </summary>
        protected virtual bool ValidateResourceChange(ResourceReferenceModel refOldValue, ResourceReferenceModel refRequestedValue)
        {
            // By default only a different instance counts as a change.
            return refOldValue != refRequestedValue;
        }

        #endregion Validation methods

        #region Handle methods

        /// <summary>
        /// Occurs when the Resource property has changed
        /// </summary>
        /// <param name="refOldValue">The replaced resource</param>
        /// <param name="refNewValue">The new resource</param>
        protected virtual void HandleResourceChanged(ResourceReferenceModel refOldValue, ResourceReferenceModel refNewValue)
        {
        }

        #endregion Handle methods

        #region Clone

        /// <summary>
        /// The source's resource reference is cloned with the same services locator, so the copy
        /// owns a separate reference; a source with a null Resource gives a copy with a null Resource.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator = null)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ResourceReferencePropertyValueModel)
            {
                var refResourceReferencePropertyValueModelToCopy = refObj as ResourceReferencePropertyValueModel;
                Resource = refResourceReferencePropertyValueModelToCopy.Resource != null
                    ? refResourceReferencePropertyValueModelToCopy.Resource.Clone(refServicesLocator) as ResourceReferenceModel
                    : null;
            }
        }

        #endregion Clone

        #region Constructor

        /// <summary>
        /// Resource starts null, so Data is null until a reference is assigned.
        /// </summary>
        public ResourceReferencePropertyValueModel(){}

        #endregion
    }
}
