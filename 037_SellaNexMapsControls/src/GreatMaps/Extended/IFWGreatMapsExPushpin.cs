/*
 * Keeps a GMap.NET marker's position in step with the pushpin's view model. UpdateLocation copies
 * latitude and longitude into the marker whenever the marker is assigned, the view model's
 * position changes, or template parts are initialized from a view model. It does nothing until the
 * view model, its position and the marker are all set.
 */
using System.Windows;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SellaNex.Maps.Extended;
using SellaNex.Maps.ViewModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Controls.GreatMaps.Extended
{
	public class IFWGreatMapsExPushpin : IFWGeodesicPushpinControl
	{
		public static readonly DependencyProperty GMapMarkerProperty =
			DependencyProperty.Register("GMapMarker", typeof(GMapMarker), typeof(IFWGreatMapsExPushpin),
				new FrameworkPropertyMetadata(null, OnGMapMarkerChanged));

		public GMapMarker GMapMarker { get { return (GMapMarker)GetValue(GMapMarkerProperty); } set { SetValue(GMapMarkerProperty, value); } }
		/// <summary>
		/// Passes the previous marker first and the current one second to the virtual overload.
		/// </summary>
		private static void OnGMapMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var pSender = (IFWGreatMapsExPushpin)d;
			var pNewGMapMarker = (GMapMarker)e.OldValue;
			var pOldGMapMarker = pSender.GMapMarker;
			pSender.OnGMapMarkerChanged(pNewGMapMarker, pOldGMapMarker);
		}

		protected virtual void OnGMapMarkerChanged(GMapMarker oldGMapMarker, GMapMarker newGMapMarker)
		{
			UpdateLocation();
		}

		protected override void OnViewModelPositionPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
			base.OnViewModelPositionPropertyChanged(sender, args);
			UpdateLocation();
		}

		protected override void InitializeTemplatePartsFromViewModel(IFWAbstractGeodesicPushpinVM refViewModel)
		{
			base.InitializeTemplatePartsFromViewModel(refViewModel);
			UpdateLocation();
		}

		protected virtual void UpdateLocation()
		{
			if (ViewModel != null && ViewModel.Position != null && GMapMarker != null)
				GMapMarker.Position = new PointLatLng(ViewModel.Position.Latitude, ViewModel.Position.Longitude);
		}

		/// <summary>
		/// Detaches the marker's shape and clears the property before base disposal; clearing
		/// triggers OnGMapMarkerChanged, whose UpdateLocation then finds no marker and does
		/// nothing.
		/// </summary>
		public override void Dispose()
		{
			if (GMapMarker != null)
			{
				GMapMarker.Shape = null;
				GMapMarker = null;
			}
			base.Dispose();
		}
	}
}
