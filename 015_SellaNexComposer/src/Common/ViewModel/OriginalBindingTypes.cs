namespace SellaNex.Composer.Common.ViewModel {
	/// <summary>
	/// Defines orginial types of binding.
	/// </summary>
    public enum OriginalBindingTypes {
		/// <summary>
		/// Defines that original binding is a source composite binding
		/// </summary>
		eComposite,

		/// <summary>
		/// Defines that original binding is a source context binding
		/// </summary>
		eContext,

		/// <summary>
		/// Defines that original binding is trigger one.
		/// </summary>
		eTrigger
	}
}
