namespace SellaNex.Layouts
{
    /// <summary>
    /// Define les differentes methode de placement (horizontal ou ascendant)
    /// </summary>
    public enum IFWStairPanelAnchorMode
    {
        /// <summary>Ancre à la gauche</summary>
        eHorizontalAnchoredLeft, 
        /// <summary>Ancre à la droite</summary>
        eHorizontalAnchoredRight,
        /// <summary>Ancre en haut</summary>
        eVerticalAnchoredTop, 
        /// <summary>Ancre en bas</summary>
        eVerticalAnchoredBottom 
    }
}
