using System;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Représente les informations qui sont partagées lors du déclenchement de l'événement relié au clic sur un élément du menu contextuel (popup).
    /// </summary>
    public class PopUpMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Représente l'élément du menu contextuel (popup) dont le clic a déclenché l'evénement.
        /// </summary>
        public PopUpMenuItemInfos MenuItem;
    }
}
