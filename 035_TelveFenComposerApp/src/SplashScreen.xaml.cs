/*
 * Shows a splash screen that plays one storyboard after load. Each shape in Shapes starts enlarged
 * around the logo's center and shrinks into place on a random schedule, while the background
 * logo's gradient sweeps forever. Clicking a shape turns it into an explosion square, adds a point
 * and later hides it. With a nonzero score, RequestClose waits until the longest shape animation
 * would have ended, and OnClosed stops the storyboard, blocks pending hides and logs the score.
 * SetMessage splits a dotted version string into version and build text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using SellaNex.Helpers;
using System.Windows.Media.Animation;

namespace TelveFenComposerApp
{

    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class ComposerSplashScreen : SellaNex.Helpers.SplashScreen
    {
        #region Fields

        /// <summary>
        /// The one storyboard holding every animation; it is stopped before a relaunch and on
        /// close.
        /// </summary>
        private Storyboard _storyboard;
        /// <summary>
        /// Built once and shared as the fill of every clicked shape.
        /// </summary>
        private Brush _explosion;

        /// <summary>
        /// Set on close so hide callbacks still pending after close leave the shapes alone.
        /// </summary>
        private bool _stopAnimation;
        /// <summary>
        /// Click score; a nonzero value makes RequestClose wait and OnClosed log.
        /// </summary>
        private int _point;

        /// <summary>
        /// Environment.TickCount in milliseconds, taken right after the storyboard begins.
        /// </summary>
        private int _startTime;
        /// <summary>
        /// Largest shape end time in milliseconds, raised while the animations are built.
        /// </summary>
        private int _fullAnimEndTime;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComposerSplashScreen"/> class.
        /// </summary>
        public ComposerSplashScreen()
        {
            InitializeComponent();
            _explosion = new VisualBrush(Explosion) { Stretch = Stretch.Uniform };
            // The animation reads ActualWidth and ActualHeight, which hold real sizes only after
            // layout, so it starts on Loaded.
            Loaded += OnLoaded;
        }

        #endregion Constructors

        #region Methods

        protected override void OnClosed(EventArgs e)
        {
            if (_storyboard != null)
                _storyboard.Stop(this);
            _stopAnimation = true;

            if (_point > 0)
            {
                IFWLoggerHelper.WriteGeneralEntry(null, "Splashscreen score: " + _point, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Low);
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Closes the splash screen.
        /// </summary>
        public override void RequestClose()
        {
            if (_point > 0)
            {
                // Waits only while the slowest shape is still moving, e.g. end 32000 ms with 10000
                // ms elapsed gives a 22000 ms one-shot timer.
                if (Environment.TickCount - _startTime < _fullAnimEndTime)
                {
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler
                    // goes through the Dispatcher.
                    var timer = new System.Timers.Timer(_fullAnimEndTime - ((Environment.TickCount - _startTime)));
                    timer.AutoReset = false;
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(OnFullAnimationFinished);
                    timer.Start();
                    return;
                }
            }

            base.RequestClose();
        }

        private void OnFullAnimationFinished(object sender, System.Timers.ElapsedEventArgs args)
        {
            // Calls Close rather than RequestClose, so the delay check is not run a second time.
            Dispatcher.BeginInvoke(new Action(Close), DispatcherPriority.Normal);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            LaunchAnimation();
        }

        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <param name="message">The new message to display.</param>
        public override void SetMessage(string message)
        {
            VersionNumber.Text = message.Substring(0, message.LastIndexOf('.'));
            BuildNumber.Text = message.Remove(0, message.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Notifies the current loading progress.
        /// </summary>
        /// <param name="progress">Current loading progress.</param>
        public override void SetLoadedAssemblyCount(int progress)
        {
        }

        /// <summary>
        /// Sets the total number of the assemblies.
        /// </summary>
        /// <param name="total">The total number of the assemblies.</param>
        public override void SetTotalAssemblyCount(int total)
        {
        }

        /// <summary>
        /// Launches the animation.
        /// </summary>
        private void LaunchAnimation()
        {
            if (_storyboard != null)
                _storyboard.Stop(this);

            // Center of the logo in its own coordinates; it is mapped into each shape's space
            // below.
            var explosionCenter = new Point(LogoComposer.ActualWidth / 2, LogoComposer.ActualHeight / 2);
            var rand = new Random();

            int index = 0;

            // FillBehavior.Stop makes the animated values fall back to their base values once the
            // storyboard stops.
            _storyboard = new Storyboard() { FillBehavior = FillBehavior.Stop };
            foreach (FrameworkElement child in Shapes.Children)
            {
                int time = 0;
                int moveAnimStartTime = 0;
                // Random.Next excludes its upper bound: even indices start at 0 to 14 s and move
                // for 3 to 6 s, odd multiples of 5 start at 10 to 19 s and move for 15 to 29 s,
                // and the rest start at 0 to 19 s and move for 8 to 11 s. For example, index 5
                // with start 12 and length 20 ends at 32 s.
                if (index % 2 == 0)
                {
                    moveAnimStartTime = rand.Next(0, 15);
                    time = moveAnimStartTime + rand.Next(3, 7);
                }
                else if (index % 5 == 0)
                {
                    moveAnimStartTime = rand.Next(10, 20);
                    time = moveAnimStartTime + rand.Next(15, 30);
                }
                else
                {
                    moveAnimStartTime = rand.Next(0, 20);
                    time = moveAnimStartTime + rand.Next(8, 12);
                }

                // Seconds become milliseconds here, so an end of 32 s stores 32000.
                if (_fullAnimEndTime < time * 1000)
                    _fullAnimEndTime = time * 1000;

                // The starting enlargement lies between 2.2 and 3.2.
                var scale = 2.2 + rand.NextDouble();

                // Create the transforms used to scale the shape
                var tt = new TransformGroup();
                // The ScaleTransform must stay first, because the property paths below address
                // Children[0].
                tt.Children.Add(new ScaleTransform(1, 1));
                tt.Children.Add(new SkewTransform());
                tt.Children.Add(new RotateTransform());
                tt.Children.Add(new TranslateTransform());

                child.RenderTransform = tt;
                // RenderTransformOrigin is relative to the shape's size, so the logo center is
                // mapped into the shape and divided by its size, making every shape shrink toward
                // the same point.
                var center = LogoComposer.TranslatePoint(explosionCenter, child);
                child.RenderTransformOrigin = new Point(center.X / child.ActualWidth, center.Y / child.ActualHeight);
                var scaleXAnim = new DoubleAnimationUsingKeyFrames();
                // With a delay, a frame at zero holds the enlarged scale until the move starts;
                // with no delay that frame would repeat the next one. Between start and end the
                // scale eases out to 1.
                if (moveAnimStartTime > 0)
                    scaleXAnim.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                scaleXAnim.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(moveAnimStartTime))));
                scaleXAnim.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(time)), new PowerEase { EasingMode = EasingMode.EaseOut }));

                var scaleYAnim = new DoubleAnimationUsingKeyFrames();
                if (moveAnimStartTime > 0)
                    scaleYAnim.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                scaleYAnim.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(moveAnimStartTime))));
                scaleYAnim.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(time)), new PowerEase { EasingMode = EasingMode.EaseOut }));

                var opacityAnim = new DoubleAnimationUsingKeyFrames();
                // The shape stays invisible during its delay and appears at once when its move
                // begins.
                if (moveAnimStartTime > 0)
                    opacityAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                opacityAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(moveAnimStartTime))));

                Storyboard.SetTarget(scaleXAnim, child);
                Storyboard.SetTargetProperty(scaleXAnim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

                Storyboard.SetTarget(scaleYAnim, child);
                Storyboard.SetTargetProperty(scaleYAnim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

                Storyboard.SetTarget(opacityAnim, child);
                Storyboard.SetTargetProperty(opacityAnim, new PropertyPath(UIElement.OpacityProperty));

                _storyboard.Children.Add(scaleXAnim);
                _storyboard.Children.Add(scaleYAnim);
                _storyboard.Children.Add(opacityAnim);

                // This handler makes each shape a click target for scoring.
                child.MouseDown += OnChildMouseDown;

                index++;
            }

            // The gradient's first key frame comes at 4 s, so it drifts from its base value until
            // then; each later corner step takes 0.75 s, and the loop repeats every 7 s.
            const double animationTime = 4.0;
            var startPointAnim = new PointAnimationUsingKeyFrames()
            {
                RepeatBehavior = RepeatBehavior.Forever,
            };

            // Start and end points move through opposite corners, which turns the gradient around
            // the logo.
            startPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(-0.043, 0.95), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime))));
            startPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 0.75))));
            startPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(1, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 1.5))));
            startPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(1, 1), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 2.25))));
            startPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(-0.043, 0.95), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 3))));

            var endPointAnim = new PointAnimationUsingKeyFrames()
            {
                RepeatBehavior = RepeatBehavior.Forever,
            };

            endPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(1.001, 0.085), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime))));
            endPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(1, 1), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 0.75))));
            endPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(0, 1), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 1.5))));
            endPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 2.25))));
            endPointAnim.KeyFrames.Add(new EasingPointKeyFrame(new Point(1.001, 0.085), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(animationTime + 3))));

            // Because these two animations repeat forever, the storyboard runs until it is
            // stopped.
            Storyboard.SetTarget(startPointAnim, BackgroundLogoComposer);
            Storyboard.SetTargetProperty(startPointAnim, new PropertyPath("(Shape.Fill).(LinearGradientBrush.StartPoint)"));
            Storyboard.SetTarget(endPointAnim, BackgroundLogoComposer);
            Storyboard.SetTargetProperty(endPointAnim, new PropertyPath("(Shape.Fill).(LinearGradientBrush.EndPoint)"));

            _storyboard.Children.Add(startPointAnim);
            _storyboard.Children.Add(endPointAnim);

            // Passing true makes the storyboard controllable, which Stop(this) needs.
            _storyboard.Begin(this, true);
            _startTime = Environment.TickCount;
        }

        private void OnChildMouseDown(object sender, MouseButtonEventArgs args)
        {
            // Marks the click as handled so it does not bubble to parent elements.
            args.Handled = true;
            var path = sender as Path;
            if (path != null)
            {
                // Unsubscribing here and turning off hit testing below lets each shape score only
                // once.
                path.MouseDown -= OnChildMouseDown;
                // Turn the shape into the explosion rectangle
                path.Data = Geometry.Parse("M0,38L38,38 38,0 0,0z");
                path.Fill = _explosion;
                path.Width = 38;
                path.Height = 38;
                path.MinWidth = 38;
                path.MinHeight = 38;
                path.IsHitTestVisible = false;

                // Pre-increment makes the first hit show "1 pts".
                Points.Text = ++_point + " pts";
                // The task name comes from the path's hash code.
                string namedTask = "Splash_" + path.GetHashCode();

                IFWNamedTask.AddNamedTask(namedTask, 1000, () =>
                {
                    // The callback switches to the UI thread before it touches the shape.
                    this.InvokeOnUIThread(() =>
                    {
                        if (!_stopAnimation)
                            path.Visibility = Visibility.Hidden;
                    });
                });
            }
        }

        #endregion Methods

    }
}
