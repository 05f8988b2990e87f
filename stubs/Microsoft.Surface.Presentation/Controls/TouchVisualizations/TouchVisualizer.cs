// Stands in for Microsoft.Surface.Presentation.Controls.TouchVisualizations.TouchVisualizer
// (Microsoft Surface SDK 2.0): the attached setting that turns off the touch feedback drawn under
// the contacts on an element. No feedback is drawn here; the setting is kept.
using System.Windows;

namespace Microsoft.Surface.Presentation.Controls.TouchVisualizations
{
    public static class TouchVisualizer
    {
        public static readonly DependencyProperty ShowsVisualizationsProperty =
            DependencyProperty.RegisterAttached("ShowsVisualizations", typeof(bool), typeof(TouchVisualizer),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetShowsVisualizations(DependencyObject element)
        {
            return (bool)element.GetValue(ShowsVisualizationsProperty);
        }

        public static void SetShowsVisualizations(DependencyObject element, bool value)
        {
            element.SetValue(ShowsVisualizationsProperty, value);
        }
    }
}
