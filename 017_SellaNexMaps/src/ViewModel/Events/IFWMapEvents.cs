/*
 * Defines three map tree events, for displaying labels, hiding labels and zoom level changes, each
 * created once as a static field with cascading routing.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Maps.ViewModel.Events
{
	public static class IFWMapEvents
	{
		public static IFWTreeEvent DisplayLabelsRequestedCascadingEventTreeEvent = new IFWTreeEvent("DisplayLabelsRequestedCascadingEvent", IFWRoutingMode.Cascading);
		public static IFWTreeEvent ZoomLevelChangedCascadingEventTreeEvent = new IFWTreeEvent("ZoomLevelChangedCascadingEvent", IFWRoutingMode.Cascading);
		public static IFWTreeEvent HideLabelsRequestedCascadingEventTreeEvent = new IFWTreeEvent("HideLabelsRequestedCascadingEvent", IFWRoutingMode.Cascading);
	}
}
