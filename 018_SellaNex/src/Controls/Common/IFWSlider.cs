using System;
using System.Windows;
using System.Windows.Controls.Primitives;

using Microsoft.Surface.Presentation.Controls;

using SellaNex.Events;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents an IFW the <c>Microsoft.Surface.Presentation.Controls.SurfaceSlider</c> control
    /// with additionnals properties and events.
    /// </summary>
    [TemplatePart(Name = "PART_Track", Type = typeof(Track))]
    public class IFWSlider : SurfaceSlider
    {

        #region Dependency properties

        /// <summary>
        /// Defines the <see cref="IsThumbDragging"/> <c>System.Windows.DependencyProperty</c>.
        /// </summary>
        public static readonly DependencyProperty IsThumbDraggingProperty =
            DependencyProperty.Register(
                "IsThumbDragging",
                typeof(bool),
                typeof(IFWSlider),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsThumbDraggingChanged))
            );

        /// <summary>
        /// Gets or sets a value indicating if the <see cref="IFWSlider"/> is dragging.
        /// </summary>
        public bool IsThumbDragging
        {
            get { return (bool)GetValue(IsThumbDraggingProperty); }
            set { SetValue(IsThumbDraggingProperty, value); }
        }

        /// <summary>
        /// <see cref="IsThumbDragging"/> property changed callback, 
        /// raising the associated <see cref="OnIsThumbDraggingChanged"/> method.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> raising the event.</param>
        /// <param name="e">IsThumbDragging old and new values.</param>
        private static void OnIsThumbDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read from the property, which already holds it when this callback
            // runs.
            IFWSlider iFWSlider = (IFWSlider)d;
            bool oldIsThumbDragging = (bool)e.OldValue;
            bool newIsThumbDragging = iFWSlider.IsThumbDragging;
            iFWSlider.OnIsThumbDraggingChanged(oldIsThumbDragging, newIsThumbDragging);
        }

        /// <summary>
        /// Occurs the <see cref="IsThumbDraggingProperty"/> has been changed.
        /// </summary>
        /// <param name="oldIsThumbDragging">Specifies the old <see cref="IsThumbDragging"/> value</param>
        /// <param name="newIsThumbDragging">Specifies the new <see cref="IsThumbDragging"/> value</param>
        protected virtual void OnIsThumbDraggingChanged(
            bool oldIsThumbDragging,
            bool newIsThumbDragging)
        {
            // Every change raises IsThumbDraggingChanged. Its args carry no values, so handlers
            // read IsThumbDragging to learn whether a drag started or ended.
            RaiseIsThumbDraggingChangedEvent();
        }


        /// <summary>
        /// Defines the <see cref="IsInertiaEnabled"/> <c>System.Windows.DependencyProperty</c>.
        /// </summary>
        public static readonly DependencyProperty IsInertiaEnabledProperty =
            DependencyProperty.Register(
                "IsInertiaEnabled",
                typeof(bool),
                typeof(IFWSlider),
                new FrameworkPropertyMetadata(
                    true,
                    new PropertyChangedCallback(OnIsInertiaEnabledChanged))
            );


        /// <summary>
        /// Gets or sets a value indicating if the <see cref="IFWSlider"/> use an inertia model while dragging it.
        /// </summary>
        public bool IsInertiaEnabled
        {
            get { return (bool)GetValue(IsInertiaEnabledProperty); }
            set { SetValue(IsInertiaEnabledProperty, value); }
        }

        /// <summary>
        /// <see cref="IsInertiaEnabled"/> property changed callback, 
        /// raising the associated <see cref="OnIsInertiaEnabledChanged"/> method.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> raising the event.</param>
        /// <param name="e">IsInertiaEnabled old and new values.</param>
        private static void OnIsInertiaEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWSlider iFWSlider = (IFWSlider)d;
            bool oldIsInertiaEnabled = (bool)e.OldValue;
            bool newIsInertiaEnabled = iFWSlider.IsInertiaEnabled;
            iFWSlider.OnIsInertiaEnabledChanged(oldIsInertiaEnabled, newIsInertiaEnabled);
        }

        /// <summary>
        /// Occurs the <see cref="IsInertiaEnabledProperty"/> has been changed.
        /// </summary>
        /// <param name="oldIsInertiaEnabled">Specifies the old <see cref="IsInertiaEnabled"/> value</param>
        /// <param name="newIsInertiaEnabled">Specifies the new <see cref="IsInertiaEnabled"/> value</param>
        protected virtual void OnIsInertiaEnabledChanged(
            bool oldIsInertiaEnabled,
            bool newIsInertiaEnabled)
        {
        }

        #endregion

        #region Routed Events and CLR Event wrappers

        #region IsThumbDraggingChanged

        /// <summary>
        /// Defines the <see cref="IsThumbDraggingChanged"/> <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        public static readonly RoutedEvent IsThumbDraggingChangedEvent = EventManager.RegisterRoutedEvent(
            "IsThumbDraggingChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(IFWSlider)
            );

        /// <summary>
        /// Occurs when when the <see cref="IsThumbDragging"/> property has been changed.
        /// </summary>
        public event RoutedEventHandler IsThumbDraggingChanged
        {
            add { AddHandler(IsThumbDraggingChangedEvent, value); }
            remove { RemoveHandler(IsThumbDraggingChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="IsThumbDraggingChangedEvent"/> <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        protected RoutedEventArgs RaiseIsThumbDraggingChangedEvent()
        {
            return RaiseIsThumbDraggingChangedEvent(this);
        }

        /// <summary>
        /// Raises the <see cref="IsThumbDraggingChangedEvent"/> <c>System.Windows.RoutedEvent</c>.
        /// </summary>
        /// <param name="target">The target to raise the event.</param>
        internal static RoutedEventArgs RaiseIsThumbDraggingChangedEvent(DependencyObject target)
        {
            // A null target returns null without raising anything. Callers must not assume an args
            // instance comes back.
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = IsThumbDraggingChangedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #endregion

        #region Constructor


        /// <summary>
        /// The static contructor registers the control <c>System.Windows.DependencyProperty</c>,
        /// <c>System.Windows.RoutedEvent<c/> and default control's style.
        /// </summary>
        static IFWSlider()
        {
            Type objectType = typeof(IFWSlider);

            // The default style key points at this type, so the theme style keyed by IFWSlider,
            // which is expected to supply PART_Track, applies instead of SurfaceSlider's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                objectType, 
                new FrameworkPropertyMetadata(objectType));
        }

        /// <summary>
        /// The default control's constructor.
        /// </summary>
        public IFWSlider()
        {

        }

        #endregion

        #region Overrides



        /// <summary>
        /// The base runs first, so the thumb's drag start is fully processed before IsThumbDragging
        /// flips and the change event fires.
        /// </summary>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            IsThumbDragging = true;
        }

        /// <summary>
        /// A drag that is cancelled also raises DragCompleted, so IsThumbDragging is cleared
        /// whether the drag ended normally or was cancelled.
        /// </summary>
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            IsThumbDragging = false;
        }

        #endregion

    }

}
