using System;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Classe de donnée utilisée par les événements de progression des tâches asynchrones
    /// </summary>
    public class AsyncTaskProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Stored without validation; nothing here limits it to the 0 to 100 range.
        /// </summary>
        private int progressPercentage;

        /// <summary>
        /// Constructeur de <see cref="AsyncTaskProgressChangedEventArgs"/>
        /// </summary>
        /// <param name="progressPercentage">Nombre indiquant la progression de l'action.</param>
        public AsyncTaskProgressChangedEventArgs(int progressPercentage)
        {
            // Accepted as given, including negative values or values above 100.
            this.progressPercentage = progressPercentage;
        }

        /// <summary>
        /// Récupère le pourcentage de progression
        /// </summary>
        public int ProgressPercentage
        {
            get { return progressPercentage; }
        }
    }
}
