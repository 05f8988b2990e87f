using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.AssetViews
{
  /// <summary>
  /// Interface pour les vues présentant les paramètres de personnalisation des couleures du container
  /// </summary>
  public interface IIFWColorConfigurableAssetView
  {
    /// <summary>
    /// Main container color; ColorChanged carries the new value.
    /// </summary>
    IFWColor Color { get; set; }

    event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

  }
}
