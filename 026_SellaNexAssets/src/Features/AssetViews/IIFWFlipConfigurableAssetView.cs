using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.AssetViews
{
  /// <summary>
  /// Interface pour les vues de flip présentant les paramètres de personnalisation du bouton flip du container
  /// </summary>
  public interface IIFWFlipConfigurableAssetView
  {
    /// <summary>
    /// Controls whether the flip button is shown; Side holds the face that is currently displayed.
    /// </summary>
    bool ShowFlipButton { get; set; }
    event IFWPropertyChangedEventHandler<bool> ShowFlipButtonChanged;

    IFWFlipSide Side { get; set; }
    event IFWPropertyChangedEventHandler<IFWFlipSide> SideChanged;
    
    /// <summary>
    /// Moves Side to the next value, which SideChanged then reports.
    /// </summary>
    void SwitchToNextSide();
  }

}
