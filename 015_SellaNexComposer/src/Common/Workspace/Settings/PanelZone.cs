namespace SellaNex.Composer.Common.Workspace.Settings {
	/// <summary>
	/// Defines in which composer workspace zone a panel can be.
	/// </summary>
    public enum PanelZone {
		/// <summary>
		/// First column in the workspace.
		/// </summary>
		FirstColumn,

		/// <summary>
		/// Second column in the workspace.
		/// </summary>
		SecondColumn,

		/// <summary>
		/// Third column in the workspace.
		/// </summary>
		ThirdColumn,

		/// <summary>
		/// Fourth column in the workspace.
		/// </summary>
		FourthColumn,

		/// <summary>
		/// Dockable frame for the main panel.
		/// </summary>
		MainFrame,

		/// <summary>
		/// Floating frame.
		/// </summary>
		Floating,

		/// <summary>
		/// Temporary frame section.
		/// </summary>
		Temporary,

		/// <summary>
		/// Undefined zone.
		/// </summary>
		Undefined
	}
}
