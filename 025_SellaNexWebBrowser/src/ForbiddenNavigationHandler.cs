namespace SellaNex.WebBrowser
{
    /**
     * <summary>
     * Délégate utilisé par l'évènement ForbiddenUrl, ayant pour paramètres l'envoyeur de cet évènement et les arguments décrits 
     * dans la classe UrlEventArgs.
     * </summary>
     */
    public delegate void ForbiddenNavigationHandler(object sender, UrlEventArgs e);
}
