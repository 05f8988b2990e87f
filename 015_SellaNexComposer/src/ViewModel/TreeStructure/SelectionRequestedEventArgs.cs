/*
 * Declares the bubbling SelectionRequested tree event, whose arguments carry the source and a
 * candidate node. NodesListTreeColumnVM handles it by making the candidate its selected node.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
	public class SelectionRequestedEventArgs : IFWTreeEventArgs
	{
		public static	IFWTreeEvent	Event = new IFWTreeEvent( "SelectionRequested", IFWRoutingMode.Bubbling );
		
		public TreeNodeVM	SelectionCandidate { get; protected set; }


		public SelectionRequestedEventArgs( IFWTreeViewModel refSource, TreeNodeVM refCandidate ) 
			: base( Event, refSource )
		{
			SelectionCandidate = refCandidate;
		}
	}
}
