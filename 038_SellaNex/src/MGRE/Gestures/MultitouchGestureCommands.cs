/*
 * Defines routed commands for multitouch gestures and turns the MultitouchGestureEventArgs carried
 * in a command's Parameter into a MatrixTransform composed onto the sender's existing
 * RenderTransform. Each Execute method checks the sender and parameter, then passes fixed flags to
 * one of three Apply paths: plain matrix composition, a resize path that clamps the scale to size
 * limits and changes Width and Height instead, and a one-point rotate-and-translate technique that
 * derives an angle from finger motion around a center. Two attached properties, coerced into 0 to
 * 1, configure that technique per element.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace SellaNex.MGRE.Gestures
{
    public static class MultitouchGestureCommands
    {
        /// <summary>
        /// Also used as the "is zero" test for the inertia center ratio coordinates and for the
        /// pivot-to-point distances before dividing by them.
        /// </summary>
        private const double EPSILON = 0.000001; // is used when dealing with angle
        /// <summary>
        /// Elements whose ActualWidth or ActualHeight is 1.0 or less get no rotation from the
        /// interaction technique, because their size is used as a divisor in the translation-only
        /// area test.
        /// </summary>
        private const double EPSILON_SIZE = 1.0; // is used when dealing with size (width or height of FrameworkElement)

        /// <summary>
        /// This property defined a user interaction modification: it is possible to deactivate the "rotate" part of the Rotate and translate graphical object manipulation.
        /// As defined by MS SDK, Rotate&translate defines a circular area which size is defined by the MS property of ManipulationDelta.ManipulationOrigin:
        /// in the inner half of this area, only the "translate" action is active. In the outer half of this area, the "rotate" action is active, allowing the user to turn graphical objects while finger down.
        /// When the property InteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio is defined, a double between 0.0 and 1.0, then it is possible to change the area where rotate action
        /// is deactivated otherwise.
        /// For example, if it is defined to 1.00, then the "rotate" part of manipulation is always disabled. If it is defined to 0.50, this is the same as MS default behavior. With this property,
        /// it is possible to change the inner area of the default MS rotate&translate area, up to the whole area.
        ///
        /// When this double is not defined for a framework element, then default value will be considered as 0.85.
        /// </summary>
        public static readonly DependencyProperty InteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioProperty = DependencyProperty.RegisterAttached("InteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio", typeof(double), typeof(MultitouchGestureCommands),
            new FrameworkPropertyMetadata(0.85, new PropertyChangedCallback(OnInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioChanged), new CoerceValueCallback(CoerceInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioValue)));
        /// <summary>
        /// Reads the ratio on any DependencyObject; elements that never set it return the metadata
        /// default of 0.85.
        /// </summary>
        public static double GetInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio(DependencyObject d) { return ((double)d.GetValue(InteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioProperty)); }
        public static void SetInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio(DependencyObject d, double value) { d.SetValue(InteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioProperty, value); }
        /// <summary>
        /// Nothing reacts to changes here; the value is only read when a rotate-and-translate
        /// gesture is processed.
        /// </summary>
        private static void OnInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }
        /// <summary>
        /// Clamps the ratio into [0, 1] before it is stored, so for example 1.3 becomes 1.0 and
        /// -0.2 becomes 0.0. A NaN value fails both comparisons and passes through unchanged.
        /// </summary>
        private static object CoerceInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatioValue(DependencyObject d, object value)
        {
            double fInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio = (double)value;

            if (fInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio < 0.0)
            {
                fInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio = 0.0;
            }
            else if (fInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio > 1.0)
            {
                fInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio = 1.0;
            }

            return fInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio;
        }


        /// <summary>
        /// This property defines the center used for the rotate part of the interaction technique "rotate and translate", for a particular FrameWorkElement.
        /// By default, the rotation is centered on the center of the element (relative point (0.5, 0.5)). If this property is defined, with a relative point, between 0.0 and 1.0, then rotation
        /// will be applied relatively to this relative point.
        /// A relative point with a coordinate equal to 0.0, such as (0.0, 0.0), is treated as (0.5, 0.5).
        /// </summary>
        public static readonly DependencyProperty InteractionTechniqueRotateAndTranslateInertiaCenterRatioProperty =
            DependencyProperty.RegisterAttached("InteractionTechniqueRotateAndTranslateInertiaCenterRatio", typeof(Point), typeof(MultitouchGestureCommands),
                new FrameworkPropertyMetadata(new Point(0.5, 0.5), new PropertyChangedCallback(OnInteractionTechniqueRotateAndTranslateInertiaCenterRatioChanged), new CoerceValueCallback(CoerceInteractionTechniqueRotateAndTranslateInertiaCenterRatioValue)));

        /// <summary>
        /// Returns the relative center; the default is (0.5, 0.5), the middle of the element.
        /// </summary>
        public static Point GetInteractionTechniqueRotateAndTranslateInertiaCenterRatio(DependencyObject d) { return ((Point)d.GetValue(InteractionTechniqueRotateAndTranslateInertiaCenterRatioProperty)); }
        public static void SetInteractionTechniqueRotateAndTranslateInertiaCenterRatio(DependencyObject d, Point value) { d.SetValue(InteractionTechniqueRotateAndTranslateInertiaCenterRatioProperty, value); }
        private static void OnInteractionTechniqueRotateAndTranslateInertiaCenterRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }
        /// <summary>
        /// Clamps X and Y independently into [0, 1], for example (1.5, -0.3) becomes (1.0, 0.0).
        /// Because the reader requires both coordinates to exceed EPSILON, a coordinate clamped to
        /// 0.0 makes the whole center fall back to (0.5, 0.5), so (1.0, 0.0) behaves like the
        /// default.
        /// </summary>
        private static object CoerceInteractionTechniqueRotateAndTranslateInertiaCenterRatioValue(DependencyObject d, object value)
        {
            // Point is a value type, so the clamping edits a local copy that is then returned as
            // the coerced value.
            Point p = (Point)value;

            if (p.X < 0.0)
            {
                p.X = 0.0;
            }
            else if (p.X > 1.0)
            {
                p.X = 1.0;
            }

            if (p.Y < 0.0)
            {
                p.Y = 0.0;
            }
            else if (p.Y > 1.0)
            {
                p.Y = 1.0;
            }

            return p;
        }

        // Creates the commands
        static readonly RoutedUICommand s_routedUICommandTranslate = new RoutedUICommand("Translate", "Translate",typeof(MultitouchGestureCommands));
        /// <summary>
        /// Each command uses the same string for its text and its name and is owned by this class,
        /// so bindings can match it by reference through the properties below.
        /// </summary>
        static readonly RoutedUICommand s_routedUICommandRotate = new RoutedUICommand("Rotate", "Rotate", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandScale = new RoutedUICommand("Scale", "Scale", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandResize = new RoutedUICommand("Resize", "Resize", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandTranslateRotate = new RoutedUICommand("TranslateRotate", "TranslateRotate", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandTranslateScale = new RoutedUICommand("TranslateScale", "TranslateScale", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandTranslateResize = new RoutedUICommand("TranslateResize", "TranslateResize", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandRotateScale = new RoutedUICommand("RotateScale", "RotateScale", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandRotateResize = new RoutedUICommand("RotateResize", "RotateResize", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandTranslateRotateScale = new RoutedUICommand("TranslateRotateScale", "TranslateRotateScale", typeof(MultitouchGestureCommands));
        static readonly RoutedUICommand s_routedUICommandTranslateRotateResize = new RoutedUICommand("TranslateRotateResize", "TranslateRotateResize", typeof(MultitouchGestureCommands));
        // To override the default local rotate.translate gesture
        static readonly RoutedUICommand s_routedUICommandInteractionTechniqueRotateAndTranslate = new RoutedUICommand("InteractionTechniqueRotateAndTranslate", "InteractionTechniqueRotateAndTranslate", typeof(MultitouchGestureCommands));

        /// <summary>
        /// Tap is exposed directly as a field, and its display text differs from its name; no
        /// Execute helper in this class handles it.
        /// </summary>
        public static RoutedUICommand Tap = new RoutedUICommand("Command Tap", "Tap", typeof(MultitouchGestureCommands));

        /// <summary>
        /// Every property returns the same static instance on each call, which CommandBinding
        /// relies on to match the command a source raised.
        /// </summary>
        public static RoutedUICommand Translate { get { return s_routedUICommandTranslate; } }
        public static RoutedUICommand Rotate { get { return s_routedUICommandRotate; } }
        public static RoutedUICommand Scale { get { return s_routedUICommandScale; } }
        public static RoutedUICommand Resize { get { return s_routedUICommandResize; } }
        public static RoutedUICommand TranslateRotate { get { return s_routedUICommandTranslateRotate; } }
        public static RoutedUICommand TranslateScale { get { return s_routedUICommandTranslateScale; } }
        public static RoutedUICommand TranslateResize { get { return s_routedUICommandTranslateResize; } }
        public static RoutedUICommand RotateScale { get { return s_routedUICommandRotateScale; } }
        public static RoutedUICommand RotateResize { get { return s_routedUICommandRotateResize; } }
        public static RoutedUICommand TranslateRotateScale { get { return s_routedUICommandTranslateRotateScale; } }
        public static RoutedUICommand TranslateRotateResize { get { return s_routedUICommandTranslateRotateResize; } }
        public static RoutedUICommand InteractionTechniqueRotateAndTranslate { get { return s_routedUICommandInteractionTechniqueRotateAndTranslate; } }



        /// <summary>
        /// Computes the translation matrix without touching the element; the caller must assign the
        /// returned transform itself.
        /// </summary>
        public static MatrixTransform ExecuteTranslate(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteTranslate(sender, eventArgs, false));
        }
        /// <summary>
        /// Returns an identity MatrixTransform when the sender is not a FrameworkElement or the
        /// parameter is not gesture args, but the Apply call can return null when the args hold no
        /// affine transformation, so callers must handle both.
        /// </summary>
        public static MatrixTransform ExecuteTranslate(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, true, false, false, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Rotation only: with translate off, the rotation is centered on the element's current
        /// center rather than the gesture's rotation center.
        /// </summary>
        public static MatrixTransform ExecuteRotate(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteRotate(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteRotate(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, false, true, false, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Scale only, centered on the element's current center; the element's Width and Height
        /// stay unchanged and only the render transform grows or shrinks.
        /// </summary>
        public static MatrixTransform ExecuteScale(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteScale(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteScale(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, false, false, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Unlike ExecuteScale, this goes through the resize path, which changes Width and Height
        /// and removes the scaling from the returned matrix.
        /// </summary>
        public static MatrixTransform ExecuteResize(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteResize(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteResize(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateResizeToFrameworkElement(element, multitouchGestureEventArgs, false, false, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Translate plus rotate, so the rotation pivots on the center supplied by the gesture
        /// args.
        /// </summary>
        public static MatrixTransform ExecuteTranslateRotate(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteTranslateRotate(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteTranslateRotate(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, true, true, false, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Translate plus scale, with scaling about the gesture's scale center.
        /// </summary>
        public static MatrixTransform ExecuteTranslateScale(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteTranslateScale(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteTranslateScale(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, true, false, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Translate plus resize: the element moves and its Width and Height change by the clamped
        /// uniform factor.
        /// </summary>
        public static MatrixTransform ExecuteTranslateResize(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteTranslateResize(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteTranslateResize(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateResizeToFrameworkElement(element, multitouchGestureEventArgs, true, false, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Rotate plus scale about the element's current center, with no translation.
        /// </summary>
        public static MatrixTransform ExecuteRotateScale(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteRotateScale(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteRotateScale(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, false, true, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Rotate plus resize about the element's current center, with no translation.
        /// </summary>
        public static MatrixTransform ExecuteRotateResize(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteRotateResize(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteRotateResize(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateResizeToFrameworkElement(element, multitouchGestureEventArgs, false, true, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// All three render-transform parts, using the gesture's own rotation and scale centers
        /// because translation is on.
        /// </summary>
        public static MatrixTransform ExecuteTranslateRotateScale(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteTranslateRotateScale(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteTranslateRotateScale(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateScaleToFrameworkElement(element, multitouchGestureEventArgs, true, true, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// All three parts with resizing in place of scaling.
        /// </summary>
        public static MatrixTransform ExecuteTranslateRotateResize(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            return (ExecuteTranslateRotateResize(sender, eventArgs, false));
        }
        public static MatrixTransform ExecuteTranslateRotateResize(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyTranslateRotateResizeToFrameworkElement(element, multitouchGestureEventArgs, true, true, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Unlike the other two-argument overloads, this one passes true for
        /// bApplyMatrixToRenderTransform, so the element's RenderTransform is replaced.
        /// </summary>
        public static MatrixTransform ExecuteInteractionTechniqueRotateAndTranslate(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyInteractionTechniqueRotateAndTranslateToFrameworkElement(element, multitouchGestureEventArgs, true, true, true));
            }
            return (new MatrixTransform());
        }
        /// <summary>
        /// Translate and rotate are always requested; the rotation can still be turned off later by
        /// the translation-only area test.
        /// </summary>
        public static MatrixTransform ExecuteInteractionTechniqueRotateAndTranslate(object sender, ExecutedRoutedEventArgs eventArgs, bool bApplyMatrixToRenderTransform)
        {
            FrameworkElement element = sender as FrameworkElement;
            if ((element != null) && ((eventArgs.Parameter != null) && (eventArgs.Parameter is MultitouchGestureEventArgs)))
            {
                MultitouchGestureEventArgs multitouchGestureEventArgs = eventArgs.Parameter as MultitouchGestureEventArgs;
                return (ApplyInteractionTechniqueRotateAndTranslateToFrameworkElement(element, multitouchGestureEventArgs, true, true, bApplyMatrixToRenderTransform));
            }
            return (new MatrixTransform());
        }

        /// <summary>
        /// Builds one matrix as the previous RenderTransform followed by translate, then rotate,
        /// then scale, the order TransformGroup applies its children. When translation is on,
        /// rotation and scale use the centers from the gesture args; otherwise they use the
        /// element's center mapped through its current transform. Example: a 200 by 100 element
        /// already translated by (50, 0) gives a center of (150, 50). Returns null when the args
        /// carry no affine transformation.
        /// </summary>
        public static MatrixTransform ApplyTranslateRotateScaleToFrameworkElement(FrameworkElement element, MultitouchGestureEventArgs eventArgs, bool bApplyTranslate, bool bApplyRotate, bool bApplyScale, bool bApplyMatrixToRenderTransform)
        {
            if (eventArgs.HasAffineTransformation2D())
            {
                // The previous transform is kept as the first child so each gesture delta
                // accumulates on top of earlier ones instead of replacing them.
                Transform previousTransform = element.RenderTransform;
                TransformGroup transformGroup = new TransformGroup();
                if (previousTransform != null)
                {
                    transformGroup.Children.Add(previousTransform);
                }

                // Snapshot of the transform before any delta is added, used only to place the
                // element's current center.
                Matrix currentRenderTransformMatrix = transformGroup.Value;
                // Width and Height are NaN when sized automatically, so the laid-out ActualWidth
                // and ActualHeight are used instead.
                double dWidthCurrent = element.Width;
                if (double.IsNaN(dWidthCurrent))
                {
                    dWidthCurrent = element.ActualWidth;
                }

                double dHeightCurrent = element.Height;
                if (double.IsNaN(dHeightCurrent))
                {
                    dHeightCurrent = element.ActualHeight;
                }

                // The untransformed center (Width/2, Height/2) mapped into the space the render
                // transform produces, so rotating or scaling about it keeps the visible center
                // fixed.
                Point ptCurrentCenter = currentRenderTransformMatrix.Transform(new Point(dWidthCurrent / 2.0, dHeightCurrent / 2.0));


                // Apply Translate if necessary
                if (bApplyTranslate)
                {
                    TranslateTransform translateTransform = new TranslateTransform();
                    translateTransform.X = eventArgs.AffineTransformation2D.fTx;
                    translateTransform.Y = eventArgs.AffineTransformation2D.fTy;
                    transformGroup.Children.Add(translateTransform);
                }

                // Apply Rotate if necessary
                if (bApplyRotate)
                {
                    RotateTransform rotateTransform = new RotateTransform();
                    if (bApplyTranslate)
                    {
                        rotateTransform.CenterX = eventArgs.AffineTransformation2D.fRotationCenterX;
                        rotateTransform.CenterY = eventArgs.AffineTransformation2D.fRotationCenterY;
                    }
                    else
                    {
                        rotateTransform.CenterX = ptCurrentCenter.X;
                        rotateTransform.CenterY = ptCurrentCenter.Y;
                    }
                    // The args give the angle in radians while RotateTransform takes degrees: an
                    // angle of π/2 becomes 90.
                    rotateTransform.Angle = eventArgs.AffineTransformation2D.fRotationAngle * 180.0 / Math.PI;
                    transformGroup.Children.Add(rotateTransform);
                }

                // Apply Scale if necessary
                if (bApplyScale)
                {
                    ScaleTransform scaleTransform = new ScaleTransform();
                    if (bApplyTranslate)
                    {
                        scaleTransform.CenterX = eventArgs.AffineTransformation2D.fScaleCenterX;
                        scaleTransform.CenterY = eventArgs.AffineTransformation2D.fScaleCenterY;
                    }
                    else
                    {
                        scaleTransform.CenterX = ptCurrentCenter.X;
                        scaleTransform.CenterY = ptCurrentCenter.Y;
                    }
                    // ScaleX and ScaleY are taken separately here, so non-uniform scaling is
                    // possible on this path, unlike the resize path.
                    scaleTransform.ScaleX = eventArgs.AffineTransformation2D.fScaleX;
                    scaleTransform.ScaleY = eventArgs.AffineTransformation2D.fScaleY;
                    transformGroup.Children.Add(scaleTransform);
                }

                // Flattening the group into one MatrixTransform means that, once assigned, the
                // next call's group holds a single child instead of a chain that grows with every
                // gesture event.
                MatrixTransform matrixTransform = new MatrixTransform();
                matrixTransform.Matrix = transformGroup.Value;

                if (bApplyMatrixToRenderTransform)
                {
                    element.RenderTransform = matrixTransform;
                }

                return (matrixTransform);
            }

            return (null);
        }
        /// <summary>
        /// Uses fScaleX as one uniform factor, clamps it so the new size stays within
        /// MinWidth/MaxWidth and MinHeight/MaxHeight, builds the composed matrix, then strips the
        /// scale from it and applies the factor to Width and Height instead. Example: Width 200,
        /// MinWidth 100, MaxWidth 400, Height 100 with default limits: a factor of 0.4 is raised to
        /// 0.5 giving 100 by 50, and a factor of 3 is lowered to 2 giving 400 by 200. Returns null
        /// without an affine transformation.
        /// </summary>
        public static MatrixTransform ApplyTranslateRotateResizeToFrameworkElement(FrameworkElement element, MultitouchGestureEventArgs eventArgs, bool bApplyTranslate, bool bApplyRotate, bool bApplyResize, bool bApplyMatrixToRenderTransform)
        {
            if (eventArgs.HasAffineTransformation2D())
            {
                double dFrameWorkElementScaleFactor = eventArgs.AffineTransformation2D.fScaleX;
                #region Checks whether framework element has minimum size and adjusts the scale factor
                double dFrameWorkElementWidth = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
                double dFrameWorkElementHeight = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;

                // Starting at negative and positive infinity lets Math.Max and Math.Min ignore an
                // axis whose limit is not set.
                double dFrameWorkElementMinimumScaleFactor_X = double.NegativeInfinity;
                double dFrameWorkElementMinimumScaleFactor_Y = double.NegativeInfinity;
                if (!double.IsNaN(element.MinWidth))
                {
                    dFrameWorkElementMinimumScaleFactor_X = element.MinWidth / dFrameWorkElementWidth;
                }
                if (!double.IsNaN(element.MinHeight))
                {
                    dFrameWorkElementMinimumScaleFactor_Y = element.MinHeight / dFrameWorkElementHeight;
                }
                // The stricter of the two axes wins so the uniform factor respects both limits at
                // once.
                double dFrameWorkElementMinimumScaleFactor = Math.Max(dFrameWorkElementMinimumScaleFactor_X, dFrameWorkElementMinimumScaleFactor_Y);

                double dFrameWorkElementMaximumScaleFactor_X = double.PositiveInfinity;
                double dFrameWorkElementMaximumScaleFactor_Y = double.PositiveInfinity;
                if (!double.IsNaN(element.MaxWidth))
                {
                    dFrameWorkElementMaximumScaleFactor_X = element.MaxWidth / dFrameWorkElementWidth;
                }
                if (!double.IsNaN(element.MaxHeight))
                {
                    dFrameWorkElementMaximumScaleFactor_Y = element.MaxHeight / dFrameWorkElementHeight;
                }
                double dFrameWorkElementMaximumScaleFactor = Math.Min(dFrameWorkElementMaximumScaleFactor_X, dFrameWorkElementMaximumScaleFactor_Y);

                if (dFrameWorkElementScaleFactor < dFrameWorkElementMinimumScaleFactor)
                {
                    dFrameWorkElementScaleFactor = dFrameWorkElementMinimumScaleFactor;
                }
                if (dFrameWorkElementScaleFactor > dFrameWorkElementMaximumScaleFactor)
                {
                    dFrameWorkElementScaleFactor = dFrameWorkElementMaximumScaleFactor;
                }

                // The transformation is copied out, edited and assigned back, so the caller's
                // event args afterward carry the clamped factor, narrowed to float, in both
                // fScaleX and fScaleY; any non-uniform scale from the gesture is dropped.
                AffineTransformation2D affineTransformation2D = eventArgs.AffineTransformation2D;
                affineTransformation2D.fScaleX = (float)dFrameWorkElementScaleFactor;
                affineTransformation2D.fScaleY = (float)dFrameWorkElementScaleFactor;
                eventArgs.AffineTransformation2D = affineTransformation2D;

                #endregion Checks whether framework element has minimum size and adjusts the scale factor
                // Builds the matrix with the clamped scale but does not assign it, since the
                // scaling part is removed next.
                MatrixTransform matrixTransform = ApplyTranslateRotateScaleToFrameworkElement(element, eventArgs, bApplyTranslate, bApplyRotate, bApplyResize, false);

                #region Reverse action not applied on inertia
                // Dividing only M11, M12, M21 and M22 removes the factor from the whole linear
                // part while keeping the offsets, which include the shift caused by scaling about
                // the center. Example: factor 2 about center (50, 50) of a 100-wide element gives
                // M11 = 2 and OffsetX = -50; after division M11 = 1 and the -50 offset remains,
                // which keeps the center in place for an element growing from its top-left corner
                // to 200 wide.
                Matrix matrix = matrixTransform.Matrix;
                matrix.M11 = (matrix.M11 / dFrameWorkElementScaleFactor);
                matrix.M12 = (matrix.M12 / dFrameWorkElementScaleFactor);
                matrix.M21 = (matrix.M21 / dFrameWorkElementScaleFactor);
                matrix.M22 = (matrix.M22 / dFrameWorkElementScaleFactor);
                #endregion Reverse action not applied on inertia

                // An automatically sized element is given an explicit size here, so after its
                // first resize it no longer follows its content or parent layout.
                if (double.IsNaN(element.Width))
                {
                    element.Width = element.ActualWidth * dFrameWorkElementScaleFactor;
                }
                else
                {
                    element.Width *= dFrameWorkElementScaleFactor;
                }

                if (double.IsNaN(element.Height))
                {
                    element.Height = element.ActualHeight * dFrameWorkElementScaleFactor;
                }
                else
                {
                    element.Height *= dFrameWorkElementScaleFactor;
                }


                #region Creates & Applies current render transformation
                // This matrix, with the scale stripped, is what gets assigned and returned, so the
                // caller never applies the size change twice.
                MatrixTransform matrix_transform = new MatrixTransform();
                matrix_transform.Matrix = matrix;

                if (bApplyMatrixToRenderTransform)
                {
                    element.RenderTransform = matrix_transform;
                }
                #endregion Creates & Applies current render transformation

                return (matrix_transform);
            }

            return (null);
        }
        /// <summary>
        /// Converts the relative center ratio into element-local pixels using ActualWidth and
        /// ActualHeight, falling back to the middle when either coordinate is within EPSILON of
        /// zero, then passes it with the translation-only area ratio to the full overload. Example:
        /// ratio (0.25, 0.5) on a 200 by 100 element gives center (50, 50).
        /// </summary>
        public static MatrixTransform ApplyInteractionTechniqueRotateAndTranslateToFrameworkElement(FrameworkElement element, MultitouchGestureEventArgs eventArgs, bool bApplyTranslate, bool bApplyRotate, bool bApplyMatrixToRenderTransform)
        {
            Point ptRatio = GetInteractionTechniqueRotateAndTranslateInertiaCenterRatio(element);
            Point ptCenter;

            if ((Math.Abs(ptRatio.X) > EPSILON) && (Math.Abs(ptRatio.Y) > EPSILON))
            {
                ptCenter = new Point(element.ActualWidth * ptRatio.X, element.ActualHeight * ptRatio.Y);
            }
            else
            {
                ptCenter = new Point(element.ActualWidth * 0.5, element.ActualHeight * 0.5);
            }

            return (ApplyInteractionTechniqueRotateAndTranslateToFrameworkElement(element, eventArgs, bApplyTranslate, bApplyRotate, ptCenter, GetInteractionTechniqueRotateAndTranslateTranslationOnlyAreaRatio(element), bApplyMatrixToRenderTransform));
        }
        /// <summary>
        /// Turns one moving touch point into a translation plus a rotation about a pivot. The
        /// previous point is the current point minus the translation delta; if it falls inside an
        /// ellipse of relative radius fTranslationOnlyAreaRelativeRadius / 2 around the center,
        /// only translation is applied. Otherwise the angle between the pivot-to-previous and
        /// pivot-to-current vectors becomes the rotation. Without affine data, coordinates or a
        /// UIElement parent, an identity MatrixTransform is returned and the element is left
        /// untouched.
        /// </summary>
        public static MatrixTransform ApplyInteractionTechniqueRotateAndTranslateToFrameworkElement(FrameworkElement element, MultitouchGestureEventArgs eventArgs, bool bApplyTranslate, bool bApplyRotate, Point ptRelativeCenterOfInertia, double fTranslationOnlyAreaRelativeRadius, bool bApplyMatrixToRenderTransform)
        {
            if (eventArgs.HasAffineTransformation2D() && eventArgs.HasCoordinates2D())
            {
                // All point math happens in the parent's coordinate space, so an element whose
                // visual parent is not a UIElement cannot be handled.
                UIElement parent = VisualTreeHelper.GetParent(element) as UIElement;
                if (parent != null)
                {
                    // The element-local center mapped into parent coordinates through the current
                    // render transform; this is the pivot for the angle calculation.
                    Point ptRenderTransformOriginAbsoluteInParentCoordinates = element.TranslatePoint(ptRelativeCenterOfInertia, parent);
                    double fAngle = 0.0;

                    #region Gets angle
                    double fX = eventArgs.Coordinates2D.fX;
                    double fY = eventArgs.Coordinates2D.fY;

                    double fTranslation_Tx = eventArgs.AffineTransformation2D.fTx;
                    double fTranslation_Ty = eventArgs.AffineTransformation2D.fTy;

                    // Coordinates2D is treated as the current touch point in parent coordinates,
                    // so subtracting this event's translation recovers where the point was before
                    // the move.
                    double fPreviousX = fX - fTranslation_Tx;
                    double fPreviousY = fY - fTranslation_Ty;

                    // Mapping back into element space undoes the current render transform, so the
                    // translation-only area stays attached to the element after it has been
                    // rotated or moved.
                    Point ptPrevious = parent.TranslatePoint(new Point(fPreviousX, fPreviousY), element);
                    double dPreviousX = ptPrevious.X - ptRelativeCenterOfInertia.X;
                    double dPreviousY = ptPrevious.Y - ptRelativeCenterOfInertia.Y;
                    if ((Math.Abs(element.ActualWidth) > EPSILON_SIZE) && (Math.Abs(element.ActualHeight) > EPSILON_SIZE))
                    {
                        // Normalizing by width and height turns the area into an ellipse matching
                        // the element's proportions. Example: 200 by 100 element, center (100,
                        // 50), ratio 0.85 gives a threshold of 0.85²/4 ≈ 0.1806; a previous point
                        // at (180, 50) gives 0.4² = 0.16, translation only, while (190, 50) gives
                        // 0.45² = 0.2025 and rotation stays on.
                        double dPowerX = Math.Pow(dPreviousX / element.ActualWidth, 2.0);
                        double dPowerY = Math.Pow(dPreviousY / element.ActualHeight, 2.0);
                        if ((dPowerX + dPowerY) <= (Math.Pow(fTranslationOnlyAreaRelativeRadius, 2.0) / 4.0))
                        {
                            // Don't rotate, translation only (by default the MS rotate&translate behavior
                            bApplyRotate = false;
                        }
                    }
                    else
                    {
                        // no rotate then, because of dividing by zero in the situation above
                        bApplyRotate = false;
                    }

                    // The angle is computed only when rotation survives the area test; otherwise
                    // fAngle stays 0.
                    if (bApplyRotate)
                    {
                        double dDistancePreviousMouseEventPointToCenterOfInertia = Math.Sqrt(((fPreviousX - ptRenderTransformOriginAbsoluteInParentCoordinates.X) * (fPreviousX - ptRenderTransformOriginAbsoluteInParentCoordinates.X)) + ((fPreviousY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y) * (fPreviousY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y)));
                        double dDistanceToCenterOfInertia = Math.Sqrt(((fX - ptRenderTransformOriginAbsoluteInParentCoordinates.X) * (fX - ptRenderTransformOriginAbsoluteInParentCoordinates.X)) + ((fY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y) * (fY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y)));

                        // If either point lies on the pivot the angle is undefined, so fAngle
                        // stays 0 and the rotation added below is a zero-degree no-op.
                        if ((Math.Abs(dDistancePreviousMouseEventPointToCenterOfInertia) > EPSILON) && (Math.Abs(dDistanceToCenterOfInertia) > EPSILON))
                        {
                            double dScalarProduct = ((fX - ptRenderTransformOriginAbsoluteInParentCoordinates.X) * (fPreviousX - ptRenderTransformOriginAbsoluteInParentCoordinates.X)) + ((fY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y) * (fPreviousY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y));
                            double CosAngle = dScalarProduct / (dDistancePreviousMouseEventPointToCenterOfInertia * dDistanceToCenterOfInertia);
                            // Rounding can push the cosine slightly outside [-1, 1], where
                            // Math.Acos would return NaN.
                            if (CosAngle > 1.0)
                            {
                                CosAngle = 1.0;
                            }
                            else if (CosAngle < -1.0)
                            {
                                CosAngle = -1.0;
                            }
                            // Acos only yields 0 to π, so the direction comes from the cross
                            // product sign. Example: pivot (0, 0), previous (10, 0), current (0,
                            // 10): the dot product is 0, giving π/2, and the cross term 0·0 -
                            // 10·10 = -100 is not positive, so the angle stays +90 degrees,
                            // clockwise on screen since WPF's y axis points down.
                            fAngle = Math.Acos(CosAngle);
                            double dZComponentOfCrossProduct = ((fX - ptRenderTransformOriginAbsoluteInParentCoordinates.X) * (fPreviousY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y)) - ((fPreviousX - ptRenderTransformOriginAbsoluteInParentCoordinates.X) * (fY - ptRenderTransformOriginAbsoluteInParentCoordinates.Y));
                            if (dZComponentOfCrossProduct > 0.0)
                            {
                                fAngle = -fAngle;
                            }
                        }
                    }
                    #endregion Gets angle

                    // Same accumulation as the other path: the existing transform first, then this
                    // event's deltas.
                    Transform previousTransform = element.RenderTransform;
                    TransformGroup transformGroup = new TransformGroup();
                    if (previousTransform != null)
                    {
                        transformGroup.Children.Add(previousTransform);
                    }

                    #region Translate
                    if (bApplyTranslate)
                    {
                        TranslateTransform translateTransform = new TranslateTransform();
                        translateTransform.X = fTranslation_Tx;
                        translateTransform.Y = fTranslation_Ty;
                        transformGroup.Children.Add(translateTransform);
                    }
                    #endregion Translate

                    #region Rotate
                    if (bApplyRotate)
                    {
                        RotateTransform rotateTransform = new RotateTransform();
                        // When the element also moves, rotating about the current touch point
                        // keeps the grabbed spot under the finger; otherwise the element turns
                        // about its pivot.
                        if (bApplyTranslate)
                        {
                            rotateTransform.CenterX = fX;
                            rotateTransform.CenterY = fY;
                        }
                        else
                        {
                            rotateTransform.CenterX = ptRenderTransformOriginAbsoluteInParentCoordinates.X;
                            rotateTransform.CenterY = ptRenderTransformOriginAbsoluteInParentCoordinates.Y;
                        }
                        rotateTransform.Angle = fAngle * 180.0 / Math.PI;

                        transformGroup.Children.Add(rotateTransform);
                    }
                    #endregion Rotate

                    #region Creates & Applies current render transformation
                    // Flattened into one matrix so repeated gesture events do not build nested
                    // transform groups once it is assigned.
                    MatrixTransform matrixTransform = new MatrixTransform();
                    matrixTransform.Matrix = transformGroup.Value;

                    if (bApplyMatrixToRenderTransform)
                    {
                        element.RenderTransform = matrixTransform;
                    }
                    #endregion Creates & Applies current render transformation

                    return (matrixTransform);
                }
            }

            // Reached when the args lack either part or the parent is not a UIElement; the
            // identity matrix leaves a caller-applied transform unchanged.
            return new MatrixTransform();
        }
    }
}
