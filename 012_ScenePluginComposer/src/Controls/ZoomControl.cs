/*
 * Provides a zoomable, pannable WPF viewport for scene content. The template's PART_Presenter gets
 * a render transform of translate, then scale, then a screen-centring translate, and the
 * TranslateX, TranslateY and Zoom dependency properties drive it. Each change recomputes the
 * scroll limits, step sizes and visible spans, which are exposed as dependency properties. Mouse
 * and keyboard input come from the nearest ancestor SceneControl: Ctrl+wheel zooms about the
 * cursor, the plain and Shift wheels scroll, and Space with a left drag pans. Fill, Original and
 * Custom modes decide how the view refits when the presenter or its content resizes, and a manual
 * pan or zoom returns the mode to Custom. Programmatic zooms run through DoZoomAnimation, which
 * sets _isZooming so that clamping and mode switching stay off until the final values are in
 * place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Helpers;
using Scene.Plugin.Composer.View;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// The template must supply a ZoomContentPresenter under this name. Without it, Presenter stays
    /// null, no transforms are built, and most zoom methods return early.
    /// </summary>
    [TemplatePart(Name = PART_Presenter, Type = typeof(ZoomContentPresenter))]
    public class ZoomControl : ContentControl
    {
        /// <summary>
        /// Cursor position relative to the scene control when a pan drag starts. Each drag move
        /// measures its offset from this point.
        /// </summary>
        private Point _mouseDownPos;
        /// <summary>
        /// Nearest SceneControl ancestor, found in OnApplyTemplate. Every mouse handler is attached
        /// to it rather than to this control, so input anywhere over the scene reaches the zoom
        /// logic.
        /// </summary>
        protected Scene.Plugin.Composer.View.SceneControl m_refSceneControl;

        private const string PART_Presenter = "PART_Presenter";
        /// <summary>
        /// Extra room, in content units, that the view centre may travel beyond each edge of the
        /// content. ComputeScrollValues uses it for the scroll limits.
        /// </summary>
        private const int c_nArtboardMargin = 20000;

        #region Public Properties

        /// <summary>
        /// When false, DoZoomAnimation sets the target zoom and translation at once. When true, it
        /// animates them over AnimationLength.
        /// </summary>
        public static readonly DependencyProperty ZoomAnimatedProperty = DependencyProperty.Register(
            "ZoomAnimated", typeof(bool), typeof(ZoomControl), new UIPropertyMetadata(default(bool)));

        public bool ZoomAnimated
        {
            get { return (bool)GetValue(ZoomAnimatedProperty); }
            set { SetValue(ZoomAnimatedProperty, value); }
        }

        public static readonly DependencyProperty HideZoomProperty = DependencyProperty.Register(
            "HideZoom", typeof(Visibility), typeof(ZoomControl), new UIPropertyMetadata(Visibility.Visible));

        #endregion

        #region Public Methods


        #endregion

        #region Private Properties

        /// <summary>
        /// Transform pieces built by the Presenter setter. Property-change callbacks update them
        /// directly, and they stay null until a presenter is assigned.
        /// </summary>
        private ZoomContentPresenter _presenter;
        private ScaleTransform _scaleTransform;
        private Vector _startTranslate;
        private TransformGroup _transformGroup;
        private TranslateTransform _translateTransform;
        /// <summary>
        /// Moves the scaled content by half the control's render size, so content point -TranslateX
        /// lands at the horizontal centre of the control.
        /// </summary>
        private TranslateTransform _screenTransform;

        /// <summary>
        /// Number of zoom animations started by StartAnimation that have not completed yet. Only
        /// the last completion to arrive finalises the values.
        /// </summary>
        private int _zoomAnimCount;
        /// <summary>
        /// True while a programmatic zoom is in progress. It turns off translate coercion and stops
        /// the change callbacks from forcing Mode to Custom, because intermediate values must not
        /// be clamped against stale limits.
        /// </summary>
        private bool _isZooming;
        /// <summary>
        /// Visible content span recorded by DoZoomToCustom on the first resize after a zoom change.
        /// Later resizes compute the zoom that keeps this span visible.
        /// </summary>
        Size refInitialViewportSize;
        /// <summary>
        /// Cleared whenever Zoom changes outside DoZoomToCustom, so the next resize records a fresh
        /// reference span.
        /// </summary>
        bool bIsViewportStored = false;
        /// <summary>
        /// Set only during the synchronous DoZoomAnimation call in DoZoomToCustom, so a
        /// resize-driven zoom does not clear the stored reference span.
        /// </summary>
        bool bIgnoreZoomProperty = false;
        /// <summary>
        /// True between a mouse press that starts a pan drag and the release that detaches the drag
        /// handler and releases capture.
        /// </summary>
        bool bIsPanDragActive = false;

        #region scroll values

        /// <summary>
        /// MinScrollX and MaxScrollX bound the content x-coordinate that can sit at the view
        /// centre. TranslateX is clamped to [-MaxScrollX, -MinScrollX] outside of zooms.
        /// </summary>
        public double MinScrollX
        {
            get { return (double)GetValue(MinScrollXProperty); }
            set { SetValue(MinScrollXProperty, value); }
        }

        public double MaxScrollX
        {
            get { return (double)GetValue(MaxScrollXProperty); }
            set { SetValue(MaxScrollXProperty, value); }
        }
        
        public double MinScrollY
        {
            get { return (double)GetValue(MinScrollYProperty); }
            set { SetValue(MinScrollYProperty, value); }
        }

        public double MaxScrollY
        {
            get { return (double)GetValue(MaxScrollYProperty); }
            set { SetValue(MaxScrollYProperty, value); }
        }

        /// <summary>
        /// Width of the visible area in content units, meaning the presenter's desired width
        /// divided by Zoom.
        /// </summary>
        public double ViewPortX
        {
            get { return (double)GetValue(ViewPortXProperty); }
            set { SetValue(ViewPortXProperty, value); }
        }

        public double ViewPortY
        {
            get { return (double)GetValue(ViewPortYProperty); }
            set { SetValue(ViewPortYProperty, value); }
        }

        /// <summary>
        /// Scroll steps in content units. They equal 25 and 75 screen pixels at the current zoom.
        /// </summary>
        public double SmallChangeX
        {
            get { return (double)GetValue(SmallChangeXProperty); }
            set { SetValue(SmallChangeXProperty, value); }
        }

        public double LargeChangeX
        {
            get { return (double)GetValue(LargeChangeXProperty); }
            set { SetValue(LargeChangeXProperty, value); }
        }

        public double SmallChangeY
        {
            get { return (double)GetValue(SmallChangeYProperty); }
            set { SetValue(SmallChangeYProperty, value); }
        }

        public double LargeChangeY
        {
            get { return (double)GetValue(LargeChangeYProperty); }
            set { SetValue(LargeChangeYProperty, value); }
        }

        #endregion

        #region Public Dependency Properties

        public static readonly DependencyProperty MinScrollXProperty = DependencyProperty.Register(
            "MinScrollX", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty MaxScrollXProperty = DependencyProperty.Register(
            "MaxScrollX", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty MinScrollYProperty = DependencyProperty.Register(
            "MinScrollY", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty MaxScrollYProperty = DependencyProperty.Register(
            "MaxScrollY", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty ViewPortXProperty = DependencyProperty.Register(
            "ViewPortX", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty ViewPortYProperty = DependencyProperty.Register(
            "ViewPortY", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SmallChangeXProperty = DependencyProperty.Register(
            "SmallChangeX", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty LargeChangeXProperty = DependencyProperty.Register(
            "LargeChangeX", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty SmallChangeYProperty = DependencyProperty.Register(
            "SmallChangeY", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty LargeChangeYProperty = DependencyProperty.Register(
            "LargeChangeY", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());

        #endregion

        #region translate

        /// <summary>
        /// Negated content x-coordinate shown at the view centre. For example, -500 centres content
        /// point 500.
        /// </summary>
        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set
            {
                // Clearing any running animation first is needed because an active animation would
                // otherwise override the newly set local value.
                BeginAnimation(TranslateXProperty, null);
                SetValue(TranslateXProperty, value);
            }
        }

        public double TranslateY
        {
            get { return (double) GetValue(TranslateYProperty); }
            set
            {
                BeginAnimation(TranslateYProperty, null);
                SetValue(TranslateYProperty, value);
            }
        }

        /// <summary>
        /// The coerce callback clamps TranslateX to the scroll limits. The change callback copies
        /// the result into the translate transform.
        /// </summary>
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register(
            "TranslateX", typeof(double), typeof(ZoomControl),
            new UIPropertyMetadata(0.0, TranslateX_PropertyChanged, TranslateX_Coerce));

        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register(
            "TranslateY", typeof(double), typeof(ZoomControl),
            new UIPropertyMetadata(0.0, TranslateY_PropertyChanged, TranslateY_Coerce));

        #endregion

        #region zooming

        public TimeSpan AnimationLength
        {
            get { return (TimeSpan)GetValue(AnimationLengthProperty); }
            set { SetValue(AnimationLengthProperty, value); }
        }

        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }
            set { SetValue(MinZoomProperty, value); }
        }

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set { SetValue(MaxZoomProperty, value); }
        }

        public double MaxZoomDelta
        {
            get { return (double)GetValue(MaxZoomDeltaProperty); }
            set { SetValue(MaxZoomDeltaProperty, value); }
        }

        public double ZoomDeltaMultiplier
        {
            get { return (double)GetValue(ZoomDeltaMultiplierProperty); }
            set { SetValue(ZoomDeltaMultiplierProperty, value); }
        }

        /// <summary>
        /// Scale factor applied to the content. Zoom_PropertyChanged pushes it into the scale
        /// transform and recomputes the limits and spans that depend on it.
        /// </summary>
        public double Zoom
        {
            get { return (double) GetValue(ZoomProperty); }
            set
            {
                // Setting the same value returns before BeginAnimation, so a running zoom
                // animation is not cancelled by a no-op assignment.
                if (value == (double) GetValue(ZoomProperty))
                {
                    return;
                }

                // Clears any running zoom animation, because it would mask the local value being
                // set.
                BeginAnimation(ZoomProperty, null);
                SetValue(ZoomProperty, value);
            }
        }

        public static readonly DependencyProperty AnimationLengthProperty = DependencyProperty.Register(
            "AnimationLength", typeof(TimeSpan), typeof(ZoomControl),
            new UIPropertyMetadata(TimeSpan.FromMilliseconds(300)));

        public static readonly DependencyProperty MaxZoomDeltaProperty = DependencyProperty.Register(
            "MaxZoomDelta", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(5.0));

        public static readonly DependencyProperty MaxZoomProperty = DependencyProperty.Register(
            "MaxZoom", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(8.0));

        public static readonly DependencyProperty MinZoomProperty = DependencyProperty.Register(
            "MinZoom", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(0.05));

        /// <summary>
        /// The mode callback refits only when the value actually changes, so setting Fill while
        /// already in Fill triggers no refit.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode", typeof(ZoomControlModes), typeof(ZoomControl),
            new UIPropertyMetadata(ZoomControlModes.Custom, Mode_PropertyChanged));

        /// <summary>
        /// Tracks the current mouse interaction. Pan is set while Space is held during a
        /// left-button drag. The wheel handlers act only while it is None.
        /// </summary>
        public static readonly DependencyProperty ModifierModeProperty = DependencyProperty.Register(
            "ModifierMode", typeof(ZoomViewModifierMode), typeof(ZoomControl),
            new UIPropertyMetadata(ZoomViewModifierMode.None));

        public static readonly DependencyProperty ZoomBoxBackgroundProperty = DependencyProperty.Register(
            "ZoomBoxBackground", typeof(Brush), typeof(ZoomControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ZoomBoxBorderBrushProperty = DependencyProperty.Register(
            "ZoomBoxBorderBrush", typeof(Brush), typeof(ZoomControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ZoomBoxBorderThicknessProperty = DependencyProperty.Register(
            "ZoomBoxBorderThickness", typeof(Thickness), typeof(ZoomControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ZoomBoxOpacityProperty = DependencyProperty.Register(
            "ZoomBoxOpacity", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(0.5));

        public static readonly DependencyProperty ZoomBoxProperty = DependencyProperty.Register(
            "ZoomBox", typeof(Rect), typeof(ZoomControl), new UIPropertyMetadata(new Rect()));

        public static readonly DependencyProperty ZoomDeltaMultiplierProperty = DependencyProperty.Register(
            "ZoomDeltaMultiplier", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(100.0));

        /// <summary>
        /// Default 1.0 is unscaled content. The change callback keeps the transforms, limits and
        /// viewport spans in step with it.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(1.0, Zoom_PropertyChanged));



        public ZoomViewModifierMode ModifierMode
        {
            get { return (ZoomViewModifierMode) GetValue(ModifierModeProperty); }
            set { SetValue(ModifierModeProperty, value); }
        }

        public ZoomControlModes Mode
        {
            get { return (ZoomControlModes) GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public Brush ZoomBoxBackground
        {
            get { return (Brush) GetValue(ZoomBoxBackgroundProperty); }
            set { SetValue(ZoomBoxBackgroundProperty, value); }
        }

        public Brush ZoomBoxBorderBrush
        {
            get { return (Brush) GetValue(ZoomBoxBorderBrushProperty); }
            set { SetValue(ZoomBoxBorderBrushProperty, value); }
        }

        public Thickness ZoomBoxBorderThickness
        {
            get { return (Thickness) GetValue(ZoomBoxBorderThicknessProperty); }
            set { SetValue(ZoomBoxBorderThicknessProperty, value); }
        }

        public double ZoomBoxOpacity
        {
            get { return (double) GetValue(ZoomBoxOpacityProperty); }
            set { SetValue(ZoomBoxOpacityProperty, value); }
        }

        public Rect ZoomBox
        {
            get { return (Rect) GetValue(ZoomBoxProperty); }
            set { SetValue(ZoomBoxProperty, value); }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Points the default style lookup at ZoomControl, so a theme style for this type supplies
        /// the template containing PART_Presenter.
        /// </summary>
        static ZoomControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomControl),
                new FrameworkPropertyMetadata(typeof(ZoomControl)));
        }

        #endregion

        #endregion

        #region Public Properties And Methods

        /// <summary>
        /// Centre of the control in its own coordinates. It is the screen point where content point
        /// -TranslateX, -TranslateY appears.
        /// </summary>
        public Point OrigoPosition
        {
            get { return new Point(ActualWidth / 2, ActualHeight / 2); }
        }

        /// <summary>
        /// Mirrors of the presenter's content size, refreshed when the presenter is set and
        /// whenever its content size changes.
        /// </summary>
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.Register(
            "ContentWidth", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());
        public static readonly DependencyProperty ContentHeightProperty = DependencyProperty.Register(
            "ContentHeight", typeof(double), typeof(ZoomControl), new UIPropertyMetadata());

        /// <summary>
        /// Connects to the scene control and the templated presenter, then requests a fill. The
        /// presenter must be assigned before ZoomToFill, because the fill math returns early while
        /// Presenter is null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Assumes the control sits inside a SceneControl, because the handler subscriptions
            // below dereference the result.
            m_refSceneControl = IFWVisualHelper.FindAncestor<SceneControl>(this);
            m_refSceneControl.MouseWheel += OnMouseWheel;
            m_refSceneControl.PreviewMouseDown += OnSceneControlPreviewMouseDown;
            m_refSceneControl.MouseDown += OnSceneControlMouseDown;
            m_refSceneControl.MouseUp += OnSceneControlMouseUp;
            m_refSceneControl.PreviewMouseMove += OnSceneControlPreviewMouseMove;
            m_refSceneControl.MouseEnter += OnSceneControlMouseEnter;
            m_refSceneControl.MouseLeave += OnSceneControlMouseLeave;


            // Assigning through the Presenter setter builds and installs the transform group as a
            // side effect.
            Presenter = GetTemplateChild(PART_Presenter) as ZoomContentPresenter;

            if (Presenter != null)
            {
                // On presenter resize, Fill mode refits the whole content and Custom mode rescales
                // to keep the stored visible span. Original mode leaves the view unchanged.
                Presenter.SizeChanged += (s, a) =>
                                         {
                                             if (Mode == ZoomControlModes.Fill)
                                             {
                                                 DoZoomToFill();
                                             }
                                             else if (Mode == ZoomControlModes.Custom)
                                             {
                                                 DoZoomToCustom(a.PreviousSize, a.NewSize);
                                             }
                                         };

                // Copies the new content size into the public properties before any refit, so
                // bindings and the fill computation both see the current size.
                Presenter.ContentSizeChanged += (s, a) =>
                                                {
                                                    ContentWidth = Presenter.ContentSize.Width;
                                                    ContentHeight = Presenter.ContentSize.Height;

                                                    if (Mode == ZoomControlModes.Fill)
                                                    {
                                                        DoZoomToFill();
                                                    }
                                                };
            }

            // The default Mode is Custom, so on a first apply this changes the mode and the
            // callback performs the fill.
            ZoomToFill();
        }

        /// <summary>
        /// Applies the mode as soon as it changes. Fill fits the content and Original shows it at
        /// scale 1, both centred. Custom keeps the current view. Any other enum value throws.
        /// </summary>
        private static void Mode_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomControl) d;
            var dir = (ZoomControlModes) e.NewValue;

            switch (dir)
            {
                case ZoomControlModes.Fill:
                    c.DoZoomToFill();
                    break;

                case ZoomControlModes.Original:
                    c.DoZoomToOriginal();
                    break;

                case ZoomControlModes.Custom:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Coerce callbacks run on every TranslateX and TranslateY set, including animation
        /// updates. They defer to the instance clamps, which pass values through while _isZooming
        /// is true.
        /// </summary>
        private static object TranslateX_Coerce(DependencyObject d, object basevalue)
        {
            var c = (ZoomControl) d;
            return c.GetCoercedTranslateX((double)basevalue);
        }

        private static object TranslateY_Coerce(DependencyObject d, object basevalue)
        {
            var c = (ZoomControl) d;
            return c.GetCoercedTranslateY((double)basevalue);
        }

        /// <summary>
        /// Skips the update until the transforms exist. After that, any translation set outside a
        /// zoom, such as a wheel scroll or pan, switches the control to Custom mode so resizes stop
        /// refitting.
        /// </summary>
        private static void TranslateX_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomControl)d;
            if (c._translateTransform == null)
            {
                return;
            }
            c._translateTransform.X = (double)e.NewValue;

            if (!c._isZooming)
            {
                c.Mode = ZoomControlModes.Custom;
            }
        }

        private static void TranslateY_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomControl)d;
            if (c._translateTransform == null)
            {
                return;
            }
            c._translateTransform.Y = (double)e.NewValue;

            if (!c._isZooming)
            {
                c.Mode = ZoomControlModes.Custom;
            }
        }

        /// <summary>
        /// Called for direct sets, animation ticks and the final SetValue after an animation. The
        /// scale goes into the transform first, so the limits recomputed next use the new zoom.
        /// </summary>
        private static void Zoom_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ZoomControl) d;
            if (c._scaleTransform == null)
            {
                return;
            }

            var z = (double) e.NewValue;
            c._scaleTransform.ScaleX = z;
            c._scaleTransform.ScaleY = z;

            // Re-applies the current translation, which the scale change does not alter, because
            // the translate transform may not have been written yet if the presenter was set after
            // the translation.
            c._translateTransform.X = c.TranslateX;
            c._translateTransform.Y = c.TranslateY;

            c.UpdateScrollY();
            c.UpdateScrollX();

            // Outside a zoom, the scroll limits changed with the zoom but coercion does not re-run
            // by itself. Re-assigning the coerced values pulls the view back inside the new
            // limits.
            if (!c._isZooming)
            {
                c.TranslateX = c.GetCoercedTranslateX(c.TranslateX);
                c.TranslateY = c.GetCoercedTranslateY(c.TranslateY);

                c.Mode = ZoomControlModes.Custom;
            }

            // Refreshes the visible span and scroll steps for the new zoom after the limits are
            // updated.
            c.UpdateViewPortSize();

            // Animation ticks after DoZoomToCustom returns arrive with this flag already false, so
            // they still clear the stored reference span.
            if (!c.bIgnoreZoomProperty)
            {
                c.bIsViewportStored = false;
            }
        }

        #endregion

        #region Private Properties And Methods

        /// <summary>
        /// Setting a non-null presenter replaces its RenderTransform with a fresh group. The zoom
        /// and translate values are not copied into the new transforms here. Later change callbacks
        /// and OnRenderSizeChanged fill them in.
        /// </summary>
        protected ZoomContentPresenter Presenter
        {
            get { return _presenter; }
            set 
            { 
                _presenter = value;

                if (_presenter == null)
                {
                    return;
                }
                _transformGroup = new TransformGroup();
                _scaleTransform = new ScaleTransform();
                _translateTransform = new TranslateTransform();
                _screenTransform = new TranslateTransform();

                // The order matters. Content is first shifted by the translation, then scaled
                // about the origin, then moved to the control's centre. Screen x is therefore (x +
                // TranslateX) * Zoom + ActualWidth / 2.
                _transformGroup.Children.Add(_translateTransform);
                _transformGroup.Children.Add(_scaleTransform);
                _transformGroup.Children.Add(_screenTransform);

                _presenter.RenderTransform = _transformGroup;
                // Scales about the content origin rather than the presenter's centre, which the
                // screen-position formula above depends on.
                _presenter.RenderTransformOrigin = new Point(0, 0);

                // If the presenter is already measured, its size goes straight to a ScenePanelVM
                // data context. Otherwise OnDesiredSizeChanged waits for the first non-empty size.
                if (_presenter.DesiredSize.Width > 0 && _presenter.DesiredSize.Height > 0)
                {
                    if (DataContext is ScenePanelVM)
                    {
                        (DataContext as ScenePanelVM).DesiredWidth  = _presenter.DesiredSize.Width;
                        (DataContext as ScenePanelVM).DesiredHeight = _presenter.DesiredSize.Height;
                    }
                }else
                    _presenter.SizeChanged +=OnDesiredSizeChanged;

                // Sets the content size mirrors immediately, so they are correct before any
                // ContentSizeChanged event arrives.
                ContentWidth  = _presenter.ContentSize.Width;
                ContentHeight = _presenter.ContentSize.Height;
            }
        }

        
        /// <summary>
        /// Stays subscribed after the first call, so every later non-empty presenter resize is also
        /// pushed to a ScenePanelVM data context while the control is loaded. It uses the new
        /// render size, not DesiredSize.
        /// </summary>
        void OnDesiredSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
            {
                if (IsLoaded && DataContext is ScenePanelVM)
                {
                    (DataContext as ScenePanelVM).DesiredWidth = e.NewSize.Width;
                    (DataContext as ScenePanelVM).DesiredHeight = e.NewSize.Height;
                }
            }
        }

        #region zooming and translating

        /// <summary>
        /// Clamps a requested TranslateX to [-MaxScrollX, -MinScrollX] and returns 0 while there is
        /// no presenter. With limits (-19800, 20800), -25000 becomes -20800 and 30000 becomes
        /// 19800.
        /// </summary>
        private double GetCoercedTranslateX(double baseValue)
        {
            if (_presenter == null)
            {
                return 0.0;
            }

            // During a zoom the stored limits still belong to the old zoom. DoZoom clamps its
            // target itself against the new limits, so values pass through unchanged here.
            if (_isZooming)
            {
                return baseValue;
            }

            if (baseValue < -MaxScrollX)
            {
                return -MaxScrollX;
            }

            if (baseValue > -MinScrollX)
            {
                return -MinScrollX;
            }

            return baseValue;
        }

        private double GetCoercedTranslateY(double baseValue)
        {
            if (_presenter == null)
            {
                return 0.0;
            }

            if (_isZooming)
            {
                return baseValue;
            }

            if (baseValue < -MaxScrollY)
            {
                return -MaxScrollY;
            }

            if (baseValue > -MinScrollY)
            {
                return -MinScrollY;
            }

            return baseValue;
        }

        /// <summary>
        /// Same clamp as the per-axis versions, but against limits passed in and without the
        /// _isZooming bypass. DoZoom uses it to clamp against limits computed for a zoom not yet
        /// applied. Item1 is the minimum scroll and Item2 the maximum.
        /// </summary>
        private double GetCoercedTranslate(double baseValue, Tuple<double, double> scrollValues)
        {
            if (_presenter == null)
            {
                return 0.0;
            }

            if (baseValue < -scrollValues.Item2)
            {
                return -scrollValues.Item2;
            }

            if (baseValue > -scrollValues.Item1)
            {
                return -scrollValues.Item1;
            }

            return baseValue;
        }

        /// <summary>
        /// The translation that centres the content. For a 1000 x 600 content it returns (-500,
        /// -300), putting content point (500, 300) at the control's centre.
        /// </summary>
        private Vector GetInitialTranslate()
        {
            if (_presenter == null)
            {
                return new Vector(0, 0);
            }

            var x = _presenter.ContentSize.Width / 2;
            var y = _presenter.ContentSize.Height / 2;

            return new Vector(-x, -y);
        }

        /// <summary>
        /// Fits the whole content with a 5% margin. With a desired size of 800 x 600 and content of
        /// 1000 x 500, the ratios are 0.8 and 1.2, the smaller wins, and the zoom is 0.76, with the
        /// content centred.
        /// </summary>
        private void DoZoomToFill()
        {
            if (_presenter == null)
            {
                return;
            }
            // A zero content dimension gives an infinite or NaN ratio. StartAnimation skips such
            // targets, and the non-animated path guards only transformX for NaN and transformY for
            // infinity.
            var z = Math.Min(Presenter.DesiredSize.Width / _presenter.ContentSize.Width, Presenter.DesiredSize.Height / _presenter.ContentSize.Height);
            z *= 0.95;
            var t = GetInitialTranslate();
            DoZoomAnimation(z, t.X, t.Y);
        }

        /// <summary>
        /// Runs on presenter resize in Custom mode and rescales so that the same content width
        /// stays visible. For example, a stored span of 400 content units with the presenter
        /// widened to 1000 gives zoom 2.5. The current translation is kept.
        /// </summary>
        private void DoZoomToCustom(Size previousSize, Size newSize)
        {
            if (_presenter == null)
            {
                return;
            }

            // Records the span only once per zoom change. The height component is always stored as
            // 0, so only the width ratio can pick the zoom.
            if (!bIsViewportStored)
            {
                var x = 0.0;
                var y = 0.0;
                // If the first resize after a zoom does not change the width, the stored span is
                // (0, 0). Both ratios then become double.MaxValue and resizes do nothing until
                // Zoom changes again.
                if (previousSize.Width != newSize.Width)
                {
                    x = this.ViewPortX ;
                }

                refInitialViewportSize = new Size(x, y);
                bIsViewportStored = true;
            }

            // A zero stored dimension maps to double.MaxValue, so Math.Min picks the other ratio,
            // or MaxValue when both are zero.
            var newZoom = Math.Min((refInitialViewportSize.Width != 0 ? Presenter.DesiredSize.Width / refInitialViewportSize.Width : double.MaxValue),
                            (refInitialViewportSize.Height != 0 ? Presenter.DesiredSize.Height / refInitialViewportSize.Height : double.MaxValue));

            // The MaxValue sentinel means no usable reference span, so the zoom is left unchanged.
            if (newZoom != double.MaxValue)
            {
                bIgnoreZoomProperty = true;
                DoZoomAnimation(newZoom, TranslateX, TranslateY);
                bIgnoreZoomProperty = false;
            }
        }

        /// <summary>
        /// Shows the content at scale 1.0, centred through GetInitialTranslate.
        /// </summary>
        private void DoZoomToOriginal()
        {
            if (_presenter == null)
            {
                return;
            }
            var t = GetInitialTranslate();
            DoZoomAnimation(1.0, t.X, t.Y);
        }

        /// <summary>
        /// Zooms by deltaZoom, keeping the content point under the cursor fixed on screen. The new
        /// zoom is clamped to [MinZoom, MaxZoom], and nothing happens if clamping leaves it
        /// unchanged.
        /// </summary>
        private void DoZoom(double deltaZoom, Point origoPosition, Point ptMousePos)
        {
            // Cursor offset from the control's centre, in screen pixels.
            var ptXAtOrigo = ptMousePos.X - origoPosition.X;
            var ptYAtOrigo = ptMousePos.Y - origoPosition.Y;

            // Content coordinate currently shown at the control's centre.
            var ptXOrig = -TranslateX;
            var ptYOrig = -TranslateY;

            var newZoom = Zoom + deltaZoom;
            newZoom = Math.Max(newZoom, MinZoom);
            newZoom = Math.Min(newZoom, MaxZoom);

            if (newZoom != Zoom)
            {
                // Content coordinate under the cursor at the old zoom. At zoom 1 with TranslateX
                // -500 and the cursor 100 px right of centre, this is 600.
                var ptXScreen = ptXOrig + ptXAtOrigo / Zoom;
                var ptYScreen = ptYOrig + ptYAtOrigo / Zoom;

                // New centre, chosen so the same content point stays under the cursor. Zooming to
                // 1.1 in that example gives 600 - 100 / 1.1 ≈ 509.09, so TranslateX becomes about
                // -509.09.
                var ptXNew = ptXScreen - ptXAtOrigo / newZoom;
                var ptYNew = ptYScreen - ptYAtOrigo / newZoom;

                // Limits are computed for the target zoom, because MinScrollX and MaxScrollX still
                // hold the values for the current zoom.
                var xScrollValues = ComputeScrollValues(newZoom, Presenter.ContentSize.Width, Presenter.DesiredSize.Width);
                var yScrollValues = ComputeScrollValues(newZoom, Presenter.ContentSize.Height, Presenter.DesiredSize.Height);

                var xTransform = GetCoercedTranslate(-ptXNew, xScrollValues);
                var yTransform = GetCoercedTranslate(-ptYNew, yScrollValues);

                // Coercion is bypassed inside DoZoomAnimation, so the target must already be
                // clamped at this point.
                DoZoomAnimation(newZoom, xTransform, yTransform);

                // Set after the animation starts. The mode callback does nothing for Custom, so a
                // Fill or Original view keeps the zoom chosen here.
                Mode = ZoomControlModes.Custom;
            }
        }

        /// <summary>
        /// Moves to a target zoom and translation, either at once or by animation. Earlier
        /// animations are cancelled first so a new zoom starts from the values currently shown.
        /// </summary>
        private void DoZoomAnimation(double targetZoom, double transformX, double transformY)
        {
            BeginAnimation(ZoomProperty, null);
            BeginAnimation(TranslateYProperty, null);
            BeginAnimation(TranslateXProperty, null);
            // Removed animations never complete, so their pending count is dropped.
            _zoomAnimCount = 0;

            // The immediate path wraps the three assignments in _isZooming, so the translation is
            // not clamped against limits from the previous zoom and Mode is not forced to Custom.
            if (!ZoomAnimated)
            {
                if (!Double.IsNaN(transformX) && !double.IsInfinity(transformY))
                {
                    _isZooming = true;
                    // Zoom is assigned before the translation. Its change callback updates limits
                    // and viewport spans but, with _isZooming set, leaves the translation alone
                    // for the next two lines to set.
                    Zoom = targetZoom;
                    TranslateX = transformX;
                    TranslateY = transformY;
                    _isZooming = false;
                }
            }
            else
            {
                // Stays true until the last zoom animation completes, or until StartAnimation
                // rejects a non-finite zoom target.
                _isZooming = true;

                var duration = new Duration(AnimationLength);
                StartAnimation(TranslateXProperty, TranslateX, transformX, duration);
                StartAnimation(TranslateYProperty, TranslateY, transformY, duration);
                StartAnimation(ZoomProperty, Zoom, targetZoom, duration);
            }
        }

        /// <summary>
        /// Starts one DoubleAnimation from fromValue to toValue. Non-finite targets are skipped. A
        /// skipped zoom target clears _isZooming, because no completion would arrive to clear it.
        /// </summary>
        private void StartAnimation(DependencyProperty dp, double fromValue, double toValue, Duration duration)
        {
            if (Double.IsNaN(toValue) || double.IsInfinity(toValue))
            {
                if (dp == ZoomProperty)
                {
                    _isZooming = false;
                }
                return;
            }

            // Both ends are set explicitly, so the animation starts from the value read by the
            // caller rather than from any value still being animated.
            var animation = new DoubleAnimation(fromValue, toValue, duration);

            // Only the zoom animation's completion finalises the zoom. The translate animations
            // use the same duration and are read at that moment.
            if (dp == ZoomProperty)
            {
                _zoomAnimCount++;

                animation.Completed += (s, args) =>
                {
                    _zoomAnimCount--;
                    if (_zoomAnimCount > 0)
                    {
                        return;
                    }

                    // Captures the animated values before removing the animations, because
                    // removing them reverts each property to its older local value.
                    var z = Zoom;
                    var tx = TranslateX;
                    var ty = TranslateY;

                    BeginAnimation(ZoomProperty, null);
                    BeginAnimation(TranslateYProperty, null);
                    BeginAnimation(TranslateXProperty, null);

                    // Writes the captured values as local values while _isZooming is still true.
                    // They are therefore not clamped, and the callbacks do not force Custom mode.
                    // A later manual change then starts from what was shown.
                    SetValue(ZoomProperty, z);
                    SetValue(TranslateXProperty, tx);
                    SetValue(TranslateYProperty, ty);

                    _isZooming = false;
                };
            }

            // With Compose handoff, the new animation continues from the current animated value
            // instead of snapping.
            BeginAnimation(dp, animation, HandoffBehavior.Compose);
        }

        /// <summary>
        /// Stores the horizontal limits for the current zoom, using the presenter's desired width
        /// as the visible span. The presenter must be non-null here.
        /// </summary>
        private void UpdateScrollX()
        {
            var scrollValues = ComputeScrollValues(Zoom, Presenter.ContentSize.Width, Presenter.DesiredSize.Width);
            MinScrollX = scrollValues.Item1;
            MaxScrollX = scrollValues.Item2;
        }

        private void UpdateScrollY()
        {
            var scrollValues = ComputeScrollValues(Zoom, Presenter.ContentSize.Height, Presenter.DesiredSize.Height);
            MinScrollY = scrollValues.Item1;
            MaxScrollY = scrollValues.Item2;
        }

        private Tuple<double, double> ComputeScrollValues(double zoom, double contentSize, double desiredSize)
        {
            // The view centre may travel from c_nArtboardMargin before the content's left/top edge
            // to c_nArtboardMargin past its right/bottom edge, less half of the visible span. For
            // example, with content 1000, desired 800 and zoom 2 the visible half-span is 200,
            // which gives (-19800, 20800). TranslateX is then kept within [-20800, 19800].
            return new Tuple<double, double>(-c_nArtboardMargin + (desiredSize / zoom) / 2, c_nArtboardMargin + contentSize - (desiredSize / zoom) / 2);
        }

        /// <summary>
        /// Recomputes the scroll steps and visible spans for the current zoom. At zoom 2 with an
        /// 800-wide presenter, SmallChangeX is 12.5, LargeChangeX is 37.5 and ViewPortX is 400.
        /// </summary>
        private void UpdateViewPortSize()
        {
            var maxX = MaxScrollX;
            var minX = MinScrollX;
            var maxY = MaxScrollY;
            var minY = MinScrollY;

            // A zero zoom falls back to unscaled pixel values instead of dividing by zero.
            if (Zoom != 0)
            {
                SmallChangeX = 25 / Zoom;
                LargeChangeX = 75 / Zoom;

                SmallChangeY = 25 / Zoom;
                LargeChangeY = 75 / Zoom;

                ViewPortX = Presenter.DesiredSize.Width / Zoom;
                ViewPortY = Presenter.DesiredSize.Height / Zoom;
            }
            else
            {
                SmallChangeX = 25;
                LargeChangeX = 75;

                SmallChangeY = 25;
                LargeChangeY = 75;

                ViewPortX = Presenter.DesiredSize.Width;
                ViewPortY = Presenter.DesiredSize.Height;
            }
        }

        /// <summary>
        /// A resize changes the centring offset. The limits and spans are refreshed too, although
        /// they are computed from the presenter's desired size rather than this control's size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateScrollY();
            UpdateScrollX();
            UpdateViewPortSize();
            if (_screenTransform != null)
            {
                // Half the new render size moves content point -TranslateX, -TranslateY to the
                // control's centre.
                _screenTransform.X = sizeInfo.NewSize.Width / 2;
                _screenTransform.Y = sizeInfo.NewSize.Height / 2;
            }
        }

        #endregion

        #region scene control events

        /// <summary>
        /// Handles the wheel only while no modifier mode is active. With Control held, even
        /// alongside other keys, it zooms by a fixed 0.1 step about the cursor whatever the wheel
        /// delta. Otherwise the exact modifier state selects vertical or horizontal scrolling.
        /// </summary>
        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            bool bControl = ModifierMode == ZoomViewModifierMode.None && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (bControl)
            {
                e.Handled = true;
                var origoPosition = new Point(ActualWidth / 2, ActualHeight / 2);
                var zoomPtPosition = e.GetPosition(this);

                double deltaZoom = 0.0;
                // Only the sign of the delta is used, so one wheel notch and a fast spin both
                // change the zoom by 0.1.
                if (e.Delta > 0)
                {
                    deltaZoom = 0.1;
                }
                else
                {
                    deltaZoom = -0.1;
                }

                DoZoom(deltaZoom, origoPosition, zoomPtPosition);
                return;
            }

            bool bWheel = ModifierMode == ZoomViewModifierMode.None && Keyboard.Modifiers == ModifierKeys.None;
            if (bWheel)
            {
                // e.Delta / 10 is integer division, so a 120 notch gives 12, which becomes 6
                // content units at zoom 2. Deltas between -9 and 9 scroll nothing. A positive
                // delta raises TranslateY, moving the content down.
                TranslateY += e.Delta / 10 / Zoom;
                e.Handled = true;
            }

            // Requires Shift alone. Control combinations were consumed above, and the plain-wheel
            // branch needs no modifiers at all.
            bool bShiftWheel = ModifierMode == ZoomViewModifierMode.None && Keyboard.Modifiers == ModifierKeys.Shift;
            if (bShiftWheel)
            {
                TranslateX += e.Delta / 10 / Zoom;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Attached only while a pan drag is active. It re-derives the mode from the live Space and
        /// left-button state on each move, so releasing Space pauses panning and pressing it again
        /// with the button down resumes.
        /// </summary>
        private void OnSceneControlPreviewMouseMoveWhenDragging(object sender, MouseEventArgs e)
        {
            if (ModifierMode == ZoomViewModifierMode.Pan && ((Keyboard.GetKeyStates(Key.Space) & KeyStates.Down) != KeyStates.Down))
            {
                ModifierMode = ZoomViewModifierMode.None;
            }
            else if (ModifierMode == ZoomViewModifierMode.None && (((Keyboard.GetKeyStates(Key.Space) & KeyStates.Down) == KeyStates.Down) && (Mouse.LeftButton == MouseButtonState.Pressed)))
            {
                ModifierMode = ZoomViewModifierMode.Pan;
            }

            switch (ModifierMode)
            {
                case ZoomViewModifierMode.None:

                    break;
                case ZoomViewModifierMode.Pan:
                    // Works in screen pixels. At zoom 2 with TranslateX -500, the start is -1000.
                    // A 50 px drag to the right gives -950, and dividing by the zoom gives
                    // TranslateX -475, so the content follows the cursor exactly.
                    var diff = _startTranslate + (e.GetPosition(m_refSceneControl) - _mouseDownPos);
                    TranslateX = diff.X / Zoom;
                    TranslateY = diff.Y / Zoom;
                    break;
                case ZoomViewModifierMode.ZoomIn:
                case ZoomViewModifierMode.ZoomOut:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each press reaches HandleSceneControlMouseDown twice, once from the tunnelling preview
        /// event and once from the bubbling event. The second call returns early if the first
        /// already set a mode.
        /// </summary>
        protected void OnSceneControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleSceneControlMouseDown(e, false);
        }

        protected void OnSceneControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleSceneControlMouseDown(e, true);
        }

        /// <summary>
        /// Starts a pan drag when Space is held at press time. It records the press point and the
        /// translation in screen pixels, captures the mouse to the scene control so drags outside
        /// it still report, and attaches the drag-move handler.
        /// </summary>
        protected void HandleSceneControlMouseDown(MouseButtonEventArgs e, bool isPreview)
        {
            // Marks the button as pressed for a ScenePanelVM data context before any early return,
            // so the flag is set on every press.
            var sceneVM = this.DataContext as ScenePanelVM;
            if (sceneVM != null)
                sceneVM.IsMouseReleased = false;

            // Returns if a gesture is already in progress, which prevents attaching the drag
            // handler twice in one press.
            if (ModifierMode != ZoomViewModifierMode.None)
            {
                return;
            }

            // Marking the preview event handled stops the press from reaching other handlers
            // further along the route.
            if ((Keyboard.GetKeyStates(Key.Space) & KeyStates.Down) == KeyStates.Down)
            {
                ModifierMode = ZoomViewModifierMode.Pan;
                e.Handled = true;
            }
            else if (Keyboard.Modifiers != ModifierKeys.Windows)
            {
                return;
            }

            // Only a mode set above continues past here. A press without Space leaves the mode at
            // None and returns.
            if (ModifierMode == ZoomViewModifierMode.None)
            {
                return;
            }

            _mouseDownPos = e.GetPosition(m_refSceneControl);
            // Stored in screen pixels so the drag handler can add raw cursor deltas before
            // dividing by the zoom.
            _startTranslate = new Vector(TranslateX * Zoom, TranslateY * Zoom);

            Mouse.Capture(m_refSceneControl);
            m_refSceneControl.PreviewMouseMove += OnSceneControlPreviewMouseMoveWhenDragging;
            bIsPanDragActive = true;
        }


        /// <summary>
        /// Ends any gesture on button release. It sets the release flag for a ScenePanelVM data
        /// context, resets any non-None mode to None, detaches the drag handler and releases
        /// capture.
        /// </summary>
        private void OnSceneControlMouseUp(object sender, MouseButtonEventArgs e)
        {

            var sceneVM = this.DataContext as ScenePanelVM;
            if (sceneVM != null)
                sceneVM.IsMouseReleased = true;

            switch (ModifierMode)
            {
                case ZoomViewModifierMode.None:
                    // The mode can already be None if Space was released mid-drag, so the
                    // active-drag flag decides whether cleanup is still needed.
                    if (bIsPanDragActive)
                    {
                        bIsPanDragActive = false;
                        m_refSceneControl.PreviewMouseMove -= OnSceneControlPreviewMouseMoveWhenDragging;
                        m_refSceneControl.ReleaseMouseCapture();
                    }
                    break;
                case ZoomViewModifierMode.Pan:
                case ZoomViewModifierMode.ZoomIn:
                case ZoomViewModifierMode.ZoomOut:
                    // Resetting to None here means the next press starts fresh. Removing a handler
                    // that was never attached is a no-op for .NET events.
                    ModifierMode = ZoomViewModifierMode.None;
                    // The drag handler is detached and capture released when a drag is active on
                    // release.
                    bIsPanDragActive = false;
                    m_refSceneControl.PreviewMouseMove -= OnSceneControlPreviewMouseMoveWhenDragging;
                    m_refSceneControl.ReleaseMouseCapture();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shows the open-hand cursor whenever Space is held over the scene, and updates the data
        /// context's mouse-over and release flags depending on whether the left button is down.
        /// </summary>
        protected void OnSceneControlPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var sceneVM = this.DataContext as ScenePanelVM;
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                if (((Keyboard.GetKeyStates(Key.Space) & KeyStates.Down) == KeyStates.Down) && sceneVM != null)
                {
                    Mouse.SetCursor(sceneVM.OpenHandCursor);
                    sceneVM.IsMouseOver = true;
                }
            }
            else if (Mouse.LeftButton == MouseButtonState.Pressed && ((Keyboard.GetKeyStates(Key.Space) & KeyStates.Down) == KeyStates.Down) && sceneVM != null)
            {
                Mouse.SetCursor(sceneVM.OpenHandCursor);
                sceneVM.IsMouseReleased = false;
            }
        }

        /// <summary>
        /// Keeps a ScenePanelVM data context's mouse-over flag in step with the pointer entering
        /// and leaving the scene control.
        /// </summary>
        protected void OnSceneControlMouseEnter(object sender, MouseEventArgs e)
        {
            var sceneVM = this.DataContext as ScenePanelVM;
            if (sceneVM != null)
                sceneVM.IsMouseOver = true;
        }

        protected void OnSceneControlMouseLeave(object sender, MouseEventArgs e)
        {
            var sceneVM = this.DataContext as ScenePanelVM;
            if (sceneVM != null)
                sceneVM.IsMouseOver = false;
        }

        /// <summary>
        /// Goes through the Mode property, so the refit happens only if the mode was not already
        /// Original.
        /// </summary>
        public void ZoomToOriginal()
        {
            Mode = ZoomControlModes.Original;
        }

        /// <summary>
        /// Likewise refits only on a change to Fill. A later fill while already in Fill comes from
        /// the presenter's size or content-size events.
        /// </summary>
        public void ZoomToFill()
        {
            Mode = ZoomControlModes.Fill;
        }

        /// <summary>
        /// Steps the zoom without anchoring to a point, then clamps it. Each set runs
        /// Zoom_PropertyChanged, which re-clamps the translation and switches to Custom mode, so at
        /// the limit the zoom is set twice.
        /// </summary>
        public void ZoomIn()
        {
            Zoom += 0.1;
            if (Zoom > MaxZoom)
            {
                Zoom = MaxZoom;
            }
        }

        /// <summary>
        /// Mirror of ZoomIn, stepping down by 0.1 and clamping at MinZoom.
        /// </summary>
        public void ZoomOut()
        {
            Zoom -= 0.1;
            if (Zoom < MinZoom)
            {
                Zoom = MinZoom;
            }
        }
        #endregion
        #endregion
    }
}
