/*
 * Closes the generic container-style action over IFWVisualVM and adds no behaviour of its own.
 */
using SellaNex.Assets.Templates.Generic.Actions;
using SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Templates.Asset.Actions
{
    public class IFWAssetTemplateSetContainerStyleAction : IFWTemplateSetContainerStyleAction<IFWVisualVM>
    {
    }
}
