/*
 * Sends an "EXCEPTION" report through the server client service when the locator provides one,
 * first stamping the license and user IDs from the license singleton. Without that service nothing
 * happens; failures while resolving or sending are logged, not rethrown.
 */
using System;
using SellaNex.Network;
using SellaNex.Licensing;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Helpers
{
    public class IFWServerNotificationHelper
    {
        public static void NotifyException(IIFWServicesLocator refServicesLocator, Exception e)
        {
            if (refServicesLocator.HasService<IIFSClientService>())
            {
                try
                {
                    var ifsClientService = refServicesLocator.Resolve<IIFSClientService>();

                    IFWLoggerHelper.WriteGeneralEntry(refServicesLocator, "Set state to EXCEPTION", ServicesLocator.Interfaces.Logger.IFWLogPriority.High);

                    ifsClientService.LicenseId = IFWLicenseService.Instance.LicenseId;
                    ifsClientService.UserId = IFWLicenseService.Instance.UserId;
                    // A null exception sends the report with no detail text.
                    ifsClientService.SendReport("EXCEPTION", 0, e != null ? IFWCrashLogHelper.FormatException(e) : null);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Cannot set state to EXCEPTION", ex);
                }
            }
        }
    }
}
