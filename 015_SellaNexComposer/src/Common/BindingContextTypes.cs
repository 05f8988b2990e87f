namespace SellaNex.Composer.Common {
	#region BindingContextTypes
	/// <summary>
	/// Defines binding context types regarding where a binding has been created/deleted or blindly delete.
	/// </summary>
    public enum BindingContextTypes {
		/// <summary>
		/// Binding has been created or deleted in a view which is based on <see cref="CompositeProperty"/>.
		/// </summary>
		ePropertiesPanelContext,

		/// <summary>
		/// Binding has been created or deleted in a view which is based on <see cref="MethodActionInstance"/> or <see cref="TriggerInstance"/>.
		/// </summary>
		eTriggerActionPanelContext
	}
	#endregion
}
