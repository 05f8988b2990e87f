/*
 * Limits a layer view model to pushpins with Cartesian positions. The base layer asks
 * IsValidPositionModel before it adds or removes a pin, and this subclass accepts only the static
 * and dynamic Cartesian position types.
 */
using SellaNex.Maps.Model.Position;
using SellaNex.Maps.Model;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.ViewModel
{
    public class IFWCartesianLayerVM : IFWLayerVM
    {
        #region Constructor
        public IFWCartesianLayerVM(IFWLayerModel refLayerModel)
            : base(refLayerModel)
        {
        }
        #endregion

        #region Private and/or Virtual Methods
        protected override bool IsValidPositionModel(IFWPositionModel refPositionModel)
        {
            return refPositionModel is IFWCartesianPositionModel || refPositionModel is IFWCartesianDynamicPositionModel;
        }
        protected override IIFWPushpinVM CreatePushpinViewModel(IFWPushpinModel refPushpinModel)
        {
            base.CreatePushpinViewModel(refPushpinModel);

            // Any pin that has a position gets a Cartesian view model here.
            if (refPushpinModel == null || refPushpinModel.Position == null)
                return null;

            return new IFWCartesianPushpinVM(refPushpinModel);
        }
        #endregion
    }
}
