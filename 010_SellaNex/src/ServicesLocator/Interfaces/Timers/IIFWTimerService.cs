using System;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.ServicesLocator.Interfaces.Timers
{
    #region Interfaces

    /// <summary>
    /// This is the interface which must be implemented by IFW Timer.
    /// </summary>
    public interface IIFWTimer : IIFWReferencable
    {
        #region Properties

        /// <summary>
        /// Get or set the interval between two ticks.
        /// </summary>
        double Interval { get; set; }

        /// <summary>
        /// Get or set the number of ticks.
        /// </summary>
        int NumberOfTicks { get; set; }
        /// <summary>
        /// Gets the number of remaining ticks.
        /// </summary>
        int RemainingTicks { get; }

        #endregion

        #region Events

        /// <summary>
        /// Event received at each tick.
        /// </summary>
        event EventHandler TimerElapsed;

        #endregion

        #region Methods

        /// <summary>
        /// Starts the timer
        /// </summary>
        void StartTimer();

        /// <summary>
        /// Stops the timer
        /// </summary>
        void StopTimer();

        #endregion
    }

    /// <summary>
    /// This is the interface which must be implemented by IFW Timer Service.
    /// </summary>
    public interface IIFWTimerService : IIFWService
    {
        #region Methods

        /// <summary>
        /// Create a Timer with specified Interval and NumberOfTicks (-1 = infinite)
        /// </summary>
        /// <param name="dInterval">The interval between two ticks.</param>
        /// <param name="nNumberOfTicks">The number of ticks. -1 = infinite</param>
        /// <returns>A new Timer instance</returns>
        IIFWTimer CreateTimer(double dInterval = 1000, int nNumberOfTicks = 1);

        #endregion
    }

    #endregion
}
