/*
 * Declares the experience style asset domain component, which adds no members of its own and is
 * registered with IsBrowsable set to false.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.DomainComponents
{
    [IFWDomainComponentDefinition(Name = "ExperienceStyleAsset", DefaultContractType = typeof(IIFWExperienceStyleAssetContract))]
    [IFWComposer(DisplayedName = "Experience style asset", IsBrowsable = false)]
    public class IFWExperienceStyleAssetDCVM : IFWDomainComponentVM, IIFWExperienceStyleAssetContract
    {
    }
}
