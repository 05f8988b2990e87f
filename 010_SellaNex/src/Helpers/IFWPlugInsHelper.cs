/*
 * Thin wrappers that resolve the plug-in service from a services locator and ask it to load or
 * unload the assemblies of a folder. Each returns the service so the caller can keep using it.
 */
#region

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

#endregion

namespace SellaNex.Helpers
{
    public static class IFWPlugInsHelper
    {
        public static IIFWPlugInsService LoadAssemblies(IIFWServicesLocator refServicesLocator,
            string strFullDirectoryPath, string[] filters)
        {
            // Returns null both when no locator is given and when the locator cannot resolve the
            // service, so callers must check for null before use.
            if (refServicesLocator == null)
                return null;

            IIFWPlugInsService refPlugInsService =
                refServicesLocator.Resolve<IIFWPlugInsService>();

            if (refPlugInsService == null)
                return null;

            refPlugInsService.LoadAssemblies(strFullDirectoryPath, filters);

            return refPlugInsService;
        }

        public static IIFWPlugInsService UnloadAssemblies(IIFWServicesLocator refServicesLocator,
            string strFullDirectoryPath)
        {
            if (refServicesLocator == null)
                return null;

            var refPlugInsService =
                refServicesLocator.Resolve<IIFWPlugInsService>();

            if (refPlugInsService == null)
                return null;

            refPlugInsService.UnloadAssemblies(strFullDirectoryPath);

            return refPlugInsService;
        }
    }
}
