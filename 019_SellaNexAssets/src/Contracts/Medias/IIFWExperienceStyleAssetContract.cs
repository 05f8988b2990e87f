using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Contracts.Medias
{
    /// <summary>
    /// The style of an experience; its settings belong to the view.
    /// </summary>
    [IFWContractDefinition(Name = "ExperienceStyleAsset")]
    [IFWComposer(DisplayedName = "Experience style asset", IsBrowsable = false)]
    [IFWViewModelInterface(Description = "Contract for the experience style", Version = 1.0)]
    public interface IIFWExperienceStyleAssetContract : IIFWContract
    {
    }
}
