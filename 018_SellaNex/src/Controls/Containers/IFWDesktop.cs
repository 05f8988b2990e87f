using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using SellaNex.MGRE.Gestures;
using SellaNex.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using SellaNex.Maths;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Events;

namespace SellaNex.Controls.Containers
{
    [TemplatePart(Name = "PART_FadeContainer", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    // Designs a container presenting its content object to manage zoom, fade and pan in real-time animated interactions.
    public class IFWDesktop : ContentControl
    {
        #region enums

        public enum AnimationType
        {
            Translate,
            Fade
        }

        #endregion

        #region attributes

        // Contains the content presenter instance that manages to display the content object
        protected ContentPresenter m_refPARTContentPresenter;

        // Is used to animate the end of a transition
        private Storyboard m_stbStoryboard;

        // Is used to clamp the position of the content object
        private Storyboard m_stbStoryboardClamp;

        // Destinations used to animate a clamp transformation
        private Point m_ptClampPointDestination;
        private double m_dClampWidthDestination;
        private double m_dClampHeightDestination;

        // Is used to disable the clamp function of the desktop when the manipulation is still in process
        private bool m_bForceDisableClamp = false;
        private bool m_bForceDisableAnimateClamp = false;

        // Is used to process an affine 2D transform
        private static RoutedUICommand Affine2DTransformationCommand;

        // Contains the fade container instance that manages to display the capture of the content object
        protected Panel m_refPARTFadeContainer;

        #endregion

        #region properties

        public Point InternalCenterPosition
        {
            get { return (Point)GetValue(InternalCenterPositionProperty); }
            protected set { SetValue(InternalCenterPositionProperty, value); }
        }
        // Identifies the InternalCenterPosition dependency property.
        public static readonly DependencyProperty InternalCenterPositionProperty =
            DependencyProperty.Register("InternalCenterPosition", typeof(Point), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(new Point(0.5, 0.5), 
                    new PropertyChangedCallback(OnInternalCenterPositionChanged), 
                    CoerceInternalCenterPosition));

        private static void OnInternalCenterPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDesktop refControl = (IFWDesktop)d;
            refControl.OnInternalCenterPositionChanged(e);
        }

        public bool CanScaleAndTranslate
        {
            get { return (bool)GetValue(CanScaleAndTranslateProperty); }
            set { SetValue(CanScaleAndTranslateProperty, value); }
        }
        // Identifies the CanScaleAndTranslate dependency property.
        public static readonly DependencyProperty CanScaleAndTranslateProperty =
            DependencyProperty.Register("CanScaleAndTranslate", typeof(bool), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(true));

        public bool ClampToBorder
        {
            get { return (bool)GetValue(ClampToBorderProperty); }
            set { SetValue(ClampToBorderProperty, value); }
        }
        // Identifies the ClampToBorder dependency property.
        public static readonly DependencyProperty ClampToBorderProperty =
            DependencyProperty.Register("ClampToBorder", typeof(bool), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(true));

        public bool IsClampAnimated
        {
            get { return (bool)GetValue(IsClampAnimatedProperty); }
            set { SetValue(IsClampAnimatedProperty, value); }
        }
        // Identifies the IsClampAnimated dependency property.
        public static readonly DependencyProperty IsClampAnimatedProperty =
            DependencyProperty.Register("IsClampAnimated", typeof(bool), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(false));

        public double ClampAnimationDuration
        {
            get { return (double)GetValue(ClampAnimationDurationProperty); }
            set { SetValue(ClampAnimationDurationProperty, value); }
        }
        // Identifies the ClampAnimationDuration dependency property.
        public static readonly DependencyProperty ClampAnimationDurationProperty =
            DependencyProperty.Register("ClampAnimationDuration", typeof(double), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(0.6));

        public Point CenterPosition
        {
            get { return (Point)GetValue(CenterPositionProperty); }
            set { SetValue(CenterPositionProperty, value); }
        }
        // Identifies the CenterPosition dependency property.
        public static readonly DependencyProperty CenterPositionProperty =
            DependencyProperty.Register("CenterPosition", typeof(Point), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(new Point(), OnCenterPositionChanged));

        private static void OnCenterPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDesktop refControl = (IFWDesktop)d;
            refControl.OnCenterPositionChanged(e);
        }

        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }
        // Identifies the ContentWidth dependency property.
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(1000.0, OnContentWidthChanged));

        private static void OnContentWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDesktop refControl = (IFWDesktop)d;
            refControl.OnContentWidthChanged(e);
        }

        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }
        // Identifies the ContentHeight dependency property.
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(IFWDesktop),
                new FrameworkPropertyMetadata(1000.0, OnContentHeightChanged));

        private static void OnContentHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDesktop refControl = (IFWDesktop)d;
            refControl.OnContentHeightChanged(e);
        }

        public bool CanInteractOutsideContent
        {
            get { return (bool)GetValue(CanInteractOutsideContentProperty); }
            set { SetValue(CanInteractOutsideContentProperty, value); }
        }
        // Identifies the CanInteractOutsideContent dependency property.
        public static readonly DependencyProperty CanInteractOutsideContentProperty =
            DependencyProperty.Register("CanInteractOutsideContent", typeof(bool),
                typeof(IFWDesktop), new FrameworkPropertyMetadata(false, OnCanInteractOutsideContentChanged));

        private static void OnCanInteractOutsideContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDesktop refControl = (IFWDesktop)d;
            refControl.OnCanInteractOutsideContentChanged(e);
        }

        protected virtual void OnCanInteractOutsideContentChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public ContentPresenter ContentPresenter
        {
            get { return this.m_refPARTContentPresenter; }
        }

        #endregion

        #region routed events

        // Identifies the CenterPositionChanged routed event
        public static readonly RoutedEvent CenterPositionChangedEvent =
            EventManager.RegisterRoutedEvent("CenterPositionChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(IFWDesktop));

        // Occurs when the center position of the desktop has changed, 
        // it could occur even while the desktop content is already in position due to arrangement sizing-related calculations
        public event RoutedEventHandler CenterPositionChanged
        {
            add { AddHandler(CenterPositionChangedEvent, value); }
            remove { RemoveHandler(CenterPositionChangedEvent, value); }
        }

        // Raises the CenterPositionChanged event
        protected RoutedEventArgs RaiseCenterPositionChangedEvent()
        {
            return RaiseCenterPositionChangedEvent(this);
        }

        // Raises the CenterPositionChanged event
        internal static RoutedEventArgs RaiseCenterPositionChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs();
            newArgs.RoutedEvent = IFWDesktop.CenterPositionChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, newArgs);

            return newArgs;
        }

        // Identifies the ContentWidthChanged routed event
        public static readonly RoutedEvent ContentWidthChangedEvent =
            EventManager.RegisterRoutedEvent("ContentWidthChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(IFWDesktop));

        // Occurs when the ContentWidth has changed
        public event RoutedEventHandler ContentWidthChanged
        {
            add { AddHandler(ContentWidthChangedEvent, value); }
            remove { RemoveHandler(ContentWidthChangedEvent, value); }
        }

        // Raises the ContentWidthChanged event
        protected RoutedEventArgs RaiseContentWidthChangedEvent()
        {
            return RaiseContentWidthChangedEvent(this);
        }

        // Raises the ContentWidthChanged event
        internal static RoutedEventArgs RaiseContentWidthChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs();
            newArgs.RoutedEvent = IFWDesktop.ContentWidthChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, newArgs);

            return newArgs;
        }

        // Identifies the ContentHeightChanged routed event
        public static readonly RoutedEvent ContentHeightChangedEvent =
            EventManager.RegisterRoutedEvent("ContentHeightChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(IFWDesktop));

        // Occurs when the ContentHeight has changed
        public event RoutedEventHandler ContentHeightChanged
        {
            add { AddHandler(ContentHeightChangedEvent, value); }
            remove { RemoveHandler(ContentHeightChangedEvent, value); }
        }

        // Raises the ContentHeightChanged event
        protected RoutedEventArgs RaiseContentHeightChangedEvent()
        {
            return RaiseContentHeightChangedEvent(this);
        }

        // Raises the ContentHeightChanged event
        internal static RoutedEventArgs RaiseContentHeightChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs();
            newArgs.RoutedEvent = IFWDesktop.ContentHeightChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, newArgs);

            return newArgs;
        }

        // Identifies the CenteringAnimationOver routed event
        public static readonly RoutedEvent CenteringAnimationOverEvent =
            EventManager.RegisterRoutedEvent("CenteringAnimationOver", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(IFWDesktop));

        // Occurs when an animated centering is over
        public event RoutedEventHandler CenteringAnimationOver
        {
            add { AddHandler(CenteringAnimationOverEvent, value); }
            remove { RemoveHandler(CenteringAnimationOverEvent, value); }
        }

        // Raises the CenteringAnimationOver event
        protected RoutedEventArgs RaiseCenteringAnimationOverEvent()
        {
            return RaiseCenteringAnimationOverEvent(this);
        }

        // Raises the CenteringAnimationOver event
        internal static RoutedEventArgs RaiseCenteringAnimationOverEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs();
            newArgs.RoutedEvent = IFWDesktop.CenteringAnimationOverEvent;
            IFWRoutedEventHelper.RaiseEvent(target, newArgs);

            return newArgs;
        }

        #endregion

        #region constructors

        // Initializes static members of the IFWDesktop class
        static IFWDesktop()
        {
            Type type = typeof(IFWDesktop);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));

            Affine2DTransformationCommand = new RoutedUICommand("Affine2DTransformation", "Affine2DTransformation", type);
        }

        // The target center position of an animation
        private Point m_ptTargettedCenterPosition = new Point(0.5, 0.5);

        public IFWDesktop()
        {
            this.Loaded += this.OnLoaded;
        }

        #endregion

        #region methods

        // Invoked when the visual style is being applied to the ContentControl.
        public override void OnApplyTemplate()
        {
            if (this.m_refPARTContentPresenter != null)
            {
                this.m_refPARTContentPresenter.SizeChanged -= this.OnContentSizeChanged;

                this.m_refPARTContentPresenter.MouseDown -= this.OnContentPresenterMouseDown;
                this.m_refPARTContentPresenter.MouseMove -= this.OnContentPresenterMouseMove;
                this.m_refPARTContentPresenter.MouseUp -= this.OnContentPresenterMouseUp;
                this.m_refPARTContentPresenter.GotMouseCapture -= this.OnContentPresenterGotMouseCapture;
                this.m_refPARTContentPresenter.LostMouseCapture -= this.OnContentPresenterLostMouseCapture;
            }

            base.OnApplyTemplate();
            this.m_refPARTContentPresenter = (ContentPresenter)this.GetTemplateChild("PART_ContentPresenter");
            if (this.m_refPARTContentPresenter != null)
            {
                this.m_refPARTContentPresenter.SizeChanged += this.OnContentSizeChanged;

                this.m_refPARTContentPresenter.MouseDown += this.OnContentPresenterMouseDown;
                this.m_refPARTContentPresenter.MouseMove += this.OnContentPresenterMouseMove;
                this.m_refPARTContentPresenter.MouseUp += this.OnContentPresenterMouseUp;
                this.m_refPARTContentPresenter.GotMouseCapture += this.OnContentPresenterGotMouseCapture;
                this.m_refPARTContentPresenter.LostMouseCapture += this.OnContentPresenterLostMouseCapture;

                // Keep the width of the content control and its content in sync at all times
                Binding refBindingWidth = new Binding();
                refBindingWidth.Source = this;
                refBindingWidth.Path = new PropertyPath(ContentWidthProperty);
                refBindingWidth.Mode = BindingMode.TwoWay;
                this.m_refPARTContentPresenter.SetBinding(ContentPresenter.WidthProperty, refBindingWidth);

                Binding refBindingHeight = new Binding();
                refBindingHeight.Source = this;
                refBindingHeight.Path = new PropertyPath(ContentHeightProperty);
                refBindingHeight.Mode = BindingMode.TwoWay;
                this.m_refPARTContentPresenter.SetBinding(ContentPresenter.HeightProperty, refBindingHeight);
            }

            this.m_refPARTFadeContainer = this.GetTemplateChild("PART_FadeContainer") as Panel;
        }

        // Invoked by the on loaded event
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.m_refPARTContentPresenter != null)
            {
                // The command is bound on the presenter. Gesture input reaches
                // Affine2DTransformation_Executed with the presenter as sender.
                CommandBinding refCommandBinding = new CommandBinding(Affine2DTransformationCommand, 
                    new ExecutedRoutedEventHandler(this.Affine2DTransformation_Executed), 
                    new CanExecuteRoutedEventHandler(this.Affine2DTransformation_CanExecute));
                this.m_refPARTContentPresenter.CommandBindings.Add(refCommandBinding);

                MultitouchGestureManager.SetAreGesturesManaged(this.m_refPARTContentPresenter, true);
                MultitouchGestureManipulation refGestureManipulation = new MultitouchGestureManipulation();
                refGestureManipulation.GestureName = MultitouchGestureName.TranslateRotateScale;
                // Two to ten contacts drive the full pan and zoom. A second binding below handles
                // one-finger panning.
                refGestureManipulation.MinContactPoints = 2;
                refGestureManipulation.MaxContactPoints = 10;
                MultitouchGestureBinding refGestureBinding = new MultitouchGestureBinding();
                refGestureBinding.Command = Affine2DTransformationCommand;
                refGestureBinding.Gesture = refGestureManipulation;
                this.m_refPARTContentPresenter.InputBindings.Add(refGestureBinding);

                MultitouchGestureManipulation refGestureManipulationOneTouch = new MultitouchGestureManipulation();
                refGestureManipulationOneTouch.GestureName = MultitouchGestureName.Translate;
                refGestureManipulationOneTouch.MinContactPoints = 1;
                refGestureManipulationOneTouch.MaxContactPoints = 1;

                MultitouchGestureBinding refGestureBindingOneTouch = new MultitouchGestureBinding();
                refGestureBindingOneTouch.Command = Affine2DTransformationCommand;
                refGestureBindingOneTouch.Gesture = refGestureManipulationOneTouch;
                this.m_refPARTContentPresenter.InputBindings.Add(refGestureBindingOneTouch);
            }
        }

        // Clamps the internal center position while it is being changed to ensure the content is always centered inside the content control
        protected static object CoerceInternalCenterPosition(DependencyObject objSender, object objCandidateValue)
        {
            IFWDesktop refControl = (IFWDesktop)objSender;
            Point ptInternalCenterPosition = (Point)objCandidateValue;
            // An animated clamp runs on touch or mouse up through AnimateClampPosition, so while
            // dragging the raw value is kept. The force flag is one-shot: it is reset on both
            // branches, so a caller must set it right before every assignment it wants clamped
            // immediately.
            if (!refControl.IsClampAnimated || refControl.m_bForceDisableAnimateClamp)
            {
                Point ptClampInternalCenterPosition = refControl.ClampPosition(ptInternalCenterPosition);
                refControl.m_bForceDisableAnimateClamp = false;
                return ptClampInternalCenterPosition;
            }
            else
            {
                refControl.m_bForceDisableAnimateClamp = false;
                return ptInternalCenterPosition;
            }
        }

        // Clamps a position to make sure no blank space is shown and the content is always centered inside the content control
        internal Point ClampPosition(Point ptPosition)
        {
            Point ptClampInternalCenterPosition = ptPosition;
            if (this.ClampToBorder && !m_bForceDisableClamp && this.m_refPARTContentPresenter != null)
            {
                ContentPresenter refContentPresenter = this.m_refPARTContentPresenter;
                // A width or height within 1 of zero would make the fraction conversion below
                // divide by almost nothing, so the position is returned unclamped.
                if (!IFWMathHelper.Equal(refContentPresenter.Width, 0, 1) && !IFWMathHelper.Equal(refContentPresenter.Height, 0, 1))
                {
                    // Content left edge, in control coordinates, when InternalCenterPosition (a
                    // 0..1 fraction of the content size) sits at the control's center. Example: X
                    // 0.5, content width 2000 and control width 800 give -1000 + 400 = -600.
                    double dXTest = -(ptPosition.X * this.m_refPARTContentPresenter.Width) + this.ActualWidth / 2;
                    double dYTest = -(ptPosition.Y * this.m_refPARTContentPresenter.Height) + this.ActualHeight / 2;
                    Point ptLeftTop = new Point(dXTest, dYTest);
                    Point ptRightBottom = new Point(dXTest + refContentPresenter.Width, dYTest + refContentPresenter.Height);

                    // Clamp the position of the scaled content object
                    double dClampedX = ptClampInternalCenterPosition.X * refContentPresenter.Width;
                    double dClampedY = ptClampInternalCenterPosition.Y * refContentPresenter.Height;

                    // Clamp the left and up borders
                    if (ptLeftTop.X > 0 && ptRightBottom.X > ActualWidth)
                    {
                        dClampedX = Math.Min(refContentPresenter.Width - this.ActualWidth / 2, this.ActualWidth / 2);
                    }
                    if (ptLeftTop.Y > 0 && ptRightBottom.Y > ActualHeight)
                    {
                        dClampedY = Math.Min(refContentPresenter.Height - this.ActualHeight / 2, this.ActualHeight / 2);
                    }

                    // Clamp the right and bottom borders
                    if (ptRightBottom.X < ActualWidth && ptLeftTop.X < 0)
                    {
                        dClampedX = Math.Max(refContentPresenter.Width - this.ActualWidth / 2, this.ActualWidth / 2);
                    }
                    if (ptRightBottom.Y < ActualHeight && ptLeftTop.Y < 0)
                    {
                        dClampedY = Math.Max(refContentPresenter.Height - this.ActualHeight / 2, this.ActualHeight / 2);
                    }

                    // Set the new clamped InternalCenterPosition
                    ptClampInternalCenterPosition.X = dClampedX / refContentPresenter.Width;
                    ptClampInternalCenterPosition.Y = dClampedY / refContentPresenter.Height;
                }
            }

            return ptClampInternalCenterPosition;
        }

        // Invoked when the center position of the desktop has changed, 
        // it could occur even while the desktop content is already in position due to arrangement sizing-related calculations
        protected virtual void OnCenterPositionChanged(DependencyPropertyChangedEventArgs e)
        {
            // An outside write to CenterPosition cancels any centering animation. Otherwise the
            // storyboard, which holds InternalCenterPosition, would override the new value.
            bool bPositionShouldBeUpdated = !IFWMathHelper.Equal(InternalCenterPosition.X, CenterPosition.X) || !IFWMathHelper.Equal(InternalCenterPosition.Y, CenterPosition.Y);
            if (bPositionShouldBeUpdated)
            {
                StopAnimation();
                // An assignment goes through CoerceInternalCenterPosition, so the stored internal
                // value can differ from CenterPosition after clamping.
                InternalCenterPosition = CenterPosition;
            }

            // Raised even when nothing moved, because the internal change handler also writes
            // CenterPosition back.
            RaiseCenterPositionChangedEvent();
        }

        // Invoked when the internal center position of the desktop has changed
        protected virtual void OnInternalCenterPositionChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.m_refPARTContentPresenter != null)
            {
                // Turns the fractional center into the Canvas offset. This needs the template to
                // host the presenter in a Canvas, and it has to run again whenever the size
                // changes.
                Canvas.SetLeft(this.m_refPARTContentPresenter, (-InternalCenterPosition.X * this.m_refPARTContentPresenter.Width) + this.ActualWidth / 2.0);
                Canvas.SetTop(this.m_refPARTContentPresenter, (-InternalCenterPosition.Y * this.m_refPARTContentPresenter.Height) + this.ActualHeight / 2.0);

                // The CenterPosition mirror is written only when it differs.
                // OnCenterPositionChanged writes back only on a difference too, so the pair cannot
                // loop.
                bool bCenterPositionShouldBeUpdated = !IFWMathHelper.Equal(CenterPosition.X, InternalCenterPosition.X) || !IFWMathHelper.Equal(CenterPosition.Y, InternalCenterPosition.Y);
                if (bCenterPositionShouldBeUpdated)
                {
                    CenterPosition = InternalCenterPosition;
                }
            }
        }

        // Invoked when the size of the content has changed
        private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.m_refPARTContentPresenter != null)
            {
                // Canvas position update
                Canvas.SetLeft(this.m_refPARTContentPresenter, (-InternalCenterPosition.X * this.m_refPARTContentPresenter.Width) + this.ActualWidth / 2.0);
                Canvas.SetTop(this.m_refPARTContentPresenter, (-InternalCenterPosition.Y * this.m_refPARTContentPresenter.Height) + this.ActualHeight / 2.0);

                // Content size sync
                if (this.m_refPARTContentPresenter != null)
                {
                    // Exact comparison, unlike the 1-pixel tolerance in OnContentWidthChanged. Any
                    // difference pushes the presenter size back into the dependency property, so
                    // ContentWidthChanged fires.
                    bool bForceWidthUpdate = ContentWidth != this.m_refPARTContentPresenter.Width;
                    if (bForceWidthUpdate)
                    {
                        ContentWidth = this.m_refPARTContentPresenter.Width;
                    }
                    bool bForceHeightUpdate = ContentHeight != this.m_refPARTContentPresenter.Height;
                    if (bForceHeightUpdate)
                    {
                        ContentHeight = this.m_refPARTContentPresenter.Height;
                    }
                }
            }
        }

        // Invoked when the width of the content has changed
        protected virtual void OnContentWidthChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.m_refPARTContentPresenter != null)
            {
                // The 1-pixel tolerance keeps two-way binding round-trips and small layout
                // rounding from stopping a running animation.
                bool bWidthShouldBeUpdated = !IFWMathHelper.Equal(this.m_refPARTContentPresenter.Width, ContentWidth, 1);
                if (bWidthShouldBeUpdated)
                {
                    StopAnimation();
                    this.m_refPARTContentPresenter.Width = ContentWidth;
                }

                RaiseContentWidthChangedEvent();
            }
        }

        // Invoked when the height of the content has changed
        protected virtual void OnContentHeightChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.m_refPARTContentPresenter != null)
            {
                bool bHeightShouldBeUpdated = !IFWMathHelper.Equal(this.m_refPARTContentPresenter.Height, ContentHeight, 1);
                if (bHeightShouldBeUpdated)
                {
                    StopAnimation();
                    this.m_refPARTContentPresenter.Height = ContentHeight;
                }

                RaiseContentHeightChangedEvent();
            }
        }

        // Applies an affine 2D transform to the content object
        protected virtual void ApplyAffine2DTransform(MultitouchGestureEventArgs multitouchGestureEvent)
        {
            if (this.m_refPARTContentPresenter != null && multitouchGestureEvent.HasAffineTransformation2D())
            {
                // Get current content size
                double dWidth = this.m_refPARTContentPresenter.Width;
                double dHeight = this.m_refPARTContentPresenter.Height;

                // Pre-compute preferred scale factor range (this is a ratio to the content size, and can be potentially set to double.NaN which corresponds to 0 and double.PositiveInfinity respectively)
                double dMinScaleFactor = Double.NegativeInfinity;   // Scale factors below 1 correspond to shrinken content
                double dMaxScaleFactor = Double.PositiveInfinity;   // Scale factors above 1 correspond to zoomed-in content
                if (!Double.IsNaN(this.m_refPARTContentPresenter.MinWidth))
                {
                    // The scale bounds are ratios of the current size. Example: MinWidth 500 on a
                    // width of 1000 allows shrinking to 0.5 at most. Max picks the stricter of the
                    // width and height ratios.
                    dMinScaleFactor = Math.Max(this.m_refPARTContentPresenter.MinWidth / dWidth, this.m_refPARTContentPresenter.MinHeight / dHeight);
                }
                if (!Double.IsNaN(this.m_refPARTContentPresenter.MaxWidth))
                {
                    // MaxWidth defaults to PositiveInfinity, so this ratio is normally infinite
                    // and leaves scaling unbounded.
                    dMaxScaleFactor = Math.Min(this.m_refPARTContentPresenter.MaxWidth / dWidth, this.m_refPARTContentPresenter.MaxHeight / dHeight);
                }

                // The transform manipulation should cancel any external animations
                if (m_stbStoryboard != null)
                {
                    // Save the current animated content size from the Width and Height properties prior to the call to StopAnimation() which then clears the Width and Height
                    Point ptInternalCenterPosition = this.InternalCenterPosition;
                    double dContentWidth = this.m_refPARTContentPresenter.ActualWidth;
                    double dContentHeight = this.m_refPARTContentPresenter.ActualHeight;

                    StopAnimation();

                    // Restore the InternalCenterPosition, Width and Height
                    this.InternalCenterPosition = ptInternalCenterPosition;
                    this.m_refPARTContentPresenter.Width = dContentWidth;
                    this.m_refPARTContentPresenter.Height = dContentHeight;
                }

                // Translation
                Transform refTranslateTransform = new TranslateTransform(Canvas.GetLeft(this.m_refPARTContentPresenter), Canvas.GetTop(this.m_refPARTContentPresenter));

                TransformGroup refTransformGroup = new TransformGroup();

                if (refTranslateTransform != null)
                {
                    refTransformGroup.Children.Add(refTranslateTransform);
                }

                TranslateTransform refMultiTouchTranslateTransform = new TranslateTransform();
                refMultiTouchTranslateTransform.X = multitouchGestureEvent.AffineTransformation2D.fTx;
                refMultiTouchTranslateTransform.Y = multitouchGestureEvent.AffineTransformation2D.fTy;
                refTransformGroup.Children.Add(refMultiTouchTranslateTransform);

                // Scaling

                double dTempScaleFactor = multitouchGestureEvent.AffineTransformation2D.fScaleX;

                // Clamp the scale to the content's max/min width and height
                if (dTempScaleFactor < dMinScaleFactor)
                {
                    dTempScaleFactor = dMinScaleFactor;
                }

                if (dTempScaleFactor > dMaxScaleFactor)
                {
                    dTempScaleFactor = dMaxScaleFactor;
                }

                ScaleTransform refMultiTouchScaleTransform = new ScaleTransform();
                refMultiTouchScaleTransform.CenterX = multitouchGestureEvent.AffineTransformation2D.fScaleCenterX;
                refMultiTouchScaleTransform.CenterY = multitouchGestureEvent.AffineTransformation2D.fScaleCenterY;
                // The matrix uses the clamped factor, the same one the size below uses.
                refMultiTouchScaleTransform.ScaleX = dTempScaleFactor;
                refMultiTouchScaleTransform.ScaleY = dTempScaleFactor;
                refTransformGroup.Children.Add(refMultiTouchScaleTransform);

                // Set the content size and position using the TransformGroup created above
                MatrixTransform refMatrixTransform = new MatrixTransform();
                refMatrixTransform.Matrix = refTransformGroup.Value;

                // A NaN Width means no explicit size was set yet, so the rendered size is the base
                // for scaling.
                if (double.IsNaN(this.m_refPARTContentPresenter.Width))
                {
                    this.m_refPARTContentPresenter.Width = this.m_refPARTContentPresenter.ActualWidth * dTempScaleFactor;
                }
                else
                {
                    this.m_refPARTContentPresenter.Width *= dTempScaleFactor;
                }

                if (double.IsNaN(this.m_refPARTContentPresenter.Height))
                {
                    this.m_refPARTContentPresenter.Height = this.m_refPARTContentPresenter.ActualHeight * dTempScaleFactor;
                }
                else
                {
                    this.m_refPARTContentPresenter.Height *= dTempScaleFactor;
                }

                // A division will be done on Width and Height, so we need to test those members value before to make sure no exception is thrown
                if (!IFWMathHelper.Equal(this.m_refPARTContentPresenter.Width, 0, 1) && !IFWMathHelper.Equal(this.m_refPARTContentPresenter.Height, 0, 1))
                {
                    // Set the internal center position from the new canvas position
                    Point ptNewInternalCenterPosition = new Point(-(refMatrixTransform.Value.OffsetX - this.ActualWidth / 2.0) / this.m_refPARTContentPresenter.Width, -(refMatrixTransform.Value.OffsetY - this.ActualHeight / 2.0) / this.m_refPARTContentPresenter.Height);
                    InternalCenterPosition = ptNewInternalCenterPosition;
                }
            }
        }


        // Invoked to determines if the Affine2DTransformationCommand can be executed
        private void Affine2DTransformation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanScaleAndTranslate;
        }

        // Stops an animation in progress and raise an event to notify the app
        public void StopAnimation()
        {
            if (m_stbStoryboard != null)
            {
                m_stbStoryboard.Stop(this);
                m_stbStoryboard = null;
                m_bForceDisableClamp = false;

                RaiseCenteringAnimationOverEvent();
            }
        }

        // Animates the desktop to a position
        public void AnimateToPosition(Point ptTarget, Size sizTarget, AnimationType refAnimType, double dDuration)
        {
            // Remembered so that OnStoryboardCompleted can snap to the exact target if the
            // animation ends short of it.
            m_ptTargettedCenterPosition = ptTarget;
            if (refAnimType == AnimationType.Translate)
            {
                // Force no clamp computation during the transition
                sizTarget = ClampToContentSize(sizTarget);
                // Caching references to children element whose properties will be changed by the animations
                FrameworkElement refFrameworkElement = m_refPARTContentPresenter;

                StopAnimation();
                // Clamping is off for the whole translate animation. Otherwise every animated
                // frame would be pulled to the borders and the path would bend.
                // OnStoryboardCompleted or StopAnimation switches it back on.
                m_bForceDisableClamp = true;
                m_stbStoryboard = new Storyboard();
                m_stbStoryboard.Completed += this.OnStoryboardCompleted;

                // New animations
                PointAnimation refAnimationPosition = new PointAnimation();
                DoubleAnimation refAnimationWidth = new DoubleAnimation();
                DoubleAnimation refAnimationHeight = new DoubleAnimation();

                // dDuration is in milliseconds here. ClampAnimationDuration is in seconds.
                refAnimationPosition.Duration = new Duration(TimeSpan.FromMilliseconds(dDuration));
                refAnimationWidth.Duration = new Duration(TimeSpan.FromMilliseconds(dDuration));
                refAnimationHeight.Duration = new Duration(TimeSpan.FromMilliseconds(dDuration));

                // Set the target object and the property to be animated
                Storyboard.SetTarget(refAnimationPosition, this);
                Storyboard.SetTargetProperty(refAnimationPosition, new PropertyPath(IFWDesktop.InternalCenterPositionProperty));

                Storyboard.SetTarget(refAnimationWidth, refFrameworkElement);
                Storyboard.SetTarget(refAnimationHeight, refFrameworkElement);
                Storyboard.SetTargetProperty(refAnimationWidth, new PropertyPath(FrameworkElement.WidthProperty));
                Storyboard.SetTargetProperty(refAnimationHeight, new PropertyPath(FrameworkElement.HeightProperty));

                // Set the destination point and size
                refAnimationPosition.To = ptTarget;
                // From is the current local Width. If Width was never set it is NaN, and the
                // animation then starts from the base value.
                refAnimationWidth.From = refFrameworkElement.Width;
                refAnimationHeight.From = refFrameworkElement.Height;
                refAnimationWidth.To = sizTarget.Width;
                refAnimationHeight.To = sizTarget.Height;

                // Add the animations
                m_stbStoryboard.Children.Add(refAnimationPosition);
                m_stbStoryboard.Children.Add(refAnimationWidth);
                m_stbStoryboard.Children.Add(refAnimationHeight);

                // FillBehavior will keep the new values
                m_stbStoryboard.FillBehavior = FillBehavior.HoldEnd;
                // The second argument makes the storyboard controllable, which Stop(this) in
                // StopAnimation needs.
                m_stbStoryboard.Begin(this, true);
            }
            else
            {
                // Stop animation
                StopAnimation();

                // Render the current view
                RenderTargetBitmap refBitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
                refBitmap.Render(this);

                // Use an imagebrush to serve a capture of the current view as the panel background behind the content
                ImageBrush refImageBrush = new ImageBrush(refBitmap);
                m_refPARTFadeContainer.Background = refImageBrush;

                // Hide the content and show the capture of the desktop
                m_refPARTFadeContainer.Opacity = 1;
                m_refPARTContentPresenter.Opacity = 0;

                // Update the width and height of the content to its preferred width and height settings
                m_refPARTContentPresenter.Width = sizTarget.Width;
                m_refPARTContentPresenter.Height = sizTarget.Height;

                // Setting the centered position will force the content layout updating
                m_bForceDisableAnimateClamp = true;
                InternalCenterPosition = ptTarget;

                // Build the storyboard for this centering transition
                m_stbStoryboard = new Storyboard();
                m_stbStoryboard.Completed += this.OnStoryboardCompleted;

                // Fade out the capture of the desktop
                DoubleAnimation refFadeAnimation = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(dDuration));
                Storyboard.SetTarget(refFadeAnimation, m_refPARTFadeContainer);
                Storyboard.SetTargetProperty(refFadeAnimation, new PropertyPath(FrameworkElement.OpacityProperty));

                // Fade in the content
                DoubleAnimation refFadeAnimation2 = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(dDuration));
                Storyboard.SetTarget(refFadeAnimation2, m_refPARTContentPresenter);
                Storyboard.SetTargetProperty(refFadeAnimation2, new PropertyPath(FrameworkElement.OpacityProperty));

                // Add animations to the storyboard and run
                m_stbStoryboard.Children.Add(refFadeAnimation);
                m_stbStoryboard.Children.Add(refFadeAnimation2);
                m_stbStoryboard.Begin(this, true);
            }
        }

        // Invoked when the storyboard has completed
        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            // Completion turns clamping back on and makes the next InternalCenterPosition
            // assignment clamp at once. Then the held target is re-applied if it drifted.
            m_bForceDisableClamp = false;
            m_bForceDisableAnimateClamp = true;

            if (this.m_refPARTFadeContainer != null)
            {
                this.m_refPARTFadeContainer.Opacity = 0;
            }

            if (this.m_refPARTContentPresenter != null)
            {
                this.m_refPARTContentPresenter.Opacity = 1;
            }

            bool bForceCenterPositionUpdate = !IFWMathHelper.Equal(m_ptTargettedCenterPosition.X, this.InternalCenterPosition.X) || !IFWMathHelper.Equal(m_ptTargettedCenterPosition.Y, this.InternalCenterPosition.Y);
            if (bForceCenterPositionUpdate)
            {
                InternalCenterPosition = m_ptTargettedCenterPosition;
            }

            // Raised here as well as in StopAnimation. A later StopAnimation raises it a second
            // time, because m_stbStoryboard is still set after completion.
            RaiseCenteringAnimationOverEvent();
        }

        // Animates to zoom to a contained bounding area of the content
        public void AnimateToBounds(Rect rctBounds, double dMargin, AnimationType refAnimType, double dDuration)
        {
            FrameworkElement refContentPresenter = this.m_refPARTContentPresenter;

            // Compute the scale factor between the content presenter and the content control
            double dContentPresenterToContentControlWidthScale = refContentPresenter.ActualWidth / this.ActualWidth;
            double dContentPresenterToContentControlHeightScale = refContentPresenter.ActualHeight / this.ActualHeight;

            // Get the target InternalCenterPosition
            Point ptTargetCenterPosition = new Point(rctBounds.Left / dContentPresenterToContentControlWidthScale + rctBounds.Width / dContentPresenterToContentControlWidthScale / 2.0, rctBounds.Top / dContentPresenterToContentControlHeightScale + rctBounds.Height / dContentPresenterToContentControlHeightScale / 2.0);
            ptTargetCenterPosition.X /= ActualWidth;
            ptTargetCenterPosition.Y /= ActualHeight;

            // Compute the required minimum zoom factor to make the target bounds fully visible
            double dScaleForContentControlWidthFit = this.ActualWidth / rctBounds.Width;
            double dScaleForContentControlHeightFit = this.ActualHeight / rctBounds.Height;
            // The smaller of the two fit factors makes the whole rectangle visible. Example:
            // control 800x600 and bounds 400x100 give Min(2, 6) = 2. A zero bounds width or height
            // gives an infinite scale.
            double dMinScale = Math.Min(dScaleForContentControlWidthFit, dScaleForContentControlHeightFit);

            // The new content size
            double dContentWidthDestination = refContentPresenter.ActualWidth * dMinScale;
            double dContentHeightDestination = refContentPresenter.ActualHeight * dMinScale;

            // Set the target width and height
            Size sizTargetContentSize = ClampToContentSize(new Size(dContentWidthDestination, dContentHeightDestination));

            // A zero duration applies size and position at once, with no storyboard, and the clamp
            // is forced right away.
            if (IFWMathHelper.Equal(dDuration, 0))
            {
                StopAnimation();
                this.m_refPARTContentPresenter.Width = sizTargetContentSize.Width;
                this.m_refPARTContentPresenter.Height = sizTargetContentSize.Height;
                m_bForceDisableAnimateClamp = true;
                InternalCenterPosition = ptTargetCenterPosition;
            }
            else
            {
                AnimateToPosition(ptTargetCenterPosition, sizTargetContentSize, refAnimType, dDuration);
            }
        }

        private void AnimateClampPosition(Size sizTarget)
        {
            Point ptClampInternalCenterPosition = ClampPosition(this.InternalCenterPosition);
            // A spring-back runs only when the position is actually outside the clamped one. The
            // targets are stored so that completion can set them after the storyboard is removed.
            if (ptClampInternalCenterPosition != InternalCenterPosition)
            {
                sizTarget = ClampToContentSize(sizTarget);
                m_ptClampPointDestination = ptClampInternalCenterPosition;
                m_dClampWidthDestination = sizTarget.Width;
                m_dClampHeightDestination = sizTarget.Height;

                FrameworkElement refFrameworkElement = m_refPARTContentPresenter;

                StopAnimation();

                Duration refDuration = new Duration(TimeSpan.FromSeconds(ClampAnimationDuration));

                m_stbStoryboardClamp = new Storyboard();
                m_stbStoryboardClamp.Duration = refDuration;
                m_stbStoryboardClamp.Completed += this.OnStoryboardClampCompleted;

                PointAnimationUsingKeyFrames refAnimationPosition = new PointAnimationUsingKeyFrames();
                DoubleAnimation refAnimationWidth = new DoubleAnimation();
                DoubleAnimation refAnimationHeight = new DoubleAnimation();

                // Create an over shoot
                Vector vDir = (ptClampInternalCenterPosition - InternalCenterPosition) * 1.1;
                Point pt = InternalCenterPosition + vDir;
                double dMiddleTime = refDuration.TimeSpan.TotalMilliseconds * 0.7;
                SplinePointKeyFrame refSplineKeyFrame = new SplinePointKeyFrame(pt, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(dMiddleTime)), new KeySpline(0.1, 1, 1, 1));
                SplinePointKeyFrame splineKeyFrame = new SplinePointKeyFrame(ptClampInternalCenterPosition, KeyTime.FromTimeSpan(refDuration.TimeSpan), new KeySpline(1, 0.1, 1, 1));

                refAnimationPosition.KeyFrames.Add(refSplineKeyFrame);
                refAnimationPosition.KeyFrames.Add(splineKeyFrame);

                refAnimationPosition.Duration = refDuration;
                refAnimationWidth.Duration = refDuration;
                refAnimationHeight.Duration = refDuration;

                // Set the target object and the property to be animated
                Storyboard.SetTarget(refAnimationPosition, this);
                Storyboard.SetTargetProperty(refAnimationPosition, new PropertyPath(IFWDesktop.InternalCenterPositionProperty));

                Storyboard.SetTarget(refAnimationWidth, refFrameworkElement);
                Storyboard.SetTarget(refAnimationHeight, refFrameworkElement);
                Storyboard.SetTargetProperty(refAnimationWidth, new PropertyPath(FrameworkElement.WidthProperty));
                Storyboard.SetTargetProperty(refAnimationHeight, new PropertyPath(FrameworkElement.HeightProperty));

                refAnimationWidth.From = refFrameworkElement.Width;
                refAnimationHeight.From = refFrameworkElement.Height;

                refAnimationWidth.To = sizTarget.Width;
                refAnimationHeight.To = sizTarget.Height;

                // Add the animations
                m_stbStoryboardClamp.Children.Add(refAnimationPosition);
                m_stbStoryboardClamp.Children.Add(refAnimationWidth);
                m_stbStoryboardClamp.Children.Add(refAnimationHeight);

                m_stbStoryboardClamp.Begin(this, true);
            }
        }

        private void OnStoryboardClampCompleted(object sender, EventArgs e)
        {
            if (m_stbStoryboardClamp != null)
            {
                // The storyboard is stopped so that its held values no longer mask the local
                // values set just below.
                m_stbStoryboardClamp.Stop(this);
                m_stbStoryboardClamp = null;
            }

            InternalCenterPosition = m_ptClampPointDestination;
            m_refPARTContentPresenter.Width = m_dClampWidthDestination;
            m_refPARTContentPresenter.Height = m_dClampHeightDestination;
        }

        protected Size ClampToContentSize(Size inputSize)
        {
            Size realInputSize = new Size(inputSize.Width, inputSize.Height);

            // The input is fitted to the current Width/Height ratio and kept inside both input
            // dimensions. Example: ratio 2 with input 800x600 gives 800x400.
            if (!IFWMathHelper.Equal(m_refPARTContentPresenter.Width, 0, 1) && !IFWMathHelper.Equal(m_refPARTContentPresenter.Height, 0, 1))
            {
                double dRatio = m_refPARTContentPresenter.Width / m_refPARTContentPresenter.Height;
                double dNewWidth = realInputSize.Width / dRatio;
                if (dNewWidth > realInputSize.Height)
                    realInputSize.Width = realInputSize.Height * dRatio;
                else
                    realInputSize.Height = dNewWidth;

                // A MinWidth or MaxWidth limit takes over and the height follows the ratio, so the
                // result can go past the input size.
                if (realInputSize.Width < m_refPARTContentPresenter.MinWidth)
                {
                    realInputSize.Width = m_refPARTContentPresenter.MinWidth;
                    realInputSize.Height = realInputSize.Width / dRatio;
                }
                if (realInputSize.Width > m_refPARTContentPresenter.MaxWidth)
                {
                    realInputSize.Width = m_refPARTContentPresenter.MaxWidth;
                    realInputSize.Height = realInputSize.Width / dRatio;
                }
            }

            return realInputSize;
        }

        // Invoked when an unhandled TouchUp attached event reaches an element in its route that is derived from this class
        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);

            OnPreviewInputDeviceUp(e);
        }

        // Invoked when an unhandled TouchDown attached event reaches an element in its route that is derived from this class
        protected override void OnTouchDown(TouchEventArgs e)
        {
            OnInputDeviceDown(e);
        }

        // Invoked when an unhandled MouseLeftButtonDown attached event reaches an element in its route that is derived from this class
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Ignoring mouse promotions of touch events is important in order to avoid 2 potential problems : multiple interactions performed, try to set capture while the inputdevice isn't a mouse
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                OnInputDeviceDown(e);
            }
        }

        // Invoked when an unhandled PreviewMouseLeftButtonUp attached event reaches an element in its route that is derived from this class
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                OnPreviewInputDeviceUp(e);
            }
        }

        // Occurs when the content presenter loses mouse capture
        protected virtual void OnContentPresenterLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture ends the mouse-as-touch contact that the gesture manager is tracking.
            if (e.MouseEventIsNotATouch())
            {
                MultitouchGestureManager.ProcessTouchUp(m_refPARTContentPresenter, e.Device);
            }

            e.Handled = true;
        }

        // Occurs when the content presenter gets mouse capture
        protected virtual void OnContentPresenterGotMouseCapture(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.MouseEventIsNotATouch())
                {
                    MultitouchGestureManager.ProcessTouchDown(m_refPARTContentPresenter, e.Device);
                }
            }

            e.Handled = true;
        }

        // Occurs when the left mouse button is released while the pointer is over the content presenter
        protected virtual void OnContentPresenterMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                e.Device.Capture(null);
            }

            e.Handled = true;
        }

        // Occurs when the mouse pointer is moved while the pointer is over the content presenter
        protected virtual void OnContentPresenterMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                MultitouchGestureManager.ProcessTouchMove(m_refPARTContentPresenter, e.Device);
            }

            e.Handled = true;
        }


        // Occurs when the left mouse button is pressed while the pointer is over the content presenter
        protected virtual void OnContentPresenterMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && e.MouseEventIsNotATouch())
            {
                // Capture makes the presenter keep getting moves and the up event after the
                // pointer leaves it. GotMouseCapture then starts the gesture contact.
                e.Device.Capture(m_refPARTContentPresenter);
            }

            e.Handled = true;
        }

        // Invoked when an unhandled input device down event reaches an element in its route that is derived from this class
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            // Capturing to the presenter lets a press on the empty area around the content also
            // drive the gesture.
            if (CanInteractOutsideContent)
            {
                e.Device.Capture(m_refPARTContentPresenter);
            }
            e.Handled = true;
        }

        // Invoked when an unhandled preview input device up event reaches an element in its route that is derived from this class
        protected virtual void OnPreviewInputDeviceUp(InputEventArgs e)
        {
            // The spring-back is started on preview up, when an input device is released.
            if (this.m_refPARTContentPresenter != null && IsClampAnimated)
            {
                Size sizTarget = new Size(this.m_refPARTContentPresenter.Width, this.m_refPARTContentPresenter.Height);
                AnimateClampPosition(sizTarget);
            }
        }

        // Invoked when the Affine2DTransformationCommand is executed
        private void Affine2DTransformation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement refContentPresenter = sender as FrameworkElement;
            if (refContentPresenter != null && e.Parameter != null && e.Parameter is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = e.Parameter as MultitouchGestureEventArgs;
                ApplyAffine2DTransform(multitouchGestureEventArgs);
            }
        }

        #endregion
    }
}
