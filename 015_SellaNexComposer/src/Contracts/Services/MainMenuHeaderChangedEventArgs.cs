using System;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Représente les informations à partager lors du déclenchement de l'événement relié au changement de noms des éléments du menu principal.
    /// </summary>
    public class MainMenuHeaderChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Permet d'avoir la référence de l'élément du menu principal dont le nom a changé.
        /// </summary>
        public string Token;

        /// <summary>
        /// Permet d'avoir le nouveau nom de l'élément du menu principal dont le nom a changé.
        /// </summary>
        public string Header;
    }
}
