using System;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// classe de donnée utilisée par les événements de télécharmenet/chargement async
    /// </summary>
    public class AsyncTaskStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Free-text status; may be null if null is passed in.
        /// </summary>
        private string message;

        /// <summary>
        /// Constructeur de <see cref="AsyncTaskStatusChangedEventArgs"/>
        /// </summary>
        /// <param name="message">Message décrivant l'état de l'opération.</param>
        public AsyncTaskStatusChangedEventArgs(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Récupère l'état de progression de l'opération. 
        /// </summary>
        public string Message
        {
            get { return message; }
        }
    }
}
