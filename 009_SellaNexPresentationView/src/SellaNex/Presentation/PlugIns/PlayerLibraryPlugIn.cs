/*
 * Builds one presentation plug-in out of a set of sub-library plug-ins, each created and given the
 * shared services locator and the concrete subclass's assembly. Each interface member forwards to
 * the matching sub-plug-in. View-control and asset-view info lookups ask the player library first
 * and fall back to the grey-box library, while asset-view listing calls join both libraries'
 * results. InitializePlugInRessources must run before any forwarding member, because until then
 * every sub-plug-in field is still null. Style members are also guarded by an overridable switch
 * that lets a subclass leave the style library out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Librairies.PlugIns;
using SellaNex.Presentation.Views;

namespace SellaNex.Presentation.PlugIns
{
    /// <summary>
    /// Abstract so that a subclass supplies Name, Description and Author; because the Initialise
    /// methods pass GetType().Assembly, each sub-plug-in gets the derived class's assembly, not the
    /// assembly this base class lives in.
    /// </summary>
    public abstract class PlayerLibraryPlugIn : 
        IIFWViewControlsLibraryPlugIn, 
        IIFWAssetViewsLibraryPlugIn,
        IIFWCollectionViewsLibraryPlugIn,
        IIFWContainersLibraryPlugIn,
        IIFWContractsLibraryPlugIn,
        IIFWDomainComponentsLibraryPlugIn, 
        IIFWInputVisualViewsLibraryPlugIn,
        IPlayerViewsLibraryPlugIn,
        IIFWStylesLibraryPlugIn, 
        IIFWServicesClient 
    {

        #region Fields

        /// <summary>
        /// Grey-box library, used only as the fallback or second source for view controls and asset
        /// views; the other fields each back exactly one implemented interface.
        /// </summary>
        internal IFWGreyBoxViewsLibraryPlugIn m_refGreyBoxViewsPlugIn;
        internal IFWViewControlsLibraryPlugIn m_refViewControlsPlugIn;
        internal IFWAssetViewsLibraryPlugIn m_refAssetViewsPlugIn;
        internal IFWCollectionViewsLibraryPlugIn m_refCollectionViewsPlugIn;
        internal IFWContainersLibraryPlugIn m_refContainersPlugIn;
        internal IFWContractsLibraryPlugIn m_refContractsPlugIn;
        /// <summary>
        /// Guard for InitializePlugInRessources, set only after every sub-plug-in has been created;
        /// protected so subclasses can test it.
        /// </summary>
        protected bool m_bHasBeenInitialized = false;
        internal IFWDomainComponentsLibraryPlugIn m_refDomainComponentsPlugIn;
        internal IFWInputVisualViewsLibraryPlugIn m_refInputVisualViewsPlugIn;
        /// <summary>
        /// Typed as the concrete PlayerViewsLibraryPlugIn rather than an IFW base, and holds a
        /// PlayerPlayerViewsLibraryPlugIn.
        /// </summary>
        internal PlayerViewsLibraryPlugIn m_refPlayerViewsPlugIn;
        /// <summary>
        /// Stays null when IsStylePlugInEnabled is false, which is why every style member checks
        /// that switch before touching this field.
        /// </summary>
        internal IFWStylesLibraryPlugIn m_refStylesPlugIn;

        #endregion

        #region Abstract informations

        /// <summary>
        /// Receive plugIn's name
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Receive plugIn's description.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Get the plugIn author's name
        /// </summary>
        public abstract string Author { get; }
        #endregion

        #region Initialize PlugIn components
        /// <summary>
        /// Like every Initialise method here, it relies on ServicesLocator having been set already,
        /// which InitializePlugInRessources does before calling any of them.
        /// </summary>
        protected void InitialiaseGreyBoxViewPlugIn()
        {
            m_refGreyBoxViewsPlugIn = new PlayerGreyBoxViewsLibraryPlugIn();
            m_refGreyBoxViewsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }

        protected void InitialiaseViewControlPlugIn()
        {
            m_refViewControlsPlugIn = new PlayerViewControlsLibraryPlugIn();
            m_refViewControlsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IIFWViewControlsLibraryPlugIn
        #region IIFWViewControlsLibraryPlugIn members

        /// <summary>
        /// Create an instance of the view control for a given view
        /// </summary>
        /// <param name="refView">Instance of the view</param>
        /// <param name="strRenderer">Renderer passed on to the libraries</param>
        /// <returns>The instance of the control or null</returns>
        public IIFWViewControl CreateViewControlInstance(IFWAbstractViewVM refView, string strRenderer)
        {
            // The player library is asked first; a non-null control wins and the grey-box library
            // is never consulted.
            IIFWViewControl refViewControl = m_refViewControlsPlugIn.CreateViewControlInstance(refView, strRenderer);
            if (refViewControl != null)
                return refViewControl;

            // Fallback only; the grey-box result is returned as is, so the caller still gets null
            // when neither library knows the view.
            return m_refGreyBoxViewsPlugIn.CreateViewControlInstance(refView, strRenderer);
        }
        #endregion

        protected void InitialiaseAssetViewPlugIn()
        {
            m_refAssetViewsPlugIn = new PlayerAssetViewsLibraryPlugIn();
            m_refAssetViewsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IIFWAssetViewsLibraryPlugIn
        #region IIFWAssetViewsLibraryPlugIn members

        /// <summary>
        /// Get the asset view informations links to a given view computed from some attributes on this view
        /// </summary>
        /// <param name="typAssetView">The type of the asset view</param>
        /// <returns>Return the asset view information or null if informations are not found</returns>
        IFWAssetViewInfos IIFWAssetViewsLibraryPlugIn.GetInfos(Type typAssetView)
        {
            // Player infos take precedence; the grey-box library is asked only when this returns
            // null.
            IFWAssetViewInfos refInfos = m_refAssetViewsPlugIn.GetInfos(typAssetView);
            if (refInfos != null)
                return refInfos;

            return m_refGreyBoxViewsPlugIn.GetInfos(typAssetView);
        }

        /// <summary>
        /// List of asset views advised for the domain component informations
        /// </summary>
        /// <param name="refDomainComponentInfos">Domain component informations</param>
        /// <returns>List of asset views advised</returns>
        public List<IFWAssetViewInfos> ListAdvisedAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
        {
            var refAssetViewInfosList = new List<IFWAssetViewInfos>();

            // Player entries come first, then grey-box entries, with no merging, so a view known
            // to both libraries appears twice; for example 3 player and 2 grey-box entries give a
            // list of 5.
            refAssetViewInfosList.AddRange(m_refAssetViewsPlugIn.ListAdvisedAssetViewsForDomainComponent(refDomainComponentInfos));
            refAssetViewInfosList.AddRange(m_refGreyBoxViewsPlugIn.ListAdvisedAssetViewsForDomainComponent(refDomainComponentInfos));

            return refAssetViewInfosList;
        }

        /// <summary>
        /// Same concatenation as above, player library first and grey-box library second, into a
        /// fresh list so neither source list is handed back to the caller.
        /// </summary>
        public List<IFWAssetViewInfos> ListAvailableAssetViews()
        {
            var refAssetViewInfosList = new List<IFWAssetViewInfos>();

            refAssetViewInfosList.AddRange(m_refAssetViewsPlugIn.ListAvailableAssetViews());
            refAssetViewInfosList.AddRange(m_refGreyBoxViewsPlugIn.ListAvailableAssetViews());

            return refAssetViewInfosList;
        }

        /// <summary>
        /// List of asset views informations advised for a given contract informations
        /// </summary>
        /// <param name="refContractInfos">Contract information</param>
        /// <returns>List of asset views</returns>
        public List<IFWAssetViewInfos> ListAvailableAssetViewsForContract(IFWContractInfos refContractInfos)
        {
            var refAssetViewInfosList = new List<IFWAssetViewInfos>();

            refAssetViewInfosList.AddRange(m_refAssetViewsPlugIn.ListAvailableAssetViewsForContract(refContractInfos));
            refAssetViewInfosList.AddRange(m_refGreyBoxViewsPlugIn.ListAvailableAssetViewsForContract(refContractInfos));

            return refAssetViewInfosList;
        }

        /// <summary>
        /// List of asset views advised for a domain component
        /// </summary>
        /// <param name="refDomainComponent">Domain component</param>
        /// <returns>List of asset views advised</returns>
        public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            var refAssetViewInfosList = new List<IFWAssetViewInfos>();

            refAssetViewInfosList.AddRange(m_refAssetViewsPlugIn.ListAvailableAssetViewsForDomainComponent(refDomainComponent));
            refAssetViewInfosList.AddRange(m_refGreyBoxViewsPlugIn.ListAvailableAssetViewsForDomainComponent(refDomainComponent));

            return refAssetViewInfosList;
        }

        /// <summary>
        /// List of asset views advised for a given domain component informations
        /// </summary>
        /// <param name="refDomainComponentInfos">Domain component informations</param>
        /// <returns>List of asset views advised</returns>
        public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
        {
            var refAssetViewInfosList = new List<IFWAssetViewInfos>();

            refAssetViewInfosList.AddRange(m_refAssetViewsPlugIn.ListAvailableAssetViewsForDomainComponent(refDomainComponentInfos));
            refAssetViewInfosList.AddRange(m_refGreyBoxViewsPlugIn.ListAvailableAssetViewsForDomainComponent(refDomainComponentInfos));

            return refAssetViewInfosList;
        }
        #endregion

        protected void InitialiaseCollectionViewPlugIn()
        {
            m_refCollectionViewsPlugIn = new PlayerCollectionViewsLibraryPlugIn();
            m_refCollectionViewsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IIFWCollectionViewsLibraryPlugIn
        #region IIFWCollectionViewsLibraryPlugIn members

        IFWCollectionViewInfos IIFWCollectionViewsLibraryPlugIn.GetInfos(Type typCollectionView)
        {
            // Returned directly, so a null from the collection library reaches the caller
            // unchanged.
            return m_refCollectionViewsPlugIn.GetInfos(typCollectionView);
        }

        public List<IFWCollectionViewInfos> ListAvailableCollectionViews()
        {
            return m_refCollectionViewsPlugIn.ListAvailableCollectionViews();
        }

        #endregion
        protected void InitialiaseContainersPlugIn()
        {
            m_refContainersPlugIn = new PlayerContainersLibraryPlugIn();
            m_refContainersPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }

        // IFWContainersLibraryPlugIn
        #region IFWContainersLibraryPlugIn members

        public List<IFWContainerFamilyInfos> ListAvailableContainerFamilies()
        {
            // Container members forward straight to the container library and return its lists as
            // they are, without copying.
            return m_refContainersPlugIn.ListAvailableContainerFamilies();
        }

        public List<IFWContainerInterfaceInfos> ListAvailableContainerInterfaces()
        {
            return m_refContainersPlugIn.ListAvailableContainerInterfaces();
        }

        public List<IFWContainerVariationInfos> ListAvailableContainerVariations()
        {
            return m_refContainersPlugIn.ListAvailableContainerVariations();
        }

        #endregion

        protected void InitialiaseContractPlugIn()
        {
            m_refContractsPlugIn = new PlayerContractsLibraryPlugIn();
            m_refContractsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }

        // IIFWContractsLibraryPlugIn
        #region IIFWContractsLibraryPlugIn members

        IFWContractInfos IIFWContractsLibraryPlugIn.GetInfos(Type typContract)
        {
            return m_refContractsPlugIn.GetInfos(typContract);
        }

        public List<IFWContractInfos> ListAvailableContracts()
        {
            return m_refContractsPlugIn.ListAvailableContracts();
        }

        #endregion


        /// <summary>
        /// Public setter with a protected getter: outside code can inject a locator, but setting it
        /// alone creates no sub-plug-in, and InitializePlugInRessources overwrites it on its first
        /// run.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { protected get; set; }

        #region IIFWServicesClient members

        // IIFWServicesClient
        /// <summary>
        /// Set the services locator object and call the initialize plugIn method
        /// </summary>
        /// <param name="refServicesLocator">Instance of the services locator object</param>
        /// <param name="refAssembly">Plug-in assembly</param>
        public void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Every call after the first successful one returns here, even with a different
            // locator or assembly.
            if (m_bHasBeenInitialized)
            {
                return;
            }

            // Assigned before the Initialise calls because each of them passes ServicesLocator on
            // to its sub-plug-in.
            ServicesLocator = refServicesLocator;

            // Creates the sub-plug-ins in this order; the style library comes last and may be
            // skipped by InitialiaseStylePlugIn.
            InitialiaseAssetViewPlugIn();
            InitialiaseCollectionViewPlugIn();
            InitialiaseContainersPlugIn();
            InitialiaseContractPlugIn();
            InitialiaseDomainComponentPlugIn();
            InitialiaseInputVisualViewPlugIn();
            InitialiasePlayerViewsPlugIn();
            InitialiaseViewControlPlugIn();
            InitialiaseGreyBoxViewPlugIn();
            InitialiaseStylePlugIn();

            // Set only after all the Initialise calls return; if one throws, the flag stays false
            // and the next call recreates every sub-plug-in from the start.
            m_bHasBeenInitialized = true;
        }

        #endregion

        #region Initialize PlugIn components (continue)
        protected void InitialiaseDomainComponentPlugIn()
        {
            m_refDomainComponentsPlugIn = new PlayerDomainComponentsLibraryPlugIn();
            m_refDomainComponentsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IIFWDomainComponentsLibraryPlugIn
        #region IIFWDomainComponentsLibraryPlugIn members

        IFWDomainComponentInfos IIFWDomainComponentsLibraryPlugIn.GetInfos(Type typDomainComponent)
        {
            return m_refDomainComponentsPlugIn.GetInfos(typDomainComponent);
        }

        public List<IFWDomainComponentInfos> ListAvailableDomainComponents()
        {
            return m_refDomainComponentsPlugIn.ListAvailableDomainComponents();
        }

        /// <summary>
        /// Return the list of domain components informations for a given contract
        /// </summary>
        /// <param name="refContractInfos">Contract information</param>
        /// <returns>List of domain component informations</returns>
        public List<IFWDomainComponentInfos> ListAvailableDomainComponentsForContract(IFWContractInfos refContractInfos)
        {
            // Filtering by contract is left entirely to the domain component library.
            return m_refDomainComponentsPlugIn.ListAvailableDomainComponentsForContract(refContractInfos);
        }

        #endregion

        protected void InitialiaseInputVisualViewPlugIn()
        {
            m_refInputVisualViewsPlugIn = new PlayerInputVisualViewsLibraryPlugIn();
            m_refInputVisualViewsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IIFWInputVisualViewsLibraryPlugIn
        #region IIFWInputVisualViewsLibraryPlugIn members

        IFWInputVisualViewInfos IIFWInputVisualViewsLibraryPlugIn.GetInfos(Type typInputVisualView)
        {
            return m_refInputVisualViewsPlugIn.GetInfos(typInputVisualView);
        }

        public List<IFWInputVisualFamilyInfos> ListAvailableInputVisualFamilies()
        {
            return m_refInputVisualViewsPlugIn.ListAvailableInputVisualFamilies();
        }

        public List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariations()
        {
            return m_refInputVisualViewsPlugIn.ListAvailableInputVisualVariations();
        }

        public List<IFWInputVisualViewInfos> ListAvailableInputVisualViews()
        {
            return m_refInputVisualViewsPlugIn.ListAvailableInputVisualViews();
        }

        #endregion

        protected void InitialiasePlayerViewsPlugIn()
        {
            m_refPlayerViewsPlugIn = new PlayerPlayerViewsLibraryPlugIn();
            m_refPlayerViewsPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IPlayerViewsLibraryPlugIn
        #region IPlayerViewsLibraryPlugIn members
        public List<ScreenViewInfos> ListAvailableScreenViews()
        {
            return m_refPlayerViewsPlugIn.ListAvailableScreenViews();
        }

        /// <summary>
        /// Public rather than explicit, because its ScreenViewVM parameter sets it apart from the
        /// GetInfos(Type) members.
        /// </summary>
        public ScreenViewInfos GetInfos(ScreenViewVM refScreenView)
        {
            return m_refPlayerViewsPlugIn.GetInfos(refScreenView);
        }

        #endregion

        /// <summary>
        /// Defaults to true; a subclass overriding it to false stops the style library from being
        /// created. The value must stay the same after initialisation, since the style members
        /// assume the field exists whenever this returns true.
        /// </summary>
        protected virtual bool IsStylePlugInEnabled { get { return true; } }

        protected void InitialiaseStylePlugIn()
        {
            // Leaves m_refStylesPlugIn null when styles are turned off.
            if (!IsStylePlugInEnabled)
                return;
            m_refStylesPlugIn = new PlayerStylesLibraryPlugIn();
            m_refStylesPlugIn.InitializePlugInRessources(ServicesLocator, GetType().Assembly);
        }
        // IIFWStylesLibraryPlugIn
        #region IIFWStylesLibraryPlugIn members

        /// <summary>
        /// Get the default style for a given type of view
        /// </summary>
        /// <param name="refViewType">Type of the view</param>
        /// <returns>Information on the default style for the given view</returns>
        public IFWStyleInfos GetDefaultStyle(Type refViewType)
        {
            // With styles turned off the caller gets null, the same result as a style that was not
            // found.
            if (!IsStylePlugInEnabled)
                return null;
            return m_refStylesPlugIn.GetDefaultStyle(refViewType);
        }

        /// <summary>
        /// Get a style informations for a given view and a given style name
        /// </summary>
        /// <param name="refViewType">Type of the view</param>
        /// <param name="strStyleName">Style name (or empty string for the default style)</param>
        /// <returns>Information of the style with the given name for the given view</returns>
        public IFWStyleInfos GetStyleByName(Type refViewType, string strStyleName)
        {
            // Same guard; strStyleName is passed through unchanged, including an empty string.
            if (!IsStylePlugInEnabled)
                return null;
            return m_refStylesPlugIn.GetStyleByName(refViewType, strStyleName);
        }

        /// <summary>
        /// Get the list of all styles for a given tye of view
        /// </summary>
        /// <param name="refViewType">Type of the view</param>
        /// <returns>List of style information for a given view</returns>
        public List<IFWStyleInfos> ListStylesForView(Type refViewType)
        {
            // Returns an empty list rather than null when styles are turned off, so callers can
            // enumerate the result without a null check.
            if (!IsStylePlugInEnabled)
                return new List<IFWStyleInfos>();
            return m_refStylesPlugIn.ListStylesForView(refViewType);
        }

        #endregion
        #endregion
        #endregion
    }

    /// <summary>
    /// This class and the Player* classes below it only satisfy the abstract name, description and
    /// author members with empty strings; all their lookup behaviour comes from their library base
    /// classes.
    /// </summary>
    internal class PlayerViewControlsLibraryPlugIn : IFWViewControlsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerAssetViewsLibraryPlugIn : IFWAssetViewsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerCollectionViewsLibraryPlugIn : IFWCollectionViewsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerContainersLibraryPlugIn : IFWContainersLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerContractsLibraryPlugIn : IFWContractsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerDomainComponentsLibraryPlugIn : IFWDomainComponentsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerInputVisualViewsLibraryPlugIn : IFWInputVisualViewsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    /// <summary>
    /// Derives from PlayerViewsLibraryPlugIn, not from an IFW base, matching the concrete type of
    /// m_refPlayerViewsPlugIn.
    /// </summary>
    internal class PlayerPlayerViewsLibraryPlugIn : PlayerViewsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }

    internal class PlayerStylesLibraryPlugIn : IFWStylesLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return ""; }
        }
    }
}
