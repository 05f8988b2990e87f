using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Events;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

namespace SellaNex.Assets.Librairies
{
    /// <summary>
    /// The library used to create view controls
    /// </summary>
    public class IFWViewControlsLibrary : IFWPlugInsLibrary<IIFWViewControlsLibraryPlugIn>, IIFWViewControlsLibrary
    {
        #region Events

        public event EventHandler<IFWGenericEventArgs<IIFWViewControl>> ViewControlCreated;

        /// <summary>
        /// Raises event that the application will receive
        /// </summary>
        /// <param name="refViewControl">The newly created view control</param>
        protected void RaiseViewControlCreated(IIFWViewControl refViewControl)
        {
            // Only subscribers present when the check runs are notified; with none, creation still
            // succeeds silently.
            if (ViewControlCreated != null)
                ViewControlCreated(this, new IFWGenericEventArgs<IIFWViewControl>(refViewControl));
        }

        #endregion

        #region Ctor-Dtor

        public IFWViewControlsLibrary(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            UpdateAvailableRendererViewsList();
        }

        #endregion

        #region IIFWViewControlsLibrary Member
        
        /// <summary>
        /// Creates the view control with the given asset view VM
        /// </summary>
        /// <param name="refView">The asset view VM of the view to render</param>
        /// <param name="strRenderer">The renderer to use for rendering</param>
        /// <returns>An instance of a view control with an asset view VM for DataContext</returns>
        public IIFWViewControl CreateViewControl(IFWAbstractViewVM refView, String strRenderer = "WPF 2D")
        {
            // A null view or one whose infos do not list the renderer yields null without asking
            // any plug-in. Renderer.Contains is a substring or element test, so the renderer value
            // must match what the infos declare.
            if (refView != null)
            // Only go on if the interface variant and the renderer is implemented.
            if (((refView.Infos is IFWContainerInterfaceInfos) && ((refView.Infos as IFWContainerInterfaceInfos).Renderer.Contains(strRenderer)))
                || ((refView.Infos is IFWViewInfos) && ((refView.Infos as IFWViewInfos).Renderer.Contains(strRenderer))))
            {
                IIFWViewControl refVC = null;
                foreach (IIFWViewControlsLibraryPlugIn refVCLPlugIn in PlugIns)
                {
                    // The first plug-in able to build a control for this renderer wins; the
                    // locator is set before the event so handlers receive a control that is
                    // already bound.
                    refVC = refVCLPlugIn.CreateViewControlInstance(refView, strRenderer);
                    if (refVC != null)
                    {
                        refVC.ServicesLocator = this.ServicesLocator;
                        RaiseViewControlCreated(refVC);
                        return refVC;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Releases the view control with the given view control
        /// </summary>
        /// <param name="refViewControl">The view control to release</param>
        public void ReleaseViewControl(IIFWViewControl refViewControl)
        {
            // Dispose runs first while Interface and ServicesLocator are still set, in case
            // disposal needs them; a null control throws.
            refViewControl.Dispose();
            refViewControl.Interface = null;
            refViewControl.ServicesLocator = null;
        }
        #endregion // IIFWViewControlsLibrary Member

        #region Private members

        /// <summary>
        /// Update list of avalaible renderer views
        /// </summary>
        private void UpdateAvailableRendererViewsList()
        {
            UpdatePlugInsList();
        }

        /// <summary>
        /// Looks through the folders and searches for avalaible renderer views
        /// </summary>
        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();
            foreach (IIFWViewControlsLibraryPlugIn refRVLPlugIn in PlugIns)
                refRVLPlugIn.InitializePlugInRessources(ServicesLocator, null);
        }

        #endregion

        #region IIFWService Member

        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { ServicesLocator = value; }
        }
        #endregion // IIFWServicesClient Member


    }
}
