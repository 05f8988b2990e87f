/*
 * Player binding service that looks up binding infos for a property value model, resolves that
 * model's runtime value through a services locator within a composite context, and has calls to
 * enter and exit a reset-space mode.
 */
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Services.Bindings
{
    public interface IPlayerBindingService : IIFWBindingService
    {
        PlayerBindingInfos GetBindingInfosByPropertyValueModel(PropertyValueModel refPropertyValueModel);

        object GetPropertyRuntimeValue(IIFWServicesLocator refServicesLocator, PropertyValueModel refPropertyValueModel, IIFWComposite refCompositeContext);

        void EnterResetSpaceMode();

        void ExitResetSpaceMode();
    }
}
