namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Basic map view model
    /// </summary>
    public class IFWMapVM : IFWAbstractMapVM<IFWLayerVM>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refMapModel">Underlying model</param>
        public IFWMapVM(Model.IFWMapModel refMapModel)
            : base(refMapModel)
        {
        }
    }
}
