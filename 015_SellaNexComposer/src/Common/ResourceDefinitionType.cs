namespace SellaNex.Composer.Common {

	#region ResourceDefinitionType
	/// <summary>
	/// Defines types of a resource definition.
	/// </summary>
    public enum ResourceDefinitionType {
		/// <summary>
		/// Resource is a file.
		/// </summary>
		File,

		/// <summary>
		/// Resource is a directory.
		/// </summary>
		Directory,

		/// <summary>
		/// Resource is an url.
		/// </summary>
		Url,

		/// <summary>
		/// Resource type is unknown.
		/// </summary>
		Unknown
	}
	#endregion
}
