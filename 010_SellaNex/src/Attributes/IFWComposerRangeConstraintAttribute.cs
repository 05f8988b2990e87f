namespace SellaNex.Attributes
{
    using System;
    using System.Windows;

    /// <summary>
    /// Range constraint of a numeric property or field shown to the composer.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class IFWComposerRangeConstraintAttribute : Attribute
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWComposerRangeConstraintAttribute()
        {
            // With no arguments the range is 0 to int.MaxValue, so negative values are excluded
            // unless Min is set.
            this.Min = 0;
            this.Max = int.MaxValue;
            // A precision of 1 keeps one digit after the decimal point, as in 2.5.
            this.Precision = 1;
        }

        #endregion

        /// <summary>
        /// Min value accepted in the slider.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Max value accepted in the slider.
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Decimals to use for the precision. Default is 1, meaning that we only get 1 digit after the '.'.
        /// </summary>
        public double Precision { get; set; }
    }
}
