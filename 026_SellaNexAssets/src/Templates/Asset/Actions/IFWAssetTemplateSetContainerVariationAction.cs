/*
 * Fixes the generic container-variation action to IFWVisualVM for asset templates and adds no
 * behaviour of its own.
 */
using SellaNex.Assets.Templates.Generic.Actions;
using SellaNex.Assets.Visuals;


namespace SellaNex.Assets.Templates.Asset.Actions
{
	public class IFWAssetTemplateSetContainerVariationAction : IFWTemplateSetContainerVariationAction<IFWVisualVM>
	{

	}
}
