/*
 * Edits a latitude property as a plain double a view can bind to, and writes each change back as
 * an IFWLatitude clamped to the -90 to 90 range. When the edited value is refreshed,
 * UpdateEditionValue copies its latitude into Value; anything else, null included, resets Value to
 * zero.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.Common;
    using SellaNex.ServicesLocator.Interfaces;
    using System;

    public class LatitudeEditor : DefaultPropertyEditor
    {
        public double Max
        {
            get
            {
                return 90;
            }
        }
        public double Min
        {
            get
            {
                return -90;
            }
        }
        public double Precision
        {
            get
            {
                return 0.0000001;
            }
        }

        protected double m_refValue;
        /// <summary>
        /// Only a real change notifies and writes back. Value keeps the number as given, so after
        /// setting 120 it still reads 120 while the edited value holds 90.
        /// </summary>
        public double Value
        {
            get
            {
                return m_refValue;
            }
            set
            {
                double refOldValue = m_refValue;
                if (m_refValue != value)
                {
                    m_refValue = value;
                    NotifyPropertyChanged("Value");
                    HandleValueChanged(refOldValue, m_refValue);
                }
            }
        }

        #region 'Tors

        public LatitudeEditor()
        {
        }
        public LatitudeEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
        }
        #endregion
        #region Methods

        protected override void UpdateEditionValue()
        {
            base.UpdateEditionValue();
            if (EditionValue is IFWLatitude)
            {
                Value = (EditionValue as IFWLatitude).Value;
            }
            else
            {
                // If Value is already zero this is no change, so nothing is written back.
                Value = 0.0;
            }
        }

        private void HandleValueChanged(double refOldValue, double refNewValue)
        {
            // Clamps in two steps: 120 survives Math.Max and becomes 90 at Math.Min, while -100
            // becomes -90 at the first step.
            double refRealValue = Math.Max(refNewValue, Min);
            refRealValue = Math.Min(refRealValue, Max);
            EditionValue = new IFWLatitude(refRealValue);
        }
        #endregion
    }
}
