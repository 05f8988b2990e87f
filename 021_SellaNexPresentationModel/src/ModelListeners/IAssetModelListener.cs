/*
 * Extends the containable-visual listener with a callback that receives an asset's old and new
 * domain values.
 */
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface IAssetModelListener : IContainableVisualModelListener
    {
        void NotifyDomainChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue);
    }
}
