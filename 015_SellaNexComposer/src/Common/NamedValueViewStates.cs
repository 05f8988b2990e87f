namespace SellaNex.Composer.Common {

	#region NamedValueViewStates
	/// <summary>
	/// Defines states of a named value view.
	/// </summary>
    public enum NamedValueViewStates {
		/// <summary>
		/// Value can be edited.
		/// </summary>
		Editable,

		/// <summary>
		/// Value is bound.
		/// </summary>
		Bound
	}
	#endregion
}
