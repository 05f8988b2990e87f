/*
 * Defines the base view model for converters, each turning a parameter dictionary into a result
 * object.
 */
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Converters
{
    public abstract class IFWConverterVM : IFWViewModel
    {
        public abstract object Convert(Dictionary<string, object> parameters);
    }
}
