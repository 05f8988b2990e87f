#region Using

using System.ComponentModel.Composition;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Inputs.Families;
using SellaNex.Assets.Inputs.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Attributes;

#endregion

namespace SellaNex.Assets.Inputs.InputViews
{
    /// <summary>
    /// This class defines a numeric keyboard view.
    /// It is accessible by default through an <see cref="IFWInputVisualViewDefinitionAttribute"/>.
    /// </summary>
    [IFWInputVisualViewDefinition(Name = "IFWDefaultNumericKeyboardViewVM", Family = typeof(IIFWInputControlKeyboardFamily), Variation = typeof(IIFWInputControlNumericKeyboardVariation))]
    public class IFWDefaultNumericKeyboardViewVM : IFWAbstractKeyboardViewVM, IIFWInputControlAlphaNumericKeyboardVariation
    {
    }
}
