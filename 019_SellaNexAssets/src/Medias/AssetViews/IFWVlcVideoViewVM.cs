namespace SellaNex.Assets.Medias.AssetViews
{
  using SellaNex.Assets.Attributes;
  using SellaNex.Assets.Medias.Contracts;
  using SellaNex.Attributes;

  /// <summary>
  /// View model class for the Video scenario using VLC.
  /// </summary>
  [IFWAssetViewDefinitionAttribute(Name = "VlcVideo", ContractType = typeof(IIFWVideoContract), Priority = 2)]
  [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = true)]
  public class IFWVlcVideoViewVM : IFWDefaultVideoViewVM
  {
  }
}
