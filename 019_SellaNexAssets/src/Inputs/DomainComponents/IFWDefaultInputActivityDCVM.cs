/*
 * Ensures that the services locator this input activity uses holds an input visual views library
 * and an input manager service, creating and registering each one only if it is absent.
 * Registration runs at construction and again whenever the locator is replaced, so a locator
 * attached later still receives both services.
 */
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Inputs.Contracts;
using SellaNex.Assets.Inputs.Services;
using SellaNex.Assets.Librairies;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Attributes;

namespace SellaNex.Assets.Inputs.DomainComponents
{
    /// <summary>
    /// Represent the input activity
    /// </summary>
    [IFWComposerAttribute(DisplayedName = "Default Input activity", IsBrowsable = false, Description = "IFWDefaultInputActivityDCVM")]
    [IFWDomainComponentDefinitionAttribute(Name = "Default Input activity", DefaultContractType = typeof(IIFWInputActivityContract))]
    public class IFWDefaultInputActivityDCVM : IFWActivityVM, IIFWInputActivityContract
    {
        #region Constructor
        public IFWDefaultInputActivityDCVM()
        {
            // If no locator is attached yet, this call does nothing, and the locator-change
            // override repeats it once one is set.
            this.InitializeInputService();
        }
        #endregion

        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
            // Registers the services on the new locator and leaves any registrations it already
            // has unchanged.
            this.InitializeInputService();
        }

        /// <summary>
        /// Assigned only when this instance creates the manager; if the locator already had one,
        /// the field keeps its previous value.
        /// </summary>
        protected IIFWInputManagerService m_refInputManager;

        public void InitializeInputService()
        {
            if (this.ServicesLocator != null)
            {
                if (!this.ServicesLocator.HasService<IIFWInputVisualViewsLibrary>())
                {
                    this.ServicesLocator.Add<IIFWInputVisualViewsLibrary>(new IFWInputVisualViewsLibrary(this.ServicesLocator));
                }
                if (!this.ServicesLocator.HasService<IIFWInputManagerService>())
                {
                    m_refInputManager = new IFWInputManagerService();
                    this.ServicesLocator.Add<IIFWInputManagerService>(m_refInputManager);
                    // Number and String inputs both map to the same visual pair, set after the
                    // manager is registered.
                    m_refInputManager.SetInputVisualConfigurationForDataType(IFWInputDataType.Number, "Keyboard", "Alphanumeric");
                    m_refInputManager.SetInputVisualConfigurationForDataType(IFWInputDataType.String, "Keyboard", "Alphanumeric");
                }
            }
            
        }
    }
}
