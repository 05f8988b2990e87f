/*
 * Static wrappers that reach the temporary visuals mapping service through a services locator. A
 * null locator, or one without the service registered, makes each call do nothing, and makes the
 * getter return null, instead of failing. The service is resolved again on every call.
 */
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Assets.Services.TemporaryVisuals
{
    public static class IFWTemporaryVisualsMappingServiceHelper
    {
        #region Methods

        /// <summary>
        /// Null means either that no service is available or that the parent has no temporary
        /// visuals; callers cannot tell which.
        /// </summary>
        public static List<IFWVisualVM> GetTemporaryVisuals(IIFWServicesLocator refServiceLocator, IFWVisualVM refParentVisualVM)
        {
            if (refServiceLocator == null || !refServiceLocator.HasService<IIFWTemporaryVisualsMappingService>())
            {
                return null;
            }
            IIFWTemporaryVisualsMappingService refService = refServiceLocator.Resolve<IIFWTemporaryVisualsMappingService>();
            return refService.GetTemporaryVisuals(refParentVisualVM);
        }

        /// <summary>
        /// When the call is skipped, the child is also not flagged IsTemporary, since the service
        /// sets that flag.
        /// </summary>
        public static void AddTemporaryVisual(IIFWServicesLocator refServiceLocator, IFWVisualVM refParentVisualVM, IFWVisualVM refTemporaryVisualVM)
        {
            if (refServiceLocator == null || !refServiceLocator.HasService<IIFWTemporaryVisualsMappingService>())
            {
                return;
            }
            var refService = refServiceLocator.Resolve<IIFWTemporaryVisualsMappingService>();
            refService.AddTemporaryVisual(refParentVisualVM, refTemporaryVisualVM);
        }

        /// <summary>
        /// Skipped silently when no service is available, as in the other wrappers.
        /// </summary>
        public static void RemoveTemporaryVisual(IIFWServicesLocator refServiceLocator, IFWVisualVM refTemporaryVisualVM)
        {
            if(refServiceLocator == null || !refServiceLocator.HasService<IIFWTemporaryVisualsMappingService>())
            {
                return;
            }
            var refService = refServiceLocator.Resolve<IIFWTemporaryVisualsMappingService>();
            refService.RemoveTemporaryVisual(refTemporaryVisualVM);
        }

        /// <summary>
        /// Skipped silently when no service is available; otherwise clears and drops the parent's
        /// list.
        /// </summary>
        public static void UnreferenceParentVisual(IIFWServicesLocator refServiceLocator, IFWVisualVM refParentVisualVM)
        {
            if (refServiceLocator == null || !refServiceLocator.HasService<IIFWTemporaryVisualsMappingService>())
            {
                return;
            }
            var refService = refServiceLocator.Resolve<IIFWTemporaryVisualsMappingService>();
            refService.UnreferenceParentVisual(refParentVisualVM);
        }
        #endregion
    }
}
