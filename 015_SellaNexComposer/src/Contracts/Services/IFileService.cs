using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Contracts.Services {
	#region IFileService

	/// <summary>
	/// File service to handle files and folders deletion
	/// </summary>
	public interface IFileService : IIFWService, IIFWServicesClient {
		/// <summary>
		/// Ask file service to delete a file
		/// Note: not mandatory : file service will manage itself if other services are deleting the same file
		/// </summary>
		/// <param name="path">File path</param>
		/// <param name="projectResourceFolder">Project resources folder</param>
        bool DeleteFile(string path, string projectResourceFolder);

		/// <summary>
		/// Ask file service to a directory
        /// Note: not mandatory : file service will manage itself if other services are deleting the same folder
		/// </summary>
		/// <param name="path">Directory path</param>
		/// <param name="projectResourceFolder">Project resources folder</param>
        bool DeleteFolder(string path, string projectResourceFolder);
	}

	#endregion
}
