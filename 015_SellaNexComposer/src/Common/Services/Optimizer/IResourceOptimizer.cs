using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Common.Services.Optimizer {
	/// <summary>
	/// Definition of a resource optimizer service.
	/// </summary>
	public interface IResourceOptimizer : IIFWServicesClient {
		/// <summary>
		/// Reads resource to drive optimization.
		/// </summary>
		/// <param name="resource">A presentation resource</param>
		void Optimize(ResourceModel resource, PresentationModel presentationModel);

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
