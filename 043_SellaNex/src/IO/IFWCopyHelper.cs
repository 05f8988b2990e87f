/*
 * Enumerations used for file copying: copy progress states, system error codes and where
 * thumbnails are created.
 */
using SellaNex.Base.Deferring;
using SellaNex.Diagnostics;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.IO
{
    #region Enumerations

    public enum IFWCopyState
    {
        InProgress,
        Cancelling,
        Cancelled,
        Done,
        DoneWithError,
        InitCopy,
        /// <summary>
        /// None is declared last, so its value is 6 and the enum's default value 0 is InProgress,
        /// not None.
        /// </summary>
        None
    };

    public enum IFWSystemErrors
    {
        FILE_NOT_FOUND = 2,
        PATH_NOT_FOUND = 3,
        ACCESS_DENIED = 5,
        REQUEST_ABORTED = unchecked(0x000004D3),
        KEY_REMOVED = -1
    }

    public enum IFWThumbCreationPolicy
    {
        InSameDirectory,
        InTemporaryUserDirectory
    }
    #endregion
}
