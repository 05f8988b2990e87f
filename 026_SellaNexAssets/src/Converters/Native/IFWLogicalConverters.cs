/*
 * Supplies the boolean converter that the converters service registers by reflection.
 */
using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Converters.Native
{
    
    public static class IFWLogicalConverters
    {
        /// <summary>
        /// This attribute is what makes the service pick the method up and register it under the id
        /// "not".
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Invert boolean value")]
        [IFWComposer(Category = "Math & Logic",
          SubCategory = "",
          Family = " ",
          DisplayedName = "Not",
          Description = "Invert boolean value",
          IsBrowsable = true)]
         public static bool Not(
            bool input)
        {
            return !input;
        }
    }
}
