namespace SellaNex.Composer.Common {

	#region NamedValueViewDimmingStates
	/// <summary>
	/// Defines dimming states of a named value view.
	/// </summary>
    public enum NamedValueViewDimmingStates {
		/// <summary>
		/// Default state.
		/// </summary>
		eDefault,

		/// <summary>
		/// View is dimmed.
		/// </summary>
		eDimmed,

		/// <summary>
		/// View is undimmed.
		/// </summary>
		eUndimmed
	}
	#endregion
}
