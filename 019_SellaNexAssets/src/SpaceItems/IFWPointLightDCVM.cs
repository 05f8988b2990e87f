/*
 * Gives a light view-model a single editable Range value that starts at 50. Its setter uses the
 * same sequence as the other light properties: ignore an equal value, store it, call an
 * overridable hook, send the name-based notice, then raise a typed event with the old and new
 * values.
 */
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.SpaceItems
{
    [IFWDomainComponentDefinition(Name = "Point light", DefaultContractType = typeof(IIFWPointLightContract))]
    [IFWComposer(DisplayedName = "Point light", IsBrowsable = true)]
    public class IFWPointLightDCVM : IFWLightDCVM, IIFWPointLightContract
    {
        /// <summary>
        /// Any double is accepted, including zero or negative numbers; nothing here clamps or
        /// checks the range.
        /// </summary>
        protected double m_refRange = 50;

        [IFWComposer(DisplayedName = "Range", Category = "Light", IsBrowsable = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double Range
        {
            get { return m_refRange; }
            set
            {
                double refOldValue = m_refRange;
                if (refOldValue == value)
                    return;

                m_refRange = value;
                HandleRangeChanged(refOldValue, m_refRange);
                this.NotifyPropertyChanged("Range");

                RaiseRangeChanged(refOldValue, m_refRange);
            }
        }

        protected virtual void HandleRangeChanged(double refOldValue, double refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<double> RangeChanged;

        protected void RaiseRangeChanged(double refOldValue, double refNewValue)
        {
            // Listeners get both the old and the new value, so they need not cache the previous
            // range themselves.
            if (this.RangeChanged != null)
                this.RangeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
    }
}
