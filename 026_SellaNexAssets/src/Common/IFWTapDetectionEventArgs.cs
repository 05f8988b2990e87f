/*
 * Plain screen-tap data: fixed X and Y plus a Handled flag that a handler can set.
 */
using System;

namespace SellaNex.Assets.Common
{
    public class IFWTapDetectionEventArgs : EventArgs
    {
        public double X { get; private set; }

        public double Y { get; private set; }

        public bool Handled { get; set; }

        public IFWTapDetectionEventArgs(double x, double y)
        {
            Y = y;
            X = x;
        }
    }
}
