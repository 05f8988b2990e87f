using System;
using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Contracts;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Model.Properties;

namespace SellaNex.Presentation.Model.Parameters
{
    /// <summary>
    /// IFW Object Model -> Parameters -> ValueParameterModel
    /// </summary>
    public class ValueParameterModel : AbstractParameterModel
    {
        #region Properties
        /// <summary>
        /// Value
        /// </summary>
        [IFWRegisterChild]
        public PropertyValueModel Value
        {
            get
            {
                return m_refValue;
            }
            set
            {
                PropertyValueModel value_old = m_refValue;
                if (ValidateValueChange(value_old, value))
                {
                    m_refValue = value;

                    HandleValueChanged(value_old, m_refValue);

                    NotifyPropertyChanged("Value", value_old, value);
                    RaiseValueChanged(value_old, m_refValue);
                }
            }
        }
        /// <summary>
        /// Internal field of <link>Value</link>.
        /// </summary>
        protected PropertyValueModel m_refValue;

        /// <summary>
        /// Raised when Value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueChanged;

        /// <summary>
        /// Raises the Value changed event (<link>IFWPropertyChangedEventHandler</link>)
        /// </summary>
        protected void RaiseValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked before the Value changes to check if the change is valide and should be done or not.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new request value.</param>
        /// <returns>True if the Value could changed to refRequestedValue value; false otherwise.</returns>
        protected virtual bool ValidateValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Invoked when the <link>Value</link> has changed to do some action if needed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // Unset the reference context
            if (refOldValue != null)
            {
                // The old value is detached from this parameter's context first, so it no longer
                // resolves against a parameter it has left.
                refOldValue.UnsetInheritedReferenceContext();
            }

            // Update the local reference context
            UpdateLocalReferenceContext();

            // Set the reference context
            if (refNewValue != null)
            {
                // The new value inherits the context only after the local context has been
                // recomputed for it. This is because which kinds of Value get a context depends on
                // the Value's type.
                refNewValue.SetInheritedReferenceContext(ReferenceContext);
            }
        }

        /// <summary>
        /// Invoked when any ancestor has changed to allow deriving classes to act in consequence if needed.
        /// </summary>
        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();

            //Update reference context
            UpdateLocalReferenceContext();
        }


        /// <summary>
        /// Invoked when the ReferenceContext property has changed to do some action if needed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            // Every later change of the effective context is pushed down to the current value,
            // keeping the child in step without waiting for it to be replaced.
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (Value != null)
            {
                Value.SetInheritedReferenceContext(refNewValue);
            }
        }

        /// <summary>
        /// Updates the **LocalReferenceContext** property
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            //Define the local reference context
            bool bAPresent = false;

            // Is inside a presentation model (i.e not inside a context)
            if (ModelsTreeRoot is PresentationModel && Value != null)
            {
                // Check property Type
                if (Value is VisualPropertyValueModel
                    || Value is ExternalAssetPropertyValueModel
                    || Value is ConvertedPropertyValueModel
                    || Value is ResourcePropertyValueModel
                    || Value is CMSResourcePropertyValueModel
                    || (Value is BindingPropertyValueModel
                        && (Value as BindingPropertyValueModel).IsBinding == true))
                {
                    // Parent is captured once here. The action branch below reads Parent again.
                    IFWTreeViewModel father = Parent;

                    //This value is parameters of comparison condition
                    if (father is ComparisonConditionModel)
                    {
                        ComparisonConditionModel refComparisonCondition = father as ComparisonConditionModel;
                        // The operand defaults to left when this parameter is neither operand of
                        // the comparison.
                        OperandTypes eCurrentOperand = OperandTypes.eLeft;
                        if (refComparisonCondition.LeftOperand == this)
                        {
                            eCurrentOperand = OperandTypes.eLeft;
                        }
                        else if (refComparisonCondition.RightOperand == this)
                        {
                            eCurrentOperand = OperandTypes.eRight;
                        }
                        // An existing condition argument context is updated in place rather than
                        // replaced. This keeps the same instance for whoever already holds it.
                        if (LocalReferenceContext == null
                            || !(LocalReferenceContext is TriggerConditionArgumentReferenceContext))
                        {
                            // A new context is created only when there is none or the current one
                            // is of another type.
                            LocalReferenceContext = new TriggerConditionArgumentReferenceContext(refComparisonCondition, eCurrentOperand);
                        }
                        else
                        {
                            (LocalReferenceContext as TriggerConditionArgumentReferenceContext).ComparisonCondition = refComparisonCondition;
                            (LocalReferenceContext as TriggerConditionArgumentReferenceContext).OperandType = eCurrentOperand;
                        }
                        bAPresent = true;
                    }

                    //For action delay property
                    else if (Parent is ActionModel)
                    {
                        // An existing action delay context is kept as is, even if it was built for
                        // a different ActionModel instance.
                        if (LocalReferenceContext == null
                            || !(LocalReferenceContext is ActionDelayReferenceContext))
                        {
                            LocalReferenceContext = new ActionDelayReferenceContext(Parent as ActionModel);
                        }
                        bAPresent = true;
                    }
                }
            }

            //Suppress reference Context if needed
            if (!bAPresent)
            {
                // A null Value, a root that is not a PresentationModel, an unlisted value type, or
                // any other parent all leave no context.
                LocalReferenceContext = null;
            }
        }
        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Default contructor
        /// </summary>
        public ValueParameterModel()
        {
        }
        #endregion //Constructors

        #region Management
        /// <summary>
        /// Fills the properties of the current instance with those of refObj after a clone process.
        /// </summary>
        /// <param name="refObj">The object from which to copies the properties.</param>
        /// <param name="refServicesLocator">An optional services locator.</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ValueParameterModel)
            {
                ValueParameterModel refModel = refObj as ValueParameterModel;
                // The value is reset first so the clone never keeps its own previous value when
                // the source has none. The setter detaches the old value's context.
                Value = null;
                if (refModel.Value != null)
                {
                    // The value is cloned, not shared, so the source and the copy each own a
                    // separate PropertyValueModel.
                    Value = refModel.Value.Clone(refServicesLocator) as PropertyValueModel;
                }
            }
        }

        /// <summary>
        /// Finalizes the mashup builder process by telling the object to apply the Local compilation commands.
        /// </summary>
        /// <param name="refContext">The context containing the processing rules.</param>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // The builder context may return a different instance. Assigning it through the setter
            // re-detaches and re-attaches the reference context.
            Value = refContext.ProcessPropertyValue(Value);
        }

        /// <summary>
        /// Finalizes the mashup injector process by telling the object to apply the Local compilation commands.
        /// </summary>
        /// <param name="refContext">The context containing the processing rules.</param>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            // Injection is handled the same way as building: the returned value replaces the
            // current one through the setter.
            Value = refContext.ProcessPropertyValue(Value);
        }

        /// <summary>
        /// Considers the object is about to be removed, allowing deriving classes to prepare the instance to removing (unregistering events, etc.)
        /// </summary>
        public override void PrepareRemoving()
        {
            // Base call
            base.PrepareRemoving();

            // Delete the children
            if (Value != null)
            {
                // The child is prepared before being dropped so it can release its own handlers
                // while it is still attached.
                Value.PrepareRemoving();
                // Clearing the value through the setter unsets its inherited reference context.
                Value = null;
            }
        }
        #endregion //Management
    }
}
