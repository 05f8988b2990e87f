/*
 * Wraps a property model as a bindable list entry with an inclusion flag and a description. The
 * description is the property's name, followed by its explicit value when the property holds a
 * plain value model. Setters notify only when the value actually changes.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Composer.Common.Dialogs
{
    public class MashupAliasPropertyDefinition : IFWViewModel
    {       
        protected bool m_refIsIncluded;
        protected PropertyModel m_refProperty;

        public bool IsIncluded
        {
            get { return m_refIsIncluded; }
            set
            {
                bool oldValue = m_refIsIncluded;
                if (oldValue != value)
                {
                    m_refIsIncluded = value;
                    NotifyPropertyChanged("IsIncluded");
                }
            }
        }

        protected string m_refDescription = "";

        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string oldValue = m_refDescription;
                if (oldValue != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public PropertyModel Property
        {
            get { return m_refProperty; }
            set
            {
                PropertyModel oldValue = m_refProperty;
                if (oldValue != value)
                {
                    m_refProperty = value;
                    NotifyPropertyChanged("Property");
                }
            }
        }

        /// <summary>
        /// The property's Name is read without a null check, so refProperty must not be null.
        /// </summary>
        public MashupAliasPropertyDefinition(PropertyModel refProperty)
        {
            IsIncluded = false;
            Description = refProperty.Name;

            // Only values of this model type add a value suffix; any other kind of value leaves
            // the description as the bare name.
            if (refProperty.Value is ValuePropertyValueModel)
            {
                // A property named Width whose explicit value is 100 gets the description Width :
                // 100.
                Description += " : " + (refProperty.Value as ValuePropertyValueModel).ExplicitValue;
            }

            this.Property = refProperty;
        }
    }
}
