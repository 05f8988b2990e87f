/*
 * Declares the look of a controls bar: visibility, corner radius, flat style, fill and outline
 * colors, and shadow, each as a get/set property with a matching typed changed event.
 */
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.AssetViews
{
  /// <summary>
  ///  Interface pour les vues de toolBar
  /// </summary>
  /// <remarks>Cette interface expose les popriété de configuration du container</remarks>
  public interface IIFWControlsBarAssetView
  {

    bool ShowControls { get; set; }
    event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;


    double ControlsRadius { get; set; }
    event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

    bool ControlsFlat { get; set; }
    event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

    /// <summary>
    /// Both colors use IFWColor and follow the same event pairing as the bool and double settings.
    /// </summary>
    IFWColor ControlsFillColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

    IFWColor ControlsOutlineColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

    bool ControlsShadow { get; set; }
    event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;
  }

}
