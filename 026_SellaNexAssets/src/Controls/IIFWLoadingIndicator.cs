/*
 * View contract for a loading indicator with an optional numeric progress.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Interfaces;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// Manage progress loading display
    /// </summary>
    public interface IIFWLoadingIndicator : IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// Toggles whether the indicator shows the Progress value.
        /// </summary>
        bool HasProgress { get; set; }
        double Progress { get; set; }
    }
}
