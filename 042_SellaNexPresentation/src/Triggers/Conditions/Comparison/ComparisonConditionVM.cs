using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using SellaNex.Assets.Composites;
using SellaNex.Assets.ExternalAssets.Protocols;
using SellaNex.Assets.ExternalAssets.Protocols.Excel;
using SellaNex.Assets.Visuals;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Parameters;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Helpers;

namespace SellaNex.Presentation.Triggers.Conditions.Comparison
{
    /// <summary>
    ///     A condition comparing a left operator with a right operator
    /// </summary>
    public class ComparisonConditionVM : AbstractConditionVM
    {
        /// <summary>
        /// The comparison operator
        /// </summary>
        protected ComparisonConditionOperator m_refOperator;

        /// <summary>
        ///     Gets or sets the comparison operator
        /// </summary>
        public ComparisonConditionOperator Operator
        {
            get
            {
                return this.m_refOperator;
            }
            set
            {
                ComparisonConditionOperator refOldValue = this.m_refOperator;
                // Assigning the current value again does nothing: no handler call, notification or
                // event.
                if (this.ValidateOperatorChange(refOldValue, value))
                {
                    this.m_refOperator = value;
                    this.HandleOperatorChanged(refOldValue, this.m_refOperator);
                    this.NotifyPropertyChanged("Operator");
                    this.RaiseOperatorChanged(refOldValue, this.m_refOperator);
                }
            }
        }

        /// <summary>
        /// Event raised when Operator is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ComparisonConditionOperator> OperatorChanged;

        /// <summary>
        /// Raises the OperatorChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// The ref old value.
        /// </param>
        /// <param name="refNewValue">
        /// The ref new value.
        /// </param>
        protected void RaiseOperatorChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
            if (this.OperatorChanged != null)
            {
                this.OperatorChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionOperator>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Validates the new value of Operator before it is set
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refRequestedValue">Value to be set if all goes well</param>
        /// <returns>True if Operator contains another value, false if not</returns>
        protected virtual bool ValidateOperatorChange(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        ///     Handles Operator changes
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refNewValue">Value after update</param>
        protected virtual void HandleOperatorChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
            this.m_refLambdaExpression = null;
        }

        /// <summary>
        /// The left operand
        /// </summary>
        protected AbstractParameterVM m_refLeftOperand;

        /// <summary>
        ///     Gets or sets the left operand
        /// </summary>
        public AbstractParameterVM LeftOperand
        {
            get
            {
                return this.m_refLeftOperand;
            }
            set
            {
                AbstractParameterVM refOldValue = this.m_refLeftOperand;
                if (this.ValidateLeftOperandChange(refOldValue, value))
                {
                    // Operand reference counts are kept in step with ownership: the old operand is
                    // released and the new one is referenced before change handlers run, so
                    // handlers see a referenced value.
                    if (refOldValue != null)
                    {
                        refOldValue.RemoveReference(null);
                    }
                    this.m_refLeftOperand = value;
                    if (value != null)
                    {
                        value.AddReference(null);
                    }
                    this.HandleLeftOperandChanged(refOldValue, this.m_refLeftOperand);
                    this.NotifyPropertyChanged("LeftOperand");
                    this.RaiseLeftOperandChanged(refOldValue, this.m_refLeftOperand);
                }
            }
        }

        /// <summary>
        /// Event raised when LeftOperand is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractParameterVM> LeftOperandChanged;

        /// <summary>
        /// Raises the LeftOperandChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// The ref old value.
        /// </param>
        /// <param name="refNewValue">
        /// The ref new value.
        /// </param>
        protected void RaiseLeftOperandChanged(AbstractParameterVM refOldValue, AbstractParameterVM refNewValue)
        {
            if (this.LeftOperandChanged != null)
            {
                this.LeftOperandChanged(this, new IFWPropertyChangedEventArgs<AbstractParameterVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Validates the new value of LeftOperand before it is set
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refRequestedValue">Value to be set if all goes well</param>
        /// <returns>True if LeftOperand contains another value, false if not</returns>
        protected virtual bool ValidateLeftOperandChange(AbstractParameterVM refOldValue, AbstractParameterVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// The right operand
        /// </summary>
        protected AbstractParameterVM m_refRightOperand;

        /// <summary>
        ///     Gets or sets the right operand
        /// </summary>
        public AbstractParameterVM RightOperand
        {
            get
            {
                return this.m_refRightOperand;
            }
            set
            {
                AbstractParameterVM refOldValue = this.m_refRightOperand;
                if (this.ValidateRightOperandChange(refOldValue, value))
                {
                    if (refOldValue != null)
                    {
                        refOldValue.RemoveReference(null);
                    }
                    this.m_refRightOperand = value;
                    if (value != null)
                    {
                        value.AddReference(null);
                    }
                    this.HandleRightOperandChanged(refOldValue, this.m_refRightOperand);
                    this.NotifyPropertyChanged("RightOperand");
                    this.RaiseRightOperandChanged(refOldValue, this.m_refRightOperand);
                }
            }
        }

        /// <summary>
        /// Event raised when RightOperand is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractParameterVM> RightOperandChanged;

        /// <summary>
        /// Raises the RightOperandChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// The ref old value.
        /// </param>
        /// <param name="refNewValue">
        /// The ref new value.
        /// </param>
        protected void RaiseRightOperandChanged(AbstractParameterVM refOldValue, AbstractParameterVM refNewValue)
        {
            if (this.RightOperandChanged != null)
            {
                this.RightOperandChanged(this, new IFWPropertyChangedEventArgs<AbstractParameterVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Validates the new value of RightOperand before it is set
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refRequestedValue">Value to be set if all goes well</param>
        /// <returns>True if RightOperand contains another value, false if not</returns>
        protected virtual bool ValidateRightOperandChange(AbstractParameterVM refOldValue, AbstractParameterVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// The drop target
        /// </summary>
        protected IFWVisualVM m_refDropTarget;

        /// <summary>
        ///     Gets or sets the drop target
        /// </summary>
        protected IFWVisualVM DropTarget
        {
            get
            {
                return this.m_refDropTarget;
            }
            set
            {
                IFWVisualVM refOldValue = this.m_refDropTarget;
                if (this.ValidateDropTargetChange(refOldValue, value))
                {
                    this.m_refDropTarget = value;
                    this.HandleDropTargetChanged(refOldValue, this.m_refDropTarget);
                    this.NotifyPropertyChanged("DropTarget");
                    this.RaiseDropTargetChanged(refOldValue, this.m_refDropTarget);
                }
            }
        }

        /// <summary>
        /// Event raised when DropTarget is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVisualVM> DropTargetChanged;

        /// <summary>
        /// Raises the DropTargetChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// The ref old value.
        /// </param>
        /// <param name="refNewValue">
        /// The ref new value.
        /// </param>
        protected void RaiseDropTargetChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (this.DropTargetChanged != null)
            {
                this.DropTargetChanged(this, new IFWPropertyChangedEventArgs<IFWVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///     Validates the new value of DropTarget before it is set
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refRequestedValue">Value to be set if all goes well</param>
        /// <returns>True if DropTarget contains another value, false if not</returns>
        protected virtual bool ValidateDropTargetChange(IFWVisualVM refOldValue, IFWVisualVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        ///     Handles DropTarget changes
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refNewValue">Value after update</param>
        protected virtual void HandleDropTargetChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            // Keeps the reference count on visuals balanced: the previous target is released
            // before the new one is taken.
            if (refOldValue != null)
            {
                refOldValue.UnreferenceDropTarget();
            }

            if (refNewValue != null)
            {
                refNewValue.ReferenceDropTarget();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonConditionVM" /> class.
        /// </summary>
        public ComparisonConditionVM()
        {
        }

        /// <summary>
        ///     The m_ lambda expression
        /// </summary>
        private Delegate m_refLambdaExpression;

        /// <summary>
        /// Handles the CompositeMappingAdded event of the Model control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="IFWGenericEventArgs{CompositeModel, IFWCompositeVM}"/> instance containing the event data.</param>
        private void OnModelCompositeMappingAdded(object sender, IFWGenericEventArgs<CompositeModel, IFWCompositeVM> args)
        {
            // Unsubscribes before resolving so that this handler runs once for the awaited
            // composite; UpdateDropTarget may subscribe again if the target still cannot be
            // resolved.
            if (args.FirstParam.GetFullPath() == m_strDropTargetPath)
            {
                ModelVMCompositeMappingServiceHelper.UnbindFromMappingAdded(this.ServicesLocator, OnModelCompositeMappingAdded);
                UpdateDropTarget();
            }
        }

        /// <summary>
        /// Handles LeftOperand changes
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refNewValue">Value after update</param>
        protected virtual void HandleLeftOperandChanged(AbstractParameterVM refOldValue, AbstractParameterVM refNewValue)
        {
            // Each operand handler sets the flag of the opposite operand: an argument named
            // "DropTarget" on one side marks the other side as the value naming the visual
            // element.
            this.m_bRightOperandIsDropTarget = false;
            if (refNewValue is ArgumentParameterVM && ((ArgumentParameterVM)refNewValue).ArgumentName == "DropTarget")
            {
                this.m_bRightOperandIsDropTarget = true;
            }

            UpdateDropTarget();
        }

        /// <summary>
        /// Handles RightOperand changes
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refNewValue">Value after update</param>
        protected virtual void HandleRightOperandChanged(AbstractParameterVM refOldValue, AbstractParameterVM refNewValue)
        {
            this.m_bLeftOperandIsDropTarget = false;
            if (refNewValue is ArgumentParameterVM && ((ArgumentParameterVM)refNewValue).ArgumentName == "DropTarget")
            {
                this.m_bLeftOperandIsDropTarget = true;
            }

            UpdateDropTarget();
        }

        /// <summary>
        /// Updates the drop target.
        /// </summary>
        protected void UpdateDropTarget()
        {
            ValueParameterVM valueParameter = null;

            // The right flag is checked second, so if both flags are set the right operand wins.
            if (this.m_bLeftOperandIsDropTarget)
            {
                valueParameter = this.LeftOperand as ValueParameterVM;
            }

            if (this.m_bRightOperandIsDropTarget)
            {
                valueParameter = this.RightOperand as ValueParameterVM;
            }

            // Only a ValueParameterVM can name a drop target; any other operand type clears
            // DropTarget.
            if (valueParameter != null)
            {
                this.DropTarget = this.GetDropTarget(valueParameter);
            }
            else
            {
                this.DropTarget = null;
            }
        }

        /// <summary>
        /// Gets the drop target using the specified value parameter.
        /// </summary>
        /// <param name="dropTargetValueParameter">The drop target value parameter.</param>
        /// <returns>the drop target IFWVisualVM</returns>
        protected IFWVisualVM GetDropTarget(ValueParameterVM dropTargetValueParameter)
        {
            IFWVisualVM refDropTarget = null;

            var refValueParameter = dropTargetValueParameter.Model as ValueParameterModel;

            if (refValueParameter != null)
            {
                refDropTarget = SellaNex.Presentation.Visuals.Common.PresentationHelper.GetRuntimeValue(refValueParameter.Value, this.AttachedObject as IIFWComposite, this.ServicesLocator, null) as IFWVisualVM;

                // When the visual is not yet mapped to a view model, its composite path is
                // remembered and the condition subscribes to mapping additions so the drop target
                // is resolved once that composite is mapped.
                if (refDropTarget == null)
                {
                    var refVisualPropertyValue = refValueParameter.Value as VisualPropertyValueModel;

                    if (refVisualPropertyValue != null && refVisualPropertyValue.Composite != null)
                    {
                        // Get new drop target
                        this.m_strDropTargetPath = refVisualPropertyValue.Composite.GetFullPath();
                        ModelVMCompositeMappingServiceHelper.BindToMappingAdded(this.ServicesLocator, OnModelCompositeMappingAdded);
                    }
                }
            }

            return refDropTarget;
        }

        /// <summary>
        /// The m_str drop target path
        /// </summary>
        protected string m_strDropTargetPath;

        /// <summary>
        /// The m_b left operand is drop target
        /// </summary>
        protected bool m_bLeftOperandIsDropTarget;

        /// <summary>
        /// The m_b right operand is drop target
        /// </summary>
        protected bool m_bRightOperandIsDropTarget;

        /// <summary>
        ///     Evaluate the comparison condition between the left and right operands
        /// </summary>
        /// <returns>
        ///     True if comparison between left and right operands is true, false if not
        /// </returns>
        public override bool Evaluate(IActionArguments refArguments)
        {
            // Stays true only when an operand is missing: a condition without both operands always
            // passes.
            bool refResult = true;

            try
            {
                if (this.LeftOperand != null && this.RightOperand != null)
                {
                    var refItemOne = this.LeftOperand.GetRuntimeArgumentValue(null, this.AttachedObject as IIFWComposite, refArguments);
                    var refItemTwo = this.RightOperand.GetRuntimeArgumentValue(null, this.AttachedObject as IIFWComposite, refArguments);

                    if (refItemOne is IFWAbstractExternalAsyncResultWrapper)
                    {
                        IFWExternalAsyncResult innerResult;
                        // Wait(0) does not block: a result that has not completed yet, or that
                        // carries an error or exception, makes the whole condition false instead
                        // of waiting for it.
                        if ((refItemOne as IFWAbstractExternalAsyncResultWrapper).Wait(0, out innerResult) && string.IsNullOrWhiteSpace(innerResult.Error) && innerResult.Exception == null)
                        {
                            refItemOne = innerResult.Value;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    if (refItemTwo is IFWAbstractExternalAsyncResultWrapper)
                    {
                        IFWExternalAsyncResult innerResult;
                        if ((refItemTwo as IFWAbstractExternalAsyncResultWrapper).Wait(0, out innerResult) && string.IsNullOrWhiteSpace(innerResult.Error) && innerResult.Exception == null)
                        {
                            refItemTwo = innerResult.Value;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Excel cell wrappers are unwrapped after the async results so that a cell
                    // value delivered by an async result is also turned into its plain Boolean,
                    // DateTime, Double or string value.
                    refItemOne = this.ConsolidateValueForExcelWrapper(refItemOne);
                    refItemTwo = this.ConsolidateValueForExcelWrapper(refItemTwo);

                    bool isSpecialOperator = false;

                    switch (this.Operator)
                    {
                        case ComparisonConditionOperator.Contains:
                        case ComparisonConditionOperator.DoesNotContain:
                        case ComparisonConditionOperator.StartsWith:
                        case ComparisonConditionOperator.DoesNotStartWith:
                        case ComparisonConditionOperator.EndsWith:
                        case ComparisonConditionOperator.DoesNotEndWith:
                        case ComparisonConditionOperator.Matches:
                        case ComparisonConditionOperator.DoesNotMatch:
                            isSpecialOperator = true;
                            break;
                    }

                    // Text operators return from inside this block, so the ordering and expression
                    // code below only ever sees Equal, Greater, GreaterOrEqual, Less, LessOrEqual
                    // and NotEqual.
                    if (isSpecialOperator == true)
                    {
                        var firstString = IFWReflection.ConvertToType(typeof(string), refItemOne) as string;
                        var secondString = IFWReflection.ConvertToType(typeof(string), refItemTwo) as string;

                        // Either operand failing to convert to text makes every text operator
                        // false, including the negated ones such as NotContains.
                        if (firstString == null || secondString == null)
                        {
                            return false;
                        }

                        switch (this.Operator)
                        {
                            case ComparisonConditionOperator.Contains:
                                return firstString.Contains(secondString);
                            case ComparisonConditionOperator.DoesNotContain:
                                return !firstString.Contains(secondString);
                            case ComparisonConditionOperator.StartsWith:
                                return firstString.StartsWith(secondString);
                            case ComparisonConditionOperator.DoesNotStartWith:
                                return !firstString.StartsWith(secondString);
                            case ComparisonConditionOperator.EndsWith:
                                return firstString.EndsWith(secondString);
                            case ComparisonConditionOperator.DoesNotEndWith:
                                return !firstString.EndsWith(secondString);
                            case ComparisonConditionOperator.Matches:
                                // The right operand is used as a regular expression pattern and
                                // the left as the input. An invalid pattern throws, which the
                                // catch turns into false.
                                Regex refRegExMatch = new Regex(secondString);
                                return refRegExMatch.IsMatch(firstString);
                            case ComparisonConditionOperator.DoesNotMatch:
                                Regex refRegExNotMatch = new Regex(secondString);
                                return !refRegExNotMatch.IsMatch(firstString);
                        }
                    }

                    bool refIsSpecialTimeSpanConversion = false;

                    //Tweak to compare a time span with seconds.
                    if (refItemOne != null && refItemOne.GetType() == typeof(TimeSpan) && refItemTwo is string)
                    {
                        string refString = (string)refItemTwo;

                        double refSeconds;
                        if (!refString.Contains(":") && double.TryParse(refString, out refSeconds))
                        {
                            refIsSpecialTimeSpanConversion = true;
                            refItemTwo = TimeSpan.FromSeconds(refSeconds);
                        }
                    }

                    if (!refIsSpecialTimeSpanConversion)
                    {
                        // The right value is converted to the left value's runtime type so both
                        // sides share one type for the string path and the compiled expression. If
                        // the left value is null, GetType throws here and the condition evaluates
                        // to false through the catch.
                        refItemTwo = IFWReflection.ConvertToType(refItemOne.GetType(), refItemTwo);
                    }

                    if (refItemOne is string && refItemTwo is string)
                    {
                        string refStringOne = refItemOne as string;
                        string refStringTwo = refItemTwo as string;
                        double refDblValueOne = 0;
                        double refDblValueTwo = 0;

                        //Tweak to compare numerical values
                        if (double.TryParse(refStringOne, out refDblValueOne) &&
                            double.TryParse(refStringTwo, out refDblValueTwo))
                        {
                            switch (this.Operator)
                            {
                                case ComparisonConditionOperator.Equal:
                                    return refDblValueOne == refDblValueTwo;
                                case ComparisonConditionOperator.GreaterThan:
                                    return refDblValueOne > refDblValueTwo;
                                case ComparisonConditionOperator.GreaterThanOrEqual:
                                    return refDblValueOne >= refDblValueTwo;
                                case ComparisonConditionOperator.LessThan:
                                    return refDblValueOne < refDblValueTwo;
                                case ComparisonConditionOperator.LessThanOrEqual:
                                    return refDblValueOne <= refDblValueTwo;
                                case ComparisonConditionOperator.NotEqual:
                                    return refDblValueOne != refDblValueTwo;
                                default:
                                    return false;
                            }
                        }

                        // Non-numeric strings are ordered by ordinal character codes, so the
                        // comparison is case-sensitive and culture-independent, and "Z" is less
                        // than "a".
                        switch (this.Operator)
                        {
                            case ComparisonConditionOperator.Equal:
                                return string.Compare(refStringOne, refStringTwo, StringComparison.Ordinal) == 0;
                            case ComparisonConditionOperator.GreaterThan:
                                return string.Compare(refStringOne, refStringTwo, StringComparison.Ordinal) > 0;
                            case ComparisonConditionOperator.GreaterThanOrEqual:
                                return string.Compare(refStringOne, refStringTwo, StringComparison.Ordinal) >= 0;
                            case ComparisonConditionOperator.LessThan:
                                return string.Compare(refStringOne, refStringTwo, StringComparison.Ordinal) < 0;
                            case ComparisonConditionOperator.LessThanOrEqual:
                                return string.Compare(refStringOne, refStringTwo, StringComparison.Ordinal) <= 0;
                            case ComparisonConditionOperator.NotEqual:
                                return string.Compare(refStringOne, refStringTwo, StringComparison.Ordinal) != 0;
                            default:
                                return false;
                        }
                    }

                    // The compiled delegate is cached after the first evaluation and reused
                    // while the operator and the runtime types of both values stay the same;
                    // otherwise a new delegate is compiled below.
                    if (this.m_refLambdaExpression != null && this.m_refLambdaExpression.GetType() == typeof(Func<,,>).MakeGenericType(refItemOne.GetType(), refItemTwo.GetType(), typeof(bool)))
                    {
                        return (bool)(this.m_refLambdaExpression.DynamicInvoke(refItemOne, refItemTwo));
                    }

                    // Expression parameters take the runtime types of the two values, so the
                    // lambda compiled here is bound to those exact types for every later call
                    // through the cached delegate.
                    var paramLeft = Expression.Parameter(refItemOne.GetType(), "leftParam");
                    var paramRight = Expression.Parameter(refItemTwo.GetType(), "rightParam");

                    BinaryExpression bexpression = null;
                    switch (this.Operator)
                    {
                        case ComparisonConditionOperator.Equal:
                            bexpression = Expression.Equal(paramLeft, paramRight);
                            break;

                        case ComparisonConditionOperator.GreaterThan:
                            bexpression = Expression.GreaterThan(paramLeft, paramRight);
                            break;

                        case ComparisonConditionOperator.GreaterThanOrEqual:
                            bexpression = Expression.GreaterThanOrEqual(paramLeft, paramRight);
                            break;

                        case ComparisonConditionOperator.LessThan:
                            bexpression = Expression.LessThan(paramLeft, paramRight);
                            break;

                        case ComparisonConditionOperator.LessThanOrEqual:
                            bexpression = Expression.LessThanOrEqual(paramLeft, paramRight);
                            break;

                        case ComparisonConditionOperator.NotEqual:
                            bexpression = Expression.NotEqual(paramLeft, paramRight);
                            break;
                    }

                    // If the operator is not one of the six relational values, bexpression stays
                    // null and Expression.Lambda throws; the catch below logs it and the condition
                    // evaluates to false.
                    LambdaExpression expression = Expression.Lambda(bexpression, new List<ParameterExpression> { paramLeft, paramRight });
                    this.m_refLambdaExpression = expression.Compile();
                    return (bool)(this.m_refLambdaExpression.DynamicInvoke(refItemOne, refItemTwo));
                }
            }
            catch (Exception exception)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "ComparisonCondition: " + exception.Message, IFWLogPriority.High);
                return false;
            }

            return refResult;
        }

        /// <summary>
        /// Consolidates the value for Excel wrapper.
        /// </summary>
        /// <param name="refInput">The ref input.</param>
        /// <returns>The converted cell value, or the input itself</returns>
        protected object ConsolidateValueForExcelWrapper(object refInput)
        {
            if (refInput != null)
            {
                if (refInput is IFWExternalAssetExcelCellValueWrapper)
                {
                    IFWExternalAssetExcelCellValueWrapper refValue = refInput as IFWExternalAssetExcelCellValueWrapper;

                    // Unwraps a cell into the plain value for its type code, reading with the
                    // invariant culture so results do not depend on the machine's regional
                    // settings. Other type codes, non-wrapper inputs and null are returned
                    // unchanged.
                    switch (refValue.GetTypeCode())
                    {
                        case System.TypeCode.Boolean:
                            return refValue.ToBoolean(System.Globalization.CultureInfo.InvariantCulture);
                        case System.TypeCode.DateTime:
                            return refValue.ToDateTime(System.Globalization.CultureInfo.InvariantCulture);
                        case System.TypeCode.Double:
                            return refValue.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
                        case System.TypeCode.String:
                        case System.TypeCode.Object:
                            return refValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }

            return refInput;
        }

        /// <summary>
        ///     Disposes the object
        /// </summary>
        public override void Dispose()
        {
            // Setting each property to null goes through the setters so operand references and the
            // drop target reference are released before the base disposes.
            this.LeftOperand = null;
            this.RightOperand = null;
            this.DropTarget = null;
            base.Dispose();
        }

        /// <summary>
        ///     Handles Model changes
        /// </summary>
        /// <param name="refOldValue">Value before update</param>
        /// <param name="refNewValue">Value after update</param>
        protected override void HandleModelChanged(ConditionModel refOldValue, ConditionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            // Operator is synchronized before the operands; the operand setters recompute the drop
            // target flags and target.
            if (refNewValue != null)
            {
                this.SynchronizeVMFromModel("Operator");
                this.SynchronizeVMFromModel("LeftOperand");
                this.SynchronizeVMFromModel("RightOperand");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonConditionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="refModel">The model.</param>
        public ComparisonConditionVM(IIFWServicesLocator refServicesLocator, ComparisonConditionModel refModel)
            : base(refServicesLocator, refModel)
        {
        }

        /// <summary>
        ///     Synchronizes the ViewModel with the Model
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize">Name of the property corresponding to the Model we are updating</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Handle each case manually")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Handle each case manually")]
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            var refComparisonConditionModel = this.Model as ComparisonConditionModel;

            // Does nothing when the model is not a ComparisonConditionModel, so the properties
            // keep their current values.
            if (refComparisonConditionModel == null)
            {
                return;
            }

            switch (strModelPropertyNameToSynchronize)
            {
                case "Operator":
                    this.Operator = refComparisonConditionModel.Operator;
                    break;
                case "LeftOperand":
                    // A new parameter view model is created from the model on each
                    // synchronization; the setter releases the previous operand because the new
                    // instance differs by reference.
                    this.LeftOperand = ParameterHelper.CreateParameterVM(refComparisonConditionModel.LeftOperand);
                    break;
                case "RightOperand":
                    this.RightOperand = ParameterHelper.CreateParameterVM(refComparisonConditionModel.RightOperand);
                    break;

            }
        }
    }
}
