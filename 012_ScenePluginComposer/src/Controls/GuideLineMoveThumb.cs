/*
 * Thumb that moves a guide line by changing its margin along the axis across the line. It can take
 * over a drag that is already in progress. Hovering sets ShowDetails, and leaving clears it after
 * a one-second delay unless the pointer has come back by then. Each mouse leave starts its own
 * timer, and the shared hover flag decides what happens when a timer fires.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Scene.Plugin.Composer.Controls
{
    public class GuideLineMoveThumb : Thumb    
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(GuideLineOrientation), typeof(GuideLineMoveThumb), new FrameworkPropertyMetadata(GuideLineOrientation.Horizontal));
        public static readonly DependencyProperty ShowDetailsProperty = DependencyProperty.Register("ShowDetails", typeof(bool), typeof(GuideLineMoveThumb), new FrameworkPropertyMetadata(false));
        
        public GuideLineOrientation Orientation
        {
            get { return (GuideLineOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool ShowDetails
        {
            get { return (bool)GetValue(ShowDetailsProperty); }
            set { SetValue(ShowDetailsProperty, value); }
        }

        public GuideLineMoveThumb()
        {
            this.DragDelta +=new DragDeltaEventHandler(OnDragDelta);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // If the thumb is created while the left button is down, it captures the mouse and
            // marks itself as dragging at once. The press that created it then continues as a
            // drag.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.Focus();
                this.CaptureMouse();
                this.IsDragging = true;
            }
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Orientation == GuideLineOrientation.Horizontal)
            {
                // Only the axis across the line moves. Each delta is applied as is, so a 10px
                // move shifts the margin by 10.
                this.Margin = new Thickness(this.Margin.Left, this.Margin.Top + e.VerticalChange, this.Margin.Right, this.Margin.Bottom);
            }
            else
            {
                // A vertical line moves only sideways, so only the left margin takes the
                // horizontal change.
                this.Margin = new Thickness(this.Margin.Left + e.HorizontalChange, this.Margin.Top, this.Margin.Right, this.Margin.Bottom);
            }
        
        }

        private bool bIsMouseHovering;
        private DispatcherTimer m_refHideTimer;

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            bIsMouseHovering = true;
            this.ShowDetails = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            bIsMouseHovering = false;

            // A new timer is made on every leave. Earlier timers keep running until they fire and
            // unhook themselves.
            m_refHideTimer = new DispatcherTimer();
            this.m_refHideTimer.Interval = new TimeSpan(0, 0, 0, 1);
            this.m_refHideTimer.Tick += HideGuideDetails;
            this.m_refHideTimer.Start();

            
        }

        protected void HideGuideDetails(Object sender, EventArgs e)
        {
            // The sender is the timer that fired, so each timer stops and unhooks only itself.
            var timer = sender as DispatcherTimer;
            timer.Tick -= HideGuideDetails;
            timer.Stop();

            // If the pointer re-entered within the second, the details stay shown.
            if (bIsMouseHovering == false)
            {
                this.ShowDetails = false;
            }
           
        }

       
    }
}
