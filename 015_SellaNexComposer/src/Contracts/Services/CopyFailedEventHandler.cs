using System;
using System.Collections.Generic;
using SellaNex.Composer.Services;

namespace SellaNex.Composer.Contracts.Services {
	/// <summary>
	/// Define the type of callback to be called when copy failed.
	/// </summary>
	/// <param name="sender">Copy task</param>
	/// <param name="e"><see cref="CopyFailedEventArgs"/> Additional helping information on the error.</param>
	public delegate void CopyFailedEventHandler(object sender, CopyFailedEventArgs e);

	#region interface IAsyncCopyTask

	/// <summary>
	/// Service per file specialized in resource copy (asynchronous or not).
	/// </summary>
	public interface IAsyncCopyTask : IAsyncTask, IDisposable {
		/// <summary>
		/// Gets or sets the current project resources folder.
		/// </summary>
		string CurrentProjectResourceFolder {
			// Resources folder of the current project that copies target.
			get;
			set;
		}

		/// <summary>
		/// Copies the file into the destination folder; failures are reported through
		/// CopyFailedEventHandler.
		/// </summary>
		void Copy(string strFilename, string destinationFolder);
		/// <summary>
		/// Works out the path to use when a resource is renamed from the old path to the new one.
		/// </summary>
		string GetRenamePath(string strOldPath, string strNewPath);
		/// <summary>
		/// File extensions this task handles.
		/// </summary>
		string[] ExtensionsFilter {
			get;
			set;
		}

		/// <summary>
		/// Lists resources that the copied resource depends on.
		/// </summary>
		List<ResourceDependencyDefinition> GetResourceDependencies();
		/// <summary>
		/// Tells whether the copied item contains a subdirectory.
		/// </summary>
		bool HasSubdirectory();

	}
	#endregion
}
