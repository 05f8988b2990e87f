using System;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Common.Services
{
    /// <summary>
    /// Defines a service which stores the runtime status/configuration 
    /// of the FCC application in the runtime mode
    /// </summary>
    public interface IPlayerRuntimeStatusService : IIFWRuntimeService
    {
        /// <summary>
        /// Gets/Sets whether the FCC application is running UnitTest
        /// </summary>
        bool IsRunningUnitTests { get; set; }

        #region CurrentSpaceNameInDesignMode property

        /// <summary>
        /// Gets / Sets the curren space name in design mode (in composer it's the current opend space)
        /// </summary>
        string CurrentSpaceNameInDesignMode { get; set; }

        /// <summary>
        /// Event raised when the value of the CurrentSpaceNameInDesignMode property changed
        /// </summary>
        event EventHandler<IFWGenericEventArgs<string>> CurrentSpaceNameInDesignModeChanged;

        #endregion /CurrentSpaceNameInDesignMode property ---

        /// <summary>
        /// This method returns the Absolute Runtime Local Path / Physical File Path based on the Runtime Local path
        /// </summary>
        /// <returns>the Absolute Runtime Local Path / Physical File Path </returns>
        string GetAbsoluteRuntimeLocalPath();

        /// <summary>
        /// This method returns the Absolute Runtime Data Path / Physical File Path 
        /// </summary>
        /// <returns>the Absolute Runtime Data Path / Physical File Path </returns>
        string GetAbsoluteRuntimeDataPath();
    }
}
