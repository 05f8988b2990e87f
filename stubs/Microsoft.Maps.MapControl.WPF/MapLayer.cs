// Stands in for Microsoft.Maps.MapControl.WPF.MapLayer and Location of the Bing Maps WPF control: a
// panel of map elements, each with the geographic position it is pinned to. The stand-in draws no map,
// so it lays its elements out over its whole area.
namespace Microsoft.Maps.MapControl.WPF
{
    using System.Windows;
    using System.Windows.Controls;

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }
    }

    public class MapLayer : Panel
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position", typeof(Location), typeof(MapLayer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static void SetPosition(DependencyObject element, Location position)
        {
            element.SetValue(PositionProperty, position);
        }

        public static Location GetPosition(DependencyObject element)
        {
            return (Location)element.GetValue(PositionProperty);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren) {
                child.Measure(availableSize);
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren) {
                child.Arrange(new Rect(finalSize));
            }

            return finalSize;
        }
    }
}
