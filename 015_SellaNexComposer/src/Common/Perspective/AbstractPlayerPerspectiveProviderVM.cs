/*
 * Abstract base for a perspective, a named bundle of model controller, runtime controller, item
 * library, player wrapper and design libraries that each subclass supplies. Panels and toolbar
 * items are discovered through the plug-in service resolved from ServicesLocator. The type filter
 * is EvaluatePerspectiveCompliance, which compares each type's AssociatedPerspectiveAttribute
 * values with PerspectiveName. Subclasses may override discovery or the filter, and must implement
 * switching into and out of the perspective.
 */
#region Usings

using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System.Linq;
using System.Windows.Media.Imaging;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Wrapper;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Visuals;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Libraries.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Extensibility.Services;

#endregion

namespace SellaNex.Composer.Common.Perspective
{
    public abstract class AbstractPlayerPerspectiveProviderVM : IFWViewModel
    {
        /// <summary>
        /// Must be set before GetPanelsV2 or GetToolbarItems is called, since both resolve the
        /// plug-in service from it on every call.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get; set;
        }

        #region Public Static Members
        #endregion

        #region Protected Static Members
        #endregion

        #region Private Static Members
        #endregion

        #region Constructor

        public AbstractPlayerPerspectiveProviderVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Events Methods
        #endregion

        #region Variables
        #endregion

        #region Encapsulation

        /// <summary>
        /// The key that plug-in types must name in their AssociatedPerspectiveAttribute to appear
        /// in this perspective; the comparison is exact and case-sensitive.
        /// </summary>
        public abstract string PerspectiveName { get; }

        public abstract AbstractModelControllerVM ModelController
        {
            get; protected set;
        }

        public abstract AbstractPlayerAvailableItemsLibraryVM PlayerAvailableItemsLibrary
        {
            get; protected set;
        }

        public abstract AbstractRuntimeControllerVM RuntimeController
        {
            get; protected set;
        }

        public abstract AbstractPlayerWrapper PlayerWrapper
        {
            get; protected set;
        }

        /// <summary>
        /// This interface is still available for retro-compatibility only.
        /// Please, for any new developments, while using GetPanelsV2() and GetToolbarItems(), do not use this interface.
        /// </summary>
        public abstract IComposerDesignLibrary DesignLibrary
        {
            get; protected set;
        }

        public abstract IDesignPartsLibrary DesignPartsLibrary
        {
            get; protected set;
        }

        #endregion

        #region Public Methods

        public abstract void SwitchToPerspective();

        public abstract void LeavePerspective();

        /// <summary>
        /// Resolves the plug-in service on each call and copies the result into a new list, so
        /// callers may modify the list freely.
        /// </summary>
        public virtual List<IPanel> GetPanelsV2()
        {
            var bindingService = ServicesLocator.Resolve<IIFWPlugInsService>();

            return bindingService.GetInstances<IPanel>(EvaluatePerspectiveCompliance)
                                        .ToList();
        }

        /// <summary>
        /// Same discovery as GetPanelsV2, applied to toolbar item view models.
        /// </summary>
        public virtual List<ToolbarItemVM> GetToolbarItems()
        {
            var bindingService = ServicesLocator.Resolve<IIFWPlugInsService>();

            return bindingService.GetInstances<ToolbarItemVM>(EvaluatePerspectiveCompliance)
                                            .ToList();
        }

        /// <summary>
        /// Returns true at the first attribute whose Perspective equals PerspectiveName, and false
        /// for a type with no such attribute. Passing true includes attributes declared on base
        /// classes. A type may carry several attributes to join several perspectives: with
        /// attributes "Design" and "Preview" and PerspectiveName "Preview", the second attribute
        /// matches. With "preview" instead, no attribute matches and the type is excluded.
        /// </summary>
        protected virtual bool EvaluatePerspectiveCompliance(Type type)
        {
            
            var t = type.GetCustomAttributes(typeof(AssociatedPerspectiveAttribute), true);
            
            foreach (var attrib in t)
            {
                // The as cast cannot yield null here, because GetCustomAttributes was asked only
                // for this attribute type.
                if ((attrib as AssociatedPerspectiveAttribute).Perspective == PerspectiveName)
                    return true;
            }

            return false;
        }

        public abstract BitmapFrame CreatePngThumbnail(VisualModel refVisualModel);

        #endregion

        #region Private Methods
        #endregion
    }
}
