using System;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Représente les informations qui sont partagées lors du déclenchement de l'événement relié au changement du statut (checked/unchecked) d'un élément de menu case à cocher (checkbox)
    /// </summary>
    public class MainMenuCheckChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Permet d'avoir la référence de l'élément de menu case à cocher dont le statut a changé.
        /// </summary>
        public string Token;

        /// <summary>
        /// Permet d'avoir le nouveau statut de l'élément de menu case à cocher dont le statut a changé.
        /// </summary>
        public bool isChecked;
    }
}
