namespace SellaNex.Composer.Common {

	#region ResourceDefinitionStatus
	/// <summary>
	/// Defines status of a resource definition.
	/// </summary>
    public enum ResourceDefinitionStatus {
		/// <summary>
		/// Resource is being checked.
		/// </summary>
		Checking,

		/// <summary>
		/// Resource is being converted.
		/// </summary>
		Converting,

		/// <summary>
		/// Resource is being copied.
		/// </summary>
		Copying,

		/// <summary>
		/// Resource has not been found.
		/// </summary>
		NotFound,

		/// <summary>
		/// Resource is available.
		/// </summary>
		Available,

		Disposed
	}
	#endregion
}
