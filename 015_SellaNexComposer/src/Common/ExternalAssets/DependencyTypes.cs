namespace SellaNex.Composer.Common.ExternalAssets {

	#region DependencyTypes
	/// <summary>
	/// Defines types of external asset dependencies.
	/// </summary>
    public enum DependencyTypes {
		/// <summary>
		/// Dependency plug-in.
		/// </summary>
		eDependencyPlugIn,

		/// <summary>
		/// Player plug-in.
		/// </summary>
		eTelveFenPlayerPlugIn,

		/// <summary>
		/// Composer plug-in.
		/// </summary>
		eTelveFenComposerPlugIn,

		/// <summary>
		/// Runtime file.
		/// </summary>
		eRuntimeFile,

		/// <summary>
		/// Composer file.
		/// </summary>
		eComposerFile
	}
	#endregion
}
