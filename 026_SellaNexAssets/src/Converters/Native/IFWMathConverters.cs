/*
 * Supplies arithmetic converters as static methods on doubles; the converters service finds them
 * by their IFWViewModelInterfaceMethod attribute and registers each under its lower-cased name.
 * The argument attributes carry a description, a display name and a default value for each input.
 */
using System;
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Converters.Native
{
    public static class IFWMathConverters
    {

        /// <summary>
        /// The first parameter is the incoming value and the second is the operand; both default to
        /// 0.0, so adding with default values leaves the input unchanged.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Add value")]
        [IFWComposer(Category = "Math & Logic",
            SubCategory = "",
            Family = " ",
            DisplayedName = "Add",
            Description = "Add value",
            IsBrowsable = true)]
        public static double Add(
            [IFWViewModelInterfaceMethodArgument(Description = "input", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "input")]
            double input, [IFWComposer(DisplayedName = "Value")]
            [IFWViewModelInterfaceMethodArgument(Description = "Value", DefaultValue = 0.0)]
            double param)
        {
            return input + param;
        }

        /// <summary>
        /// The attributes are in a different order from Add, which makes no difference to the
        /// reflection filter; it only checks whether the attribute is present.
        /// </summary>
        [IFWComposer(Category = "Math & Logic",
            SubCategory = "",
            Family = " ",
            DisplayedName = "Subtract",
            Description = "Subtract value",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Subtract value")]
        public static double Subtract(
            [IFWViewModelInterfaceMethodArgument(Description = "input", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "input")]
            double input, [IFWComposer(DisplayedName = "Value")]
            [IFWViewModelInterfaceMethodArgument(Description = "Value", DefaultValue = 0.0)]
            double param)
        {
            return input - param;
        }

        /// <summary>
        /// The operand defaults to 1.0 rather than 0.0, so a multiply with default values returns
        /// the input unchanged, for example 7 * 1.0 = 7.
        /// </summary>
        [IFWComposer(Category = "Math & Logic",
            SubCategory = "",
            Family = " ",
            DisplayedName = "Multiply",
            Description = "Multiply value",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Multiply value")]
        public static double Multiply(
            [IFWViewModelInterfaceMethodArgument(Description = "input", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "input")]
            double input, [IFWComposer(DisplayedName = "Value")]
            [IFWViewModelInterfaceMethodArgument(Description = "Value", DefaultValue = 1.0)]
            double param)
        {
            return input * param;
        }

        /// <summary>
        /// Like Multiply, the divisor defaults to 1.0, so division with default values gives back
        /// the input.
        /// </summary>
        [IFWComposer(Category = "Math & Logic",
            SubCategory = "",
            Family = " ",
            DisplayedName = "Divide",
            Description = "Divide value",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Divide value")]
        public static double Divide(
            [IFWViewModelInterfaceMethodArgument(Description = "input", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "input")]
            double input, [IFWComposer(DisplayedName = "Value")]
            [IFWViewModelInterfaceMethodArgument(Description = "Value", DefaultValue = 1.0)]
            double param)
        {
            // A zero divisor, including -0.0, returns NaN instead of the IEEE result, so 5 / 0
            // gives NaN rather than positive infinity.
            if (param == 0)
            {
                return double.NaN;
            }

            return input / param;
        }


        /// <summary>
        /// This is the only one-argument math converter, so its call must pass exactly one
        /// dictionary entry to pass the count check.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Absolute value")]
        [IFWComposer(Category = "Math & Logic",
             SubCategory = "",
             Family = " ",
             DisplayedName = "Absolute",
             Description = "Absolute value",
             IsBrowsable = true)]
        public static double Absolute(
            [IFWComposer(DisplayedName = "input")]
            [IFWViewModelInterfaceMethodArgument(Description = "input", DefaultValue = 0.0)]
            double input)
        {
            // The sign is dropped, so -2.5 gives 2.5; NaN stays NaN.
            return Math.Abs(input);
        }
    }
}
