/*
 * Resolves, for a converter reference context, the converter binding value held by the parent
 * reference node and, inside it, the converter input named by the context's parameter. The binding
 * value is read from the parent's property, trigger argument, trigger condition argument or action
 * argument, depending on the parent's node type. It is used only when that value is a
 * DesignConverterBindingValueVM. The binding value is re-read when the parent node or the
 * reference context changes, and the input is re-read when the binding value changes or the
 * context raises ParameterChanged. Each setter runs its Handle...Changed method before notifying,
 * and each held object keeps a named reference until it is replaced.
 */
using System.Linq;


using SellaNex.MVVM.ViewModel;

using SellaNex.Presentation.Model.Model.ReferenceContext;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignConverterReferenceNodeVM : DesignReferenceNodeVM<ConverterReferenceContext>
    {
        #region DesignConverterBindingValue

        /// <summary>
        /// First link; the converter input is always looked up inside it and is cleared when it is
        /// replaced.
        /// </summary>
        protected DesignConverterBindingValueVM m_refDesignConverterBindingValue;

        public DesignConverterBindingValueVM DesignConverterBindingValue
        {
            get { return m_refDesignConverterBindingValue; }
            set
            {
                DesignConverterBindingValueVM refOldValue = m_refDesignConverterBindingValue;

                // The handler runs before the notifications, so listeners see DesignConverterInput
                // already recomputed for the new binding value.
                if (DesignConverterBindingValue != value)
                {
                    m_refDesignConverterBindingValue = value;
                    HandleDesignConverterBindingValueChanged(refOldValue, m_refDesignConverterBindingValue);


                    NotifyPropertyChanged("DesignConverterBindingValue");
                    RaiseConverterBindingValueChanged(refOldValue, m_refDesignConverterBindingValue);
                }
            }
        }

        /// <summary>
        /// Carries both the old and the new value, unlike the name-only NotifyPropertyChanged call.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterBindingValueVM> DesignConverterBindingValueChanged;
        protected void RaiseConverterBindingValueChanged(DesignConverterBindingValueVM refOldValue, DesignConverterBindingValueVM refNewValue)
        {
            if (DesignConverterBindingValueChanged != null)
            {
                DesignConverterBindingValueChanged(this, new IFWPropertyChangedEventArgs<DesignConverterBindingValueVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DesignConverterInput

        /// <summary>
        /// Input of the current binding value whose parameter name equals
        /// ReferenceContext.Parameter, or null.
        /// </summary>
        protected DesignConverterInputVM m_refDesignConverterInput;

        public DesignConverterInputVM DesignConverterInput
        {
            get { return m_refDesignConverterInput; }
            set
            {
                DesignConverterInputVM refOldValue = m_refDesignConverterInput;

                // The reference is moved before the notifications are sent.
                if (DesignConverterInput != value)
                {
                    m_refDesignConverterInput = value;
                    HandleDesignConverterInputChanged(refOldValue, m_refDesignConverterInput);


                    NotifyPropertyChanged("DesignConverterInput");
                    RaiseDesignConverterInputChanged(refOldValue, m_refDesignConverterInput);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignConverterInputVM> DesignConverterInputChanged;
        protected void RaiseDesignConverterInputChanged(DesignConverterInputVM refOldValue, DesignConverterInputVM refNewValue)
        {
            if (DesignConverterInputChanged != null)
            {
                DesignConverterInputChanged(this, new IFWPropertyChangedEventArgs<DesignConverterInputVM>(refOldValue, refNewValue));
            }
        }

        #endregion


        public DesignConverterReferenceNodeVM(IIFWServicesLocator refServicesLocator, ConverterReferenceContext refReferenceContext) : base(refServicesLocator, refReferenceContext) { }

        #region Methods

        #region Event Handlers

        /// <summary>
        /// Attached in HandleReferenceContextChanged; a changed parameter name selects another
        /// input of the same binding value.
        /// </summary>
        protected void OnReferenceContextParameterChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateConverterInput();
        }

        #endregion

        /// <summary>
        /// Replacing the binding value clears the input first, releasing its reference, and only
        /// then releases the old binding value. A new one is referenced and its input is looked up
        /// right away.
        /// </summary>
        protected virtual void HandleDesignConverterBindingValueChanged(DesignConverterBindingValueVM refOldValue, DesignConverterBindingValueVM refNewValue)
        {
            if (refOldValue != null)
            {
                DesignConverterInput = null;
                refOldValue.RemoveReference("DCRN_HCBVC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCRN_HCBVC");
                UpdateConverterInput();
            }
        }

        /// <summary>
        /// Only moves the named reference; nothing further depends on the input here.
        /// </summary>
        protected virtual void HandleDesignConverterInputChanged(DesignConverterInputVM refOldValue, DesignConverterInputVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DCRN_HDCIC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCRN_HDCIC");
            }
        }

        /// <summary>
        /// A new parent can expose a different binding value, or none, so it is re-read after the
        /// base handling; a null parent clears it.
        /// </summary>
        protected override void HandleParentNodeChanged(IDesignReferenceNode refOldValue, IDesignReferenceNode refNewValue)
        {
            base.HandleParentNodeChanged(refOldValue, refNewValue);
            UpdateConverterBindingValue();
        }

        /// <summary>
        /// Old context: the binding value is cleared, which clears the input, and the parameter
        /// handler is detached. New context: subscribe first, then re-read the binding value from
        /// the parent.
        /// </summary>
        protected override void HandleReferenceContextChanged(ConverterReferenceContext refOldValue, ConverterReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                DesignConverterBindingValue = null;
                refOldValue.ParameterChanged -= OnReferenceContextParameterChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ParameterChanged += OnReferenceContextParameterChanged;
                UpdateConverterBindingValue();
            }
        }

        /// <summary>
        /// Each supported parent type exposes its value through a different property, so the branch
        /// for the parent's type checks that the value exists and is a converter binding value.
        /// Example: with a DesignActionArgumentReferenceNodeVM parent whose
        /// DesignActionArgument.Value is a DesignConverterBindingValueVM, that value is taken. If
        /// the argument is null, its Value has another type, or the parent is any other node type,
        /// the flag stays false and the binding value is cleared.
        /// </summary>
        protected void UpdateConverterBindingValue()
        {
            bool bIsDesignConverterBindingValueUpdated = false;

            if (ParentNode != null)
            {
                if (ParentNode is DesignCompositePropertyReferenceNodeVM)
                {
                    DesignCompositePropertyReferenceNodeVM refDesignCompositePropertyRef = ParentNode as DesignCompositePropertyReferenceNodeVM;

                    if (refDesignCompositePropertyRef.DesignProperty != null
                        && refDesignCompositePropertyRef.DesignProperty.Value != null
                        && refDesignCompositePropertyRef.DesignProperty.Value is DesignConverterBindingValueVM)
                    {
                        DesignConverterBindingValue = refDesignCompositePropertyRef.DesignProperty.Value as DesignConverterBindingValueVM;
                        bIsDesignConverterBindingValueUpdated = true;
                    }
                }
                else if (ParentNode is DesignTriggerArgumentReferenceNodeVM)
                {
                    DesignTriggerArgumentReferenceNodeVM refDesignTriggerArgumentRef = ParentNode as DesignTriggerArgumentReferenceNodeVM;

                    if (refDesignTriggerArgumentRef.DesignTriggerArgument != null
                        && refDesignTriggerArgumentRef.DesignTriggerArgument.Value != null
                        && refDesignTriggerArgumentRef.DesignTriggerArgument.Value is DesignConverterBindingValueVM)
                    {
                        DesignConverterBindingValue = refDesignTriggerArgumentRef.DesignTriggerArgument.Value as DesignConverterBindingValueVM;
                        bIsDesignConverterBindingValueUpdated = true;
                    }
                }
                else if (ParentNode is DesignTriggerConditionArgumentReferenceNodeVM)
                {
                    DesignTriggerConditionArgumentReferenceNodeVM refDesignTriggerConditionArgumentRef = ParentNode as DesignTriggerConditionArgumentReferenceNodeVM;

                    if (refDesignTriggerConditionArgumentRef.DesignTriggerConditionArgument != null
                        && refDesignTriggerConditionArgumentRef.DesignTriggerConditionArgument.Value != null
                        && refDesignTriggerConditionArgumentRef.DesignTriggerConditionArgument.Value is DesignConverterBindingValueVM)
                    {
                        DesignConverterBindingValue = refDesignTriggerConditionArgumentRef.DesignTriggerConditionArgument.Value as DesignConverterBindingValueVM;
                        bIsDesignConverterBindingValueUpdated = true;
                    }
                }
                else if (ParentNode is DesignActionArgumentReferenceNodeVM)
                {
                    DesignActionArgumentReferenceNodeVM refDesignActionArgumentRef = ParentNode as DesignActionArgumentReferenceNodeVM;

                    if (refDesignActionArgumentRef.DesignActionArgument != null
                        && refDesignActionArgumentRef.DesignActionArgument.Value != null
                        && refDesignActionArgumentRef.DesignActionArgument.Value is DesignConverterBindingValueVM)
                    {
                        DesignConverterBindingValue = refDesignActionArgumentRef.DesignActionArgument.Value as DesignConverterBindingValueVM;
                        bIsDesignConverterBindingValueUpdated = true;
                    }
                }
            }

            // Setting null cascades through HandleDesignConverterBindingValueChanged and clears
            // the input as well.
            if (!bIsDesignConverterBindingValueUpdated)
            {
                DesignConverterBindingValue = null;
            }
        }

        /// <summary>
        /// Matches each input's definition ParameterInfo.Name against ReferenceContext.Parameter,
        /// and FirstOrDefault yields null when nothing matches. A blank parameter, a missing
        /// binding value or no context also clears the input.
        /// </summary>
        protected void UpdateConverterInput()
        {
            if (DesignConverterBindingValue != null && ReferenceContext != null)
            {
                if (!string.IsNullOrWhiteSpace(ReferenceContext.Parameter))
                {
                    DesignConverterInput = DesignConverterBindingValue.Inputs.Where(item => (item.Definition as DesignConverterInputDefinitionVM).ParameterInfo.Name == ReferenceContext.Parameter).FirstOrDefault();
                }
                else
                {
                    DesignConverterInput = null;
                }
            }
            else
            {
                DesignConverterInput = null;
            }
        }

        #endregion
    }
}
