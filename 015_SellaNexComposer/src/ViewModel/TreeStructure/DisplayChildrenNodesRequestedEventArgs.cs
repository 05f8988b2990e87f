/*
 * Declares the bubbling DisplayChildrenNodesRequested tree event. Its arguments carry a column
 * title and the child nodes for it alongside the source, and handlers match the event through the
 * shared static Event.
 */
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
public class DisplayChildrenNodesRequestedEventArgs : IFWTreeEventArgs
	{
		public static IFWTreeEvent Event = new IFWTreeEvent( "DisplayChildrenNodesRequested", IFWRoutingMode.Bubbling );
		
		public string ColumnTitle { get; protected set; }
		public IEnumerable<TreeNodeVM> ChildrenNodes { get; protected set; }


		public DisplayChildrenNodesRequestedEventArgs( IFWTreeViewModel refSource, string strColumnTitle, IEnumerable<TreeNodeVM> lstChildrenNodes )
			 : base( Event, refSource )
		{
			ColumnTitle = strColumnTitle;
			ChildrenNodes = lstChildrenNodes;
		}
	}
}
