namespace SellaNex.Composer.Common {

	#region UndeterminateValueBindingStates
	/// <summary>
	/// Defines binding states of an undeterminate value.
	/// </summary>
    public enum UndeterminateValueBindingStates {
		/// <summary>
		/// No item is bound.
		/// </summary>
		eNoBindings,

		/// <summary>
		/// First item is bound.
		/// </summary>
		eFirstItemBound,

		/// <summary>
		/// Another item is bound.
		/// </summary>
		eAnotherItemBound
	}
	#endregion
}
