/*
 * Declares the bubbling RemoveFollowingColumnsRequested tree event. Its arguments carry nothing
 * besides the source.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
	public class RemoveFollowingColumnsRequestedEventArgs : IFWTreeEventArgs
	{
		public static		IFWTreeEvent	Event = new IFWTreeEvent( "RemoveFollowingColumnsRequested", IFWRoutingMode.Bubbling );

		public RemoveFollowingColumnsRequestedEventArgs( IFWTreeViewModel refSource )
			: base( Event, refSource )
		{
		}

	}
}
