namespace SellaNex.Composer.Common.Workspace.Settings {
	/// <summary>
	/// Defines where a panel should be placed when minimized.
	/// </summary>
    public enum MinimizedPlacingMode {
		/// <summary>
		/// On the left part, above/after the workspace columns.
		/// </summary>
		Left,

		/// <summary>
		/// On the right part, above/after the workspace columns.
		/// </summary>
		Right,

		/// <summary>
		/// The panel can not be minimized
		/// </summary>
		Undefined
	}
}
