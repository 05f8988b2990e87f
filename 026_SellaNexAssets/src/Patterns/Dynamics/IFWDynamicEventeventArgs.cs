using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Dynamics
{
	/// <summary>
	/// Tree event event args for dynamic events
	/// </summary>
	[Obsolete]
	public class IFWDynamicEventEventArgs : IFWTreeEventArgs
	{
		/// <summary>
		/// The dynamic event name
		/// </summary>
		public string DynamicEventName
		{
			get;
			protected set;
		}

		/// <summary>
		/// The tree event for dynamic event
		/// </summary>
		public static IFWTreeEvent DynamicEventEvent = new IFWTreeEvent(
			"DynamicEvent", IFWRoutingMode.Cascading);

		/// <summary>
		/// The args always carry the shared DynamicEventEvent; the name tells listeners which
		/// dynamic event it is.
		/// </summary>
		public IFWDynamicEventEventArgs(IFWTreeViewModel refSource, string strDynamicEventName)
			: base(DynamicEventEvent, refSource)
		{
			DynamicEventName = strDynamicEventName;
		}
	}
}
