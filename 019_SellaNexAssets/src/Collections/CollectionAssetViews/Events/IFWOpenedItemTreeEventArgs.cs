using SellaNex.Assets.Composites;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Collections.CollectionViews;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionAssetViews.Events
{
	/// <summary>
	/// Represents the service arguments of OpenedItem event.
	/// </summary>
	public class IFWOpenedItemTreeEventArgs : IFWTreeEventArgs
	{
		#region Public static events
		/// <summary>
		/// Identify the OpenedItem event.
		/// Raised when item is opened
		/// </summary>
		public static IFWTreeEvent OPENED_ITEM = new IFWTreeEvent("OpenedItem", IFWRoutingMode.Cascading);
		#endregion

		#region Public methods
		/// <summary>
		/// Hidden from the composer only when IsBrowsable is set to false; this one is browsable.
		/// </summary>
		[IFW.Attributes.IFWComposerAttribute(Description = "Indicates the item.", DisplayedName = "Item", Category = " ", IsBrowsable = true)]
		[IFW_IF_ViewModel_Property]
		public IFWTreeViewModel Item { get; protected set; }
		#endregion


		#region Constructors
		/// <summary>
		/// Creates a new instance of <see cref="IFWOpenedItemTreeEventArgs"/>.
		/// </summary>
		/// <param name="refSource">The source of the event.</param>
		/// <param name="refItem">The item.</param>
		public IFWOpenedItemTreeEventArgs(IFWTreeViewModel refSource, IFWTreeViewModel refItem)
			: base(IFWOpenedItemTreeEventArgs.OPENED_ITEM, refSource)
		{
			// Item can differ from the event source: the source is the raiser, and Item is what
			// was opened.
			this.Item = refItem;
		}
		#endregion
	}
}
