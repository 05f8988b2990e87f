using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services {
	#region interface IPowerPointImporter
	/// <summary>
	/// Interface of service dedicated to power point file import
	/// </summary> 
	public interface IPowerPointImporter {
		/// <summary>
		/// Gets or sets the model of current presentation
		/// </summary>
		PresentationModel PresentationModel {
			get;
			set;
		}
		/// <summary>
		/// Gets or sets services contained inside the services locator
		/// </summary>
		IIFWServicesLocator ServicesLocator {
			get;
			set;
		}
		/// <summary>
		/// Gets or sets power point file path
		/// </summary>
		string PowerpointPath {
			get;
			set;
		}
		/// <summary>
		/// Gets or sets IP3 projet path
		/// </summary>
		string IP3path {
			get;
			set;
		}

		/// <summary>
		/// Builds the presentation from a PowerPoint file; strIP3Path is the project path.
		/// </summary>
		void BuildPresentationFromPPT(string strPPTPath, string strIP3Path, PresentationModel refPresentationModel);
	}
	#endregion
}
