namespace SellaNex.Composer.Common {

	#region ValueEditorBindingStates
	/// <summary>
	/// Defines binding states of a value editor.
	/// </summary>
    public enum ValueEditorBindingStates {
		/// <summary>
		/// No binding.
		/// </summary>
		eNone,

		/// <summary>
		/// Single value binding.
		/// </summary>
		eSingleValueBinding,

		/// <summary>
		/// First binding of a multi value.
		/// </summary>
		eMultiValueFirstBinding,

		/// <summary>
		/// Other binding of a multi value.
		/// </summary>
		eMultiValueOtherBinding
	}
	#endregion
}
