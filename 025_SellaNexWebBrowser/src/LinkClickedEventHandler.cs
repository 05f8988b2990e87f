namespace SellaNex.WebBrowser
{
    /**
     * <summary>
     * Délégate appelée par l'évènement LinkClicked, ayant pour paramètres les arguments décrits 
     * dans la classe LinkClickedEventArgs.
     * </summary>
     */
    public delegate void LinkClickedEventHandler(LinkClickedEventArgs args);
}
