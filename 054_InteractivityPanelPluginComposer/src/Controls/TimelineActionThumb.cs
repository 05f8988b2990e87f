/*
 * Base control for thumbs that drag timeline items. Pressing the left button captures the mouse
 * and records the contact point. Each move while pressed adds the step since the last move to a
 * running delta and passes it to ManageDrag. Releasing ends the press and reports the elapsed time
 * and total delta to DragEnded. Subclasses override these hooks, plus HandleKeyPressed and
 * OnIsPressedChanged, to act on the drag. Positions are taken relative to the adorned item's
 * visual parent, which is looked up each time AdornedItem is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Controls.ItemsCollections.Timeline;
namespace InteractivityPanel.Plugin.Composer.Controls
{
    public class TimelineActionThumb : Control
    {
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(TimelineActionThumb), new FrameworkPropertyMetadata(false, OnIsPressedChanged));
        public static readonly DependencyProperty AdornedItemProperty = DependencyProperty.Register("AdornedItem", typeof (IFWTimelineItem), typeof (TimelineActionThumb), new FrameworkPropertyMetadata(null, OnAdornedItemChanged));

        /// <summary>
        /// Visual parent of the adorned item; while it is null, presses and moves do nothing beyond
        /// marking the event handled.
        /// </summary>
        protected UIElement m_refParentAdornedElement;
        protected Point m_ptPreviousContactPosition;
        protected Point m_ptFirstContactPosition;
        protected Point m_ptPreviousContactLocalPosition;
        /// <summary>
        /// Sum of the per-move steps since the press, measured in the parent's coordinates; reset
        /// to zero on each press.
        /// </summary>
        protected Point m_ptCumulatedLocalDelta;

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineActionThumb)d).OnIsPressedChanged(e);
        }

        protected virtual void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        { 
        }

        public IFWTimelineItem AdornedItem
        {
            get { return (IFWTimelineItem)GetValue(AdornedItemProperty); }
            set { SetValue(AdornedItemProperty, value); }
        }

        private bool m_bIsMoving;
        protected DateTime m_timDragStart;

        protected AbstractActionTimelineVM ViewModel;

        private static void OnAdornedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineActionThumb) d).OnAdornedItemChanged(e);
        }

        protected virtual void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Looked up once per assignment; an item with no visual parent yet sets this to
                // null, while setting AdornedItem to null keeps the old parent.
                m_refParentAdornedElement = VisualTreeHelper.GetParent(AdornedItem) as UIElement;
            }
        }

        /// <summary>
        /// Handlers are hooked here and unhooked on Unloaded; Loaded removes and re-adds each one,
        /// so a reloaded thumb has each handler exactly once.
        /// </summary>
        protected TimelineActionThumb()
        {
            MouseLeftButtonDown += OnMouseDownEvent;
            MouseMove += OnMouseMoveEvent;
            MouseLeftButtonUp += OnMouseUpEvent;
            Unloaded += Thumb_Unloaded;
            IsVisibleChanged += OnThumbIsVisibleChanged;
            DataContextChanged += OnDataContextChanged;
            Loaded += Thumb_Loaded;
        }

        private void Thumb_Loaded(object sender, RoutedEventArgs e)
        {
            MouseLeftButtonDown -= OnMouseDownEvent;
            MouseLeftButtonDown += OnMouseDownEvent;
            MouseMove -= OnMouseMoveEvent;
            MouseMove += OnMouseMoveEvent;
            MouseLeftButtonUp -= OnMouseUpEvent;
            MouseLeftButtonUp += OnMouseUpEvent;
            Unloaded -= Thumb_Unloaded;
            Unloaded += Thumb_Unloaded;
            IsVisibleChanged -= OnThumbIsVisibleChanged;
            IsVisibleChanged += OnThumbIsVisibleChanged;
        }

        protected void OnThumbIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any visibility change clears the pressed state, so later moves are ignored until the
            // next press.
            IsPressed = false;
        }

        protected virtual void Thumb_Unloaded(object sender, RoutedEventArgs e)
        {
            MouseLeftButtonDown -= OnMouseDownEvent;
            MouseMove -= OnMouseMoveEvent;
            MouseLeftButtonUp -= OnMouseUpEvent;
            Unloaded -= Thumb_Unloaded;
            IsVisibleChanged -= OnThumbIsVisibleChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context keeps the previous ViewModel; a non-null one of another type
            // sets it to null.
            if (e.NewValue != null)
            {
                ViewModel = e.NewValue as AbstractActionTimelineVM;
            }
        }

        protected virtual void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            // The press is marked handled even when no drag starts.
            e.Handled = true;

            if (AdornedItem != null && m_refParentAdornedElement != null)
            {
                m_ptCumulatedLocalDelta = new Point(0, 0);
                m_ptPreviousContactPosition = e.GetPosition(m_refParentAdornedElement);
                m_ptPreviousContactLocalPosition = m_refParentAdornedElement.TranslatePoint(m_ptPreviousContactPosition, AdornedItem);
                m_ptFirstContactPosition = m_ptPreviousContactPosition;
                // Capture keeps move and up events coming to this thumb after the pointer leaves
                // it.
                Mouse.Capture(this);
                IsPressed = true;

                m_timDragStart = DateTime.Now;
            }
        }

        protected virtual void OnMouseMoveEvent(object sender, MouseEventArgs e)
        {
            if (!IsPressed)
                return;

            e.Handled = true;

            if (AdornedItem != null && m_refParentAdornedElement != null)
            {
                if (!m_bIsMoving)
                {
                    m_bIsMoving = true;
                }
                Point ptPosition = e.GetPosition(m_refParentAdornedElement);
                // Step since the previous move in parent coordinates; e.g. previous (100, 40) and
                // current (112, 43) give (12, 3), which is added to the running delta.
                Point ptDeltaPoint = new Point(ptPosition.X - m_ptPreviousContactPosition.X, e.GetPosition(m_refParentAdornedElement).Y - m_ptPreviousContactPosition.Y);
                Point ptFirstContactPosition = m_refParentAdornedElement.TranslatePoint(m_ptFirstContactPosition, AdornedItem);
                Point ptMyPoint = e.GetPosition(AdornedItem);
                // Offset from the first contact, with both points in the item's own coordinates;
                // ManageDrag receives it as its second argument.
                Point ptLocalDeltaPoint = new Point(ptMyPoint.X - ptFirstContactPosition.X, e.GetPosition(AdornedItem).Y - ptFirstContactPosition.Y);
                m_ptCumulatedLocalDelta.X += ptDeltaPoint.X;
                m_ptCumulatedLocalDelta.Y += ptDeltaPoint.Y;
                ManageDrag(ptDeltaPoint, ptLocalDeltaPoint);
                m_ptPreviousContactPosition = e.GetPosition(m_refParentAdornedElement);
                m_ptPreviousContactLocalPosition = e.GetPosition(this);
                e.MouseDevice.Capture(this);
            }
        }

        protected virtual void OnMouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // A release without a prior press reports nothing.
            if (IsPressed)
            {
                IsPressed = false;
                Mouse.Capture(null);
                if (m_bIsMoving)
                    m_bIsMoving = false;
                // Drag time is measured from the press, and the total delta is the running delta
                // built up by the moves.
                DragEnded(DateTime.Now - m_timDragStart, m_ptCumulatedLocalDelta);
            }
        }

        protected virtual void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
        }

        protected virtual void DragEnded(TimeSpan timDragTime, Point ptTotalDelta)
        {
        }

        protected virtual void ManageKeyDown(KeyEventArgs refEvent)
        {
        }

        protected virtual void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
        }

        protected bool IsAngleThumb()
        {
            // True only for corner placement, e.g. Left with Top; Stretch or Center on either axis
            // gives false.
            return (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Right) &&
                   (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Bottom);
        }
    }
}
