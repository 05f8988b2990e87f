/*
 * Touch-driven magnifier for a FrameworkElement. Once the element is loaded, a VisualBrush of it
 * is published in the read-only MagnifiedBrush. A single touch creates an
 * IFWMagnifyingGlassAdorner from a data template. Each move then narrows the brush's Viewbox to
 * the area under the finger and shifts the adorner's content so the glass sits above the touch
 * point. The zoom factor and glass size together decide how large that area is. Lifting the last
 * touch, deactivating the touch device or detaching the behavior removes the adorner again, and
 * m_refMagnifyingGlassAdorner is the state all these paths share.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Interactivity;

using SellaNex.Controls.Advanced.Adorners;


namespace SellaNex.Controls.Behaviors
{
    public class IFWMagnifyBehavior : Behavior< FrameworkElement >
    {
        #region Generic properties

        #region MagnifiedAreaWidth

            /// <summary>
            /// Width in element units of the region shown inside the glass, recomputed by
            /// UpdateMagnifiedAreaSize on every viewbox update. It is read-only to outside callers,
            /// who can only bind to it.
            /// </summary>
            public double MagnifiedAreaWidth
            {
                get { return (double)GetValue(MagnifiedAreaWidthProperty); }
            }

            protected void SetMagnifiedAreaWidth(double value)
            {
                SetValue(MagnifiedAreaWidthPropertyKey, value);
            }

            /// <summary>
            /// The key stays private, so only this class and subclasses, through the protected
            /// setter, can write the value.
            /// </summary>
            private static readonly DependencyPropertyKey MagnifiedAreaWidthPropertyKey =
                DependencyProperty.RegisterReadOnly("MagnifiedAreaWidth", typeof(double), typeof(IFWMagnifyBehavior),
                                                    new FrameworkPropertyMetadata(0.0));

            public static readonly DependencyProperty MagnifiedAreaWidthProperty = MagnifiedAreaWidthPropertyKey.DependencyProperty;

        #endregion

        #region MagnifiedAreaHeight

            /// <summary>
            /// Height counterpart of MagnifiedAreaWidth, also derived from glass height divided by
            /// ZoomFactor.
            /// </summary>
            public double MagnifiedAreaHeight
            {
                get { return (double)GetValue(MagnifiedAreaHeightProperty); }
            }

            protected void SetMagnifiedAreaHeight(double value)
            {
                SetValue(MagnifiedAreaHeightPropertyKey, value);
            }

            private static readonly DependencyPropertyKey MagnifiedAreaHeightPropertyKey =
                DependencyProperty.RegisterReadOnly("MagnifiedAreaHeight", typeof(double), typeof(IFWMagnifyBehavior),
                                                    new FrameworkPropertyMetadata(0.0));

            public static readonly DependencyProperty MagnifiedAreaHeightProperty = MagnifiedAreaHeightPropertyKey.DependencyProperty;

        #endregion

        #region MagnifiedBrush

            /// <summary>
            /// Brush that paints the associated element itself. It stays null until the element has
            /// loaded, and UpdateVisualBrushViewbox does nothing while it is null.
            /// </summary>
            public VisualBrush MagnifiedBrush
            {
                get { return (VisualBrush)GetValue(MagnifiedBrushProperty); }
            }

            protected void SetMagnifiedBrush(VisualBrush value)
            {
                SetValue(MagnifiedBrushPropertyKey, value);
            }

            private static readonly DependencyPropertyKey MagnifiedBrushPropertyKey =
                DependencyProperty.RegisterReadOnly("MagnifiedBrush", typeof(VisualBrush), typeof(IFWMagnifyBehavior),
                                                    new FrameworkPropertyMetadata(null, OnMagnifiedBrushChanged));

            public static readonly DependencyProperty MagnifiedBrushProperty = MagnifiedBrushPropertyKey.DependencyProperty;

            /// <summary>
            /// Static callbacks in this class forward to a protected virtual method that has an
            /// empty body here, so subclasses can react to a change.
            /// </summary>
            private static void OnMagnifiedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                IFWMagnifyBehavior target = ((IFWMagnifyBehavior)d);
                VisualBrush oldMagnifiedBrush = (VisualBrush)e.OldValue;
                VisualBrush newMagnifiedBrush = target.MagnifiedBrush;
                target.OnMagnifiedBrushChanged(oldMagnifiedBrush, newMagnifiedBrush);
            }

            protected virtual void OnMagnifiedBrushChanged(VisualBrush oldMagnifiedBrush, VisualBrush newMagnifiedBrush)
            {

            }

        #endregion

        #region AdornerLayerElement

            /// <summary>
            /// Optional element whose adorner layer hosts the glass. When it is null the associated
            /// element is used, both for creating the adorner and for positioning it.
            /// </summary>
            public FrameworkElement AdornerLayerElement
            {
                get { return (FrameworkElement)GetValue(AdornerLayerElementProperty); }
                set { SetValue(AdornerLayerElementProperty, value); }
            }

            public static readonly DependencyProperty AdornerLayerElementProperty =
                DependencyProperty.Register("AdornerLayerElement", typeof(FrameworkElement), typeof(IFWMagnifyBehavior),
                                            new FrameworkPropertyMetadata(null, OnAdornerLayerElementChanged));

            private static void OnAdornerLayerElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                IFWMagnifyBehavior target = ((IFWMagnifyBehavior)d);
                FrameworkElement oldAdornerLayerElement = (FrameworkElement)e.OldValue;
                FrameworkElement newAdornerLayerElement = target.AdornerLayerElement;
                target.OnAdornerLayerElementChanged(oldAdornerLayerElement, newAdornerLayerElement);
            }

            protected virtual void OnAdornerLayerElementChanged(FrameworkElement oldAdornerLayerElement, FrameworkElement newAdornerLayerElement)
            {

            }

        #endregion

        #region MagnifyingGlassWidth

            /// <summary>
            /// Glass width in the adorned element's units, 100 by default. It centres the glass
            /// horizontally in MoveAdorner and, divided by ZoomFactor, sets the magnified area's
            /// width.
            /// </summary>
            public double MagnifyingGlassWidth
            {
                get { return (double)GetValue(MagnifyingGlassWidthProperty); }
                set { SetValue(MagnifyingGlassWidthProperty, value); }
            }

            public static readonly DependencyProperty MagnifyingGlassWidthProperty =
                DependencyProperty.Register("MagnifyingGlassWidth", typeof(double), typeof(IFWMagnifyBehavior),
                                            new FrameworkPropertyMetadata(100.0, OnMagnifyingGlassWidthChanged));

            private static void OnMagnifyingGlassWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                IFWMagnifyBehavior target = ((IFWMagnifyBehavior)d);
                double oldMagnifyingGlassWidth = (double)e.OldValue;
                double newMagnifyingGlassWidth = target.MagnifyingGlassWidth;
                target.OnMagnifyingGlassWidthChanged(oldMagnifyingGlassWidth, newMagnifyingGlassWidth);
            }

            protected virtual void OnMagnifyingGlassWidthChanged(double oldMagnifyingGlassWidth, double newMagnifyingGlassWidth)
            {

            }

        #endregion

        #region MagnifyingGlassHeight

            /// <summary>
            /// Glass height, 100 by default. It lifts the glass above the touch in MoveAdorner and,
            /// divided by ZoomFactor, sets the magnified area's height.
            /// </summary>
            public double MagnifyingGlassHeight
            {
                get { return (double)GetValue(MagnifyingGlassHeightProperty); }
                set { SetValue(MagnifyingGlassHeightProperty, value); }
            }

            public static readonly DependencyProperty MagnifyingGlassHeightProperty =
                DependencyProperty.Register("MagnifyingGlassHeight", typeof(double), typeof(IFWMagnifyBehavior),
                                            new FrameworkPropertyMetadata(100.0, OnMagnifyingGlassHeightChanged));

            private static void OnMagnifyingGlassHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                IFWMagnifyBehavior target = ((IFWMagnifyBehavior)d);
                double oldMagnifyingGlassHeight = (double)e.OldValue;
                double newMagnifyingGlassHeight = target.MagnifyingGlassHeight;
                target.OnMagnifyingGlassHeightChanged(oldMagnifyingGlassHeight, newMagnifyingGlassHeight);
            }

            protected virtual void OnMagnifyingGlassHeightChanged(double oldMagnifyingGlassHeight, double newMagnifyingGlassHeight)
            {

            }

        #endregion

        #region MagnifyingGlassTemplate

            /// <summary>
            /// Template for the glass content. When it is null, AttachMagnifyingGlassAdorner falls
            /// back to a resource looked up by key.
            /// </summary>
            public DataTemplate MagnifyingGlassTemplate
            {
                get { return (DataTemplate)GetValue(MagnifyingGlassTemplateProperty); }
                set { SetValue(MagnifyingGlassTemplateProperty, value); }
            }

            public static readonly DependencyProperty MagnifyingGlassTemplateProperty =
                DependencyProperty.Register("MagnifyingGlassTemplate", typeof(DataTemplate), typeof(IFWMagnifyBehavior),
                                            new FrameworkPropertyMetadata(null, OnMagnifyingGlassTemplateChanged));

            private static void OnMagnifyingGlassTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                IFWMagnifyBehavior target = ((IFWMagnifyBehavior)d);
                DataTemplate oldMagnifyingGlassTemplate = (DataTemplate)e.OldValue;
                DataTemplate newMagnifyingGlassTemplate = target.MagnifyingGlassTemplate;
                target.OnMagnifyingGlassTemplateChanged(oldMagnifyingGlassTemplate, newMagnifyingGlassTemplate);
            }

            protected virtual void OnMagnifyingGlassTemplateChanged(DataTemplate oldMagnifyingGlassTemplate, DataTemplate newMagnifyingGlassTemplate)
            {

            }

        #endregion

        #region ZoomFactor

            /// <summary>
            /// Magnification ratio, 2 by default. With a 100 by 100 glass and zoom 2, a 50 by 50
            /// area of the element fills the glass.
            /// </summary>
            public Double ZoomFactor
            {
                get { return (Double)GetValue(ZoomFactorProperty); }
                set { SetValue(ZoomFactorProperty, value); }
            }

            public static readonly DependencyProperty ZoomFactorProperty =
                DependencyProperty.Register("ZoomFactor", typeof(Double), typeof(IFWMagnifyBehavior),
                                            new FrameworkPropertyMetadata(2.0D, OnZoomFactorChanged, CoerceZoomFactor));

            private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                IFWMagnifyBehavior target = ((IFWMagnifyBehavior)d);
                Double oldZoomFactor = (Double)e.OldValue;
                Double newZoomFactor = target.ZoomFactor;
                target.OnZoomFactorChanged(oldZoomFactor, newZoomFactor);
            }

            protected virtual void OnZoomFactorChanged(Double oldZoomFactor, Double newZoomFactor)
            {

            }

            /// <summary>
            /// Keeps the zoom at 1 or above, which also keeps the divisions in
            /// UpdateMagnifiedAreaSize finite and positive.
            /// </summary>
            private static object CoerceZoomFactor(DependencyObject d, object value)
            {
                IFWMagnifyBehavior magnify = ((IFWMagnifyBehavior)d);
                Double doubleValue = (Double)value;

                // A value below 1 is refused by returning the current effective zoom. For example,
                // setting 0.5 while the zoom is 2 leaves it at 2.
                return doubleValue >= 1 ? doubleValue : magnify.ZoomFactor;
            }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Touch handlers go on the preview events, so the magnifier sees touches before the
        /// element's own handlers do.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewTouchDown += OnPreviewTouchDown;
            AssociatedObject.PreviewTouchMove += OnPreviewTouchMove;
            AssociatedObject.PreviewTouchUp += OnPreviewTouchUp;

            // A VisualBrush of an element that has not loaded yet has nothing to render, so
            // creating the brush is deferred to Loaded in that case.
            if (this.AssociatedObject.IsLoaded)
            {
                VisualBrush visualBrush = new VisualBrush(this.AssociatedObject);
                visualBrush.Stretch = Stretch.Uniform;
                this.SetMagnifiedBrush(visualBrush);
            }
            else
            {
                this.AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            }

        }

        /// <summary>
        /// Removing the adorner here keeps a glass from being left on screen if the behavior is
        /// removed during a touch.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.PreviewTouchDown -= OnPreviewTouchDown;
            AssociatedObject.PreviewTouchMove -= OnPreviewTouchMove;
            AssociatedObject.PreviewTouchUp -= OnPreviewTouchUp;

            DetachMagnifyingGlassAdorner();
        }

        /// <summary>
        /// The glass currently shown, or null. It is set by AttachMagnifyingGlassAdorner and
        /// cleared by DetachMagnifyingGlassAdorner, and MoveAdorner checks it before use.
        /// </summary>
        protected IFWMagnifyingGlassAdorner m_refMagnifyingGlassAdorner = null;

        protected virtual void AttachMagnifyingGlassAdorner()
        {

            DataTemplate refDataTemplate = this.MagnifyingGlassTemplate;

            if (refDataTemplate == null)
            {
                // TryFindResource searches up from the associated element through the application
                // resources. When no DataTemplate is found, the adorner is built with a null
                // template.
                refDataTemplate = this.AssociatedObject.TryFindResource("MagnifyBehaviorDataTemplate") as DataTemplate;
            }

            if (this.AdornerLayerElement != null)
            {
                // The behavior passes itself to the adorner, so the glass template can presumably
                // bind to MagnifiedBrush and the size properties.
                this.m_refMagnifyingGlassAdorner = new IFWMagnifyingGlassAdorner(this.AdornerLayerElement, null, this, refDataTemplate);
            }
            else
            {
                this.m_refMagnifyingGlassAdorner = new IFWMagnifyingGlassAdorner(this.AssociatedObject, null, this, refDataTemplate);
            }
        }

        protected virtual void DetachMagnifyingGlassAdorner()
        {
            // The null check lets touch up, device deactivation and detaching all call this
            // without coordinating, so only the first call does any work.
            if (this.m_refMagnifyingGlassAdorner != null)
            {
                this.m_refMagnifyingGlassAdorner.Detach();
                this.m_refMagnifyingGlassAdorner = null;
            }
        }

        void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            // The glass appears only while exactly one touch is over the element, so a second
            // finger does not create a second adorner.
            if (AssociatedObject.TouchesOver.Count() == 1)
            {
                // add the Deactivated event on the TouchDevice in order to detach the 
                // MagnifyingGlassAdorner even when the touchScreen don't respond
                e.TouchDevice.Deactivated += OnTouchDevice_Deactivated;

                this.AttachMagnifyingGlassAdorner();

                // This point is taken relative to the associated element because the brush Viewbox
                // is expressed as fractions of that element's size.
                Point pt = e.GetTouchPoint(this.AssociatedObject).Position;
                this.UpdateVisualBrushViewbox(pt);


                FrameworkElement refAdornedElement = this.AssociatedObject;
                if (this.AdornerLayerElement != null)
                {
                    refAdornedElement = this.AdornerLayerElement;
                }

                // The glass is positioned in the adorned element's coordinates, which differ from
                // the associated element's when AdornerLayerElement is set.
                Point ptTouch = e.GetTouchPoint(refAdornedElement).Position;
                Rect rctTouch = e.GetTouchPoint(refAdornedElement).Bounds;

                this.MoveAdorner(ptTouch, rctTouch);
            }
        }

        void OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            // Moves are tracked only while one touch is over the element. With two fingers, the
            // glass stays where it last was.
            if (AssociatedObject.TouchesOver.Count() == 1)
            {
                Point pt = e.GetTouchPoint(this.AssociatedObject).Position;
                this.UpdateVisualBrushViewbox(pt);


                FrameworkElement refAdornedElement = this.AssociatedObject;
                if (this.AdornerLayerElement != null)
                {
                    refAdornedElement = this.AdornerLayerElement;
                }

                Point ptTouch = e.GetTouchPoint(refAdornedElement).Position;
                Rect rctTouch = e.GetTouchPoint(refAdornedElement).Bounds;

                this.MoveAdorner(ptTouch, rctTouch);
            }
        }

        void OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            // The detach happens only when one touch is reported over the element at touch up.
            if (AssociatedObject.TouchesOver.Count() == 1)
            {
                DetachMagnifyingGlassAdorner();
            }
        }

        /// <summary>
        /// It unsubscribes itself first, so each touch device triggers this detach only once.
        /// </summary>
        void OnTouchDevice_Deactivated(object sender, EventArgs e)
        {
            TouchDevice refTouchDevice = sender as TouchDevice;
            refTouchDevice.Deactivated -= OnTouchDevice_Deactivated;
            DetachMagnifyingGlassAdorner();
        }

        void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Same brush setup as the already-loaded path in OnAttached. Uniform stretch keeps the
            // magnified area from distorting when the glass shape differs from it.
            VisualBrush visualBrush = new VisualBrush(this.AssociatedObject);
            visualBrush.Stretch = Stretch.Uniform;
            this.SetMagnifiedBrush(visualBrush);
        }

        /// <summary>
        /// The render transform moves the glass content rather than the adorner. A new transform is
        /// built per call, and the call is ignored until the adorner exists and has content.
        /// </summary>
        protected void MoveAdorner(Point ptTouchPosition, Rect rctTouchBounds)
        {
            TranslateTransform tanslateTransform = new TranslateTransform();
            // This subtracts half the glass width to centre it over the finger. For example, a
            // touch at X 200 with a 100 wide glass gives X 150.
            tanslateTransform.X = ptTouchPosition.X - this.MagnifyingGlassWidth / 2.0;
            // This lifts the glass by its full height plus half the touch contact height, so the
            // finger does not cover it. For example, a touch at Y 100 with a 100 tall glass and a
            // 20 tall contact gives Y -10.
            tanslateTransform.Y = ptTouchPosition.Y - this.MagnifyingGlassHeight - rctTouchBounds.Height / 2.0;

            if (this.m_refMagnifyingGlassAdorner != null && this.m_refMagnifyingGlassAdorner.Content != null)
            {
                this.m_refMagnifyingGlassAdorner.Content.RenderTransform = tanslateTransform;
            }
        }

        /// <summary>
        /// Dividing by ZoomFactor makes the shown area smaller as zoom grows. For example, 100
        /// divided by 4 shows a 25 unit region.
        /// </summary>
        protected void UpdateMagnifiedAreaSize()
        {
            this.SetMagnifiedAreaWidth(this.MagnifyingGlassWidth / this.ZoomFactor);
            this.SetMagnifiedAreaHeight(this.MagnifyingGlassHeight / this.ZoomFactor);
        }

        /// <summary>
        /// Converts the touch point into a relative Viewbox centred on it, since VisualBrush
        /// Viewbox units default to fractions of the brush source's bounds.
        /// </summary>
        protected virtual void UpdateVisualBrushViewbox(Point ptTouchPosition)
        {
            if (this.MagnifiedBrush != null)
            {
                this.UpdateMagnifiedAreaSize();

                // For example, a 400 by 200 element touched at (200, 100), with a 50 by 50 area,
                // gives a Viewbox of (0.4375, 0.375, 0.125, 0.25). Near the edges the box can
                // extend past 0 or 1.
                this.MagnifiedBrush.Viewbox = new Rect(
                    ((ptTouchPosition.X - this.MagnifiedAreaWidth / 2.0) / this.AssociatedObject.ActualWidth),
                    ((ptTouchPosition.Y - this.MagnifiedAreaHeight / 2.0) / this.AssociatedObject.ActualHeight),
                    (this.MagnifiedAreaWidth / this.AssociatedObject.ActualWidth),
                    (this.MagnifiedAreaHeight / this.AssociatedObject.ActualHeight));
            }
        }

        #endregion

    }
}
