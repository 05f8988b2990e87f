/*
 * Carries a requested map viewport, given as latitude, longitude, zoom and orientation, in tree
 * event args bound to the VIEWPORT_CHANGE_REQUESTED event, which uses direct routing. Only the
 * constructor or a subclass can set the values, because the setters are protected.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
namespace SellaNex.Maps.ViewModel.Events
{
	public class IFWGeodesicViewportChangeRequestedTreeEventArgs : IFWTreeEventArgs
	{
		/// <summary>
		/// A single instance is shared by every args object; the constructor passes it to the base.
		/// Because it is a writable static field, reassigning it changes the event of every args
		/// object built afterwards.
		/// </summary>
		public static IFWTreeEvent VIEWPORT_CHANGE_REQUESTED = new IFWTreeEvent("ViewportChangeRequested", IFWRoutingMode.Direct);
		[IFWComposerAttribute(DisplayedName = "Latitude",  Category = " ",  IsBrowsable = false, Description = "Indicates the latitude")]
		[IFWViewModelInterfaceProperty]
		public double Latitude { get; protected set; }

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Longitude",  Category = " ",  IsBrowsable = false, Description = "Indicates the longitude")]
		public double Longitude { get; protected set; }

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Zoom",  Category = " ",  IsBrowsable = false, Description = "Indicates the zoom")]
		public double Zoom { get; protected set; }

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Orientation",  Category = " ",  IsBrowsable = false, Description = "Indicates the orientation")]
		public double Orientation { get; protected set; }

		public IFWGeodesicViewportChangeRequestedTreeEventArgs(IFWTreeViewModel refSource, double dLatitude, double dLongitude, double dZoom, double dOrientation)
			: base(VIEWPORT_CHANGE_REQUESTED, refSource)
		{
			Latitude = dLatitude;
			Longitude = dLongitude;
			Zoom = dZoom;
			Orientation = dOrientation;
		}
	}
}
