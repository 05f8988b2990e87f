/*
 * Implements a one-dimensional hue picker. A templated panel shows a gradient along the chosen
 * orientation. Pressing or dragging on the panel, or on either arrow, maps the pointer to a 0–360
 * degree value and a color. Pointer input goes through UpdateColorBar, which clamps the pointer to
 * a 0..1 fraction of the panel and sets HColor. The HColor change callback then derives Degree and
 * the marker Position, so a color assigned from outside moves the marker the same way. The shared
 * ColorBarData helper supplies the degree/color conversions and the panel backgrounds, and the
 * template must be applied before Position or the background can be computed.
 */
using SellaNex.Composer.Controls.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// The template must provide PART_ColorPanel; the two arrow parts are optional and, when
    /// present, act as extra drag handles using the same handlers.
    /// </summary>
    [TemplatePart(Name = "PART_LeftArrow", Type = typeof(Path))]
    [TemplatePart(Name = "PART_RightArrow", Type = typeof(Path))]
    [TemplatePart(Name = "PART_ColorPanel", Type = typeof(Panel))]
    public class ColorBar : Control
    {
        #region members

        /// <summary>
        /// One helper per control that converts between degrees and colors and builds the gradient
        /// brushes for both orientations.
        /// </summary>
        ColorBarData colorHelper = new ColorBarData();

        #region template parts

        /// <summary>
        /// Assigned in OnApplyTemplate and null before it, which is why the position and background
        /// helpers test the panel before using it.
        /// </summary>
        Panel m_refPART_ColorPanel;
        Path m_refPART_LeftArrow;
        Path m_refPART_RightArrow;

        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Marker offset in device-independent pixels along the panel's active axis, Y when
        /// vertical and X when horizontal; the CLR setter is private and the class writes it from
        /// the HColor callback.
        /// </summary>
        public static readonly DependencyProperty PositionProperty
            = DependencyProperty.Register("Position", typeof(double), typeof(ColorBar), new UIPropertyMetadata(0.0));

        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            private set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Hue angle for the current HColor as reported by the helper; the pointer path feeds the
        /// helper values from 0 to 360.
        /// </summary>
        public static readonly DependencyProperty DegreeProperty
           = DependencyProperty.Register("Degree", typeof(double), typeof(ColorBar), new UIPropertyMetadata(0.0));

        public double Degree
        {
            get { return (double)GetValue(DegreeProperty); }
            private set { SetValue(DegreeProperty, value); }
        }

        public static readonly DependencyProperty HColorProperty
            = DependencyProperty.Register("HColor", typeof(Color), typeof(ColorBar), new UIPropertyMetadata(Color.FromRgb(255, 0, 0),
                new PropertyChangedCallback(OnHColorChanged)));

        public Color HColor
        {
            get { return (Color)GetValue(HColorProperty); }
            set { SetValue(HColorProperty, value); }
        }

        static void OnHColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorBar cb = o as ColorBar;
            if (cb != null)
                cb.OnHColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }

        /// <summary>
        /// Degree is recomputed first because SetPosition reads the freshly written Degree. For
        /// example, a vertical panel 200 high with a Degree of 90 gives Position 90/360*200 = 50.
        /// WPF runs this callback only when the new color differs from the old one, so reassigning
        /// the same color leaves the marker where it is.
        /// </summary>
        protected virtual void OnHColorChanged(Color oldValue, Color newValue)
        {
            SetDegree(newValue);
            SetPosition(Degree);
        }

        public static readonly DependencyProperty OrientationProperty
            = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ColorBar), new UIPropertyMetadata(Orientation.Vertical,
                new PropertyChangedCallback(OnOrientationChanged)));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorBar cb = o as ColorBar;
            if (cb != null)
                cb.OnOrientationChanged((Orientation)e.OldValue, (Orientation)e.NewValue);
        }

        /// <summary>
        /// Swaps the panel gradient so it runs along the new axis.
        /// </summary>
        protected virtual void OnOrientationChanged(Orientation oldValue, Orientation newValue)
        {
            SetBackground();
        }

        #endregion

        #region constructors

        /// <summary>
        /// Points the default style key at this type so the theme's ColorBar style and template are
        /// picked up.
        /// </summary>
        static ColorBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorBar),
                new FrameworkPropertyMetadata(typeof(ColorBar)));
        }

        #endregion

        #region methods

        #region protected methods

        /// <summary>
        /// Resolves the template parts and wires the same three mouse handlers to the panel and to
        /// each arrow that exists. The background is set here because OnOrientationChanged can fire
        /// before the panel exists and then does nothing. A template without PART_ColorPanel
        /// throws.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Colorimter main panel
            m_refPART_ColorPanel = GetTemplateChild("PART_ColorPanel") as Panel;
            if (m_refPART_ColorPanel == null)
                throw new System.NullReferenceException("Could not find templated part: PART_ColorPanel");

            m_refPART_ColorPanel.MouseLeftButtonUp += new MouseButtonEventHandler(OnColorPanelMouseLeftButtonUp);
            m_refPART_ColorPanel.MouseLeftButtonDown += new MouseButtonEventHandler(OnColorPanelMouseLeftButtonDown);
            m_refPART_ColorPanel.MouseMove += new MouseEventHandler(OnColorPanelMouseMove);

            // Left arrow
            m_refPART_LeftArrow = GetTemplateChild("PART_LeftArrow") as Path;
            if (m_refPART_LeftArrow != null)
            {
                m_refPART_LeftArrow.MouseLeftButtonUp += new MouseButtonEventHandler(OnColorPanelMouseLeftButtonUp);
                m_refPART_LeftArrow.MouseLeftButtonDown += new MouseButtonEventHandler(OnColorPanelMouseLeftButtonDown);
                m_refPART_LeftArrow.MouseMove += new MouseEventHandler(OnColorPanelMouseMove);
            }

            // Right arrow
            m_refPART_RightArrow = GetTemplateChild("PART_RightArrow") as Path;
            if (m_refPART_RightArrow != null)
            {
                m_refPART_RightArrow.MouseLeftButtonUp += new MouseButtonEventHandler(OnColorPanelMouseLeftButtonUp);
                m_refPART_RightArrow.MouseLeftButtonDown += new MouseButtonEventHandler(OnColorPanelMouseLeftButtonDown);
                m_refPART_RightArrow.MouseMove += new MouseEventHandler(OnColorPanelMouseMove);
            }

            SetBackground();
        }

        #region events handlers

        /// <summary>
        /// Starts a drag by capturing the mouse to whichever part was pressed, but only when
        /// nothing else holds capture.
        /// </summary>
        private void OnColorPanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured == null)
            {
                if (sender == m_refPART_ColorPanel)
                {
                    Mouse.Capture(m_refPART_ColorPanel);
                }
                else if (sender == m_refPART_LeftArrow)
                {
                    Mouse.Capture(m_refPART_LeftArrow);
                }
                else if (sender == m_refPART_RightArrow)
                {
                    Mouse.Capture(m_refPART_RightArrow);
                }
            }
        }

        /// <summary>
        /// While one of this control's parts holds capture, the pointer is measured relative to the
        /// color panel rather than the sender. Dragging an arrow therefore moves along the same
        /// scale as dragging the panel, and capture keeps moves arriving after the pointer leaves
        /// the part.
        /// </summary>
        private void OnColorPanelMouseMove(object sender, MouseEventArgs e)
        {
            if ((Mouse.Captured == m_refPART_ColorPanel) || (Mouse.Captured == m_refPART_LeftArrow) || (Mouse.Captured == m_refPART_RightArrow))
            {
                Point position = e.GetPosition(m_refPART_ColorPanel);
                UpdateColorBar(position);
            }
        }

        /// <summary>
        /// Applies the final pointer position before releasing capture, which ends the drag.
        /// </summary>
        private void OnColorPanelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((Mouse.Captured == m_refPART_ColorPanel) || (Mouse.Captured == m_refPART_LeftArrow) || (Mouse.Captured == m_refPART_RightArrow))
            {
                Point position = e.GetPosition(m_refPART_ColorPanel);
                UpdateColorBar(position);
                Mouse.Capture(null);
            }
        }

        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// For example, on a vertical panel of height 200, pointer Y = 50 gives 0.25, so GetColor
        /// receives 90 degrees. The HColor setter then triggers the callback that updates Degree
        /// and Position.
        /// </summary>
        private void UpdateColorBar(Point newPosition)
        {
            double relativePosition = GetRelativePosition(newPosition);

            HColor = colorHelper.GetColor(relativePosition * 360);
        }

        private void SetDegree(Color color)
        {
            Degree = colorHelper.GetDegree(color);
        }

        private void SetDegree(double relativePosition)
        {
            Degree = relativePosition * 360;
        }

        private void SetPosition(Point currentPosition)
        {
            if (Orientation == Orientation.Horizontal)
                Position = currentPosition.X;
            else
                Position = currentPosition.Y;
        }

        /// <summary>
        /// Converts a degree into an offset scaled by the panel's actual size on the active axis;
        /// before the template is applied, Position is left unchanged.
        /// </summary>
        private void SetPosition(double degree)
        {
            if (m_refPART_ColorPanel != null)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    Position = (degree / 360) * m_refPART_ColorPanel.ActualWidth;
                }
                else
                {
                    Position = (degree / 360) * m_refPART_ColorPanel.ActualHeight;
                }
            }
        }

        /// <summary>
        /// Divides the coordinate on the active axis by the panel's size and then clamps the result
        /// to 0..1; with no panel the result is 0. For example, Y = 250 on a 200-high panel gives
        /// 1.25, clamped to 1, which becomes 360 degrees.
        /// </summary>
        private double GetRelativePosition(Point absolutePosition)
        {
            double result = 0;

            if (m_refPART_ColorPanel != null)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    result = absolutePosition.X / m_refPART_ColorPanel.ActualWidth;
                }
                else
                {
                    result = absolutePosition.Y / m_refPART_ColorPanel.ActualHeight;
                }
            }

            result = LimitPosition(result);

            return result;
        }

        /// <summary>
        /// Pins pointer positions outside the panel to its ends by clamping to the closed range
        /// 0..1.
        /// </summary>
        private double LimitPosition(double value)
        {
            if (value < 0)
            {
                value = 0;
            }
            else if (value > 1)
            {
                value = 1;
            }

            return value;
        }

        /// <summary>
        /// Chooses the gradient that matches the orientation and does nothing until the template
        /// supplies the panel.
        /// </summary>
        private void SetBackground()
        {
            if (m_refPART_ColorPanel != null)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    m_refPART_ColorPanel.Background = colorHelper.GetHorizontalBackground();
                }
                else
                {
                    m_refPART_ColorPanel.Background = colorHelper.GetVerticalBackground();
                }
            }
        }

        #endregion

        #endregion
    }
}
