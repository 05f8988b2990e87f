/*
 * Carries a target point X, Y and a Duration as an event payload; the constructor sets all three,
 * and the public setters leave them writable afterwards.
 */
using System;

namespace SellaNex.Assets.Containers.Containers.Events
{
    public class IFWMoveToRequestedEventArgs : EventArgs
    {
        public double X
        {
            get;
            set;
        }

        public double Y
        {
            get;
            set;
        }

        public double Duration
        {
            get;
            set;
        }

        public IFWMoveToRequestedEventArgs(double dX, double dY, double dDuration)
        {
            X = dX;
            Y = dY;
            Duration = dDuration;
        }
    }
}
