using System.ComponentModel.Composition;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// USB error type
    /// </summary>
    public enum IFWUsbErrorType
    {
        /// <summary>
        /// This error occurs when the application cannot access the disk
        /// </summary>
        AccessDenied,
        /// <summary>
        /// This error occurs when the USB key is removed during the export
        /// </summary>
        KeyRemovedDuringTransfer,
        /// <summary>
        /// This error occurs when the request has been aborted
        /// </summary>
        RequestAborted,
        /// <summary>
        /// No error
        /// </summary>
        None
    }
}
