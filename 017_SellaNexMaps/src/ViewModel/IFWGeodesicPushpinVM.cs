using SellaNex.Maps.Model;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Geodesic pushpin view model
    /// </summary>
    public abstract class IFWAbstractGeodesicPushpinVM : IFWAbstractPushpinVM<IFWAbstractGeodesicPositionVM>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refPushpinModel">Underlying model</param>
        protected IFWAbstractGeodesicPushpinVM(IFWPushpinModel refPushpinModel)
            : base(refPushpinModel)
        {
        }
    }

    /// <summary>
    /// Geodesic pushpin view model
    /// </summary>
    public class IFWGeodesicPushpinVM : IFWAbstractGeodesicPushpinVM
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refPushpinModel">Underlying model</param>
        public IFWGeodesicPushpinVM(IFWPushpinModel refPushpinModel)
            : base(refPushpinModel)
        {
        }


        /// <summary>
        /// Update Position property from model
        /// </summary>
        protected override void UpdatePosition()
        {
            // Any position model that is not geodesic, or a missing pushpin model, leaves the
            // pushpin with no position rather than a wrongly typed one.
            if (Model != null && Model.Position is IFWAbstractGeodesicPositionModel)
            {
                // Every call builds a fresh position view model, so a reference to the previous
                // one no longer follows the pushpin.
                Position = new IFWGeodesicPositionVM(Model.Position as IFWAbstractGeodesicPositionModel);
            }
            else
            {
                Position = null;
            }
        }
    }
}
