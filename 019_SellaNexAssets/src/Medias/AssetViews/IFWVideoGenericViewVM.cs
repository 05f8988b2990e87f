/*
 * Registers a view model for IIFWVideoContract assets through its attributes, at priority -1 and
 * hidden from the composer browser; it adds no behaviour to IFWAssetViewVM.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;


namespace SellaNex.Assets.Medias.AssetViews
{
    [IFWComposer(DisplayedName = "Generic video", IsBrowsable = false)]
    [IFWAssetViewDefinition(Name = "GenericVideo", ContractType = typeof(IIFWVideoContract), Priority = -1)]
    public class IFWVideoGenericViewVM : IFWAssetViewVM<IIFWVideoContract>
    {
        public IFWVideoGenericViewVM()
        {
        }
    }
}
