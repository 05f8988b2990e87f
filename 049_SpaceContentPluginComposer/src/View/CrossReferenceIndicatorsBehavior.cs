/*
 * Gives an indicator a hover effect and a delayed popup. Entering IndicatorHost or Popup swaps
 * IndicatorImage for IndicatorImageOver, and leaving swaps them back. Entering also starts a 300
 * ms display timer; if the host is still under the mouse when it fires, the popup opens and a 10
 * ms timer polls the mouse position. Once the mouse is outside both the host and the popup
 * content, polling stops and a 400 ms hide timer closes the popup. The three timer fields hold
 * this state, and the mouse handlers are added on Loaded and removed on Unloaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace SpaceContent.Plugin.Composer.View
{

    /// <summary>
    /// Behavior that monitors its <see cref="Behavior{T}.AssociatedObject"/> then manage indicators displaying.
    /// </summary>
    internal class CrossReferenceIndicatorsBehavior : Behavior<FrameworkElement>
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the IndicatorHost dependency property
        /// </summary>
        public static readonly DependencyProperty IndicatorHostProperty =
            DependencyProperty.Register("IndicatorHost", typeof(Panel), typeof(CrossReferenceIndicatorsBehavior),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the IndicatorHost. This is a dependency property.
        /// </summary>
        /// <value></value>
        public Panel IndicatorHost
        {
            get { return (Panel)GetValue(IndicatorHostProperty); }
            set { SetValue(IndicatorHostProperty, value); }
        }

        /// <summary>
        /// Identifies the Image dependency property
        /// </summary>
        public static readonly DependencyProperty IndicatorImageProperty =
            DependencyProperty.Register("IndicatorImage", typeof(Image), typeof(CrossReferenceIndicatorsBehavior),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the IndicatorImage image. This is a dependency property.
        /// </summary>
        /// <value></value>
        public Image IndicatorImage
        {
            get { return (Image)GetValue(IndicatorImageProperty); }
            set { SetValue(IndicatorImageProperty, value); }
        }

        /// <summary>
        /// Identifies the ImageOver dependency property
        /// </summary>
        public static readonly DependencyProperty IndicatorImageOverProperty =
            DependencyProperty.Register("IndicatorImageOver", typeof(Image), typeof(CrossReferenceIndicatorsBehavior),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the IndicatorImageOver image. This is a dependency property.
        /// </summary>
        /// <value></value>
        public Image IndicatorImageOver
        {
            get { return (Image)GetValue(IndicatorImageOverProperty); }
            set { SetValue(IndicatorImageOverProperty, value); }
        }

        /// <summary>
        /// Identifies the Popup dependency property
        /// </summary>
        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register("Popup", typeof(System.Windows.Controls.Primitives.Popup), typeof(CrossReferenceIndicatorsBehavior),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Popup. This is a dependency property.
        /// </summary>
        /// <value></value>
        public System.Windows.Controls.Primitives.Popup Popup
        {
            get { return (System.Windows.Controls.Primitives.Popup)GetValue(PopupProperty); }
            set { SetValue(PopupProperty, value); }
        }

        #endregion // Dependency Properties

        #region Behavior overrides

        /// <summary>
        /// This method is called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the AssociatedObject.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject != null)
            {
                // Mouse handlers on IndicatorHost and Popup are only wired through these events,
                // so only the values present when Loaded fires are hooked; setting either property
                // later does not rewire them.
                this.AssociatedObject.Loaded += OnLoaded;
                this.AssociatedObject.Unloaded += OnUnloaded;
            }
        }

        /// <summary>
        /// This method is called after the behavior is Detached from an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to unhook functionality from the AssociatedObject.</remarks>

        protected override void OnDetaching()
        {
            if (this.AssociatedObject != null)
            {
                // Only the Loaded and Unloaded hooks are removed here; the mouse handlers on the
                // host and popup are dropped in OnUnloaded.
                this.AssociatedObject.Loaded -= OnLoaded;
                this.AssociatedObject.Unloaded -= OnUnloaded;
            }

            base.OnDetaching();
        }

        #endregion // Behavior overrides

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.IndicatorHost != null)
            {
                // Host and popup share the same handlers, so hovering either one counts as
                // hovering the indicator.
                this.IndicatorHost.MouseEnter += OnMouseEnter;
                this.IndicatorHost.MouseLeave += OnMouseLeave;
            }
            if (this.Popup != null)
            {
                this.Popup.MouseEnter += OnMouseEnter;
                this.Popup.MouseLeave += OnMouseLeave;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.IndicatorHost != null)
            {
                this.IndicatorHost.MouseEnter -= OnMouseEnter;
                this.IndicatorHost.MouseLeave -= OnMouseLeave;
            }
            if (this.Popup != null)
            {
                this.Popup.MouseEnter -= OnMouseEnter;
                this.Popup.MouseLeave -= OnMouseLeave;
            }
            // The position timer exists only after the popup has been opened, so stopping it here
            // also closes the popup.
            if (this.m_refPositionTimer != null)
            {
                this.m_refPositionTimer.Tick -= this.OnCheckMousePositionTimer;
                this.m_refPositionTimer.Stop();
                this.m_refPositionTimer = null;
                if (this.Popup != null)
                {
                    this.Popup.IsOpen = false;
                }
            }
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The normal image is made fully transparent rather than collapsed, so it keeps its
            // layout space while the over image is shown.
            if (this.IndicatorImageOver != null)
            {
                this.IndicatorImageOver.Visibility = Visibility.Visible;
            }
            if (this.IndicatorImage != null)
            {
                this.IndicatorImage.Opacity = 0.0;
            }

            // At most one show or hide cycle runs at a time. While the popup is open, or a display
            // or hide timer is pending, hovering only changes the images. Without a Popup no
            // display is scheduled.
            if (this.Popup != null && !this.Popup.IsOpen && this.m_refDisplayTimer == null && this.m_refHideTimer == null)
            {
                this.m_refDisplayTimer = new System.Windows.Threading.DispatcherTimer();

                // 300 ms hover delay: a brief pass over the indicator does not open the popup,
                // because ShowCrossReferencePopup checks IsMouseOver again when this timer fires.
                this.m_refDisplayTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 300);
                this.m_refDisplayTimer.Tick += this.ShowCrossReferencePopup;
                this.m_refDisplayTimer.Start();
            }
        }

        /// <summary>
        /// Only restores the images. Closing is left to the position polling, which also counts
        /// time spent over the popup.
        /// </summary>
        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.IndicatorImageOver != null)
            {
                this.IndicatorImageOver.Visibility = Visibility.Collapsed;
            }
            if (this.IndicatorImage != null)
            {
                this.IndicatorImage.Opacity = 1.0;
            }
        }

        protected void ShowCrossReferencePopup(object sender, System.EventArgs e)
        {
            // The timer is stopped and cleared first, so this one-shot runs once and a later
            // MouseEnter can schedule a new cycle. If the mouse has left IndicatorHost by now,
            // nothing opens.
            if (this.m_refDisplayTimer != null)
            {
                this.m_refDisplayTimer.Tick -= this.ShowCrossReferencePopup;
                this.m_refDisplayTimer.Stop();
                this.m_refDisplayTimer = null;

                if (this.Popup != null && !this.Popup.IsOpen && this.IndicatorHost.IsMouseOver)
                {
                    this.Popup.IsOpen = true;

                    // Polling every 10 ms is what detects the mouse leaving, because MouseLeave by
                    // itself never closes the popup.
                    this.m_refPositionTimer = new System.Windows.Threading.DispatcherTimer();

                    this.m_refPositionTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
                    this.m_refPositionTimer.Tick += this.OnCheckMousePositionTimer;
                    this.m_refPositionTimer.Start();
                }
            }
        }

        protected void HideCrossReferencePopup(object sender, System.EventArgs e)
        {
            // Like the display timer, the hide timer is a one-shot that is cleared before closing.
            // A mouse that returns during the 400 ms does not cancel the close, and once the timer
            // is null a new hover can start a display cycle.
            if (this.m_refHideTimer != null)
            {
                this.m_refHideTimer.Tick -= this.HideCrossReferencePopup;
                this.m_refHideTimer.Stop();
                this.m_refHideTimer = null;

                if (this.Popup != null)
                {
                    this.Popup.IsOpen = false;
                }
            }
        }

        protected void OnCheckMousePositionTimer(object sender, System.EventArgs e)
        {
            // Runs only while the popup is open. Zero sizes mean the popup content is not laid out
            // yet, and the check waits for a later tick.
            FrameworkElement crossRefPopup = this.Popup.Child as FrameworkElement;

            if (crossRefPopup != null && crossRefPopup.ActualWidth != 0 && crossRefPopup.ActualHeight != 0)
            {
                // An exception from the geometry calls, such as PointToScreen on an element with
                // no presentation source, is swallowed and the timer tries again on its next tick.
                try
                {
                    // Both rectangles are built from screen-space corners because the popup
                    // renders in its own window, so host and popup coordinates only compare after
                    // PointToScreen.
                    System.Windows.Point scopeTopLeft = this.IndicatorHost.PointToScreen(new System.Windows.Point(0.0, 0.0));
                    System.Windows.Point scopeBottomRight = this.IndicatorHost.PointToScreen(new System.Windows.Point(this.IndicatorHost.ActualWidth, this.IndicatorHost.ActualHeight));
                    System.Windows.Rect scopeRect = new System.Windows.Rect(scopeTopLeft, scopeBottomRight);

                    System.Windows.Point popupTopLeft = crossRefPopup.PointToScreen(new System.Windows.Point(0.0, 0.0));
                    System.Windows.Point popupBottomRight = crossRefPopup.PointToScreen(new System.Windows.Point(crossRefPopup.ActualWidth, crossRefPopup.ActualHeight));
                    System.Windows.Rect popupRect = new System.Windows.Rect(popupTopLeft, popupBottomRight);

                    // The mouse position is read relative to the main window and converted to
                    // screen space to match the two rectangles; Rect.Contains includes the edges.
                    System.Windows.Point actualMousePosition = Application.Current.MainWindow.PointToScreen(System.Windows.Input.Mouse.GetPosition(Application.Current.MainWindow));

                    bool contains = scopeRect.Contains(actualMousePosition) || popupRect.Contains(actualMousePosition);
                    // Polling stops here, so the popup closes 400 ms later whatever the mouse does
                    // in between.
                    if (!contains)
                    {
                        this.m_refPositionTimer.Tick -= this.OnCheckMousePositionTimer;
                        this.m_refPositionTimer.Stop();
                        this.m_refPositionTimer = null;
                        this.m_refHideTimer = new System.Windows.Threading.DispatcherTimer();

                        this.m_refHideTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 400);
                        this.m_refHideTimer.Tick += this.HideCrossReferencePopup;
                        this.m_refHideTimer.Start();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion // Event handlers

        /// <summary>
        /// Display timer: set only between a qualifying MouseEnter and its tick; while it is
        /// non-null, no further display is scheduled.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_refDisplayTimer = null;
        /// <summary>
        /// Hide timer: set from the moment polling sees the mouse outside until the popup closes;
        /// it also blocks new display cycles.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_refHideTimer = null;

        /// <summary>
        /// Position timer: polls the mouse while the popup is open, until the hide timer takes
        /// over.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_refPositionTimer = null;
        private bool bIsMouseHovering = false;

        /// <summary>
        /// Depth-first, pre-order walk of the visual tree. Each child is yielded if it is a T, then
        /// its descendants are yielded, so a T nested inside another T comes after its ancestor. A
        /// null root yields nothing, and results are produced lazily as the caller enumerates.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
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
    }
}
