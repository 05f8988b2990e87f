using System;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Classe d'arguments des événement de fin du chargement ou téléchargement
    /// </summary>
    public class AsyncTaskCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only after construction; exposed through getters only.
        /// </summary>
        private bool canceled;
        private Exception error;
        private string result;
        /// <summary>
        /// Defaults to "", so Parameter is non-null unless null is passed to the four-argument
        /// constructor.
        /// </summary>
        private string m_strParameter = "";

        /// <summary>
        /// Consructeur de <see cref="AsyncTaskCompletedEventArgs"/>
        /// </summary>
        /// <param name="result">Contenu du text téléchargé/chargé</param>
        /// <param name="error">Erreur: si une exception s'est produite durant le chargement. Sinon null</param>
        /// <param name="canceled">Indique si le tâche a été annulée.</param>
        public AsyncTaskCompletedEventArgs(string result, Exception error, bool canceled)
        {
            this.result = result;
            this.error = error;
            this.canceled = canceled;
        }

        /// <summary>
        /// Consructeur de <see cref="AsyncTaskCompletedEventArgs"/>
        /// </summary>
        /// <param name="result">Contenu du text téléchargé/chargé</param>
        /// <param name="error">Erreur: si une exception s'est produite durant le chargement. Sinon null</param>
        /// <param name="canceled">Indique si le tâche a été annulée.</param>
        /// <param name="strParameter">Parametre envoyé</param>
        public AsyncTaskCompletedEventArgs(string result, Exception error, bool canceled, string strParameter)
        {
            this.result = result;
            this.error = error;
            this.canceled = canceled;
            this.m_strParameter = strParameter;
        }

        /// <summary>
        /// Renvoie une valeur indiquant si l'opération a été annulée
        /// </summary>
        public bool Canceled
        {
            // Check this before reading Result, which may not hold meaningful content for a
            // cancelled task.
            get { return canceled; }
        }

        /// <summary>
        /// Renvoie une exception qui indique les erreurs rencontrées lors du chargement et du téléchargement
        /// </summary>
        public Exception Error
        {
            // Null when the task ended without an exception.
            get { return error; }
        }

        /// <summary>
        /// Renvoie le contenu du texte téléchargé/chargé
        /// </summary>
        public string Result
        {
            get { return result; }
        }

        /// <summary>
        /// Le paramètre envoyé au service lors du démarrage de la tâche.
        /// </summary>
        public string Parameter
        {
            get { return m_strParameter; }
        }
    }
}
