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
    /// IFW Object Model -> Parameters -> Argument
    /// </summary>
    public class ArgumentParameterModel : AbstractParameterModel
    {
        #region Properties
        /// <summary>
        /// ArgumentName
        /// </summary>
        public string ArgumentName
        {
            get
            {
                return m_strArgumentName;
            }
            set
            {
                string value_old = m_strArgumentName;
                if (ValidateArgumentNameChange(value_old, value))
                {
                    m_strArgumentName = value;

                    HandleArgumentNameChanged(value_old, m_strArgumentName);

                    NotifyPropertyChanged("ArgumentName", value_old, value);
                    RaiseArgumentNameChanged(value_old, m_strArgumentName);
                }
            }
        }
        /// <summary>
        /// Internal field of <link>ArgumentName</link>.
        /// </summary>
        protected string m_strArgumentName;

        /// <summary>
        /// Raised when ArgumentName has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ArgumentNameChanged;

        /// <summary>
        /// Raises the ArgumentName changed event (<link>IFWPropertyChangedEventHandler</link>)
        /// </summary>
        protected void RaiseArgumentNameChanged(string refOldValue, string refNewValue)
        {
            if (ArgumentNameChanged != null)
            {
                ArgumentNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked before the ArgumentName changes to check if the change is valide and should be done or not.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new request value.</param>
        /// <returns>True if the ArgumentName could changed to refRequestedValue value; false otherwise.</returns>
        protected virtual bool ValidateArgumentNameChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Invoked when the <link>ArgumentName</link> has changed to do some action if needed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleArgumentNameChanged(string refOldValue, string refNewValue)
        {
            // The reference context depends on the argument name, so renaming must rebuild it.
            // Otherwise the context would keep pointing at the old property path.
            UpdateLocalReferenceContext();
        }

        /// <summary>
        /// Updates the **LocalReferenceContext** property
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            // Define the local reference context
            bool bAPresent = false;

            //Is inside a presentation model (i.e not inside a context) ?;
            if (ModelsTreeRoot is PresentationModel)
            {
                // Only a tree rooted in a PresentationModel gets a context. Anywhere else,
                // bAPresent stays false and the context is cleared at the end.
                IFWTreeViewModel father = Parent;

                //Specific context for parameter of comparison condition
                if (father is ComparisonConditionModel)
                {
                    ComparisonConditionModel refComparisonCondition = father as ComparisonConditionModel;
                    // The trigger is looked up up the tree. If no trigger ancestor exists, a
                    // comparison operand ends up with no context.
                    TriggerModel refTriggerModel = FindAncestor<TriggerModel>(true);

                    //Set context
                    if (refTriggerModel != null)
                    {
                        // The operand defaults to left when this parameter is neither the
                        // LeftOperand nor the RightOperand of its parent comparison.
                        OperandTypes eCurrentOperand = OperandTypes.eLeft;
                        if (refComparisonCondition.LeftOperand == this)
                        {
                            eCurrentOperand = OperandTypes.eLeft;
                        }
                        else if (refComparisonCondition.RightOperand == this)
                        {
                            eCurrentOperand = OperandTypes.eRight;
                        }
                        // A new chain is built on every call instead of updating the old one in
                        // place. The operand context is the parent, and the trigger property
                        // context is registered below it as its bottom link.
                        TriggerConditionArgumentReferenceContext refFatherReferenceContext = new TriggerConditionArgumentReferenceContext(refComparisonCondition, eCurrentOperand);
                        // LocalReferenceContext is briefly set to the child context here and then
                        // replaced on the next steps. Anything reacting to that intermediate
                        // assignment sees the trigger context first.
                        ReferenceContext refReferenceContext = LocalReferenceContext = new TriggerPropertyReferenceContext(refTriggerModel, ArgumentName);
                        refFatherReferenceContext.RegisterChildContext(refReferenceContext);
                        refFatherReferenceContext.BottomRelativeChainContext = refReferenceContext;
                        // The final context is the comparison operand context that wraps the
                        // trigger property context.
                        LocalReferenceContext = refFatherReferenceContext;
                        bAPresent = true;
                    }
                }

                //Other cases
                else
                {
                    //Reference context is not defined or of other type
                    if (LocalReferenceContext == null
                        || !(LocalReferenceContext is TriggerPropertyReferenceContext))
                    {
                        // Get the trigger model
                        TriggerModel refTriggerModel = FindAncestor<TriggerModel>(true);
                        //If found add a reference context
                        if (refTriggerModel != null)
                        {
                            // A trigger property context is created for the enclosing trigger.
                            // It is keyed by the current ArgumentName.
                            LocalReferenceContext = new TriggerPropertyReferenceContext(refTriggerModel, ArgumentName);
                            bAPresent = true;
                        }
                    }

                    //Rebuild the context for the current trigger
                    else
                    {
                        TriggerModel refTriggerModel = FindAncestor<TriggerModel>(true);
                        if (refTriggerModel != null)
                        {
                            // The existing trigger property context is replaced by one bound to
                            // the current trigger and keyed by the current name.
                            LocalReferenceContext = new TriggerPropertyReferenceContext(refTriggerModel, ArgumentName);
                            bAPresent = true;
                        }
                    }
                }
            }

            //Suppress reference Context if needed
            if (!bAPresent)
            {
                // Whenever no branch above produced a context, it is cleared, so a stale one never
                // survives a move out of a trigger.
                LocalReferenceContext = null;
            }
        }

        /// <summary>
        /// Invoked when any ancestor has changed to allow deriving classes to act in consequence if needed.
        /// </summary>
        protected override void HandleAnyAncestorChanged()
        {
            // When an ancestor changes, the root, the parent or the trigger may have changed too,
            // so the context is recomputed after the base handling.
            base.HandleAnyAncestorChanged();

            //Update reference context
            UpdateLocalReferenceContext();
        }
        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Default contructor
        /// </summary>
        public ArgumentParameterModel()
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
            if (refObj is ArgumentParameterModel)
            {
                ArgumentParameterModel refModel = refObj as ArgumentParameterModel;
                // The name is copied through the setter, which also rebuilds the clone's reference
                // context for its own position in the tree.
                ArgumentName = refModel.ArgumentName;
            }
        }
        #endregion //Management
    }
}
