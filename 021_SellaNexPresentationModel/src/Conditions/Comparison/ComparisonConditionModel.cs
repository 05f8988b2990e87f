/*
 * Defines a condition that compares a left and a right parameter operand using an operator. Each
 * of the three properties has the same setter pipeline: a virtual validation hook decides whether
 * the change happens, and if it does the field is stored, a virtual handler runs, a generic
 * property-change notification goes out, and a typed per-property event fires last. Subclasses
 * customise behaviour by overriding the validate and handle hooks. FillPropertiesFrom copies
 * another comparison condition into this one through the public setters, so the copy raises the
 * same events as a normal edit.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Conditions.Comparison
{
    public class ComparisonConditionModel : ConditionModel
    {
        /// <summary>
        /// Backing field for Operator; write through the property so that validation and change
        /// events are not skipped.
        /// </summary>
        protected ComparisonConditionOperator m_refOperator;

        public ComparisonConditionOperator Operator
        {
            get { return m_refOperator; }
            set
            {
                ComparisonConditionOperator refOldValue = m_refOperator;

                // The default validation rejects an unchanged value, so assigning the current
                // operator again is a no-op and raises no notifications.
                if (this.ValidateOperatorChange(refOldValue, value))
                {
                    m_refOperator = value;
                    // The hook runs after the field is stored, so overrides that read Operator
                    // already see the new value before any listener is notified.
                    this.HandleOperatorChanged(refOldValue, m_refOperator);
                    this.NotifyPropertyChanged("Operator", refOldValue, value);
                    this.RaiseOperatorChanged(refOldValue, m_refOperator);
                }
            }
        }

        /// <summary>
        /// Raised after the generic NotifyPropertyChanged, carrying both the old and the new
        /// operator.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ComparisonConditionOperator> OperatorChanged;

        protected void RaiseOperatorChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
            if (this.OperatorChanged != null)
            {
                IFWPropertyChangedEventArgs<ComparisonConditionOperator> eventArgs = new IFWPropertyChangedEventArgs<ComparisonConditionOperator>(refOldValue, refNewValue);
                this.OperatorChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Override to veto or allow a change; returning true even for equal values would make
        /// same-value assignments raise events.
        /// </summary>
        protected virtual bool ValidateOperatorChange(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty extension point that subclasses can use to react to an operator change before
        /// notifications go out.
        /// </summary>
        protected virtual void HandleOperatorChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {

        }

        /// <summary>
        /// Backing field for LeftOperand; it may be null, for example right after construction.
        /// </summary>
        protected AbstractParameterModel m_refLeftOperand;

        [IFWRegisterChild()]
        public AbstractParameterModel LeftOperand
        {
            get { return m_refLeftOperand; }
            set
            {
                AbstractParameterModel refOldValue = m_refLeftOperand;

                // The default check compares with != on the reference type, so assigning the same
                // instance is ignored while a different but equal instance still counts as a
                // change.
                if (this.ValidateLeftOperandChange(refOldValue, value))
                {
                    m_refLeftOperand = value;
                    // Runs before both notifications, so an override can adjust related state that
                    // listeners will then observe.
                    this.HandleLeftOperandChanged(refOldValue, m_refLeftOperand);
                    this.NotifyPropertyChanged("LeftOperand", refOldValue, value);
                    this.RaiseLeftOperandChanged(refOldValue, m_refLeftOperand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<AbstractParameterModel> LeftOperandChanged;

        protected void RaiseLeftOperandChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            if (this.LeftOperandChanged != null)
            {
                IFWPropertyChangedEventArgs<AbstractParameterModel> eventArgs = new IFWPropertyChangedEventArgs<AbstractParameterModel>(refOldValue, refNewValue);
                this.LeftOperandChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Default rule: a change happens only when the requested reference differs from the
        /// current one; null to null is skipped.
        /// </summary>
        protected virtual bool ValidateLeftOperandChange(AbstractParameterModel refOldValue, AbstractParameterModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleLeftOperandChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {

        }

        /// <summary>
        /// Backing field for RightOperand, handled in the same way as the left operand.
        /// </summary>
        protected AbstractParameterModel m_refRightOperand;

        [IFWRegisterChild()]
        public AbstractParameterModel RightOperand
        {
            get { return m_refRightOperand; }
            set
            {
                AbstractParameterModel refOldValue = m_refRightOperand;

                // Same validate, store, handle, notify and raise order as LeftOperand.
                if (this.ValidateRightOperandChange(refOldValue, value))
                {
                    m_refRightOperand = value;
                    this.HandleRightOperandChanged(refOldValue, m_refRightOperand);
                    this.NotifyPropertyChanged("RightOperand", refOldValue, value);
                    this.RaiseRightOperandChanged(refOldValue, m_refRightOperand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<AbstractParameterModel> RightOperandChanged;

        protected void RaiseRightOperandChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            if (this.RightOperandChanged != null)
            {
                IFWPropertyChangedEventArgs<AbstractParameterModel> eventArgs = new IFWPropertyChangedEventArgs<AbstractParameterModel>(refOldValue, refNewValue);
                this.RightOperandChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Subclasses may override this to restrict which right operands are accepted.
        /// </summary>
        protected virtual bool ValidateRightOperandChange(AbstractParameterModel refOldValue, AbstractParameterModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleRightOperandChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {

        }

        /// <summary>
        /// Base data is copied first, then the operator and the operands, so the base part is
        /// already filled in when the operand setters and their hooks run.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ComparisonConditionModel)
            {
                var refModel = refObj as ComparisonConditionModel;
                // Goes through the setter, so the operator validation and events apply during a
                // copy as well.
                this.Operator = refModel.Operator;

                // When the source operand is null this operand is left as it was; it is not
                // cleared.
                if (refModel.LeftOperand != null)
                {
                    // The operand is cloned with the services locator instead of shared, so later
                    // edits to the source's operand do not affect this copy.
                    this.LeftOperand = refModel.LeftOperand.Clone(refServicesLocator) as AbstractParameterModel;
                }
                
                if (refModel.RightOperand != null)
                {
                    this.RightOperand = refModel.RightOperand.Clone(refServicesLocator) as AbstractParameterModel;
                }
            }
        }
    }
}
