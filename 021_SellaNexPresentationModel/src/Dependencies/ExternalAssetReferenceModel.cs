/*
 * Holds a dependency reference to an external asset: a descriptor property value and the asset's
 * name, both copied from an ExternalAssetModel when built from one. Each property setter runs the
 * same steps in order. A virtual validate hook decides whether to go on, then the field is stored
 * and a virtual handle hook runs. Then the generic property-change notification fires, and last
 * the typed change event is raised. Subclasses change this behaviour by overriding the validate
 * and handle hooks.
 */
using System;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;


using System.Windows;

using SellaNex.Presentation.Model.Contracts;



using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Model.Dependencies
{
    public class ExternalAssetReferenceModel : CompositeReferenceModel
    {
        #region Variables Members

        /// <summary>
        /// Backing field for Descriptor; it stays null until the constructor or a caller assigns
        /// one.
        /// </summary>
        protected PropertyValueModel m_strDescriptor = null;

        protected string m_strExternalAssetName;

        #endregion	// Variables Members

        #region Ctor and static builder

        public ExternalAssetReferenceModel()
            : base()
        {
        }

        /// <summary>
        /// Builds the reference from an asset: the descriptor is taken as a clone rather than
        /// shared, and the name is copied. The asset argument must not be null, since its members
        /// are read directly.
        /// </summary>
        public ExternalAssetReferenceModel(ExternalAssetModel refExternalAssetModel)
            : base(refExternalAssetModel)
        {
            if (refExternalAssetModel.DescriptorPath != null)
            {
                // Visual, external-asset and binding property values are refused; any other
                // descriptor kind is accepted. For example, a BindingPropertyValueModel descriptor
                // makes the constructor throw before ExternalAssetName is ever set.
                if (!(refExternalAssetModel.DescriptorPath is VisualPropertyValueModel) &&
                    !(refExternalAssetModel.DescriptorPath is ExternalAssetPropertyValueModel) &&
                    !(refExternalAssetModel.DescriptorPath is BindingPropertyValueModel))
                {
                    // Clone is given a null services locator; the as-cast leaves Descriptor null
                    // if the clone is not a PropertyValueModel.
                    Descriptor = refExternalAssetModel.DescriptorPath.Clone(null) as PropertyValueModel;
                }
                else
                {
                    throw new Exception("Cannot reference a binding external asset descriptor as a dependency");
                }
            }
            else
            {
                // This goes through the setter, which by default does nothing here because the
                // field already starts null.
                Descriptor = null;
            }

            ExternalAssetName = refExternalAssetModel.ExternalAssetName;
        }
        #endregion

        #region Interface INotifyPropertyChanged

        public PropertyValueModel Descriptor
        {
            get { return m_strDescriptor; }
            set
            {
                PropertyValueModel refOldValue = this.m_strDescriptor;

                // When validation rejects the value, nothing is stored and no notification or
                // event fires.
                if (ValidateDescriptorChange(refOldValue, value))
                {
                    this.m_strDescriptor = value;

                    // The hook runs after the field is updated, so overrides that read Descriptor
                    // see the new value, and it runs before any listener is notified.
                    this.HandleDescriptorChanged(refOldValue, this.m_strDescriptor);

                    this.NotifyPropertyChanged("Descriptor", refOldValue, this.m_strDescriptor);

                    this.RaiseDescriptorChanged(refOldValue, this.m_strDescriptor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertyValueModel> DescriptorChanged;
        protected void RaiseDescriptorChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            IFWPropertyChangedEventHandler<PropertyValueModel> refLocalHandler = DescriptorChanged;
            if (refLocalHandler != null)
                refLocalHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
        }

        public string ExternalAssetName
        {
            get { return m_strExternalAssetName; }
            set
            {
                string refOldValue = this.m_strExternalAssetName;

                if (ValidateExternalAssetNameChange(refOldValue, value))
                {
                    // Non-null names are interned, so equal names share one string instance.
                    this.m_strExternalAssetName = value == null ?
                                null :
                                string.Intern(value);

                    this.HandleExternalAssetNameChanged(refOldValue, this.m_strExternalAssetName);

                    this.NotifyPropertyChanged("ExternalAssetName", refOldValue, this.m_strExternalAssetName);

                    this.RaiseExternalAssetNameChanged(refOldValue, this.m_strExternalAssetName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ExternalAssetNameChanged;
        protected void RaiseExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> refLocalHandler = ExternalAssetNameChanged;
            if (refLocalHandler != null)
                refLocalHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion	// Interface INotifyPropertyChanged

        #region Methods

        /// <summary>
        /// By default only a different reference is accepted, so assigning the same object again
        /// raises no events. Equal but distinct objects still count as a change.
        /// </summary>
        protected virtual bool ValidateDescriptorChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Strings compare by value here, so assigning an equal name is ignored.
        /// </summary>
        protected virtual bool ValidateExternalAssetNameChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty hook for subclasses, called between storing the new descriptor and notifying
        /// listeners.
        /// </summary>
        protected virtual void HandleDescriptorChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {

        }
        protected virtual void HandleExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion
    }
}
