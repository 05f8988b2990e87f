using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Services.Optimizer {
    /// <summary>
    /// Defines the interface of a asset optimizer
    /// An Asset optimizer will treat all resources of a given type for all assets of a given type
    /// </summary>
    public interface IAssetOptimizer : IIFWServicesClient {
		/// <summary>
		/// Reads asset to drive asset optimization.
		/// </summary>
		/// <param name="asset">A presentation asset</param>
		void Optimize(AssetModel asset, PresentationModel presentationModel);

		/// <summary>
		/// Optimize resources once resource read process has finished.
		/// </summary>
		void FinalizeOptimization();

		/// <summary>
		/// Gets current waiting status when optimizer is done and waits for post processing.
		/// </summary>
		/// <returns>A waiting status</returns>
		string GetWaitingStatus();
    }
}
