/*
 * Declares the look of a container title: visibility, text color, corner radius, flat style, and
 * fill and outline colors, each a get/set property with a matching typed changed event.
 */
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.AssetViews
{
  /// <summary>
  /// Interface pour les vues présentant les paramètres de personnalisation du titre du container
  /// </summary>
  public interface IIFWTitleConfigurableAssetView
  {
    bool ShowTitle { get; set; }
    event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

    /// <summary>
    /// The only member here without the Title prefix, though it belongs to the title settings.
    /// </summary>
    IFWColor TextColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

    double TitleRadius { get; set; }
    event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

    bool TitleFlat { get; set; }
    event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

    IFWColor TitleFillColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

    IFWColor TitleOutlineColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;
  }

}
