/*
 * Holds an attribute value whose content is a resource model, and exposes that resource's
 * RuntimeData as the generic Value. Assigning StringValue runs a fixed sequence: validate against
 * the current reference, store, release the old resource, notify bindings, then raise
 * StringValueChanged with the old and new values. Dispose goes through the same setter with null,
 * so the old resource is released and listeners are told before the base disposes.
 */
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.DataModel.Attributes
{
    public class IFWStringAttributeValueModel : IFWAbstractAttributeValueModel 
    {
        #region Fields

        protected IIFWResourceModel m_refStringValue;

        #endregion


        #region Properties

        public override object Value 
        {
            // Null when no resource is assigned; otherwise the resource's RuntimeData, which may
            // itself be null.
            get { return ((StringValue != null) ? StringValue.RuntimeData : null); }
        }

        public override IIFWResourceModel ValueResourceModel 
        {
            get { return StringValue; }
        }

        public IIFWResourceModel StringValue
        {
            get { return m_refStringValue; }
            set 
            {
                // The old reference is captured before the field is overwritten, so the handler
                // and the event still receive it.
                IIFWResourceModel refValue = m_refStringValue;

                if(ValidateStringValueChange(refValue, value))
                {
                    m_refStringValue = value;
                    HandleStringValueChanged(refValue, m_refStringValue);
                    NotifyPropertyChanged("StringValue");
                    RaiseStringValueChanged(refValue, m_refStringValue);
                }
            }
        }

        #endregion


        #region Events

        public event IFWPropertyChangedEventHandler<IIFWResourceModel> StringValueChanged;

        protected void RaiseStringValueChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (StringValueChanged != null)
                StringValueChanged(this, new IFWPropertyChangedEventArgs<IIFWResourceModel>(refOldValue, refNewValue));
        }

        #endregion


        #region Methods

        protected virtual bool ValidateStringValueChange(IIFWResourceModel refOldValue, IIFWResourceModel refRequestedValue)
        {
            // Reassigning the same reference is a no-op: no handler, notification or event runs.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleStringValueChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (refOldValue != null)
            {
                // Only the outgoing resource is changed: its ServicesLocator is cleared, and the
                // incoming one keeps whatever it has.
                refOldValue.ServicesLocator = null;
            }
        }

        public override void Dispose()
        {
            // If StringValue is already null, the setter's validation rejects the change, so no
            // events fire before the base disposes.
            StringValue = null;
            base.Dispose();
        }

        #endregion 
    }
}
