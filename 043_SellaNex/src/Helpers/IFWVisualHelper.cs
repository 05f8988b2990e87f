using System;
using System.Windows;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Sizing helpers for visuals.
    /// </summary>
    public static class IFWVisualHelper
    {
        /// <summary>
        /// The scale, the same on both axes, that fits the size inside the target (uniform
        /// stretch): 1000x200 into 500x500 gives 0.5.
        /// </summary>
        public static Size ComputeUniformRatio(this Size size, Size target)
        {
            double ratio = Math.Min(target.Width / size.Width, target.Height / size.Height);
            return new Size(ratio, ratio);
        }

        /// <summary>
        /// The scale, the same on both axes, that makes the size cover the target (uniform to
        /// fill stretch): 1000x200 onto 500x500 gives 2.5.
        /// </summary>
        public static Size ComputeUniformToFillRatio(this Size size, Size target)
        {
            double ratio = Math.Max(target.Width / size.Width, target.Height / size.Height);
            return new Size(ratio, ratio);
        }
    }
}
