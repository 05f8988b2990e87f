using System;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Enum for the type of the range slider testing condition
    /// </summary>
    public enum IFWRangeSliderType
    {
        /// <summary>
        /// Is the value greater than
        /// </summary>
        GreaterThan,

        /// <summary>
        /// Is the value lower than
        /// </summary>
        LowerThan,


        /// <summary>
        /// Is the value between start and stop
        /// </summary>
        Between,
    }
}
