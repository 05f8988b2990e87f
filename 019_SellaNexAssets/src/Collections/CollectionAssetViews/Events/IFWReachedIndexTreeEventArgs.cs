using System;
using SellaNex.Assets.Composites;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionAssetViews.Events
{
	/// <summary>
	/// Represents the service arguments of ReachedIndex event.
	/// </summary>
	public class IFWReachedIndexTreeEventArgs : IFWTreeEventArgs
	{
		#region Public static events
		/// <summary>
		/// Identify the ReachedIndex event.
		/// </summary>
		public static IFWTreeEvent REACHED_INDEX = new IFW.Assets.Composites.IFWDispatchableTreeEvent("ReachedIndex", IFWRoutingMode.Cascading, IFWDispatchingModes.eDispatchedUntilUsed);
		#endregion

		#region Public methods
		/// <summary>
		/// The index is passed through unchecked, so negative or out-of-range values can come
		/// through.
		/// </summary>
		[IFW.Attributes.IFWComposerAttribute(Description = "Indicates the selected index in collection.", DisplayedName = "Index", Category = " ", IsBrowsable = true)]
		[IFW_IF_ViewModel_Property]
		public int Index { get; protected set; }
		#endregion


		#region Constructors
		/// <summary>
		/// Creates a new instance of <see cref="IFWReachedIndexTreeEventArgs"/>.
		/// </summary>
		/// <param name="refSource">The source of the event.</param>
		/// <param name="nReachedIndex">The reached index.</param>
		public IFWReachedIndexTreeEventArgs(IFWTreeViewModel refSource, int nReachedIndex)
			: base(REACHED_INDEX, refSource)
		{
			// The dispatch mode comes from REACHED_INDEX, which is a dispatchable event set to
			// DispatchAtFirstHandledEvent.
			this.Index = nReachedIndex;
		}

		#endregion
	}
}
