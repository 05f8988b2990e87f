/*
 * Models one enumeration value as a pair of resource models, the Value and the Visual used to show
 * it. Both setters run the same sequence: capture the old value, store the new one, call a virtual
 * hook, raise the generic property notification, then raise a typed event carrying old and new
 * values.
 */
using SellaNex.DataModel.MetaModel.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.DataModel.MetaModel
{
    public class IFWEnumerationValueMetaModel : IFWAbstractModel
    {
        protected SellaNex.Interfaces.IIFWResourceModel m_refValue;
        public IIFWResourceModel Value
        {
            get { return m_refValue; }
            set 
            { 
                // The old value is captured before assignment so the hook and the typed event can
                // receive both sides of the change.
                IIFWResourceModel refOldValue = m_refValue;

                // != on an interface type compares references, so a distinct but equivalent
                // resource instance still counts as a change.
                if(m_refValue != value)
                {
                    m_refValue = value;

                    // The hook runs before any listener is notified, so a subclass can adjust its
                    // own state first.
                    HandleValueChanged(refOldValue, m_refValue);

                    NotifyPropertyChanged("Value");
                    RaiseValueChanged(refOldValue, m_refValue);
                }
            }
        }
            
        /// <summary>
        /// Unlike the name-only property notification, this event hands subscribers the previous
        /// and new resource.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWResourceModel> ValueChanged;
        protected void RaiseValueChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Interfaces.IIFWResourceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; when an override runs, m_refValue already holds the new value.
        /// </summary>
        protected virtual void HandleValueChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }

        protected SellaNex.Interfaces.IIFWResourceModel m_refVisual;
        public IIFWResourceModel Visual
        {
            get { return m_refVisual; }
            set
            {
                IIFWResourceModel refOldValue = m_refVisual;

                if (m_refVisual != value)
                {
                    m_refVisual = value;

                    // Same order as Value: hook first, then the property notification, then
                    // VisualChanged.
                    HandleVisualChanged(refOldValue, m_refVisual);

                    NotifyPropertyChanged("Visual");
                    RaiseVisualChanged(refOldValue, m_refVisual);
                }

            }
        }

        public event IFWPropertyChangedEventHandler<IIFWResourceModel> VisualChanged;
        protected void RaiseVisualChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Interfaces.IIFWResourceModel>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleVisualChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }

    }
}
