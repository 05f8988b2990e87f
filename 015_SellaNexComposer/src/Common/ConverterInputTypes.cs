namespace SellaNex.Composer.Common {
	#region ConverterInputTypes
	/// <summary>
	/// Defines authorized converter input types.
	/// </summary>
    public enum ConverterInputTypes {
		/// <summary>
		/// Value comes from an argument CompositeProperty.
		/// </summary>
		eArgument,

		/// <summary>
		/// Value is the one which has been defined by user.
		/// </summary>
		eConstant
	}
	#endregion
}
