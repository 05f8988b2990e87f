/*
 * Reads and changes runtime state kept by the service registered as IIFWRuntimeService in a
 * services locator. Design mode and the design-mode space name need that service to also implement
 * IPlayerRuntimeStatusService, while the two language setters use the base interface. Every method
 * does nothing, or returns false, when the locator is null or the resolved service is null.
 */
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Common.Services
{
    public static class PlayerRuntimeStatusHelper
    {
        public static bool IsInDesignMode(IIFWServicesLocator refServicesLocator)
        {
            if (refServicesLocator == null)
                return false;

            // Only this method and SetDesignMode check HasService before Resolve; the other
            // methods call Resolve directly and check its result for null.
            if (!refServicesLocator.HasService<IIFWRuntimeService>())
                return false;

            // The as cast makes a runtime service that does not implement
            // IPlayerRuntimeStatusService read as not in design mode, rather than throwing.
            IPlayerRuntimeStatusService iPlayerRuntimeStatusService = refServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
            if (iPlayerRuntimeStatusService == null)
                return false;

            return iPlayerRuntimeStatusService.IsInDesignMode;
        }

        public static void SetDesignMode(IIFWServicesLocator refServicesLocator, bool bIsInDesignMode)
        {
            if (refServicesLocator == null)
                return;

            if (!refServicesLocator.HasService<IIFWRuntimeService>())
                return;

            IPlayerRuntimeStatusService iPlayerRuntimeStatusService = refServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
            if (iPlayerRuntimeStatusService == null)
                return;

            iPlayerRuntimeStatusService.IsInDesignMode = bIsInDesignMode;
        }

        public static void SetRuntimeLanguage(IIFWServicesLocator refServicesLocator, string strNewLanguage)
        {
            if (refServicesLocator == null)
                return;

            IIFWRuntimeService modelPlayerSetupManager = refServicesLocator.Resolve<IIFWRuntimeService>();
            if (modelPlayerSetupManager == null)
                return;

            // The value is stored as given; a null or empty language is not rejected here.
            modelPlayerSetupManager.RuntimeLanguage = strNewLanguage;
        }

        public static void SetRuntimeKeyboardLanguage(IIFWServicesLocator refServicesLocator, IFWKeyboardLanguage refNewKeyboardLanguage)
        {
            if (refServicesLocator == null)
                return;

            IIFWRuntimeService refRuntimeService = refServicesLocator.Resolve<IIFWRuntimeService>();
            if (refRuntimeService == null)
                return;

            refRuntimeService.RuntimeKeyboardLanguage = refNewKeyboardLanguage;
        }

        public static void SetCurrentSpaceNameInDesignMode(IIFWServicesLocator refServicesLocator, string strNewCurrentSpaceName)
        {
            if (refServicesLocator == null)
                return;

            IPlayerRuntimeStatusService iPlayerRuntimeStatusService = refServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
            if (iPlayerRuntimeStatusService == null)
                return;

            // The name is stored only while design mode is on, so
            // SetDesignMode(refServicesLocator, true) must come first. Otherwise a high-priority
            // warning naming the space is logged and the current value stays unchanged.
            if (iPlayerRuntimeStatusService.IsInDesignMode)
            {
                iPlayerRuntimeStatusService.CurrentSpaceNameInDesignMode = strNewCurrentSpaceName;
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "Be careful: the space called '" + strNewCurrentSpaceName + "' can't be the current space because the player isn't in design mode", IFWLogPriority.High);
            }
        }
    }
}
