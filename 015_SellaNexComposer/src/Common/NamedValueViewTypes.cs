namespace SellaNex.Composer.Common {

	#region NamedValueViewTypes
	/// <summary>
	/// Defines types of named value views.
	/// </summary>
    public enum NamedValueViewTypes {
		/// <summary>
		/// View edits values.
		/// </summary>
		eEditingValues,

		/// <summary>
		/// View edits bindings of values.
		/// </summary>
		eBindingValues
	}
	#endregion
}
