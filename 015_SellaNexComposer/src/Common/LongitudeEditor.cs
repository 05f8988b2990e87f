/*
 * Edits a longitude property as a plain double a view can bind to, and writes each change back as
 * an IFWLongitude clamped to the -180 to 180 range. When the edited value is refreshed,
 * UpdateEditionValue copies its longitude into Value, and any other value, null included, resets
 * Value to zero.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.Common;
    using SellaNex.ServicesLocator.Interfaces;
    using System;

    public class LongitudeEditor : DefaultPropertyEditor
    {
        public double Max
        {
            get
            {
                return 180;
            }
        }
        public double Min
        {
            get
            {
                return -180;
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
        /// Only a real change notifies and writes back. The field keeps the unclamped number, so
        /// after setting 200 Value reads 200 while the edited value holds 180.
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

        public LongitudeEditor()
        {
        }
        public LongitudeEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
        }
        #endregion
        #region Methods

        protected override void UpdateEditionValue()
        {
            base.UpdateEditionValue();
            IFWLongitude refValue = EditionValue as IFWLongitude;
            if (refValue != null)
            {
                Value = (EditionValue as IFWLongitude).Value;
            }
            else
            {
                // When Value is already zero this is no change, so no IFWLongitude is written
                // back.
                Value = 0.0;
            }
        }

        private void HandleValueChanged(double refOldValue, double refNewValue)
        {
            // Example: 200 stays 200 after Math.Max and becomes 180 at Math.Min, while -181
            // becomes -180 at the first step.
            double realValue = Math.Max(refNewValue, Min);
            realValue = Math.Min(realValue, Max);
            EditionValue = new IFWLongitude(realValue);
        }
        #endregion
    }
}
