#region Using

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Inputs.Attributes;
using SellaNex.Assets.Inputs.Families;
using SellaNex.Assets.Inputs.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Attributes;

#endregion

namespace SellaNex.Assets.Inputs.InputViews
{
    /// <summary>
    /// This class defines a keyboard view.
    /// It is accessible by default through an <see cref="IFWInputVisualViewDefinitionAttribute"/>.
    /// </summary>
    [IFWInputVisualViewDefinition(Name = "IFWDefaultKeyboardViewVM", Family = typeof(IIFWInputControlKeyboardFamily), Variation = typeof(IIFWDefaultInputVisualVariation))]
    [IFWInputVisualCulture(CultureName = "fr")]
    public class IFWDefaultKeyboardViewVM : IFWAbstractKeyboardViewVM, IIFWDefaultInputVisualVariation
    {
    }
}
