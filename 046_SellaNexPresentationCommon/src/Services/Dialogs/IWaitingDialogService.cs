using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Defines an interface to the waiting dialog service, a service offering the ability of opening a waiting dialog window.
    /// </summary>
    public interface IWaitingDialogService : IIFWService
    {
        /// <summary>
        /// Open the waiting dialog.
        /// </summary>
        void Show();

        /// <summary>
        /// Close the waiting dialog.
        /// </summary>
        void Close();

        /// <summary>
        /// Pause the waiting dialog.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resume the waiting dialog.
        /// </summary>
        void Resume();

        /// <summary>
        /// Set the progression of the waiting dialog.
        /// </summary>
        /// <param name="progress">The percentage of progression.</param>
        void SetProgress(int progress);

        /// <summary>
        /// Set the visibility of the progress bar in the waiting dialog.
        /// </summary>
        /// <param name="bIsVisible">The visibility to set.</param>
        void SetProgressVisibility(bool bIsVisible);

        /// <summary>
        /// Add some text in the header of the waiting dialog.
        /// </summary>
        /// <param name="state">The text to add.</param>
        void SetState(string state);

        /// <summary>
        /// Controls whether the waiting dialog stays above other windows, and can be changed while
        /// it is shown.
        /// </summary>
        void SetTopMost(bool isTopMost);
    }
}
