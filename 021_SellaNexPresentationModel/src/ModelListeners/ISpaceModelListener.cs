/*
 * Extends the visual listener with old and new values for a space's background colour and
 * background asset, plus layers added at an index or removed.
 */
using SellaNex.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface ISpaceModelListener : IVisualModelListener
    {
        void NotifyBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue);
        void NotifyBackgroundAssetChanged(AssetModel refOldValue, AssetModel refNewValue);
        void NotifyLayerAdded(int nIndex, LayerModel refLayerModel);
        void NotifyLayerRemoved(LayerModel refLayerModel);
    }
}
