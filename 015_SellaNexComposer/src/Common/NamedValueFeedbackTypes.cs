namespace SellaNex.Composer.Common {

	#region NamedValueFeedbackTypes
	/// <summary>
	/// Defines feedback types displayed on a named value.
	/// </summary>
    public enum NamedValueFeedbackTypes {
		/// <summary>
		/// No feedback.
		/// </summary>
		eNone,

		/// <summary>
		/// Value is displayed as a binding source.
		/// </summary>
		eBindingSource,

		/// <summary>
		/// Value is highlighted as part of a binding.
		/// </summary>
		eBindingHighlight
	}
	#endregion
}
