/*
 * Draws a WPF measuring ruler for a zoomable, scrollable scene, and lets a click on it add a guide
 * line to the scene's view model. Each render first derives CountShift, the content coordinate
 * that lands at pixel 0, from ViewportSize, Height, TranslateLength and Zoom. It then walks whole
 * content units across the visible Length, drawing ticks and labels at (unit − CountShift) × Zoom.
 * Tick spacing comes from m_refStep and m_refSmallStep, which a Zoom change rescales from Step and
 * SmallStep. Labels of a Horizontal ruler are collected first and drawn afterwards under a 180°
 * rotation. Mouse handlers turn pixel X back into content units with the same Zoom and CountShift,
 * and the view model's GuideLineAdded event feeds guide lines into its collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using System.Windows.Controls;
using System.Globalization;


namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// Represents a ruler control, which serves as a measurement reference.
    /// </summary>
    public class RulerControl
        : FrameworkElement
    {
        #region Constants

        // Rulers text color
        private const string strRulersTextColor = "#FFE2E2E2";
        /// <summary>
        /// Color of RulerPen, used for normal ticks.
        /// </summary>
        private const string strRulersGraduationsColor = "#B2E2E2E2";

        /// <summary>
        /// Color for ticks and labels of units before 0 or past ContentSize.
        /// </summary>
        private const string strRulersTransparentTextColor = "#4CABABAB";

        // Rulers middle space indicator color
        private const string strRulersMiddleSpaceIndicatorColor = "#FFFF0000";

        /// <summary>
        /// Pack URI base of the embedded font folder; every label resolves the DIN family against
        /// it as "./#DIN".
        /// </summary>
        public const string StepTextFont = "pack://application:,,,/Scene.Plugin.Composer;Component/Fonts/";

        #endregion

        #region Private Attributes

        private readonly Pen RulerPen = new Pen((new BrushConverter().ConvertFrom(strRulersGraduationsColor) as SolidColorBrush), 1);
        /// <summary>
        /// Pen for ticks outside 0..ContentSize, drawn in the transparent text color.
        /// </summary>
        private readonly Pen RulerTransparentPen = new Pen((new BrushConverter().ConvertFrom(strRulersTransparentTextColor) as SolidColorBrush), 1);

        // Pen which draws the middle space indicator
        private readonly Pen MiddleSpaceIndicatorPen = new Pen((new BrushConverter().ConvertFrom(strRulersMiddleSpaceIndicatorColor) as SolidColorBrush), 1);

        /// <summary>
        /// Major and minor tick spacing in content units that OnRender actually uses.
        /// Double.MinValue means not yet set, and OnRender then copies Step and SmallStep. After
        /// that they change only when UpdateGraduationSteps runs on a Zoom change.
        /// </summary>
        private double m_refSmallStep = Double.MinValue;
        private double m_refStep = Double.MinValue;

        /// <summary>
        /// Tick length unit: one fifth of Height as read in the constructor, so 5 DIP at the
        /// default Height of 25. A minor tick is one segment long and a major tick two.
        /// </summary>
        private double SegmentHeight;

        /// <summary>
        /// ComputeCountShift reads only Top for Horizontal and Left otherwise; both are -3.
        /// </summary>
        private readonly Thickness refSpaceMargin = new Thickness(-3, -3, 0, 0);

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Visible ruler extent in content units, default 25; the Length getter replaces it when
        /// AutoSize is on.
        /// </summary>
        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register("Length", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(25.0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AutoSizeProperty =
            DependencyProperty.Register("AutoSize", typeof(bool), typeof(RulerControl),
            new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Pixels per content unit; a change rescales the tick steps through OnZoomChanged.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(1.0,
            FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnZoomChanged)));

        /// <summary>
        /// Base minor spacing in content units, default 25; UpdateGraduationSteps scales it into
        /// m_refSmallStep.
        /// </summary>
        public static readonly DependencyProperty SmallStepProperty =
            DependencyProperty.Register("SmallStep", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(25.0,
           FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Base major spacing in content units, default 100; UpdateGraduationSteps scales it into
        /// m_refStep.
        /// </summary>
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(100.0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Has no AffectsRender flag, so setting it only raises CountShiftChanged; OnRender
        /// recomputes it on every pass.
        /// </summary>
        public static readonly DependencyProperty CountShiftProperty =
            DependencyProperty.Register("CountShift", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnCountShiftChanged)));

        /// <summary>
        /// Selects the tick direction, how labels are drawn and which kind of guide line a click
        /// creates.
        /// </summary>
        public static readonly DependencyProperty MarksProperty =
            DependencyProperty.Register("Marks", typeof(RulerOrientation), typeof(RulerControl),
            new FrameworkPropertyMetadata(RulerOrientation.Horizontal,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Input to ComputeCountShift. Like TranslateLength and ContentSize it has no AffectsRender
        /// flag, so its callback calls InvalidateVisual itself.
        /// </summary>
        public static readonly DependencyProperty ViewportSizeProperty =
            DependencyProperty.Register("ViewportSize", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnViewportSizeChanged)));

        public static readonly DependencyProperty TranslateLengthProperty =
            DependencyProperty.Register("TranslateLength", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnTranslateLengthChanged)));

        /// <summary>
        /// Units outside 0..ContentSize are drawn in the transparent color, and unit ContentSize/2
        /// gets the middle indicator.
        /// </summary>
        public static readonly DependencyProperty ContentSizeProperty =
            DependencyProperty.Register("ContentSize", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnContentSizeChanged)));

        /// <summary>
        /// Pointer X in pixels relative to the ruler, not converted to content units.
        /// </summary>
        public static readonly DependencyProperty MouseCoordinateProperty =
            DependencyProperty.Register("MouseCoordinate", typeof(double), typeof(RulerControl),
            new FrameworkPropertyMetadata(1.0));

        #endregion

        #region Constructors

        /// <summary>
        /// Gives RulerControl a default Height of 25 DIP in place of FrameworkElement's NaN, so
        /// SegmentHeight computes to 5.
        /// </summary>
        static RulerControl()
        {
            HeightProperty.OverrideMetadata(typeof(RulerControl),
                new FrameworkPropertyMetadata(25.0));
        }


        public RulerControl()
        {
            SegmentHeight = Height / 5;
        }

        #endregion

        #region Properties
        public double Length
        {
            get 
            {
                // With AutoSize the length follows the laid-out width: 500 px at Zoom 2 gives 250
                // units. A Zoom of 0 falls back to the stored value and avoids dividing by zero.
                if (AutoSize && Zoom != 0)
                    return ActualWidth / Zoom;
                return (double)GetValue(LengthProperty); 
            }
            set { SetValue(LengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag that indicates if the length is set by itself.
        /// </summary>
        public bool AutoSize
        {
            get { return (bool)GetValue(AutoSizeProperty); }
            set { SetValue(AutoSizeProperty, value); InvalidateVisual(); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Casts and forwards the old and new value to the virtual instance overload. The same
        /// pattern serves CountShift, ViewportSize, TranslateLength and ContentSize.
        /// </summary>
        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RulerControl r = (RulerControl)d;
            double oldZoom = (double)e.OldValue;
            double newZoom = r.Zoom;

            r.OnZoomChanged(oldZoom, newZoom);
        }

        protected virtual void OnZoomChanged(double oldZoom, double newZoom)
        {
            // InvalidateVisual only schedules a render, so the steps updated next are already in
            // place when OnRender runs.
            InvalidateVisual();
            UpdateGraduationSteps();
        }

        public double SmallStep
        {
            get { return (double)GetValue(SmallStepProperty); }
            set { SetValue(SmallStepProperty, value); InvalidateVisual(); }
        }

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); InvalidateVisual(); }
        }

        public double CountShift
        {
            get { return (double)GetValue(CountShiftProperty); }
            set { SetValue(CountShiftProperty, value); }
        }

        private static void OnCountShiftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RulerControl r = (RulerControl)d;
            double oldCountShift = (double)e.OldValue;
            double newCountShift = r.CountShift;

            r.OnCountShiftChanged(oldCountShift, newCountShift);
        }

        protected virtual void OnCountShiftChanged(double oldCountShift, double newCountShift)
        {
            RaiseCountShiftChangedEvent(oldCountShift, newCountShift);
        }

        public RulerOrientation Marks
        {
            get { return (RulerOrientation)GetValue(MarksProperty); }
            set { SetValue(MarksProperty, value); }
        }

        public double ViewportSize
        {
            get { return (double)GetValue(ViewportSizeProperty); }
            set { SetValue(ViewportSizeProperty, value); }
        }

        private static void OnViewportSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RulerControl r = (RulerControl)d;
            double oldViewportSize = (double)e.OldValue;
            double newViewportSize = r.ViewportSize;

            r.OnViewportSizeChanged(oldViewportSize, newViewportSize);
        }

        protected virtual void OnViewportSizeChanged(double oldViewportSize, double newViewportSize)
        {
            if (oldViewportSize != newViewportSize)
                InvalidateVisual();
        }

        public double TranslateLength
        {
            get { return (double)GetValue(TranslateLengthProperty); }
            set { SetValue(TranslateLengthProperty, value); }
        }

        private static void OnTranslateLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RulerControl r = (RulerControl)d;
            double oldTranslation = (double)e.OldValue;
            double newTranslation = r.TranslateLength;

            r.OnTranslateLengthChanged(oldTranslation, newTranslation);
        }

        protected virtual void OnTranslateLengthChanged(double oldTranslateLength, double newTranslateLength)
        {
            if (oldTranslateLength != newTranslateLength)
                InvalidateVisual();
        }

        public double ContentSize
        {
            get { return (double)GetValue(ContentSizeProperty); }
            set { SetValue(ContentSizeProperty, value); }
        }

        private static void OnContentSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RulerControl r = (RulerControl)d;
            double oldContentSize = (double)e.OldValue;
            double newContentSize = r.ContentSize;

            r.OnContentSizeChanged(oldContentSize, newContentSize);
        }

        protected virtual void OnContentSizeChanged(double oldContentSize, double newContentSize)
        {
            if (oldContentSize != newContentSize)
                InvalidateVisual();

            // Raised whether or not the value differed.
            RaiseContentSizeChangedEvent(oldContentSize, newContentSize);
        }

        public double MouseCoordinate
        {
            get { return (double)GetValue(MouseCoordinateProperty); }
            set { SetValue(MouseCoordinateProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised from the CountShift callback, which also fires during rendering because OnRender
        /// sets CountShift.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CountShiftChanged;
        protected void RaiseCountShiftChangedEvent(double dOldCountShift, double dNewCountShift)
        {
            if(CountShiftChanged != null)
                CountShiftChanged(this, new IFWPropertyChangedEventArgs<double>(dOldCountShift, dNewCountShift));
        }

        public event IFWPropertyChangedEventHandler<double> ContentSizeChanged;
        protected void RaiseContentSizeChangedEvent(double dOldContentSize, double dNewContentSize)
        {
            if (ContentSizeChanged != null)
                ContentSizeChanged(this, new IFWPropertyChangedEventArgs<double>(dOldContentSize, dNewContentSize));
        } 

        #endregion

        /// <summary>
        /// Converts points (72 per inch) to device-independent pixels (96 per inch): the 7 pt label
        /// size becomes 9.33 DIP.
        /// </summary>
        public static double PtToDip(double pt)
        {
            return pt * 96.0 / 72.0;
        }

        #region Protected Methods

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Label positions of a Horizontal ruler, keyed by unit value, drawn in one rotated
            // pass after the loop.
            Dictionary<double, Point> refVerticalTexts = new Dictionary<double, Point>();

            //  draw the step texts and graduations
            ComputeCountShift();
            DrawRulerBorder(drawingContext);

            // First render before any Zoom change: use the unscaled steps.
            if (m_refStep == Double.MinValue)
                m_refStep = Step;

            if (m_refSmallStep == Double.MinValue)
                m_refSmallStep = SmallStep;

            // Rounds CountShift up to a whole unit: 3.2 truncates to 3, which is below 3.2, so it
            // becomes 4; -298.5 truncates to -298, already above, so it stays.
            double currentIndex = Math.Truncate(CountShift);
            if (currentIndex < CountShift)
                currentIndex += 1.0;

            // With CountShift -298.5 and Length 250 the loop runs over units -298 through -49.
            for (double i = currentIndex; i < Length + CountShift; i++)
            {
                // Unit to pixel: unit -298 at Zoom 2 with CountShift -298.5 lands at 1 px.
                double x = (i - CountShift) * Zoom;
                // Only multiples of the minor step get a tick; multiples of the major step get a
                // longer tick and a label.
                if ((i % m_refSmallStep) == 0.0)
                {
                    double y1, y2;
                    // Horizontal ticks hang from the top edge. Otherwise they rise from the bottom
                    // edge, to 3 segments for a major tick (2 segments long) and to 4 for a minor
                    // one (1 segment long).
                    if (Marks == RulerOrientation.Horizontal)
                    {
                        y1 = 0;
                        y2 = (i % m_refStep) == 0.0 ? SegmentHeight * 2 : SegmentHeight;
                    }
                    else
                    {
                        y1 = Height;
                        y2 = (i % m_refStep) == 0.0 ? SegmentHeight * 3 : SegmentHeight * 4;
                    }

                    Pen refPenToDraw = RulerPen;
                    string refPrintColore = strRulersTextColor;

                    // Units outside the content are drawn with the transparent pen and label
                    // color.
                    if (i < 0.0 || i > ContentSize)
                    {
                        refPenToDraw = RulerTransparentPen;
                        refPrintColore = strRulersTransparentTextColor;
                    }

                    drawingContext.DrawLine(refPenToDraw, new Point(x, y1), new Point(x, y2));
                    if ((i % m_refStep) == 0.0 && i < Length + CountShift)
                    {
                        //  draw the step text
                        var refFormattedText = new FormattedText(i.ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight, 
                            new Typeface(new FontFamily(new Uri(StepTextFont), "./#DIN"), FontStyles.Normal, FontWeights.Regular, FontStretches.Normal),
                            PtToDip(7),
                            new BrushConverter().ConvertFrom(refPrintColore) as SolidColorBrush);
                        refFormattedText.TextAlignment = TextAlignment.Left;

                        // Horizontal labels are stored with x mirrored about Length × Zoom because
                        // DrawVerticalTexts rotates them by 180°, which maps them back onto the
                        // tick. The y is Height + 2 − 3 segments − text height, so 12 − text
                        // height at the default Height.
                        if (Marks == RulerOrientation.Horizontal)
                        {
                            refVerticalTexts[i] = new Point(Length * Zoom - x, Height + 2 - SegmentHeight * 3 - refFormattedText.Height);
                        }
                        else
                        {
                            // Drawn directly, with the same y as the Horizontal case.
                            drawingContext.DrawText(refFormattedText, new Point(x, Height + 2 - SegmentHeight * 3 - refFormattedText.Height));
                        }
                    }
                }

                // Matches only when ContentSize/2 is a whole unit inside the loop: ContentSize
                // 1920 marks unit 960, while for 1921 no unit matches.
                if (i == ContentSize / 2)
                {
                    //  draw the middle space indicator
                    double localY1, localY2;
                    // Both orientations end at 2.5 segments (12.5 DIP at the default Height),
                    // starting from the top or the bottom edge.
                    if (Marks == RulerOrientation.Horizontal)
                    {
                        localY1 = 0;
                        localY2 = SegmentHeight * 5 / 2;
                    }
                    else
                    {
                        localY1 = Height;
                        localY2 = SegmentHeight * 5 / 2;
                    }
                    drawingContext.DrawLine(MiddleSpaceIndicatorPen, new Point(x, localY1), new Point(x, localY2));
                }
            }

            // Non-empty only for a Horizontal ruler with at least one major tick in view.
            if (refVerticalTexts.Any())
            {
                DrawVerticalTexts(drawingContext, refVerticalTexts);
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Subscribes before calling InitializeSpaceGuideLines, so lines announced during that
            // call reach OnGuideLineAdded. This runs only if DataContext is a ScenePanelVM when
            // initialization completes.
            if (DataContext is ScenePanelVM)
            {
                //  initialize the guide lines of the scene
                (DataContext as ScenePanelVM).GuideLineAdded += OnGuideLineAdded;
                (DataContext as ScenePanelVM).InitializeSpaceGuideLines();
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            Point refMousePosition = e.GetPosition(this);
            // Stores raw pixel X for both orientations.
            MouseCoordinate = refMousePosition.X;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Point refMousePosition = e.GetPosition(this);
            if (DataContext is ScenePanelVM)
            {
                // Pixel X back to content units, the inverse of the render mapping: 100 px at Zoom
                // 2 with CountShift -298.5 gives -248.5. X is used for both orientations.
                double dLineValue = refMousePosition.X / Zoom + CountShift;
                //  create a new guide line and add it to the scene
                if (Marks == RulerOrientation.Horizontal)
                {
                    // A Horizontal ruler creates a Vertical guide line. Guides are switched
                    // visible before the line is added, so the new line shows.
                    GuideLineVM refNewGuideLine = new GuideLineVM(GuideLineOrientation.Vertical, dLineValue, this);
                    if(!(DataContext as ScenePanelVM).AreGuideLinesVisible)
                        (DataContext as ScenePanelVM).ToggleGuidesVisibilityCommand.Execute(null);
                    (DataContext as ScenePanelVM).VerticalLines.Add(refNewGuideLine);
                }
                else
                {
                    // A ruler of the other orientation creates a Horizontal guide line, with the
                    // same visibility step.
                    GuideLineVM refNewGuideLine = new GuideLineVM(GuideLineOrientation.Horizontal, dLineValue, this);
                    if (!(DataContext as ScenePanelVM).AreGuideLinesVisible)
                        (DataContext as ScenePanelVM).ToggleGuidesVisibilityCommand.Execute(null);
                    (DataContext as ScenePanelVM).HorizontalLines.Add(refNewGuideLine);
                }
            }
        }

        private void OnGuideLineAdded(object sender, IFWGenericEventArgs<GuideLineOrientation, double> e)
        {
            // Both branches require a Horizontal ruler, so any other ruler adds nothing. The
            // event's orientation picks the target collection, and its value is passed through
            // unchanged.
            if (e.FirstParam == GuideLineOrientation.Horizontal && Marks == RulerOrientation.Horizontal)
            {
                GuideLineVM refNewGuideLine = new GuideLineVM(e.FirstParam, e.SecondParam, this);
                (DataContext as ScenePanelVM).HorizontalLines.Add(refNewGuideLine);
            }
            else if (e.FirstParam == GuideLineOrientation.Vertical && Marks == RulerOrientation.Horizontal)
            {
                GuideLineVM refNewGuideLine = new GuideLineVM(e.FirstParam, e.SecondParam, this);
                (DataContext as ScenePanelVM).VerticalLines.Add(refNewGuideLine);
            }
        }

        #endregion

        #region Private Methods

        private void DrawRulerBorder(DrawingContext drawingContext)
        {
            double refFinalSize = Length * Zoom;
            // A Transparent brush, unlike a null one, is hit-tested, so this rectangle gives the
            // ruler mouse input across Length × Zoom by Height.
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new System.Windows.Rect(new System.Windows.Point(0.0, 0.0), new System.Windows.Point(refFinalSize, Height)));
        }

        private void DrawVerticalTexts(DrawingContext drawingContext, Dictionary<double, System.Windows.Point> m_refVerticalTexts)
        {
            // The 180° turn about the ruler's centre sends (X, Y) to (Length × Zoom − X, Height −
            // Y). This undoes the mirroring done in OnRender, so each label lands on its tick's x,
            // drawn upside down.
            drawingContext.PushTransform(new RotateTransform { Angle = 180, CenterX = Length * Zoom / 2, CenterY = Height / 2 });

            // Whatever the names say, minX and maxLocalY collect the smallest and largest label
            // value (key), and minLocalY and maxX the smallest and largest stored X.
            double maxLocalY = int.MinValue;
            double maxX = double.MinValue;

            double minLocalY = double.MaxValue;
            double minX = int.MaxValue;

            foreach (var pair in m_refVerticalTexts)
            {
                minX = Math.Min(minX, pair.Key);
                maxLocalY = Math.Max(maxLocalY, pair.Key);

                minLocalY = Math.Min(minLocalY, pair.Value.X);
                maxX = Math.Max(maxX, pair.Value.X);
            }

            // Each key is swapped for maxKey + minKey − key and each X for maxX + minX − X.
            // Because stored X falls linearly as the key rises, both swaps pick the same partner.
            // With keys 0, 100 and 200, the entry for 0 prints 200 at the point stored for 200, so
            // every value still meets its own position.
            foreach (var pair in m_refVerticalTexts)
            {
                var currentLocalY = maxLocalY - pair.Key + minX;
                var currentX = maxX - pair.Value.X + minLocalY;

                var localY = (currentLocalY).ToString(CultureInfo.CurrentCulture);

                string refPrintColore = strRulersTextColor;

                // The color follows the swapped value that is actually printed.
                if (currentLocalY < 0.0 || currentLocalY > ContentSize)
                {
                    refPrintColore = strRulersTransparentTextColor;
                }

                var formattedText = new FormattedText(localY, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                             new Typeface(new FontFamily(new Uri(StepTextFont), "./#DIN"), FontStyles.Normal, FontWeights.Regular, FontStretches.Normal),
                             PtToDip(7),new BrushConverter().ConvertFrom(refPrintColore) as System.Windows.Media.SolidColorBrush);

                formattedText.TextAlignment = TextAlignment.Left;

                // Y is kept as stored; the rotation moves it to Height − Y.
                drawingContext.DrawText(formattedText, new System.Windows.Point(currentX, pair.Value.Y));
            }

            // Removes the rotation so later drawing is unaffected.
            drawingContext.Pop();
        }

        /// <summary>
        /// Picks the drawn spacing from the zoom band: coarser when zoomed out, finer when zoomed
        /// in. With the defaults Step 100 and SmallStep 25, Zoom 0.25 gives 200 and 125, Zoom 1
        /// keeps 100 and 25, Zoom 2 gives 50 and 12.5, and Zoom 4 gives 10 and 5.
        /// </summary>
        private void UpdateGraduationSteps()
        {
            // Rounding to two decimals puts Zoom 1.204 at 1.2, inside the unscaled band.
            double dZoom = Math.Round(Zoom, 2);

            if (dZoom <= 0.1)
            {
                m_refStep = Step * 8;
                m_refSmallStep = SmallStep * 8;
            }
            else if (dZoom <= 0.3)
            {
                m_refStep = Step * 2;
                m_refSmallStep = SmallStep * 5;
            }
            else if (dZoom <= 0.5)
            {
                m_refStep = Step;
                m_refSmallStep = SmallStep * 2;
            }
            else if (dZoom <= 1.2)
            {
                m_refSmallStep = SmallStep;
                m_refStep = Step;
            }
            else if (dZoom <= 3.59)
            {
                m_refStep = Step / 2;
                m_refSmallStep = SmallStep / 2;
            }
            else if (dZoom <= 5.99)
            {
                m_refStep = Step / 10;
                m_refSmallStep = SmallStep / 5;
            }
            else
            {
                m_refStep = Step / 10;
                m_refSmallStep = SmallStep / 10;
            }
        }

        private void ComputeCountShift()
        {
            // Leaves CountShift unchanged when Zoom is zero or any input is NaN or infinite, so no
            // division by zero or NaN reaches the drawing.
            if (double.IsInfinity(Zoom) || Zoom == 0 || double.IsNaN(Zoom)
                                        || double.IsInfinity(Height) || double.IsNaN(Height)
                                        || double.IsInfinity(TranslateLength) || double.IsNaN(TranslateLength)
                                        || double.IsInfinity(ViewportSize) || double.IsNaN(ViewportSize))
                return;


            if (Marks == RulerOrientation.Horizontal)
            {
                // Example: ViewportSize 825, Height 25, TranslateLength 100 and Zoom 2 give −(400
                // + 200 − 3) / 2 = −298.5.
                CountShift = -((ViewportSize - Height) / 2 + TranslateLength * Zoom + refSpaceMargin.Top) / Zoom;
            }
            else
            {
                // Same formula with the Left margin, which is also -3.
                CountShift = -((ViewportSize - Height) / 2 + TranslateLength * Zoom + refSpaceMargin.Left) / Zoom;
            }
        }

        #endregion
    }
}
