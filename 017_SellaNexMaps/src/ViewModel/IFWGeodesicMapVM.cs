namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Geodesic map view model
    /// </summary>
    public class IFWGeodesicMapVM : IFWAbstractMapVM<IFWGeodesicLayerVM>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refMapModel">Underlying model</param>
        public IFWGeodesicMapVM(Model.IFWMapModel refMapModel)
            : base(refMapModel)
        {
        }
    }
}
