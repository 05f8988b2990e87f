using System;

namespace SellaNex.WebBrowser
{
    /**
     * <summary>
     * Délégate utilisé par l'évènement OnLogin, donnant en paramètres l'envoyeur de l'évènement et les arguments.
     * </summary>
     */
    public delegate void LoginEventHandler(object sender, EventArgs e);
}
