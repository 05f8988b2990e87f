using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.ViewModel.Selector
{
	/// <summary>
	/// event attachement for treeview items
	/// </summary>
	public class ItemClickedEventArgs : IFWTreeEventArgs
	{
		/// <summary>
		/// Event instance
		/// </summary>
		public static IFWTreeEvent Event = new IFWTreeEvent( "ItemClicked" , IFWRoutingMode.Direct );

		/// <summary>
		/// The item being clicked
		/// </summary>
		public TreeItemVM Item { get; protected set; }

		/// <summary>
		/// Passes the clicked item both to the base tree event and to the typed Item property, so
		/// handlers can read it without casting.
		/// </summary>
		public ItemClickedEventArgs( TreeItemVM refItem ) : base( Event , refItem )
		{
			this.Item = refItem;
		}
	}
}
