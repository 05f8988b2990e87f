/*
 * Declares the contract for an asset view that offers an annotation (drawing) mode on top of the
 * tool-button settings it inherits from IIFWToolAssetView. Every property is paired with a changed
 * event typed like the property, so a value and its updates are always reached under matching
 * names. AnnotationConfiguration is the only member callers cannot assign. The veil color and the
 * two drawing-tool icons are tagged for the composer's Tools / Drawing tools section, and the two
 * drawing-mode events are also tagged as tree events. The methods switch the drawing and erase
 * modes, clear all drawings, and pick a stroke by its position in the available lists.
 */
using System;
using System.ComponentModel;

using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Features.AssetViews
{
  /*Interface pour les vues d'asset ayant la possibilité de gérer le mode d'annotation pour dessiner*/
  public interface IIFWAnnotateConfigurableAssetView : IIFWToolAssetView
  {
    /// <summary>
    /// Indique si on doit afficher le bouton du mode d'annotation
    /// </summary>
    bool ShowDrawingTools { get; set; }
    /// <summary>
    /// The event's type argument matches the property it follows, bool here; every pair below keeps
    /// this rule.
    /// </summary>
    event IFWPropertyChangedEventHandler<bool> ShowDrawingToolsChanged;

    /// <summary>
    /// Indicate if drawing grid should be shown
    /// </summary>
    bool ShowDrawingGrid { get; set; }
    event IFWPropertyChangedEventHandler<bool> ShowDrawingGridChanged;

    IFWColor StrokeColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> StrokeColorChanged;

    double StrokeWidth { get; set; }
    event IFWPropertyChangedEventHandler<double> StrokeWidthChanged;

    IFWInkEditingMode EditingMode { get; set; }
    event IFWPropertyChangedEventHandler<IFWInkEditingMode> EditingModeChanged;

    IFWColorCollection AvailableColors { get; set; }
    event IFWPropertyChangedEventHandler<IFWColorCollection> AvailableColorsChanged;

    IFWStrokeInfoCollection AvailableStrokes { get; set; }
    event IFWPropertyChangedEventHandler<IFWStrokeInfoCollection> AvailableStrokesChanged;

    /// <summary>
    /// Read-only, unlike its neighbours, so a new configuration is only observed through
    /// AnnotationConfigurationChanged and is never assigned from outside.
    /// </summary>
    IFWAssetAnnotationConfiguration AnnotationConfiguration { get; }
    event IFWPropertyChangedEventHandler<IFWAssetAnnotationConfiguration> AnnotationConfigurationChanged;

    /// <summary>
    /// One visibility flag followed by two text labels, each with its own changed event.
    /// </summary>
    bool ShowDrawingLabel { get; set; }
    event IFWPropertyChangedEventHandler<bool> ShowDrawingLabelChanged;
    string DrawingLabel { get; set; }
    event IFWPropertyChangedEventHandler<string> DrawingLabelChanged;
    string EraseAllLabel { get; set; }
    event IFWPropertyChangedEventHandler<string> EraseAllLabelChanged;

    /// <summary>
    /// The shared SubCategory "Drawing tools" groups this color with the two icon properties below
    /// under the Tools category.
    /// </summary>
    [IFWComposer(Description = "Indicates mask color when drawing mode is on", DisplayedName = "Drawing mode mask", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    IFWColor AnnotationVeilColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> AnnotationVeilColorChanged;

    /// <summary>
    /// Role = Image marks this Uri as an image resource; the activated icon below carries the same
    /// role for the tools' active state.
    /// </summary>
    [IFWComposer(Description = "Indicates the icon of drawing tools", DisplayedName = "Drawing tools", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
    [IFWViewModelInterfaceProperty]
    Uri DrawingToolsIcon { get; set; }
    event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconChanged;

    [IFWComposer(Description = "Indicates the icon of drawing tools when activated", DisplayedName = "Selected drawing tools", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
    [IFWViewModelInterfaceProperty]
    Uri DrawingToolsIconActivated { get; set; }
    event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconActivatedChanged;

    /// <summary>
    /// Category "Drawing" with single-space SubCategory and Family; both mode events are marked as
    /// tree events, unlike the property events above.
    /// </summary>
    [IFWComposer(Category = "Drawing", SubCategory = " ", Family = " ", DisplayedName = "Drawing mode activated", Description = "Raised when Drawing mode is activated.", IsBrowsable = true)]
    [IFWViewModelInterfaceEvent(Description = "Raised when Drawing mode is activated.")]
    [IFWViewModelInterfaceTreeEvent]
    event IFWTreeEventHandler DrawingModeActivated;

    [IFWComposer(Category = "Drawing", SubCategory = " ", Family = " ", DisplayedName = "Drawing mode deactivated", Description = "Raised when Drawing mode is deactivated.", IsBrowsable = true)]
    [IFWViewModelInterfaceEvent(Description = "Raised when Drawing mode is deactivated.")]
    [IFWViewModelInterfaceTreeEvent]
    event IFWTreeEventHandler DrawingModeDeactivated;

    /// <summary>
    /// Drawing and erase modes are each switched by a pair of On and Off calls, and EraseAll is a
    /// separate call from erase mode.
    /// </summary>
    void TurnDrawingModeOn();
    void TurnDrawingModeOff();
    void EraseAll();
    void TurnEraseModeOn();
    void TurnEraseModeOff();
    // On donne les indexes car les titres ne sont pas forcément unique
    void ChangeStroke(int nStrokeIndex, int nStrokeColorIndex);
  }
}
