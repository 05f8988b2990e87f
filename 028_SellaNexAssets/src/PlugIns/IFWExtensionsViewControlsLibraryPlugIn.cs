/*
 * Plug-in that names itself "Common view controls" and, on initialisation, registers the 3D root
 * control with the visual controls factory under the renderer name "WPF 3D".
 */
using SellaNex.Assets.Controller3D;
using SellaNex.Assets.Factory;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using System.ComponentModel.Composition;
using System.Reflection;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// The MEF Export attribute publishes this class under the IIFWViewControlsLibraryPlugIn
    /// contract, so a composition container importing that contract can discover and create it.
    /// </summary>
    [Export(typeof(IIFWViewControlsLibraryPlugIn))]
    public class IFWExtensionsViewControlsLibraryPlugIn : IFWViewControlsLibraryPlugIn
    {
        #region Properties

        /// <summary>
        /// Gets the plug in name
        /// </summary>
        public override string Name
        {
            get
            {
                return "Common view controls";
            }
        }

        /// <summary>
        /// Gets the plug in description
        /// </summary>
        public override string Description
        {
            get
            {
                return "Common view controls.";
            }
        }

        /// <summary>
        /// Gets the plug in author
        /// </summary>
        public override string Author
        {
            get
            {
                return "(c)SellaNex - 2013";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize the plug-in
        /// </summary>
        public override void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Base initialisation runs before the 3D renderer is registered, so any setup it does
            // is already in place.
            base.InitializePlugInRessources(refServicesLocator, refAssembly);

            IFWVisualControlsFactory.RegisterVisualControlRendererAdapter("WPF 3D", typeof(IFWRootControl3D));
        } 

        #endregion
    }
}
