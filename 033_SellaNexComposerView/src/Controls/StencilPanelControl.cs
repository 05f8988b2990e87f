using System.Windows.Controls;

namespace SellaNex.Composer.View.Controls
{
	/// <summary>
	/// Panel for the <see cref="StencilVM"/> class.
	/// </summary>
	public class StencilPanelControl : ItemsControl
	{
	}
}
