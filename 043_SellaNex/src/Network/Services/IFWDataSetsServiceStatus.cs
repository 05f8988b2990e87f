/*
 * Status values for the data-sets service.
 */
using System.ComponentModel;
using CyleRex;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Network.Services
{
    /// <summary>
    /// The DefaultValue attribute names NoInitialized, which as the first member is also the
    /// numeric default 0.
    /// </summary>
    [DefaultValue(Services.IFWDataSetsServiceStatus.NoInitialized)]
    public enum IFWDataSetsServiceStatus
    {
        NoInitialized,
        UpdateAvailable,
        UpToDate,
        Checking,
        Synchronized,
        Updating
    }
}
