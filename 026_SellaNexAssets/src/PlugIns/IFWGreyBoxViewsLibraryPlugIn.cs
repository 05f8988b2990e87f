using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Common;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.PlugIns.GreyBox;
using SellaNex.Assets.Templates;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;


namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Library plug-in package for the grey-box asset views.
    /// </summary>
    public abstract class IFWGreyBoxViewsLibraryPlugIn : IIFWAssetViewsLibraryPlugIn, IIFWViewControlsLibraryPlugIn
    {
        #region Initialization

        #region Plug-in independant

        /// <summary>
        /// Keyed by asset view VM type, valued by the view control type to instantiate for it.
        /// Filled once by PrepareViewVMsAndViewControls and read by CreateViewControlInstance; a
        /// later duplicate VM type overwrites the earlier entry.
        /// </summary>
        protected Dictionary<Type, Type> m_mapAssetViewVMToViewControl = new Dictionary<Type, Type>();


        /// <summary>
        /// Returns the information about the supported asset views.
        /// </summary>
        public List<IFWAssetViewInfos> ListAvailableAssetViews()
        {
            // Every key is reported, so only VM types that got a view control during preparation
            // are listed. The list is empty until InitializePlugInRessources has run.
            return m_mapAssetViewVMToViewControl.Keys.Select(item => GetInfos(item)).ToList();
        }

        /// <summary>
        /// Returns the information about the supported asset views for
        /// a contract of the given type.
        /// </summary>
        public List<IFWAssetViewInfos> ListAvailableAssetViewsForContract(IFWContractInfos refContractInfos)
        {
            // The contract argument is ignored, so callers always receive the full list.
            return ListAvailableAssetViews();     // Nothing in this library is contract specific and everything can work on any contract
        }

        /// <summary>
        /// Returns the information about the supported asset views for
        /// a domain component of the given type.
        /// </summary>
        public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
        {
            return ListAvailableAssetViews();      // Nothing in this library is domain-components specific and everything can work on any domain component
        }

        /// <summary>
        /// Returns the information about the supported asset views for
        /// a domain component.
        /// </summary>
        public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            return ListAvailableAssetViews();      // Nothing in this library is domain-components specific and everything can work on any domain component
        }

        /// <summary>
        /// Returns the information about the supported asset views for
        /// a domain component of the given type.
        /// </summary>
        public List<IFWAssetViewInfos> ListAdvisedAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
        {
            return ListAvailableAssetViews();      // Nothing in this library is domain-components specific and everything can work on any domain component
        }

        /// <summary>
        /// Returns the info about a given component type.
        /// </summary>
        public IFWAssetViewInfos GetInfos(Type typAssetView)
        {
            // Info is computed from the type itself, not looked up in the map, so it also answers
            // for types this plug-in never registered.
            return IFWAssetViewInfos.GetInfosForType(typAssetView);
        }

        #endregion

        #region Plug-in specialized

        /// <summary>
        /// Guards PrepareViewVMsAndViewControls so that only its first call scans an assembly.
        /// Later calls, even with another assembly, do nothing.
        /// </summary>
        protected bool m_bInitialized = false;

        /// <summary>
        /// Gets/sets the services locator of the plug-in package.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { protected get; set; }

        /// <summary>
        /// Initializes ressources of the plug-in package for the current application.
        /// </summary>
        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Must be set before preparation, because the type generator and the error log both
            // receive this locator.
            ServicesLocator = refServicesLocator;
            PrepareViewVMsAndViewControls(refAssembly);
        }

        /// <summary>
        /// Prepare all view VMs and view controls found in assembly.
        /// </summary>
        /// <param name="refCurrentAssembly">
        /// Source assembly.
        /// If it is set to null, then $this's current assembly is used.
        /// </param>
        protected void PrepareViewVMsAndViewControls(Assembly refCurrentAssembly)
        {
            // The flag is raised before the scan, so a scan that throws part-way is never retried
            // and the map stays partly filled.
            if (!m_bInitialized)
            {
                m_bInitialized = true;

                // Check source assembly
                if (refCurrentAssembly == null)
                {
                    refCurrentAssembly = GetType().Assembly;
                }

                // Parse types
                IEnumerable<Type> lstTypes = (from item in refCurrentAssembly.GetTypes()
                                              where item.GetInterfaces().Contains(typeof(IIFWGreyBox))
                                              select item);
                // Every type implementing IIFWGreyBox gets its own generated VM type and control
                // type. Abstract and generic types are not filtered out here.
                foreach (var typGreyBox in lstTypes)
                {
                    var infos = new IFWAssetViewsTypeGenerator(ServicesLocator, typGreyBox);
                    // Both generated types are required; a type missing either one is logged and
                    // left out of the map, so it never appears as available.
                    if (infos.AssetViewVM != null && infos.AssetViewControl != null)
                    {
                        m_mapAssetViewVMToViewControl[infos.AssetViewVM] = infos.AssetViewControl;
                    }
                    else
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[IFWGreyBoxViewsLibraryPlugIn.PrepareViewVMsAndViewControls] Cannot create AssetViewVM and AssetViewControl for type " + typGreyBox);
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Abstracts

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string Author { get; }

        #endregion

        #region IIFWViewControlsLibraryPlugIn

        /// <summary>
        /// Creates an instance of a view control from a given VM.
        /// </summary>
        public IIFWViewControl CreateViewControlInstance(IFWAbstractViewVM refView, string strRenderer)
        {
            // The lookup uses the exact runtime type, so a VM subclassing a registered VM type is
            // not matched.
            Type typVM = refView.GetType();
            if (m_mapAssetViewVMToViewControl.ContainsKey(typVM))
            {
                // The control type needs a public parameterless constructor for
                // Activator.CreateInstance.
                var viewControl = (IIFWViewControl)Activator.CreateInstance(m_mapAssetViewVMToViewControl[typVM]);

                // The locator is assigned before Interface, so the control already has services
                // when it receives its VM.
                viewControl.ServicesLocator = ServicesLocator;
                viewControl.Interface = refView;
                return viewControl;
            }
            else
            {
                // Null means this library has no control for the VM; strRenderer is not consulted.
                return null;
            }
        }

        #endregion
    }
}
