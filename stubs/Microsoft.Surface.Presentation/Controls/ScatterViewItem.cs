// Stands in for Microsoft.Surface.Presentation.Controls.ScatterViewItem (Microsoft Surface SDK
// 2.0): an item of a scatter view, placed by the point its centre stands at.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Surface.Presentation.Controls
{
    public class ScatterViewItem : ContentControl
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(ScatterViewItem),
            new FrameworkPropertyMetadata(new Point(double.NaN, double.NaN)));

        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }
    }
}
