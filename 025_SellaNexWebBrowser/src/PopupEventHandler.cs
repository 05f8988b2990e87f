namespace SellaNex.WebBrowser
{
    /**
     * <summary>
     * Délégate utilisée par l'évènement PopupRequired.
     * Passe un objet sender et les arguments décrits dans PopupEventArgs.
     * </summary>
     */
    public delegate void PopupEventHandler(object sender, PopupEventArgs e);
}
