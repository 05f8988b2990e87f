/*
 * Lets a longitude argument be edited as a double. UpdateEditionValue copies the stored
 * IFWLongitude into Value, or 0.0 if the stored value is not a longitude. The ignore flag stays
 * set during that copy so it is not written back. A value set from outside is clamped to [-180,
 * 180] and stored as a new IFWLongitude, so setting Value to -200 stores IFWLongitude(-180).
 */
using System;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Common;

namespace SellaNex.Composer.Common
{
    public class LongitudeArgumentEditor : DefaultActionArgumentEditor
    {
        protected double m_refValue;
        protected Boolean m_bIgnoreLongitudeValueChanged;

        public double Max { get { return 180; } }
        public double Min { get { return -180; } }
        public double Precision { get { return 0.0000001; } }

        public double Value
        {
            get { return m_refValue; }
            set
            {
                double refOldValue = m_refValue;

                // An equal value skips both notification and write-back, so reloading an unchanged
                // longitude does nothing.
                if (m_refValue != value)
                {
                    m_refValue = value;
                    NotifyPropertyChanged("Value");

                    HandleValueChanged(refOldValue, m_refValue);
                }
            }
        }

        public LongitudeArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        { }

        protected override void UpdateEditionValue()
        {
            base.UpdateEditionValue();

            // Suppresses HandleValueChanged while Value is loaded from the edition value, so this
            // load never replaces the stored edition value.
            m_bIgnoreLongitudeValueChanged = true;
            var refLongitude = EditionValue as IFWLongitude;
            if (refLongitude != null)
            {
                Value = refLongitude.Value;
            }
            else
            {
                Value = 0.0;
            }
            m_bIgnoreLongitudeValueChanged = false;
        }

        private void HandleValueChanged(double refOldValue, double refNewValue)
        {
            if (!m_bIgnoreLongitudeValueChanged)
            {
                // Max then Min bounds the value: 190 becomes 180, and -179.5 is kept as is.
                var refValue = Math.Max(refNewValue, Min);
                refValue = Math.Min(refValue, Max);

                EditionValue = new IFWLongitude(refValue);
                
            }
        }
    }
}
