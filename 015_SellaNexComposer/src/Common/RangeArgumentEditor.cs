/*
 * Edits a numeric action argument limited to a range. Min, Max and Precision come from the range
 * constraint in the parameter's Composer metadata, and stay 0 when there is none. EditionValue is
 * parsed into Value using the invariant culture. A change of Value is clamped to [Min, Max] before
 * it is written back to EditionValue, while Value itself keeps the unclamped number.
 */
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Common
{
    public class RangeArgumentEditor : DefaultActionArgumentEditor
    {
        private double m_refMax;
        private double m_refMin;
        private double m_refPrecision;
        protected double m_refValue;

        public double Max
        {
            get { return m_refMax; }
            set
            {
                m_refMax = value;
                NotifyPropertyChanged("Max");
            }
        }

        public double Min
        {
            get { return m_refMin; }
            set
            {
                m_refMin = value;
                NotifyPropertyChanged("Min");
            }
        }

        public double Precision
        {
            get { return m_refPrecision; }
            set
            {
                m_refPrecision = value;
                NotifyPropertyChanged("Precision");
            }
        }

        public double Value
        {
            get { return m_refValue; }
            set
            {
                double refOldValue = m_refValue;
                // Uses an exact double comparison; only a different number triggers notification
                // and the write-back.
                if (m_refValue != value)
                {
                    m_refValue = value;
                    NotifyPropertyChanged("Value");
                    HandleValueChanged(refOldValue, m_refValue);
                }
            }
        }

        public RangeArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
            DesignMethodActionRangeNumericArgumentDefinitionVM defArg = refDesignActionArgument.Definition as DesignMethodActionRangeNumericArgumentDefinitionVM;

            if (defArg != null)
            {
                IFWParameterInfo param = defArg.ParameterInfo;
                IFWComposerInfo info = param.GetMetadata("Composer") as IFWComposerInfo;
                if (info != null && info.Constraint is IFWComposerRangeConstraintInfo)
                {
                    Min = (info.Constraint as IFWComposerRangeConstraintInfo).Min;
                    Max = (info.Constraint as IFWComposerRangeConstraintInfo).Max;
                    Precision = (info.Constraint as IFWComposerRangeConstraintInfo).Precision;
                }
            }
        }

        /// <summary>
        /// The base mapping runs first. A value that cannot be parsed is logged and leaves Value
        /// unchanged, and a null EditionValue converts to 0.
        /// </summary>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            try
            {
                Value = Convert.ToDouble(EditionValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                ServicesLocator.WriteErrorEntry("Invalid edition value (not a double) : " + EditionValue, e);
            }
        }

        /// <summary>
        /// Example: with Min 0 and Max 10, a Value of 12.5 writes 10 and a Value of -3 writes 0.
        /// Nothing is written while the base editor is loading EditionValue from the model.
        /// </summary>
        private void HandleValueChanged(double refOldValue, double refNewValue)
        {
            double refRealNewValue = Math.Max(refNewValue, Min);
            refRealNewValue = Math.Min(refRealNewValue, Max);

            if (!m_bIgnoreEditionValueChanges)
            {
                EditionValue = refRealNewValue;
            }
        }
    }
}
