using SellaNex.Maps.Model;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Geodesic layer view model
    /// </summary>
    public class IFWGeodesicLayerVM : IFWLayerVM
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refLayerModel">Underlying model</param>
        public IFWGeodesicLayerVM(IFWLayerModel refLayerModel)
            : base(refLayerModel)
        {
        }

        /// <summary>
        /// Determine if a position model is a geodesic one
        /// </summary>
        /// <param name="refPositionModel">Position model to check</param>
        /// <returns>True if refPositionModel is a geodesic position model, else false</returns>
        protected override bool IsValidPositionModel(IFWPositionModel refPositionModel)
        {
            // Both the static and the dynamic geodesic position models are accepted; any other
            // position type is rejected by this layer.
            return (refPositionModel is IFWGeodesicPositionModel) || (refPositionModel is IFWGeodesicDynamicPositionModel);
        }

        /// <summary>
        /// Create a pushpin
        /// </summary>
        /// <param name="refPushpinModel">Underlying pushpin model</param>
        /// <returns>A pushpin bound to refPushpinModel if refPushpinModel is valid else null</returns>
        protected override IIFWPushpinVM CreatePushpinViewModel(IFWPushpinModel refPushpinModel)
        {
            // A pushpin without a position gets no view model at all, so callers must handle a
            // null result.
            if (refPushpinModel == null || refPushpinModel.Position == null)
                return null;

            return new IFWGeodesicPushpinVM(refPushpinModel);
        }
    }
}
