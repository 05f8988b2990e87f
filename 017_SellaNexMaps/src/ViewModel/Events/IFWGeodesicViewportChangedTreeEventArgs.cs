/*
 * Reports the viewport a map now shows, as latitude, longitude, zoom and orientation, in tree
 * event args bound to the VIEWPORT_CHANGED event with direct routing. It matches the
 * change-request args except that its four properties are marked browsable in their composer
 * attributes.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
namespace SellaNex.Maps.ViewModel.Events
{
	public class IFWGeodesicViewportChangedTreeEventArgs : IFWTreeEventArgs
	{
		/// <summary>
		/// One static event instance is shared by every args object built here, and the constructor
		/// hands it to the base.
		/// </summary>
		public static IFWTreeEvent VIEWPORT_CHANGED = new IFWTreeEvent("ViewportChanged", IFWRoutingMode.Direct);

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Latitude",  Category = " ",  IsBrowsable = true, Description = "Indicates the latitude")]
		public double Latitude { get; protected set; }

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Longitude",  Category = " ",  IsBrowsable = true, Description = "Indicates the longitude")]
		public double Longitude { get; protected set; }

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Zoom",  Category = " ",  IsBrowsable = true, Description = "Indicates the zoom")]
		public double Zoom { get; protected set; }

		[IFWViewModelInterfaceProperty]
		[IFWComposerAttribute(DisplayedName = "Orientation",  Category = " ",  IsBrowsable = true, Description = "Indicates the orientation")]
		public double Orientation { get; protected set; }

		public IFWGeodesicViewportChangedTreeEventArgs(IFWTreeViewModel refSource, double dLatitude, double dLongitude, double dZoom, double dOrientation)
			: base(VIEWPORT_CHANGED, refSource)
		{
			Latitude = dLatitude;
			Longitude = dLongitude;
			Zoom = dZoom;
			Orientation = dOrientation;
		}
	}
}
