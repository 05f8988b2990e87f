using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.AssetViews
{
  /*Interface commune aux vues d'assets mettant a disposition des boutons à l'utilisateur*/
  public interface IIFWToolAssetView
  {
    /*Propriétés de forme*/

    /// <summary>
    /// Indique si on active les coins arrondis des boutons du container
    /// </summary>
    bool ToolButtonsFlat { get; set; }
    /// <summary>
    /// Each tool button property below raises a matching change event carrying the new value.
    /// </summary>
    event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;

    /// <summary>
    /// Indicates if buttons shadow should be shown or not
    /// </summary>
    bool ToolButtonsShadow { get; set; }
    event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;

    /// <summary>
    /// Indique le rayon des coins arrondis du container
    /// </summary>
    double ToolButtonsRadius { get; set; }
    /// <summary>
    /// Corner radius for the tool buttons; the contract does not state how it relates to
    /// ToolButtonsFlat.
    /// </summary>
    event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;


    /*Propriété de couleur*/

    /// <summary>
    /// La couleur de remplissage du container 
    /// </summary>
    IFWColor ToolButtonsFillColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;

    /// <summary>
    /// La couleur des lignes du container
    /// </summary>
    IFWColor ToolButtonsOutlineColor { get; set; }
    event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;

    /// <summary>
    /// La couleur des boutons du container quand celui-ci a fait l'objet d'une action
    /// </summary>
    IFWColor ToolButtonsActivatedColor { get; set; }
    /// <summary>
    /// Color used for a button whose tool has been activated.
    /// </summary>
    event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;

    /// <summary>
    /// La couleur des boutons du container quand il est survolé
    /// </summary>
    IFWColor ToolButtonsPressedColor { get; set; }
    /// <summary>
    /// Color used while a button is pressed.
    /// </summary>
    event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged;

    /*Propriété de fonctionnement*/

    /// <summary>
    /// Indique si les outils sont actuellement activé
    /// </summary>
    bool IsToolActivated { get; set; }
    /// <summary>
    /// Has a setter, so a caller can switch tools on and off directly; the change event reports the
    /// new state.
    /// </summary>
    event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;
  }
}
