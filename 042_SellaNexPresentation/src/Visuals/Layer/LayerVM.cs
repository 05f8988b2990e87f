
/*
 * Provides a collection view model for a LayerModel. It adds only constructors and inherits all
 * behaviour from CollectionVM.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Inputs;

using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;

using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;

using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;

namespace SellaNex.Presentation.Visuals.Layer
{
    public class LayerVM : CollectionVM
    {
        public LayerVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // This sets ServicesLocator on this instance in addition to passing the locator to the
            // base constructor.
            ServicesLocator = refServicesLocator;
        }
        /// <summary>
        /// The chained constructor makes the locator available before Model is assigned, so model
        /// handling runs with it in place.
        /// </summary>
        public LayerVM(IIFWServicesLocator refServicesLocator, LayerModel refLayerModel)
            : this(refServicesLocator)
        {
            Model = refLayerModel;
        }
    }
}
