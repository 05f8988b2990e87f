using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Resultat de l'ouverture d'une presentation
    /// </summary>
    public class OpenPresentationResult
    {
        /// <summary>
        /// Reports whether opening succeeded; on failure, Exception and ErrorMessage may each be
        /// null.
        /// </summary>
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public System.Exception Exception { get; set; }
        /// <summary>
        /// Initialise les données générés lors de l'ouverture d'une présentation.
        /// </summary>
        /// <param name="success"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public OpenPresentationResult(bool success, System.Exception exception = null, string message = null)
        {
            this.IsSuccess = success;
            this.ErrorMessage = message;
            this.Exception = exception;
        }
    }
}
