using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// Represents a panel which can render vertical line and horizontal line in the background.
    /// It is intended to be used with RulerControls to display rulers which take into
    /// account the viewport geometry in space
    /// </summary>
    public class GridlineControl : FrameworkElement
    {
        //-------------------------------------------------------------------
        #region Dependency properties

        public static readonly DependencyProperty ZoomProperty
            = DependencyProperty.Register("Zoom", typeof(double), typeof(GridlineControl),
            new FrameworkPropertyMetadata(1.0));
        /// <summary>
        /// Screen pixels per grid unit. At Zoom 2, a 600 px tall control spans 300 units. Zoom must
        /// be non-zero, because the draw methods divide by it.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Accounts for the x position of the viewport in space
        /// </summary>
        public static readonly DependencyProperty ViewportXProperty
            = DependencyProperty.Register("ViewportX", typeof(double), typeof(GridlineControl),
            new FrameworkPropertyMetadata(1.0, OnViewportXChanged));
        /// <summary>
        /// Used as the end X of each horizontal line, so it sets how far those lines extend.
        /// Changing it does not request a re-render.
        /// </summary>
        public double ViewportX
        {
            get { return (double)GetValue(ViewportXProperty); }
            set { SetValue(ViewportXProperty, value); }
        }
        static void OnViewportXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridlineControl refGridlineControl = d as GridlineControl;
            refGridlineControl.OnViewportXChanged((double)e.OldValue, refGridlineControl.ViewportX);
        }
        protected virtual void OnViewportXChanged(double oldViewportX, double newViewportX)
        {
        }

        /// <summary>
        /// Accounts for the y position of the viewport in space
        /// </summary>
        public static readonly DependencyProperty ViewportYProperty
           = DependencyProperty.Register("ViewportY", typeof(double), typeof(GridlineControl),
           new FrameworkPropertyMetadata(1.0, OnViewportYChanged));
        /// <summary>
        /// Used as the end Y of each vertical line. Like ViewportX, it does not trigger a
        /// re-render.
        /// </summary>
        public double ViewportY
        {
            get { return (double)GetValue(ViewportYProperty); }
            set { SetValue(ViewportYProperty, value); }
        }
        static void OnViewportYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridlineControl refGridlineControl = d as GridlineControl;
            refGridlineControl.OnViewportYChanged((double)e.OldValue, refGridlineControl.ViewportY);
        }
        protected virtual void OnViewportYChanged(double oldViewportY, double newViewportY)
        {
        }

        /// <summary>
        /// Number of grid units scrolled past the left edge. Fractional values shift the lines by a
        /// partial unit.
        /// </summary>
        public static readonly DependencyProperty CountShiftXProperty
            = DependencyProperty.Register("CountShiftX", typeof(double), typeof(GridlineControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnCountShiftXChanged));
        public double CountShiftX
        {
            get { return (double)GetValue(CountShiftXProperty); }
            set { SetValue(CountShiftXProperty, value); }
        }
        static void OnCountShiftXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridlineControl refGridlineControl = d as GridlineControl;
            refGridlineControl.OnCountShiftXChanged((double) e.OldValue, refGridlineControl.CountShiftX);
        }
        protected virtual void OnCountShiftXChanged(double oldCountShiftX, double newCountShiftX)
        {
            InvalidateVisual();
        }

        public static readonly DependencyProperty CountShiftYProperty
            = DependencyProperty.Register("CountShiftY", typeof(double), typeof(GridlineControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnCountShiftYChanged));
        public double CountShiftY
        {
            get { return (double)GetValue(CountShiftYProperty); }
            set { SetValue(CountShiftYProperty, value); }
        }
        static void OnCountShiftYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridlineControl refGridlineControl = d as GridlineControl;
            refGridlineControl.OnCountShiftYChanged((double)e.OldValue, refGridlineControl.CountShiftY);
        }
        protected virtual void OnCountShiftYChanged(double oldCountShiftY, double newCountShiftY)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Draw a line only every SpacingStep units. A value of 0 makes the modulo NaN, so no lines
        /// are drawn.
        /// </summary>
        public static readonly DependencyProperty SpacingStepProperty
            = DependencyProperty.Register("SpacingStep", typeof(int), typeof(GridlineControl),
            new FrameworkPropertyMetadata(320, FrameworkPropertyMetadataOptions.AffectsRender, OnSpacingStepChanged));
        public int SpacingStep
        {
            get { return (int) GetValue(SpacingStepProperty); }
            set { SetValue(SpacingStepProperty, value); }
        }
        static void OnSpacingStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridlineControl refGridlineControl = d as GridlineControl;
            refGridlineControl.OnSpacingStepChanged((int) e.OldValue, refGridlineControl.SpacingStep);
        }
        protected virtual void OnSpacingStepChanged(int oldSpacingStep, int newSpacingStep)
        {
            InvalidateVisual();
        }

        public static readonly DependencyProperty GridColorProperty
            = DependencyProperty.Register("GridColor", typeof(Color), typeof(GridlineControl),
            new FrameworkPropertyMetadata(default(Color), 
                FrameworkPropertyMetadataOptions.AffectsRender, OnGridColorChanged));

        public Color GridColor
        {
            get { return (Color) GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        static void OnGridColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridlineControl refGridlineControl = d as GridlineControl;
            refGridlineControl.OnGridColorChanged((Color) e.OldValue, refGridlineControl.GridColor);
        }
        protected virtual void OnGridColorChanged(Color oldGridColor, Color newGridColor)
        {
            // The pen exists only after GridColor changes. Until then GridPen is null, and lines
            // are drawn with no stroke.
            GridPen = new Pen(new SolidColorBrush(newGridColor), 1.0);
            InvalidateVisual();
        }
        #endregion
        //-------------------------------------------------------------------
        #region Internal fields

        Pen GridPen;

        /// <summary>
        /// The horizontal ruler
        /// </summary>
        RulerControl m_refHorizontalRuler;

        /// <summary>
        /// The vertical ruler
        /// </summary>
        RulerControl m_refVerticalRuler;
        #endregion
        //-------------------------------------------------------------------
        #region Constructor

        public GridlineControl() : base()
        {
            // The grid is purely a backdrop, so it must never take mouse input away from the
            // elements above it.
            IsHitTestVisible = false; // ensure there is no interaction with it ...
        }
        #endregion
        //-------------------------------------------------------------------
        #region Override	

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Moves the Initialized subscription from the old parent to the new one, so a
            // reparented grid never reacts to its previous parent.
            if (oldParent is FrameworkElement)
            {
                (oldParent as FrameworkElement).Initialized -= new EventHandler(OnParentInitialized);
            }

            if (Parent is FrameworkElement)
            {
                (Parent as FrameworkElement).Initialized += new EventHandler(OnParentInitialized);
            }
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed 
        /// by the layout system. The rendering instructions for this element are not used directly 
        /// when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing. 
        /// The use of DrawingContext is detailed in Rendering Model.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element.
        /// This context is provided to the layout system.   </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            DrawHorizontalLines(drawingContext);
            DrawVerticalLines(drawingContext);
        }
        #endregion
        //-------------------------------------------------------------------

        void OnParentInitialized(object sender, EventArgs e)
        {
            // Unhooks any rulers found earlier before searching again, so the handlers are never
            // attached twice.
            if (m_refHorizontalRuler != null)
            {
                m_refHorizontalRuler.CountShiftChanged -= OnHorizontalRulerCountShiftChanged;
                m_refHorizontalRuler = null;
            }
            if (m_refVerticalRuler != null)
            {
                m_refVerticalRuler.CountShiftChanged -= OnVerticalRulerCountShiftChanged;
                m_refVerticalRuler = null;
            }

            if (Parent != null)
            {
                // Searches the parent's whole visual subtree. Rulers are matched only by the names
                // PART_HorizontalRuler and PART_VerticalRuler.
                List<RulerControl> refAllRulers = FindVisualChildren<RulerControl>(Parent).ToList();

                if (refAllRulers != null && refAllRulers.Any())
                {
                    m_refHorizontalRuler = refAllRulers.Where(ruler => ruler.Name == "PART_HorizontalRuler").FirstOrDefault();
                    m_refVerticalRuler = refAllRulers.Where(ruler => ruler.Name == "PART_VerticalRuler").FirstOrDefault();

                    if (m_refHorizontalRuler != null)
                        m_refHorizontalRuler.CountShiftChanged += OnHorizontalRulerCountShiftChanged;
                    if (m_refVerticalRuler != null)
                        m_refVerticalRuler.CountShiftChanged += OnVerticalRulerCountShiftChanged;
                }
            }
        }

        private void OnVerticalRulerCountShiftChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double> args)
        {
            // Copies the ruler's scroll offset so the lines stay aligned with the ruler ticks. The
            // equality check avoids redundant invalidation.
            if (CountShiftY != args.NewValue)
                CountShiftY = args.NewValue;
        }

        private void OnHorizontalRulerCountShiftChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double> args)
        {
            if (CountShiftX != args.NewValue)
                CountShiftX = args.NewValue;
        }

        /// <summary>
        /// Depth-first and lazy. A parent is yielded before its descendants, and a null root yields
        /// nothing.
        /// </summary>
        protected IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
               where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void DrawHorizontalLines(DrawingContext drawingContext)
        {		// divide the viewport into x segment of equal distances
			// With ActualHeight 600 and Zoom 2, there are 300 units, covering the units from
			// CountShiftY up to CountShiftY+300.
			double dSegments = ActualHeight / Zoom;
			
			// truncate the number of shifted segments
			double dVisibleSegmentPosition = Math.Truncate(CountShiftY);
			
			// if truncation produced rounding down then jump to the next segment
			// so that the last partially visible segment just before the the ruler
			// has a line drawn at the beginning of that segment.  This means that
			// the last partially visible segment has a line drawn at it's boundaries
			// Without this change the last partially visible segments only had a line
			// drawn at its right or bottom border. The segment right at the ruler would not have
			// a line drawn for it at all as it was considered fully invisible
			if (dVisibleSegmentPosition < CountShiftY)
			{
				dVisibleSegmentPosition++;
			}
			
			// Example: CountShiftY 2.5 and Zoom 10. The loop starts at i=3, and that line is drawn
			// at (3-2.5)*10 = 5 px.
			for (double i = dVisibleSegmentPosition; i < dSegments + CountShiftY; ++i)
			{
                double dPosition = (i - CountShiftY) * Zoom;
                // Only whole multiples of SpacingStep get a line. With the default 320, lines fall
                // at units 0, 320, 640 and so on.
                if (i % SpacingStep == 0)
                {
                    // draw line
                    drawingContext.DrawLine(GridPen, new Point(0, dPosition), new Point(ViewportX, dPosition));
                }
            }
        }

        private void DrawVerticalLines(DrawingContext drawingContext)
        {		// divide the viewport into x segment of equal distances
			// Same unit count as the horizontal pass, but using the width and CountShiftX.
			double dSegments = ActualWidth / Zoom;
			
			// truncate the number of shifted segments
			double dVisibleSegmentPosition = Math.Truncate(CountShiftX);
			
			// if truncation produced rounding down then jump to the next segment
			// so that the last partially visible segment just before the the ruler
			// has a line drawn at the beginning of that segment.  This means that
			// the last partially visible segment has a line drawn at it's boundaries
			// Without this change the last partially visible segments only had a line
			// drawn at its right or bottom border. The segment right at the ruler would not have
			// a line drawn for it at all as it was considered fully invisible
			if (dVisibleSegmentPosition < CountShiftX)
			{
				dVisibleSegmentPosition++;
			}
			
			// Example: CountShiftX 0 and Zoom 1 on a 1000 px wide control. Units 0 through 999 are
			// visited, and with step 320 lines are drawn at x = 0, 320, 640 and 960.
			for (double i = dVisibleSegmentPosition; i < dSegments + CountShiftX; ++i)
			{
                double dPosition = (i - CountShiftX) * Zoom;
                if (i % SpacingStep == 0)
                {
                    // draw line
                    drawingContext.DrawLine(GridPen, new Point(dPosition, 0), new Point(dPosition, ViewportY));
                }
            }
        }
    }
}
