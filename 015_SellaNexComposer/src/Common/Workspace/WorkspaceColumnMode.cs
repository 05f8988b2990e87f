namespace SellaNex.Composer.Common.Workspace {
	/// <summary>
	/// Defines workspace column mode.
	/// </summary>
    public enum WorkspaceColumnMode {
		/// <summary>
		/// Column contains panels displayed as a list of tabs.
		/// </summary>
		Tabbed,

		/// <summary>
		/// Column contains panels displayed as a vertical stack of panels.
		/// </summary>
		Splitted
	}
}
