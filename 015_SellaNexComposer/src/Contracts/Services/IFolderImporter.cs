using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services {
	#region interface IFolderImporter
	/// <summary>
	/// Interface of service dedicated to folder import
	/// </summary>
	public interface IFolderImporter {
		/// <summary>
		/// Gets or sets model of current presentation
		/// </summary>
		PresentationModel PresentationModel {
			// Presentation the import fills.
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
		/// Gets or sets folder path
		/// </summary>
		string FolderPath {
			get;
			set;
		}
		/// <summary>
		/// Builds the presentation from the folder content; strIP3Path is the project path.
		/// </summary>
		void BuildPresentationFromFolder(string strFolderPath, string strIP3Path, PresentationModel refPresentationModel);
	}

	#endregion
}
