/*
 * Sets an element's Width so that its Duration covers the matching stretch of the enclosing
 * timeline panel. The panel is found as a visual ancestor on attach. Its LayoutUpdated event
 * reruns the sizing, so the width follows the panel when it resizes, and a change to Duration
 * reruns it as well. Unloading the element detaches the behavior, and UnbindFromAssociatedObject
 * then unhooks both events and clears this behavior's bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Helpers;
namespace InteractivityPanel.Plugin.Composer.Controls
{
    public class IFWTimelineLayoutBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Defaults to TimeSpan.MinValue, so no width is set until a positive duration arrives.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof (TimeSpan), typeof (IFWTimelineLayoutBehavior), new FrameworkPropertyMetadata(TimeSpan.MinValue, OnDurationChanged));

        private IFWTimelineHorizontalPanel m_refTimelinePanel;
        /// <summary>
        /// Set once unbinding has run, so a later call skips the teardown instead of running it
        /// twice.
        /// </summary>
        private bool m_bIsCleared;

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }



        #region Behavior's overrides

        private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refThis = (IFWTimelineLayoutBehavior)d;
            var refOldValue = (TimeSpan)e.OldValue;
            // The new value is read from the property itself; a zero or negative duration leaves
            // the width untouched.
            var refNewValue = refThis.Duration;
            if (refNewValue > TimeSpan.Zero)
            {
                refThis.OnDurationChanged(refOldValue, refNewValue);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            BindToAssociatedObject();
            // Applies the current Duration at once, because a value set before attaching raised
            // its change callback while no element was attached.
            OnDurationChanged(TimeSpan.MinValue, Duration);
        }

        protected override void OnDetaching()
        {
            UnbindFromAssociatedObject();
            base.OnDetaching();
        }

        #endregion

        #region Local methods

        protected void BindToAssociatedObject()
        {
            m_bIsCleared = false;
            // Expects to sit inside a timeline horizontal panel; the next lines subscribe only when
            // one is found.
            m_refTimelinePanel = IFWVisualHelper.FindAncestor<IFWTimelineHorizontalPanel>(AssociatedObject);
            if (m_refTimelinePanel != null)
                m_refTimelinePanel.LayoutUpdated += OnTimelinePanelLayoutUpdated;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }

        protected void UnbindFromAssociatedObject()
        {
            if (m_bIsCleared)
                return;

            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            if (m_refTimelinePanel != null)
            {
                m_refTimelinePanel.LayoutUpdated -= OnTimelinePanelLayoutUpdated;
                m_refTimelinePanel = null;
            }
            BindingOperations.ClearBinding(this, DurationProperty);
            BindingOperations.ClearAllBindings(this);
            m_bIsCleared = true;
        }

        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detach runs OnDetaching, which does the unbinding.
            Detach();
        }

        private void OnTimelinePanelLayoutUpdated(object sender, EventArgs e)
        {
            OnDurationChanged(TimeSpan.MinValue, Duration);
        }

        protected virtual void OnDurationChanged(TimeSpan oldDuration, TimeSpan newDuration)
        {
            if (AssociatedObject != null && m_refTimelinePanel != null && newDuration > TimeSpan.Zero)
            {
                // Pixels per second of the panel; e.g. a 1000-pixel panel covering 20 s gives 50,
                // so a 4 s duration makes the element 200 pixels wide.
                var dWidthBySecond = m_refTimelinePanel.ActualWidth / m_refTimelinePanel.Duration.TotalSeconds;
                AssociatedObject.Width = newDuration.TotalSeconds * dWidthBySecond;
            }
        }
        #endregion
    }
}
