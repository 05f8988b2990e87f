/*
 * Implements a two-dimensional color field for one hue. The template's border is filled with an
 * image generated from HColor, and the point Position within it selects SelectedColor. A change
 * can start from the hue, the point, the SelectedColor object, or that object's Color
 * notification. Each handler sets changeSource while it works, so property changes it triggers on
 * the others return early instead of recursing. Mouse drags update Position silently and then
 * write the derived color into the existing SelectedColor object, keeping its alpha. The
 * ColorMapData helper does the color/position conversions and builds the image from the border's
 * actual pixel size.
 */
using SellaNex.Composer.Controls.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// The template must supply PART_ImageBorder; its size defines the coordinate space of
    /// Position, and its Child receives the generated image.
    /// </summary>
    [TemplatePart(Name = "PART_ImageBorder", Type = typeof(Border))]
    public class ColorMap : Control
    {
        #region members

        /// <summary>
        /// One helper per control that maps between colors, hues and points and generates the map
        /// image.
        /// </summary>
        ColorMapData colorMapHelper = new ColorMapData();

        #region template parts

        Border m_refPART_ImageBorder;

        #endregion

        /// <summary>
        /// Records which change is being processed. Any value other than None makes the other
        /// change handlers return at once, which breaks cycles such as SelectedColor to Position to
        /// color to SelectedColor. Only the comparison against None affects behavior.
        /// </summary>
        enum ChangeSource
        {
            None = 0,
            SelectedColor,
            Color,
            Position,
            HColor
        };
        ChangeSource changeSource = ChangeSource.None;

        /// <summary>
        /// MouseMove marks an active drag from button down to button up. During a drag, Color
        /// notifications from SelectedColor do not move the point, because the drag already placed
        /// it.
        /// </summary>
        enum InteractionState
        {
            Idle = 0,
            MouseMove,
        }

        InteractionState interactionState = InteractionState.Idle;

        #endregion

        #region properties

        public static readonly DependencyProperty HColorProperty
            = DependencyProperty.Register("HColor", typeof(Color), typeof(ColorMap), new UIPropertyMetadata(Color.FromRgb(255, 0, 0),
                new PropertyChangedCallback(OnHColorChanged)));

        public Color HColor
        {
            get { return (Color)GetValue(HColorProperty); }
            set { SetValue(HColorProperty, value); }
        }

        static void OnHColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorMap cm = o as ColorMap;
            if (cm != null)
                cm.OnHColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }

        /// <summary>
        /// Redraws the image for the new hue, then recomputes SelectedColor from the unchanged
        /// Position, so the point stays put while its color follows the hue.
        /// </summary>
        protected virtual void OnHColorChanged(Color oldValue, Color newValue)
        {
            if (changeSource != ChangeSource.None)
                return;

            changeSource = ChangeSource.HColor;

            UpdateColorMap();
            UpdateColorFromPosition();

            changeSource = ChangeSource.None;
        }

        public static readonly DependencyProperty PositionProperty
            = DependencyProperty.Register("Position", typeof(Point), typeof(ColorMap), new UIPropertyMetadata(new Point(0, 0),
                new PropertyChangedCallback(OnPositionChanged)));

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        static void OnPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorMap cm = o as ColorMap;
            if (cm != null)
                cm.OnPositionChanged((Point)e.OldValue, (Point)e.NewValue);
        }

        /// <summary>
        /// An externally set point is clamped to the border before its color is computed; the local
        /// value is clamped, but the property keeps the value that was assigned.
        /// </summary>
        protected virtual void OnPositionChanged(Point oldValue, Point newValue)
        {
            if (changeSource != ChangeSource.None)
                return;

            changeSource = ChangeSource.Position;

            newValue = LimitPosition(newValue);

            UpdateColorFromPosition(newValue);

            changeSource = ChangeSource.None;
        }

        public static readonly DependencyProperty SelectedColorProperty
            = DependencyProperty.Register("SelectedColor", typeof(NotifiedColor), typeof(ColorMap), new UIPropertyMetadata(new NotifiedColor(255, 255, 255, 255),
                new PropertyChangedCallback(OnSelectedColorChanged)));

        public NotifiedColor SelectedColor
        {
            get { return (NotifiedColor)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        static void OnSelectedColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorMap cm = o as ColorMap;
            if (cm != null)
                cm.OnSelectedColorChanged((NotifiedColor)e.OldValue, (NotifiedColor)e.NewValue);
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old color object to the new one so edits
        /// made inside the object are observed. Once the template is applied, the helper derives
        /// both the point and the hue from the color. The Position and HColor assignments skip
        /// their own callbacks because changeSource is set, so the image is redrawn explicitly
        /// afterwards. Before the template exists, only the subscription changes.
        /// </summary>
        protected virtual void OnSelectedColorChanged(NotifiedColor oldValue, NotifiedColor newValue)
        {
            if (changeSource != ChangeSource.None)
                return;

            changeSource = ChangeSource.SelectedColor;

            if (oldValue != null)
                oldValue.PropertyChanged -= OnColorPropertyChanged;

            if (newValue != null)
                newValue.PropertyChanged += OnColorPropertyChanged;

            if (m_refPART_ImageBorder != null && newValue != null)
            {
                Color hColor = this.HColor;

                Position = colorMapHelper.GetPosition(out hColor, (int)m_refPART_ImageBorder.ActualWidth, (int)m_refPART_ImageBorder.ActualHeight, newValue.Color);

                HColor = hColor;

                UpdateColorMap();
            }

            changeSource = ChangeSource.None;
        }

        #endregion

        #region constructors

        /// <summary>
        /// Points the default style key at this type so the theme's ColorMap style and template are
        /// picked up.
        /// </summary>
        static ColorMap()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorMap),
                new FrameworkPropertyMetadata(typeof(ColorMap)));
        }

        /// <summary>
        /// Gives each instance its own NotifiedColor instead of the shared metadata default.
        /// Because this value differs from the default, OnSelectedColorChanged runs and attaches
        /// the Color listener, which the default value alone never receives.
        /// </summary>
        public ColorMap()
        {
            SetCurrentValue(SelectedColorProperty, new NotifiedColor(255, 255, 255, 255));
        }

        #endregion

        #region methods

        #region protected methods

        /// <summary>
        /// A template without PART_ImageBorder throws. The image is regenerated whenever the border
        /// resizes, since its pixel size comes from the border's actual size. Mouse handlers are
        /// attached to the whole control, but a drag then captures the border.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // ColorMap
            m_refPART_ImageBorder = GetTemplateChild("PART_ImageBorder") as Border;
            if (m_refPART_ImageBorder == null)
                throw new System.NullReferenceException("Could not find templated part: PART_ImageBorder");

            m_refPART_ImageBorder.SizeChanged += (s, args) => UpdateColorMap();


            this.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
        }

        #region events handlers

        /// <summary>
        /// Reacts to edits of SelectedColor.Color: the helper recovers the point and hue, and the
        /// image is redrawn. Notifications that arrive while another handler holds changeSource
        /// return early, and during a drag the point is left alone.
        /// </summary>
        private void OnColorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Color")
            {
                if (changeSource != ChangeSource.None)
                    return;

                changeSource = ChangeSource.Color;

                if (interactionState != InteractionState.MouseMove)
                {
                    if (m_refPART_ImageBorder != null)
                    {
                        Color hColor = this.HColor;

                        Position = colorMapHelper.GetPosition(out hColor, (int)m_refPART_ImageBorder.ActualWidth, (int)m_refPART_ImageBorder.ActualHeight, SelectedColor.Color);

                        HColor = hColor;

                        UpdateColorMap();
                    }
                }

                changeSource = ChangeSource.None;
            }
        }

        /// <summary>
        /// Pressing anywhere on the control starts a drag by capturing the border, unless something
        /// else already holds capture.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured == null)
            {
                Mouse.Capture(m_refPART_ImageBorder);
                interactionState = InteractionState.MouseMove;
            }
        }

        /// <summary>
        /// Coordinates are taken relative to the border and clamped to it. SilentPositionUpdate
        /// suppresses the Position callback, so the color is recomputed here directly.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.Captured == m_refPART_ImageBorder)
            {
                Point position = e.GetPosition(m_refPART_ImageBorder);
                ClampPosition(ref position);

                SilentPositionUpdate(position);
                UpdateColorFromPosition();

            }
        }

        /// <summary>
        /// The release point is not clamped here, but SilentPositionUpdate limits it. Capture is
        /// released and the drag state is cleared last.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured == m_refPART_ImageBorder)
            {
                Point position = e.GetPosition(m_refPART_ImageBorder);

                SilentPositionUpdate(position);
                UpdateColorFromPosition();
                Mouse.Capture(null);

                interactionState = InteractionState.Idle;
            }
        }
        #endregion

        /// <summary>
        /// Clamps each axis to 0..ActualWidth and 0..ActualHeight of the border; for example, on a
        /// 200 by 100 border, (-5, 130) becomes (0, 100). The border is used without a null test,
        /// so callers need the template applied.
        /// </summary>
        protected void ClampPosition(ref Point ptPosition)
        {
            if (ptPosition.X < 0)
            {
                ptPosition.X = 0;
            }
            else if (ptPosition.X > m_refPART_ImageBorder.ActualWidth)
            {
                ptPosition.X = m_refPART_ImageBorder.ActualWidth;
            }

            if (ptPosition.Y < 0)
            {
                ptPosition.Y = 0;
            }
            else if (ptPosition.Y > m_refPART_ImageBorder.ActualHeight)
            {
                ptPosition.Y = m_refPART_ImageBorder.ActualHeight;
            }
        }

        #endregion

        #region private methods

        private void UpdateColorFromPosition()
        {
            UpdateColorFromPosition(Position);
        }

        /// <summary>
        /// Does nothing before the template is applied. The helper maps the point, within the
        /// border's integer pixel size, to an RGB color for the current hue. The previous alpha is
        /// copied over so dragging never changes transparency. The result is written into the
        /// existing SelectedColor object, so SelectedColorProperty itself does not change.
        /// </summary>
        private void UpdateColorFromPosition(Point position)
        {
            if (m_refPART_ImageBorder == null)
                return;
            Color c = colorMapHelper.GetColor(HColor, position, (int)m_refPART_ImageBorder.ActualWidth, (int)m_refPART_ImageBorder.ActualHeight);
            c.A = SelectedColor.A;
            SelectedColor.Color = c;
        }

        /// <summary>
        /// Clamps and assigns Position while changeSource is set, so OnPositionChanged returns
        /// without recomputing. Resetting to None afterwards is required, or every later change
        /// would be ignored.
        /// </summary>
        private void SilentPositionUpdate(Point newPosition)
        {
            newPosition = LimitPosition(newPosition);
            changeSource = ChangeSource.Position;
            Position = newPosition;
            changeSource = ChangeSource.None;
        }

        /// <summary>
        /// Regenerates the image only when the border has a nonzero size, which skips calls made
        /// before layout; the SizeChanged handler retries once a size exists.
        /// </summary>
        private void UpdateColorMap()
        {
            if (m_refPART_ImageBorder != null && m_refPART_ImageBorder.ActualWidth > 0 && m_refPART_ImageBorder.ActualHeight > 0)
            {
                m_refPART_ImageBorder.Child = colorMapHelper.GetColorMap(HColor, (int)m_refPART_ImageBorder.ActualWidth, (int)m_refPART_ImageBorder.ActualHeight);
            }
        }

        /// <summary>
        /// Clamps to the border bounds, or returns (0, 0) when no template is applied; for example,
        /// (250, -3) on a 200 by 100 border becomes (200, 0).
        /// </summary>
        private Point LimitPosition(Point position)
        {
            Point result = position;

            if (m_refPART_ImageBorder != null)
            {
                position.X = Math.Min(position.X, m_refPART_ImageBorder.ActualWidth);
                position.X = Math.Max(position.X, 0);

                position.Y = Math.Min(position.Y, m_refPART_ImageBorder.ActualHeight);
                position.Y = Math.Max(position.Y, 0);

                result = position;
            }
            else
            {
                result.X = 0;
                result.Y = 0;
            }

            return result;
        }

        #endregion

        #endregion
    }
}
