/*
 * Script input editor that tracks whether its current edition value is a valid expression. When
 * the base class reports an edition value change, the value's text is checked by the bound named
 * value, which must be a DesignEvalConverterScriptInputVM. The result is stored in
 * IsExpressionValid before the base handling runs. IsExpressionValid follows the same order as
 * other observable properties: store, handler, NotifyPropertyChanged, then the typed event.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Controls;
using System.Windows;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.Common.Editors
{
    public class EvalConverterScriptInputEditorVM : ConverterInputEditorVM
    {
        /// <summary>
        /// False until the first edition value change sets it.
        /// </summary>
        protected bool m_refIsExpressionValid;

        public bool IsExpressionValid
        {
            get
            {
                return m_refIsExpressionValid;
            }
            set
            {
                bool refOldValue = m_refIsExpressionValid;
                if (m_refIsExpressionValid != value)
                {
                    m_refIsExpressionValid = value;

                    HandleIsExpressionValidChanged(refOldValue, m_refIsExpressionValid);

                    this.NotifyPropertyChanged("IsExpressionValid");
                    RaiseIsExpressionValidChanged(refOldValue, m_refIsExpressionValid);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsExpressionValidChanged;

        protected void RaiseIsExpressionValidChanged(bool refOldValue, bool refNewValue)
        {
            if (IsExpressionValidChanged != null)
            {
                IsExpressionValidChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        public EvalConverterScriptInputEditorVM(IIFWServicesLocator refServicesLocator, DesignConverterInputVM refConverterInput) :
            base(refServicesLocator, refConverterInput)
        {

        }

        /// <summary>
        /// A null value counts as valid. Any other value is checked through its string form, so a
        /// number 5 is checked as "5". If DesignNamedValue is not a
        /// DesignEvalConverterScriptInputVM, the as-cast gives null and the call throws. The flag
        /// is updated before the base handler, so anything that handler triggers already sees the
        /// new validity.
        /// </summary>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            if (refNewValue != null)
            {
                IsExpressionValid = (DesignNamedValue as DesignEvalConverterScriptInputVM).IsExpressionValid(refNewValue.ToString());
            }
            else
            {
                IsExpressionValid = true;
            }
            base.HandleEditionValueChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Empty virtual hook that subclasses can override. It runs after the field is stored and
        /// before change notification.
        /// </summary>
        protected virtual void HandleIsExpressionValidChanged(bool refOldValue, bool refNewValue)
        {

        }

        protected virtual void HandleIsValueMatchingLicenceChanged(bool refOldValue, bool refNewValue)
        {

        }
    }
}
