/*
 * Lets a latitude argument be edited as a double. UpdateEditionValue copies the stored IFWLatitude
 * into Value, or 0.0 if the stored value is not a latitude, with a flag set so this copy is not
 * written back. A value set from outside is clamped to Min and Max and stored as a new
 * IFWLatitude. Example: setting Value to 95 stores IFWLatitude(90), while Value itself still holds
 * 95.
 */
using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class LatitudeArgumentEditor : DefaultActionArgumentEditor
    {
        protected double m_refValue;
        protected Boolean m_bIgnoreLatitudeValueChanged;

        public double Max { get { return 90; } }
        public double Min { get { return -90; } }
        public double Precision { get { return 0.0000001; } }

        public double Value
        {
            get { return m_refValue; }
            set
            {
               double refOldValue = m_refValue;

                if (m_refValue != value)
                {
                    m_refValue = value;
                    // Listeners are notified with the raw, unclamped value before any clamping or
                    // write-back happens.
                    NotifyPropertyChanged("Value");

                    HandleValueChanged(refOldValue, m_refValue);
                }
            } 
        }

        public LatitudeArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) : base(refServicesLocator, refDesignActionArgument)
        {}

        protected override void UpdateEditionValue()
        {
            base.UpdateEditionValue();

            // Without this flag, loading Value from the edition value would create and store a new
            // IFWLatitude.
            m_bIgnoreLatitudeValueChanged = true;
            var refLatitude = EditionValue as IFWLatitude;
            if(refLatitude != null)
            {
                Value = refLatitude.Value;
            }
            else
            {
                Value = 0.0;
            }
            m_bIgnoreLatitudeValueChanged = false;
        }

        private void HandleValueChanged(double refOldValue, double refNewValue)
        {
            if(!m_bIgnoreLatitudeValueChanged)
            {
                // Clamps into [-90, 90]: -120 becomes -90, and 45.5 passes through unchanged.
                var refValue = Math.Max(refNewValue, Min);
                refValue = Math.Min(refValue, Max);

                EditionValue = new IFWLatitude(refValue);
                
            }
        }
    }
}
