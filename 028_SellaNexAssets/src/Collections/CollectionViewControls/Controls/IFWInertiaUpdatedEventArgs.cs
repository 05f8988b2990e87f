/*
 * Carries a value and its velocity from IFWScalarInertiaProcessor to its listeners; both are set
 * once in the constructor and are only readable afterwards, and completion reports velocity 0.
 */
using System;
using System.Windows;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public class IFWInertiaUpdatedEventArgs : EventArgs
    {
        private double m_Velocity;
        private double m_Value;

        public double Velocity
        {
            get
            {
                return m_Velocity;
            }
        }

        public double Value
        {
            get
            {
                return m_Value;
            }
        }

        public IFWInertiaUpdatedEventArgs(double value, double velocity)
        {
            m_Value = value;
            m_Velocity = velocity;
        }
    }
}
