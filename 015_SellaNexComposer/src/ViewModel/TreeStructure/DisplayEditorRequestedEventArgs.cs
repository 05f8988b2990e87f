/*
 * Declares the bubbling DisplayEditorRequested tree event. Its arguments carry the custom editor
 * to show, and handlers match the event through the shared static Event.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Extensibility.Interfaces;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
	public class DisplayEditorRequestedEventArgs : IFWTreeEventArgs
	{
		public static		IFWTreeEvent	Event = new IFWTreeEvent( "DisplayEditorRequested", IFWRoutingMode.Bubbling );

		public ICustomEditor		Editor 		{ get; protected set; }


		public DisplayEditorRequestedEventArgs( IFWTreeViewModel refSource, ICustomEditor refEditor ) 
			: base( Event, refSource )
		{
			Editor = refEditor;
		}
	}
}
