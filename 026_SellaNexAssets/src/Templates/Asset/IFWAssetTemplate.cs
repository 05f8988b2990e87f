/*
 * Binds the generic template to IFWVisualVM and adds no members.
 */
namespace SellaNex.Assets.Templates.Asset
{
    using Generic;
    using Visuals;

    public class IFWAssetTemplate : IFWTemplate<IFWVisualVM>
    {
        public IFWAssetTemplate() { }
    }
}
