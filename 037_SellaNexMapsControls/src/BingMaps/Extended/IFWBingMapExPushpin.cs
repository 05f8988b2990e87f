/*
 * Keeps a Bing map pushpin's placement on the map in step with its geodesic view model. When the
 * template parts are initialized from a view model, or the latitude, longitude or altitude of its
 * position changes, the base handling runs first. The control's attached map position is then
 * rewritten from the view model's coordinates.
 */
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Extended;
using SellaNex.Maps.ViewModel;
using Microsoft.Maps.MapControl.WPF;

namespace SellaNex.Maps.Controls.BingMaps.Extended
{
    /// <summary>
    /// Represents a pushpin control ready to be materialized in a Bing map.
    /// </summary>
    public class IFWBingMapExPushpin : IFWGeodesicPushpinControl
    {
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
            // A missing view model or position skips the update, so the pushpin keeps whatever map
            // position it last had.
            if (ViewModel != null && ViewModel.Position != null)
            {
                var location = new Location(ViewModel.Position.Latitude, ViewModel.Position.Longitude, ViewModel.Position.Altitude);
                MapLayer.SetPosition(this, location);
            }
        }
    }
}
