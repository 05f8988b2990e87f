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
    /// This class defines an AlphaNumeric keyboard view.
    /// It is accessible by default through an <see cref="IFWInputVisualViewDefinitionAttribute"/>.
    /// </summary>
    [IFWInputVisualViewDefinition(Name = "IFWDefaultAlphaNumericKeyboardViewVM", Family = typeof(IIFWInputControlKeyboardFamily), Variation = typeof(IIFWInputControlAlphaNumericKeyboardVariation))]
    public class IFWDefaultAlphaNumericKeyboardViewVM : IFWAbstractKeyboardViewVM, IIFWInputControlAlphaNumericKeyboardVariation
    {
    }
}
