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
		/// Value is bound to a source that is not available (not assigned by NamedValueViewVM).
		/// </summary>
		Bound_Unavailable,

		/// <summary>
		/// Value is bound and waits for its source to update (not assigned by NamedValueViewVM).
		/// </summary>
		Bound_WaitingForUpdate,

		/// <summary>
		/// Value is bound.
		/// </summary>
		Bound
	}
	#endregion
}
