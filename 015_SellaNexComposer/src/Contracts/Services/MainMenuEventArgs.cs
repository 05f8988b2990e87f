using System;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Représente les informations à partager lors du déclenchement de l'événement relié au clic sur un élément du menu principal.
    /// </summary>
    public class MainMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Représente l'élément du menu principal qui a été cliqué.
        /// </summary>
        public MainMenuItemInfos MenuItem;

    }
}
