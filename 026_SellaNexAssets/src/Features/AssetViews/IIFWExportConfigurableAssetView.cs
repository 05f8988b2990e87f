using System;

using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.AssetViews
{
  /// <summary>
  ///  Interface pour les vues présentant les paramètres de personnalisation du bouton d'export du container
  /// </summary>
  public interface IIFWExportConfigurableAssetView : IIFWToolAssetView
  {
    /// <summary>
    /// Controls whether the export button is shown; its look comes from IIFWToolAssetView.
    /// </summary>
    bool ShowExportButton { get; set; }
    event IFWPropertyChangedEventHandler<bool> ShowExportButtonChanged;

    /// <summary>
    /// Icon shown in the normal state; ExportButtonIconSelected is shown while the button is
    /// selected.
    /// </summary>
    Uri ExportButtonIcon { get; set; }
    event IFWPropertyChangedEventHandler<Uri> ExportButtonIconChanged;

    Uri ExportButtonIconSelected { get; set; }
    event IFWPropertyChangedEventHandler<Uri> ExportButtonIconSelectedChanged;
  }
}
