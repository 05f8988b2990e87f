namespace SellaNex.Composer.Common.Workspace.Toolbar
{
	/// <summary>
	/// View model that represents a default <see cref="ToolbarItemVM"></see> which can be used when a mandatory item is requested.
	/// </summary>
	public class EmptyToolbarItemVM : ToolbarItemVM
	{
	}
}
