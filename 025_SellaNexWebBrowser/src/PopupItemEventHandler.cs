namespace SellaNex.WebBrowser
{
    /**
     * <summary>
     * Délégate utilisée par l'événement PopupItemSelected.
     * </summary>
     */
    public delegate void PopupItemEventHandler(object sender, PopupItemEventArgs e);
}
