using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.DataModel.MetaModel.Attributes;

namespace SellaNex.DataModel.Attributes
{
    /// <summary>
    /// Base class of the value of an attribute
    /// </summary>
    public abstract class IFWAbstractAttributeValueModel : IFWViewModel
    {
        protected IFWAbstractAttributeMetaModel m_refMetaModel;

        /// <summary>
        /// The value of the attribute
        /// </summary>
        public abstract object Value { get; }

        /// <summary>
        /// The meta model describing the attribute
        /// </summary>
        public IFWAbstractAttributeMetaModel MetaModel
        {
            get { return m_refMetaModel; }
            set
            {
                // Compares by reference (or by an overloaded operator if the meta model defines
                // one); assigning the same instance again raises nothing.
                if (m_refMetaModel != value)
                {
                    m_refMetaModel = value;
                    NotifyPropertyChanged("MetaModel");
                }
            }
        }

        /// <summary>
        /// The resource model of the value, null by default
        /// </summary>
        public virtual IIFWResourceModel ValueResourceModel
        {
            get { return null; }
        }

        /// <summary>
        /// Raised when the value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> ValueChanged;

        /// <summary>
        /// Notify the change of the value
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseValueChanged(object refOldValue, object refNewValue)
        {
            // WPF bindings to "Value" get notified first, then typed subscribers get the old and
            // new values.
            NotifyPropertyChanged("Value");
            // The handler is read twice; a subscriber removed on another thread in between could
            // leave it null on the second read.
            if (ValueChanged != null)
                ValueChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
        }
    }
}
