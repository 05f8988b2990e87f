#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    /// <summary>
    /// Base class for items in a <see cref="IFWTimelineView"/>
    /// </summary>
    public class IFWTimelineItem : ContentControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWTimelineItem"/> class
        /// </summary>
        public IFWTimelineItem()
        {
        }

        #endregion

        #region Dependency properties

        #region StartDate

        /// <summary>
        /// Identifies the <see cref="StartDate"/> dependency property
        /// </summary>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime), typeof(IFWTimelineItem),
            new FrameworkPropertyMetadata(default(DateTime), FrameworkPropertyMetadataOptions.AffectsParentArrange, OnStartDateChanged));

        /// <summary>
        /// Gets or sets the timeline item's start date
        /// </summary>
        public DateTime StartDate
        {
            // StartDate is a DateTime value; default(DateTime) means an item with no start date is
            // placed at DateTime.MinValue relative to the panel's StartDate.
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }
        /// <summary>
        /// Static change callbacks must forward to the instance so that subclasses can override the
        /// virtual handler.
        /// </summary>
        private static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimelineItem)d).OnStartDateChanged(e);
        }

        /// <summary>
        /// Called when <see cref="StartDateProperty"/> dependency property changes
        /// </summary>
        /// <param name="e">Event data for the event</param>
        protected virtual void OnStartDateChanged(DependencyPropertyChangedEventArgs e)
        {
            // AffectsParentArrange in the metadata already requests a new arrange of the parent
            // panel; this only notifies listeners through the routed event.
            RaiseStartDateChangedEvent((DateTime)e.OldValue, (DateTime)e.NewValue);
        }

        #endregion

        #region Duration

        /// <summary>
        /// Identifies the <see cref="Duration"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(IFWTimelineItem),
            new FrameworkPropertyMetadata(default(TimeSpan), FrameworkPropertyMetadataOptions.AffectsParentArrange, OnDurationChanged));

        /// <summary>
        /// Gets or sets the timeline item's duration
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTimelineItem)d).OnDurationChanged(e);
        }

        /// <summary>
        /// Called when <see cref="DurationProperty"/> dependency property changes
        /// </summary>
        /// <param name="e">Event data for the event</param>
        protected virtual void OnDurationChanged(DependencyPropertyChangedEventArgs e)
        {
            // The event is raised after the new value is stored, so handlers reading Duration see
            // the new value.
            RaiseDurationChangedEvent((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }

        #endregion
        #endregion;

        #region Events

        #region StartDateChanged Event

        /// <summary>
        /// Identifies the <see cref="StartDateChanged"/> dependency event
        /// </summary>
        public static readonly RoutedEvent StartDateChangedEvent =
            EventManager.RegisterRoutedEvent("StartDateChanged", RoutingStrategy.Bubble, typeof(DateChangedEventHandler),
            typeof(IFWTimelineItem));

        /// <summary>
        /// Occurs when <see cref="StartDateProperty"/> dependency property changes.
        /// </summary>
        public event DateChangedEventHandler StartDateChanged
        {
            add { AddHandler(StartDateChangedEvent, value); }
            remove { RemoveHandler(StartDateChangedEvent, value); }
        }
        
        /// <summary>
        /// Raises the <see cref="StartDateChanged"/> event using this object as source
        /// </summary>
        /// <returns>
        /// The instance of <see cref="DateChangedEventArgs"/> that was passed to the
        /// <see cref="UIElement.RaiseEvent"/> method
        /// </returns>
        protected DateChangedEventArgs RaiseStartDateChangedEvent(DateTime oldValue, DateTime newValue)
        {
            // The event bubbles from this item, so a containing view can handle changes for all
            // its items in one place.
            return RaiseStartDateChangedEvent(this, oldValue, newValue);
        }

        /// <summary>
        /// Raises the <see cref="StartDateChanged"/> event using the specified target as source
        /// </summary>
        /// <param name="target">The target on which to raise the event</param>
        /// <returns>
        /// The instance of <see cref="DateChangedEventArgs"/> that was passed to the
        /// <see cref="UIElement.RaiseEvent"/> method
        /// </returns>
        internal static DateChangedEventArgs RaiseStartDateChangedEvent(DependencyObject target, DateTime oldValue, DateTime newValue)
        {
            // A null target raises nothing and returns null, so callers must check the result
            // before reading it.
            if (target == null) return null;

            DateChangedEventArgs args = new DateChangedEventArgs(oldValue, newValue);
            // RoutedEvent must be set before raising, otherwise the args cannot be routed.
            args.RoutedEvent = StartDateChangedEvent;
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region DurationChanged Event

        /// <summary>
        /// Identifies the <see cref="DurationChanged"/> dependency event
        /// </summary>
        public static readonly RoutedEvent DurationChangedEvent =
            EventManager.RegisterRoutedEvent("DurationChanged", RoutingStrategy.Bubble, typeof(DurationChangedEventHandler),
            typeof(IFWTimelineItem));

        /// <summary>
        /// Occurs when <see cref="DurationProperty"/> dependency property changes.
        /// </summary>
        public event DurationChangedEventHandler DurationChanged
        {
            add { AddHandler(DurationChangedEvent, value); }
            remove { RemoveHandler(DurationChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="DurationChanged"/> event using this object as source
        /// </summary>
        /// <returns>
        /// The instance of <see cref="DurationChangedEventArgs"/> that was passed to the
        /// <see cref="UIElement.RaiseEvent"/> method
        /// </returns>
        protected DurationChangedEventArgs RaiseDurationChangedEvent(TimeSpan oldValue, TimeSpan newValue)
        {
            return RaiseDurationChangedEvent(this, oldValue, newValue);
        }
        /// <summary>
        /// Raises the <see cref="DurationChanged"/> event using the specified target as source
        /// </summary>
        /// <param name="target">The target on which to raise the event</param>
        /// <returns>
        /// The instance of <see cref="DurationChangedEventArgs"/> that was passed to the
        /// <see cref="UIElement.RaiseEvent"/> method
        /// </returns>
        internal static DurationChangedEventArgs RaiseDurationChangedEvent(DependencyObject target, TimeSpan oldValue, TimeSpan newValue)
        {
            if (target == null) return null;

            // A negative new duration is passed through unchanged; nothing here clamps it.
            DurationChangedEventArgs args = new DurationChangedEventArgs( oldValue, newValue);
            args.RoutedEvent = DurationChangedEvent;
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region Opened Event

        /// <summary>
        /// Identifies the <see cref="Opened"/> dependency event
        /// </summary>
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTimelineItem));

        /// <summary>
        /// Occurs when <see cref="OpenItem"/> is called on an item.
        /// </summary>
        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="Opened"/> event using this object as source
        /// </summary>
        /// <returns>
        /// The instance of <see cref="RoutedEventArgs"/> that was passed to the
        /// <see cref="UIElement.RaiseEvent"/> method
        /// </returns>
        protected RoutedEventArgs RaiseOpenedEvent()
        {
            // Opened is raised only when a caller invokes this helper; OpenItem itself does
            // nothing in this class.
            return RaiseOpenedEvent(this);
        }

        /// <summary>
        /// Raises the <see cref="Opened"/> event using the specified target as source
        /// </summary>
        /// <param name="target">The target on which to raise the event</param>
        /// <returns>
        /// The instance of <see cref="RoutedEventArgs"/> that was passed to the
        /// <see cref="UIElement.RaiseEvent"/> method
        /// </returns>
        internal static RoutedEventArgs RaiseOpenedEvent(DependencyObject target)
        {
            if (target == null) return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = OpenedEvent;
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion
        #endregion;

        #region Static Constructor

        static IFWTimelineItem()
        {
            // Every timeline item lets its parent take over input capture by default; instances
            // can still set the property back to false.
            SellaNex.Controls.Common.IFWCaptureThief.AllowsParentToStealCaptureProperty.OverrideMetadata(typeof(IFWTimelineItem),
                new FrameworkPropertyMetadata(true));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Called when the item is opened
        /// </summary>
        public virtual void OpenItem(Point position) { }

        #endregion
    }
}
