/*
 * Defines a trigger argument whose value is compared with a named trigger parameter using a
 * comparison operator. TriggerParameterName and TriggerConditionType follow one setter pattern:
 * skip equal values, store, run an overridable Handle hook, notify bindings by name, then raise a
 * typed event carrying the old and new values. The constructor fills in the name, parameter name,
 * operator, description and value type. CreateDesignTriggerArgument then turns this definition
 * into a DesignConditionTriggerArgumentVM tied to a given trigger.
 */
using System;
using SellaNex.Collections;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignConditionTriggerArgumentDefinitionVM : DesignTriggerArgumentDefinitionVM
    {
        #region TriggerParameterName

        /// <summary>
        /// Initialized to an empty string rather than null, so the getter returns null only after
        /// null has been assigned.
        /// </summary>
        protected string m_refTriggerParameterName = "";
        public string TriggerParameterName
        {
            get { return m_refTriggerParameterName; }
            // String != compares values ordinally, so assigning an equal string raises nothing.
            // The hook runs before NotifyPropertyChanged so any derived state is current when
            // bindings re-read the value.
            set
            {
                string refOldValue = m_refTriggerParameterName;
                if (m_refTriggerParameterName != value)
                {
                    m_refTriggerParameterName = value;
                    HandleTriggerParameterNameChanged(refOldValue, m_refTriggerParameterName);  // Update internal information before notifying 
                    NotifyPropertyChanged("TriggerParameterName");
                    RaiseTriggerParameterNameChanged(refOldValue, m_refTriggerParameterName);
                }
            }
        }

        /**
        * Event triggered when \ref TriggerParameterName has been modified.
        */
        public event IFWPropertyChangedEventHandler<string> TriggerParameterNameChanged;
        protected void RaiseTriggerParameterNameChanged(string refOldValue, string refNewValue)
        {
            if (TriggerParameterNameChanged != null)
                TriggerParameterNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion

        #region TriggerConditionType

        /// <summary>
        /// Holds the enum's default value until the constructor assigns the operator.
        /// </summary>
        protected ComparisonConditionOperator m_refTriggerConditionType;
        public ComparisonConditionOperator TriggerConditionType
        {
            get { return m_refTriggerConditionType; }
            // Same change pattern as TriggerParameterName; reassigning the current operator is a
            // no-op.
            set
            {
                ComparisonConditionOperator refOldValue = m_refTriggerConditionType;
                if (m_refTriggerConditionType != value)
                {
                    m_refTriggerConditionType = value;
                    HandleTriggerConditionTypeChanged(refOldValue, m_refTriggerConditionType);  // Update internal information before notifying 
                    NotifyPropertyChanged("TriggerConditionType");
                    RaiseTriggerConditionTypeChanged(refOldValue, m_refTriggerConditionType);
                }
            }
        }

        /**
        * Event triggered when \ref TriggerConditionType has been modified.
        */
        public event IFWPropertyChangedEventHandler<ComparisonConditionOperator> TriggerConditionTypeChanged;
        protected void RaiseTriggerConditionTypeChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
            if (TriggerConditionTypeChanged != null)
                TriggerConditionTypeChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionOperator>(refOldValue, refNewValue));
        }

        #endregion

        /// <summary>
        /// The base constructor stores the services locator before this body runs, which is why
        /// ServicesLocator can already be passed to ConvertType. No handler can be attached yet, so
        /// the typed events raised by these setters reach no one.
        /// </summary>
        public DesignConditionTriggerArgumentDefinitionVM(IIFWServicesLocator refServicesLocator,
                                                        IFWTypeDescriptor refType,
                                                        string strName,
                                                        string strTriggerParameterName,
                                                        ComparisonConditionOperator eTriggerConditionType,
                                                        string strDescription = "")
            : base(refServicesLocator)
        {
            Name = strName;
            TriggerParameterName = strTriggerParameterName;
            TriggerConditionType = eTriggerConditionType;

            Description = strDescription;

            // The reflected type descriptor is converted into a design type view model and
            // assigned through the ValueType setter.
            ValueType = DesignTypeVM.ConvertType(ServicesLocator, refType);
        }

        /// <summary>
        /// Empty extension point that the setter calls before notification; derived classes
        /// override it to react to a new parameter name.
        /// </summary>
        protected virtual void HandleTriggerParameterNameChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Empty hook for operator changes, with the same timing as the parameter name hook.
        /// </summary>
        protected virtual void HandleTriggerConditionTypeChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
        }

        #region DesignTriggerVM

        /// <summary>
        /// Uses the trigger's ServicesLocator rather than this definition's own, and passes this
        /// definition along to the new argument view model.
        /// </summary>
        public override DesignTriggerArgumentVM CreateDesignTriggerArgument(DesignTriggerVM refTrigger)
        {
            return new DesignConditionTriggerArgumentVM(refTrigger.ServicesLocator, refTrigger, this);
        }

        #endregion

        #region IFWDisposable

        /// <summary>
        /// Adds nothing beyond the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

    }
}
