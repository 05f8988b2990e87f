/*
 * Describes one graduation level of a timeline as dependency properties that the timeline panel
 * reads to generate ticks. These are the tick spacing, the anchor date that spacing is counted
 * from, the range of panel durations in which the level shows, whether it yields a single tick,
 * and the style given to new ticks. Every property except IsPonctual has a static change callback
 * that forwards to a protected virtual hook. Every hook is empty here, so the level itself reacts
 * to no change.
 */
using System;
using System.Windows;

using SellaNex.SystemCore;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    /// <summary>
    /// The panel uses level instances as dictionary keys, and DependencyObject compares by
    /// reference, so each level instance owns its own tick pool and its own used-tick set.
    /// </summary>
    public class IFWTimelineGraduationLevel : DependencyObject
    {
        #region Style property

        // This property defines the style to apply to the tick for this level

        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register(
            "Style",
            typeof(Style),
            typeof(IFWTimelineGraduationLevel),
            new FrameworkPropertyMetadata(null, OnStyleChanged)
            );

        /// <summary>
        /// The panel copies this onto a tick only when it creates a new one, and only if it is
        /// non-null; pooled ticks reused later keep the style they got at creation.
        /// </summary>
        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        /// <summary>
        /// A static callback cannot reach instance members, so it casts the sender and forwards to
        /// the virtual hook; every property below repeats this pattern.
        /// </summary>
        private static void OnStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineGraduationLevel)d).OnStyleChanged(e);
        }

        protected virtual void OnStyleChanged( DependencyPropertyChangedEventArgs e ) { }

        #endregion

        #region Duration property

        // This property defines the time interval between two graduations

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof(IFWTimeSpan),
            typeof(IFWTimelineGraduationLevel),
            new FrameworkPropertyMetadata(new IFWTimeSpan(), OnDurationChanged));

        /// <summary>
        /// This is the spacing between consecutive ticks, and a tick is drawn from its date to
        /// GetEndDate of that date. With no years and no months the panel steps by plain tick
        /// arithmetic; otherwise it walks from date to date with GetEndDate.
        /// </summary>
        public IFWTimeSpan Duration
        {
            get { return (IFWTimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        private static void OnDurationChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineGraduationLevel)d).OnDurationChanged(e);
        }

        protected virtual void OnDurationChanged( DependencyPropertyChangedEventArgs e ) { }

        #endregion

        #region StartDate property

        // This property defines the date of the first graduation

        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
            "StartDate",
            typeof(DateTime),
            typeof(IFWTimelineGraduationLevel),
            new FrameworkPropertyMetadata(new DateTime(), OnStartDateChanged));

        /// <summary>
        /// Anchor from which occurrences are counted in both directions, and the date of the single
        /// tick for a ponctual level. Example: with StartDate 00:00 and a 15-minute Duration, ticks
        /// fall on 00:00, 00:15, 00:30 and so on.
        /// </summary>
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        private static void OnStartDateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineGraduationLevel)d).OnStartDateChanged(e);
        }

        protected virtual void OnStartDateChanged( DependencyPropertyChangedEventArgs e ) { }

        #endregion

        #region MinTimeFrameVisibility property

        // This property defines the duration of the front panel below which the graduations
        // are hidden

        public static readonly DependencyProperty MinTimeFrameVisibilityProperty = DependencyProperty.Register(
            "MinTimeFrameVisibility",
            typeof(TimeSpan),
            typeof(IFWTimelineGraduationLevel),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnMinTimeFrameVisibilityChanged));

        /// <summary>
        /// The panel shows this level only while its own Duration lies between this value and
        /// MaxTimeFrameVisibility, with both bounds included; outside that range all of the level's
        /// ticks are released.
        /// </summary>
        public TimeSpan MinTimeFrameVisibility
        {
            get { return (TimeSpan)GetValue(MinTimeFrameVisibilityProperty); }
            set { SetValue(MinTimeFrameVisibilityProperty, value); }
        }

        private static void OnMinTimeFrameVisibilityChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineGraduationLevel)d).OnMinTimeFrameVisibilityChanged(e);
        }

        protected virtual void OnMinTimeFrameVisibilityChanged( DependencyPropertyChangedEventArgs e ) { }

        #endregion

        #region MaxTimeFrameVisibility property

        // This property defines the duration of the front panel above which the graduations
        // are hidden

        public static readonly DependencyProperty MaxTimeFrameVisibilityProperty = DependencyProperty.Register(
            "MaxTimeFrameVisibility",
            typeof(TimeSpan),
            typeof(IFWTimelineGraduationLevel),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnMaxTimeFrameVisibilityChanged));

        /// <summary>
        /// Defaults to zero like the minimum. The panel coerces its Duration to at least one tick,
        /// so a level left at this default never shows.
        /// </summary>
        public TimeSpan MaxTimeFrameVisibility
        {
            get { return (TimeSpan)GetValue(MaxTimeFrameVisibilityProperty); }
            set { SetValue(MaxTimeFrameVisibilityProperty, value); }
        }

        private static void OnMaxTimeFrameVisibilityChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineGraduationLevel)d).OnMaxTimeFrameVisibilityChanged(e);
        }

        protected virtual void OnMaxTimeFrameVisibilityChanged( DependencyPropertyChangedEventArgs e ) { }

        #endregion

        #region IsPonctual property

        // This property define if the graduations will be generated by the start date and the duration
        // or only once only on the start date
        
        public static readonly DependencyProperty IsPonctualProperty = DependencyProperty.Register(
            "IsPonctual",
            typeof(bool),
            typeof(IFWTimelineGraduationLevel),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When true, the panel creates at most one tick, at StartDate, and only if that date or
        /// its end date falls in the visible range; unlike the other properties it has no change
        /// callback.
        /// </summary>
        public bool IsPonctual
        {
            get { return (bool)GetValue(IsPonctualProperty); }
            set { SetValue(IsPonctualProperty, value); }
        }

        #endregion
    }
}
