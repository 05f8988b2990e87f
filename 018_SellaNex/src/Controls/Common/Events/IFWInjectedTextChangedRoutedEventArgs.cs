using System.Windows;

namespace SellaNex.Controls.Common.Events
{
    /// <Doc>
    /// -EN:This class represents the information of an event.
    /// -FR:Cette classe représente les informations d'un évènement.
    /// </Doc>
    public class IFWInjectedTextChangedRoutedEventArgs : RoutedEventArgs
    {
        /// <Doc> 
        /// -EN:Gets or sets the offset.
        /// -FR:Permet d'obtenir ou de définir l'offset.
        /// </Doc> 
        public int Offset { get; set; }

        /// <Doc> 
        /// -EN:Gets or sets the added length.
        /// -FR:Permet d'obtenir ou de définir la longueur ajoutée.
        /// </Doc> 
        public int AddedLength { get; set; }

        /// <Doc> 
        /// -EN:Gets or sets the removed length.
        /// -FR:Permet d'obtenir ou de définir la longueur supprimée.
        /// </Doc> 
        public int RemovedLength { get; set; }

        /// <Doc>
        /// -EN:Constructor of the class IFWInjectedTextChangedRoutedEventArgs.
        /// -FR:Constructeur de la classe IFWInjectedTextChangedRoutedEventArgs.
        /// </Doc>
        /// <param name="refRoutedEvent">-EN: Represent the event names.
        /// -FR: Represente les noms d'évènements.</param>
        /// <param name="nOffset">-EN: Represents the offset.
        /// -FR: Représente l'offset.</param>
        /// <param name="nAddedLength">-EN: Represents the added length.
        /// -FR: Représente la longueur ajoutée.</param>
        /// <param name="nRemovedLength">-EN:Represents the removed length.
        /// -FR:Représente la longueur supprimée.</param>
        public IFWInjectedTextChangedRoutedEventArgs(RoutedEvent refRoutedEvent, int nOffset, int nAddedLength, int nRemovedLength)
            : base(refRoutedEvent)
        {
            // The values are stored as given, with no range check; handlers must not assume Offset
            // or the lengths lie within the text.
            Offset = nOffset;
            AddedLength = nAddedLength;
            RemovedLength = nRemovedLength;
        }
    }
}
