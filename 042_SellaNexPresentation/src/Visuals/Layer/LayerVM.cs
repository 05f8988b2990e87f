using SellaNex.MVVM.Commands;

using SellaNex.Assets.Assets;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.CompositionsDisplay;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.PresentationObjects.DomainComponents;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Resources;
using SellaNex.Assets.Sounds;

using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Presentation.ViewModel.Common;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Visuals.Common.Interfaces;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.ViewModel.Providers.ExternalAssets;
using SellaNex.Presentation.ViewModel.Export;

using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Interactions.Custom;
using SellaNex.Presentation.Model.Layouts;
using SellaNex.Presentation.Model.Paths;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Scenario.ProjectStructure.Interfaces;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Layer;

using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Presentation.ViewModel.Visuals.Position;
using SellaNex.Presentation.ViewModel.Visuals.Inputs.DisplayingInputs;

namespace SellaNex.Presentation.Visuals.Layer
{
    /// <summary>
    /// Presentation layer shown as a collection of visuals, built from a LayerModel.
    /// </summary>
    public class LayerVM : CollectionVM
    {
        public LayerVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Also sets the locator here after the base constructor has been given it, so it is in
            // place before Model is assigned by the second constructor.
            ServicesLocator = refServicesLocator;
        }
        public LayerVM(IIFWServicesLocator refServicesLocator, LayerModel refLayerModel)
            : this(refServicesLocator)
        {
            // Assigning the model after the locator lets the model handling use the locator's
            // services.
            Model = refLayerModel;
        }
    }
}
