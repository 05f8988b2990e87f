using CefSharp.Wpf;

namespace SellaNex.WebBrowser.CefSharp
{
    /**
     * <summary>
     * Délégate appelée à chaque demande de user/mdp liée à l'utilisation du moteur CefSharp voir webengine.
     * </summary>
     */
    public delegate void CefLoginRequestedHandler(CefLoginRequestedArgs args);
}
