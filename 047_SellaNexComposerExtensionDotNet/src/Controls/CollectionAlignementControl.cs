/*
 * Draws alignment guides for a collection manipulation manager over an associated visual, while
 * letting clicks pass through to what lies beneath. Setting ViewModel, or loading the control,
 * subscribes to three events: the manager's AlignmentRefreshNeeded, the viewport's ZoomChanged
 * and, when the services locator has the service, the visual guides service's
 * AreDynamicGuidesVisibleChanged. Each handler only calls InvalidateVisual. OnRender then asks the
 * manager for horizontal and vertical lines and strokes them with pens scaled from the associated
 * visual's on-screen scale. Unloaded and Dispose remove the subscriptions through the same
 * OnViewModelChanged path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Composer.Extension.DotNet.Alignment;
using SellaNex.Composer.Extensibility.Services;

namespace SellaNex.Composer.Extension.DotNet.Controls
{
    public class CollectionAlignementControl : Control, IDisposable
    {
        // Stores the view models for designer bindings
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof( CollectionManipulationManager ),
                                                                        typeof(CollectionAlignementControl), new FrameworkPropertyMetadata(null,
                                                                        new PropertyChangedCallback(OnViewModelChanged)));

        /// <summary>
        /// Only values that are both CollectionManipulationManager and
        /// IAlignmentManipulationManager are accepted; any other non-null value makes the change
        /// callback throw.
        /// </summary>
        [Description("Gets or sets the ViewModel property. This dependency property indicates the viewmodel being represented by this control."), Category("CollectionAlignementControl Properties")]
        public CollectionManipulationManager ViewModel
        {
            get { return (CollectionManipulationManager)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Routes every ViewModel change to the instance OnViewModelChanged. The previous value is
        /// the one to detach from and the current property value is the one to attach to.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the various objects to the desired control and models
            CollectionAlignementControl control = (CollectionAlignementControl)d;
            CollectionManipulationManager oldValue = (CollectionManipulationManager)e.OldValue;
            CollectionManipulationManager newValue = control.ViewModel;
            control.OnViewModelChanged(oldValue, newValue);
        }

        public static readonly DependencyProperty AssociatedVisualProperty = DependencyProperty.Register("AssociatedVisual", typeof(FrameworkElement),
                                                                        typeof(CollectionAlignementControl), new FrameworkPropertyMetadata(null,
                                                                        new PropertyChangedCallback(OnAssociatedVisualChanged)));

        /// <summary>
        /// Supplies the screen scale used by ComputeViewModelLineThreshold and gates OnRender,
        /// which draws nothing while this is null or not visible.
        /// </summary>
        [Description("Gets or sets the AssociatedVisual property. This dependency property indicates the control of the visual being manipulated."), Category("CollectionAlignementControl Properties")]
        public FrameworkElement AssociatedVisual
        {
            get { return (FrameworkElement)GetValue(AssociatedVisualProperty); }
            set { SetValue(AssociatedVisualProperty, value); }
        }

        /// <summary>
        /// Forwards to the virtual hook, which is empty in this class, so a new AssociatedVisual
        /// does not by itself call InvalidateVisual.
        /// </summary>
        private static void OnAssociatedVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the various objects to the desired control and models
            CollectionAlignementControl control = (CollectionAlignementControl)d;
            FrameworkElement oldValue = (FrameworkElement)e.OldValue;
            FrameworkElement newValue = control.AssociatedVisual;
            control.OnAssociatedVisualChanged(oldValue, newValue);
        }

        /// <summary>
        /// Resolved from the manager's services locator. It stays null when no such service is
        /// registered, and OnRender then draws no guides.
        /// </summary>
        private IVisualGuidesManagementService m_refVisualGuidesManagementService;

        /// <summary>
        /// Viewport of the current manager. It is set once the handlers are attached and reset to
        /// null when they are removed, which OnLoaded and OnUnloaded test to avoid attaching or
        /// detaching twice.
        /// </summary>
        private SceneViewportVM m_refViewport;

        static CollectionAlignementControl()
        {
            // Makes WPF look up the default style and template keyed by this type rather than the
            // one for Control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CollectionAlignementControl), new FrameworkPropertyMetadata(typeof(CollectionAlignementControl)));
        }

        public CollectionAlignementControl()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            // Hit testing is off, so clicks pass through the drawn guides to the elements beneath.
            IsHitTestVisible = false;
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A ViewModel set before loading is already attached (m_refViewport is set). Only a
            // reload after OnUnloaded attaches again.
            if ((ViewModel != null) && (m_refViewport == null))
                OnViewModelChanged(null, ViewModel);
        }

        /// <summary>
        /// Every event handler is unsubscribed when the control leaves the tree, while the
        /// properties and their bindings are kept so OnLoaded can subscribe again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if ((ViewModel != null) && (m_refViewport != null))
                OnViewModelChanged(ViewModel, null);
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Turns the press into a selection request only when the manager implements
            // ISelectableManipulator; the event is not marked handled.
            if ((ViewModel != null) && (ViewModel is ISelectableManipulator))
                (ViewModel as ISelectableManipulator).RaiseSelectionRequested();
        }

        /// <summary>
        /// Detaches everything tied to the old manager, attaches to the new one, then invalidates
        /// so the guides are redrawn or cleared. Either argument may be null; a non-null argument
        /// of the wrong type throws.
        /// </summary>
        protected void OnViewModelChanged(ManipulationManager oldViewModel, ManipulationManager newViewModel)
        {
            if (oldViewModel != null)
            {
                // The service handler is removed before the type check, so it is released even
                // when the old value is then rejected.
                if (m_refVisualGuidesManagementService != null)
                {
                    m_refVisualGuidesManagementService.AreDynamicGuidesVisibleChanged -= OnDynamicGuidesVisibleChanged;
                    m_refVisualGuidesManagementService = null;
                }

                if ((oldViewModel is CollectionManipulationManager) && (oldViewModel is IAlignmentManipulationManager))
                {
                    if (m_refViewport != null)
                    {
                        m_refViewport.ZoomChanged -= OnViewportZoomChanged;
                        m_refViewport = null;
                    }

                    (oldViewModel as IAlignmentManipulationManager).AlignmentRefreshNeeded -= OnViewModelAlignmentRefreshNeeded;
                }
                else
                    throw new Exception("Invalid viewmodel for this manager control !");
            }

            if (newViewModel != null)
            {
                if ((newViewModel is CollectionManipulationManager) && (newViewModel is IAlignmentManipulationManager))
                {
                    // Reads the property instead of the argument. Every caller here passes the
                    // current ViewModel as the new value, so both refer to the same object.
                    CollectionManipulationManager mngr = this.ViewModel;
                    if (mngr.ServicesLocator.HasService<IVisualGuidesManagementService>())
                    {
                        m_refVisualGuidesManagementService = mngr.ServicesLocator.Resolve<IVisualGuidesManagementService>();
                        m_refVisualGuidesManagementService.AreDynamicGuidesVisibleChanged += OnDynamicGuidesVisibleChanged;
                    }

                    m_refViewport = (newViewModel as CollectionManipulationManager).Viewport;
                    m_refViewport.ZoomChanged += OnViewportZoomChanged;

                    (newViewModel as IAlignmentManipulationManager).AlignmentRefreshNeeded += OnViewModelAlignmentRefreshNeeded;
                }
                else
                    throw new Exception("Invalid viewmodel for this manager control !");
            }

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Guides are drawn only when there is a manager, a visible associated visual, and a
            // guides service that currently reports dynamic guides as visible. Otherwise nothing
            // is drawn beyond the base rendering.
            if ((ViewModel != null) && (ViewModel != null) && (AssociatedVisual != null) && (AssociatedVisual.IsVisible) && (m_refVisualGuidesManagementService != null) && (m_refVisualGuidesManagementService.AreDynamicGuidesVisible))
            {
                CollectionManipulationManager vm = this.ViewModel;

                // Local units per screen pixel of the associated visual: for example 0.5 at a 2x
                // zoom, or 0 when it cannot be measured.
                double lineThreshold = ComputeViewModelLineThreshold();

                List<HorizontalAlignmentLineVM> horiz = new List<HorizontalAlignmentLineVM>();
                List<VerticalAlignmentLineVM> vert = new List<VerticalAlignmentLineVM>();

                (vm as IAlignmentManipulationManager ).ComputeAlignmentLines(lineThreshold > 1 ? (lineThreshold * 1.5) : 1, horiz, vert);

                // The blue pen is one threshold wide and the grey pen 1.5 thresholds wide. At a
                // threshold of 0.5 they are 0.5 and 0.75 units.
                Pen guidePen = new Pen(new SolidColorBrush(Color.FromRgb(115, 222, 255)), lineThreshold);
                Pen guidePenBefore = new Pen(new SolidColorBrush(Color.FromArgb(128, 128, 128, 128)), lineThreshold * 1.5);

                // Each horizontal guide is a line at VerticalPosition from HorizontalLineStart to
                // HorizontalLineEnd. It also gets vertical ticks through Reference and Target that
                // reach 7 thresholds above and below.
                foreach (var guide in horiz)
                {
                    Point guideStart = new Point(guide.HorizontalLineStart, guide.VerticalPosition);
                    Point guideEnd = new Point(guide.HorizontalLineEnd, guide.VerticalPosition);

                    Point refStart = new Point(guide.Reference.X, guide.Reference.Y - lineThreshold*7);
                    Point refEnd = new Point(guide.Reference.X, guide.Reference.Y + lineThreshold * 7);
                    Point targetStart = new Point(guide.Target.X, guide.Target.Y - lineThreshold * 7);
                    Point targetEnd = new Point(guide.Target.X, guide.Target.Y + lineThreshold * 7);

                    // All grey strokes are drawn first and the blue ones over them, leaving a grey
                    // edge around each blue line.
                    drawingContext.DrawLine(guidePenBefore, refStart, refEnd);
                    drawingContext.DrawLine(guidePenBefore, targetStart, targetEnd);
                    drawingContext.DrawLine(guidePenBefore, guideStart, guideEnd);
                    drawingContext.DrawLine(guidePen, refStart, refEnd);
                    drawingContext.DrawLine(guidePen, targetStart, targetEnd);
                    drawingContext.DrawLine(guidePen, guideStart, guideEnd);
                }

                // Vertical guides mirror the horizontal case: the line runs along
                // HorizontalPosition and the ticks through Reference and Target are horizontal.
                foreach (var guide in vert)
                {
                    Point guideStart = new Point(guide.HorizontalPosition, guide.VerticalLineStart);
                    Point guideEnd = new Point(guide.HorizontalPosition, guide.VerticalLineEnd);

                    Point refStart = new Point(guide.Reference.X - lineThreshold * 7, guide.Reference.Y);
                    Point refEnd = new Point(guide.Reference.X + lineThreshold * 7, guide.Reference.Y);
                    Point targetStart = new Point(guide.Target.X - lineThreshold * 7, guide.Target.Y);
                    Point targetEnd = new Point(guide.Target.X + lineThreshold * 7, guide.Target.Y);

                    drawingContext.DrawLine(guidePenBefore, refStart, refEnd);
                    drawingContext.DrawLine(guidePenBefore, targetStart,targetEnd);
                    drawingContext.DrawLine(guidePenBefore, guideStart, guideEnd);
                    drawingContext.DrawLine(guidePen, refStart, refEnd);
                    drawingContext.DrawLine(guidePen, targetStart, targetEnd);
                    drawingContext.DrawLine(guidePen, guideStart, guideEnd);
                }
            }
        }

        /// <summary>
        /// Measures how far 100 local units along the associated visual's Y axis travel on screen.
        /// diff2D is screen pixels per local unit, and its inverse is returned.
        /// </summary>
        protected double ComputeViewModelLineThreshold()
        {
            double res = 0;

            // PointToScreen throws when the visual is not connected to a presentation source. The
            // catch then leaves the result at 0, which gives zero-width pens.
            try
            {
                if ( (AssociatedVisual != null) && (this.ViewModel != null) )
                {
                    Point screen1 = AssociatedVisual.PointToScreen(new Point(0, 0));
                    Point screen2 = AssociatedVisual.PointToScreen(new Point(0, 100));

                    // Example: at a uniform 2x scale, (0,0) and (0,100) land 200 pixels apart, so
                    // diff2D is 2 and the result is 0.5. At a 0.5x scale the result is 2.
                    double diff2D = Math.Sqrt((screen2.X - screen1.X) * (screen2.X - screen1.X) + (screen2.Y - screen1.Y) * (screen2.Y - screen1.Y)) / 100;
                    res = 1 / diff2D;
                }
            }
            catch (Exception)
            {

            }

            return res;
        }

        /// <summary>
        /// This handler and the two below only invalidate, so every redraw recomputes the lines in
        /// OnRender.
        /// </summary>
        private void OnDynamicGuidesVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            InvalidateVisual();
        }

        protected void OnViewportZoomChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double> args)
        {
            InvalidateVisual();
        }

        protected void OnViewModelAlignmentRefreshNeeded(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Extension hook for subclasses, called on each AssociatedVisual change with the old and
        /// new values.
        /// </summary>
        protected virtual void OnAssociatedVisualChanged(FrameworkElement oldAssociatedVisual, FrameworkElement newAssociatedVisual)
        {

        }

        /// <summary>
        /// Clearing ViewModel runs the change callback, which removes the manager, viewport and
        /// service subscriptions. Clearing AssociatedVisual stops OnRender from drawing.
        /// </summary>
        public virtual void Dispose()
        {
            this.ViewModel = null;
            this.AssociatedVisual = null;
        }
    }
}
