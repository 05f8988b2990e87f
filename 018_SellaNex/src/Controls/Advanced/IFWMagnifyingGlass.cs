/*
 * Declares a template-driven magnifier control whose look comes from a default style keyed by its
 * own type. Its zoom is held in three double dependency properties, with defaults of 2, 1 and 4.
 * None of them registers validation or coercion callbacks, so keeping ZoomFactor between the
 * bounds falls to whoever sets it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Controls.Advanced
{
    /// <summary>
    /// A magnifying glass: shows its content enlarged ZoomFactor times, a factor that a pinch can
    /// change between MinZoomFactor and MaxZoomFactor.
    /// </summary>
    public class IFWMagnifyingGlass : Control
    {
        /// <summary>
        /// The default of 2 shows content at twice its size.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(IFWMagnifyingGlass),
            new FrameworkPropertyMetadata(2.0d));

        public static readonly DependencyProperty MinZoomFactorProperty = DependencyProperty.Register("MinZoomFactor", typeof(double), typeof(IFWMagnifyingGlass),
            new FrameworkPropertyMetadata(1.0d));

        public static readonly DependencyProperty MaxZoomFactorProperty = DependencyProperty.Register("MaxZoomFactor", typeof(double), typeof(IFWMagnifyingGlass),
            new FrameworkPropertyMetadata(4.0d));

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look for a style keyed by this type, typically in
        /// theme resources, to supply the control's template.
        /// </summary>
        static IFWMagnifyingGlass()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWMagnifyingGlass), new FrameworkPropertyMetadata(typeof(IFWMagnifyingGlass)));
        }

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        public double MinZoomFactor
        {
            get { return (double)GetValue(MinZoomFactorProperty); }
            set { SetValue(MinZoomFactorProperty, value); }
        }

        public double MaxZoomFactor
        {
            get { return (double)GetValue(MaxZoomFactorProperty); }
            set { SetValue(MaxZoomFactorProperty, value); }
        }
    }
}
