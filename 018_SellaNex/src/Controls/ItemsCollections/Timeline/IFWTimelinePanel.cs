/*
 * Abstract base for timeline panels that holds a date range, StartDate plus Duration, fills it
 * with pooled graduation ticks for each graduation level, and leaves the mapping from date to
 * position to subclasses. A change to StartDate or Duration runs UpdateGraduationTicks. That
 * method releases ticks outside the range into a queue per level, then takes ticks from that
 * queue, or creates them, for the dates still missing. Ticks join as extra visual children beside
 * the regular Children. All visual children go into one list kept sorted by ZIndex and then by
 * date, and GetVisualChild serves that list, so children render in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.SystemCore;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    #region IFWTimelinePanel class

    public abstract class IFWTimelinePanel : Panel
    {
        #region Dependecy properties

        // This property defines the collection of levels to display

        public static readonly DependencyProperty GraduationLevelsProperty = DependencyProperty.Register(
            "GraduationLevels",
            typeof(List<IFWTimelineGraduationLevel>),
            typeof(IFWTimelinePanel),
            new FrameworkPropertyMetadata(new List<IFWTimelineGraduationLevel>(), OnGraduationLevelsChanged));

        /// <summary>
        /// UpdateGraduationTicks refreshes only the levels in this list, and it reads the list
        /// afresh on each run.
        /// </summary>
        public List<IFWTimelineGraduationLevel> GraduationLevels
        {
            get { return (List<IFWTimelineGraduationLevel>)GetValue(GraduationLevelsProperty); }
            set { SetValue(GraduationLevelsProperty, value); }
        }

        private static void OnGraduationLevelsChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelinePanel)d).OnGraduationLevelsChanged(e);
        }

        protected virtual void OnGraduationLevelsChanged( DependencyPropertyChangedEventArgs e ) { }

        // This property defines the start date of the panel

        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
            "StartDate",
            typeof(DateTime),
            typeof(IFWTimelinePanel),
            new FrameworkPropertyMetadata(new DateTime(), FrameworkPropertyMetadataOptions.AffectsArrange, OnStartDateChanged));

        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        private static void OnStartDateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelinePanel)d).OnStartDateChanged(e);
        }

        /// <summary>
        /// A StartDate change rebuilds the ticks at once, in the property callback, so the arrange
        /// pass it triggers already sees ticks for the new range; a Duration change does the same.
        /// </summary>
        protected virtual void OnStartDateChanged( DependencyPropertyChangedEventArgs e )
        {
            UpdateGraduationTicks();
        }

        // This property define the duration of the visible portion of the timeline

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof(TimeSpan),
            typeof(IFWTimelinePanel),
            new FrameworkPropertyMetadata(TimeSpan.FromTicks(1),
                                          FrameworkPropertyMetadataOptions.AffectsArrange,
                                          OnDurationChanged,
                                          CoerceDurationValue));

        /// <summary>
        /// CoerceDurationValue keeps this at one tick or more, which keeps the date-to-point
        /// division in subclasses away from a zero divisor.
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        private static void OnDurationChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelinePanel)d).OnDurationChanged(e);
        }

        protected virtual void OnDurationChanged( DependencyPropertyChangedEventArgs e )
        {
            UpdateGraduationTicks();
        }

        #endregion

        #region Protected members

        // This dictionary contains a pool of ticks for each graduation levels

        protected Dictionary<IFWTimelineGraduationLevel, Queue<IFWTimelineTick>> m_refGraduationTicksPool = new Dictionary<IFWTimelineGraduationLevel, Queue<IFWTimelineTick>>();

        /// <summary>
        /// Maps each level to the ticks it currently shows, keyed by date. Each key must equal its
        /// tick's Date, because removal looks the tick up by Date before it is released and reused.
        /// </summary>
        protected Dictionary<IFWTimelineGraduationLevel, Dictionary<DateTime, IFWTimelineTick>> m_refUsedGraduationTicks = new Dictionary<IFWTimelineGraduationLevel, Dictionary<DateTime, IFWTimelineTick>>();


        // This boolean define if the arrangment of children needs to be done 
        // (we shouldn't arrange the children while we're updating the graduations)
        protected bool m_bIgnoreArrange;

        /// <summary>
        /// Holds every tick currently added as a visual child, across all levels.
        /// VisualChildrenCount adds its count to the base child count, so it must change together
        /// with AddVisualChild and RemoveVisualChild.
        /// </summary>
        protected List<IFWTimelineTick> m_lstTimelineTicks = new List<IFWTimelineTick>();

        #endregion

        #region Constructor

        /// <summary>
        /// Assigns a fresh list to each instance, so panels don't share the one list held as the
        /// property's metadata default.
        /// </summary>
        public IFWTimelinePanel()
        {
            this.GraduationLevels = new List<IFWTimelineGraduationLevel>();
        }

        #endregion

        #region Abstract methods

        // Return the position in the panel matching the given date
        public abstract Point GetPointFromDate( DateTime date );

        // Return the date matching the given position in the panel
        public abstract DateTime GetDateFromPoint( Point point );

        #endregion

        #region Private methods

        /// <summary>
        /// Orders visual children for drawing: nulls first, then lower ZIndex first, so a higher
        /// ZIndex comes later and draws on top. Equal ZIndex falls back to date, which is a tick's
        /// Date or an item's StartDate. Example: two items with ZIndex 0 that start at 10:00 and
        /// 09:00 sort as 09:00, then 10:00.
        /// </summary>
        private int CompareZIndex( UIElement refFirstUIElement, UIElement refSecondUIElement )
        {
            if ( refFirstUIElement == null && refSecondUIElement == null )
                return 0;

            if ( refFirstUIElement == null )
                return -1;

            if ( refSecondUIElement == null )
                return 1;


            int curFirstZIndex = Panel.GetZIndex(refFirstUIElement);
            int curSecondZIndex = Panel.GetZIndex(refSecondUIElement);

            if ( curFirstZIndex > curSecondZIndex )
                return 1;

            if ( curFirstZIndex < curSecondZIndex )
                return -1;

            // If the UIElements have the same ZIndex, compare their StartDates
            try
            {
                // A child that is neither a tick nor an item throws InvalidCastException here; the
                // catch turns that into equality, so such children are ordered by ZIndex alone.
                DateTime curFirstElementDate;
                
                if ( refFirstUIElement is IFWTimelineTick )
                    curFirstElementDate = ((IFWTimelineTick)refFirstUIElement).Date;

                else
                    curFirstElementDate = ((IFWTimelineItem)refFirstUIElement).StartDate;


                DateTime curSecondElementDate;

                if ( refSecondUIElement is IFWTimelineTick )
                    curSecondElementDate = ((IFWTimelineTick)refSecondUIElement).Date;

                else
                    curSecondElementDate = ((IFWTimelineItem)refSecondUIElement).StartDate;


                if ( curFirstElementDate > curSecondElementDate )
                    return 1;

                if ( curFirstElementDate < curSecondElementDate )
                    return -1;
            }
            catch
            {
                // If we don't use TimelineItems, no need to compare the StartDate
                return 0;
            }

            return 0;
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Example: setting Duration to zero or to minus one hour stores one tick instead, while
        /// positive spans pass through unchanged.
        /// </summary>
        private static object CoerceDurationValue( DependencyObject d, object value )
        {
            TimeSpan timeSpan = (TimeSpan)value;

            if ( timeSpan <= TimeSpan.Zero )
                timeSpan = TimeSpan.FromTicks(1);

            return timeSpan;
        }

        #endregion

        #region Virtualization-specific growth policy

        // As we can remove ticks before the StartDate and add ticks after Duration and update
        // the StartDate in addition, we need to check for both cases

        protected List<UIElement> m_lstVisualChildrenList = new List<UIElement>();

        /// <summary>
        /// Counts the regular Children plus the extra ticks; GetVisualChild indexes
        /// m_lstVisualChildrenList, which holds both kinds, so the two sizes must agree.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + m_lstTimelineTicks.Count; }
        }

        /// <summary>
        /// Indexes follow the sorted order of m_lstVisualChildrenList, which is the order WPF
        /// renders the children; an index outside that list throws.
        /// </summary>
        protected override Visual GetVisualChild( int index )
        {
            if ( index >= 0 && index < m_lstVisualChildrenList.Count )
                return m_lstVisualChildrenList.ElementAt(index);

            throw new ArgumentOutOfRangeException("index", index, "");
            
        }

        /// <summary>
        /// Runs for Children changes and for tick AddVisualChild and RemoveVisualChild calls alike.
        /// It keeps one list that mirrors all visual children and sorts it again after each change.
        /// </summary>
        protected override void OnVisualChildrenChanged( DependencyObject visualAdded, DependencyObject visualRemoved )
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if ( visualRemoved != null )
                m_lstVisualChildrenList.Remove((UIElement)visualRemoved);

            if ( visualAdded != null )
                m_lstVisualChildrenList.Add((UIElement)visualAdded);

            m_lstVisualChildrenList.Sort(CompareZIndex);
        }

        #endregion

        #region Panel methods

        /// <summary>
        /// Fills the whole actual area with Background and no outline; the children render on top
        /// of it.
        /// </summary>
        protected override void OnRender( DrawingContext dc )
        {
            dc.DrawRectangle(this.Background, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        /// <summary>
        /// Measures every visual child, ticks included, at the full available size; the horizontal
        /// panel replaces this with sizes based on dates.
        /// </summary>
        protected override Size MeasureOverride( Size availableSize )
        {     
            for ( int i = 0; i < this.VisualChildrenCount; i++ )
            {
                Visual refCurrentVisual = GetVisualChild(i);

                UIElement refCurrentUIElement = refCurrentVisual as UIElement;
                if ( refCurrentUIElement != null )
                    refCurrentUIElement.Measure(availableSize);
            }

            return base.MeasureOverride(availableSize);
        }

        #endregion

        #region Methods used for ticks

        // Return the next tick occurence given a start date and a level
        protected virtual DateTime GetNextOccurence( DateTime date, IFWTimelineGraduationLevel refLevel )
        {
            // If Level.Duration is only composed of Ticks, Seconds, Minutes, Hours and Days,
            // do the calculation directly
            if ( refLevel.Duration.Years == 0 && refLevel.Duration.Months == 0 )
            {
                // For a fixed-length span, the date moves forward to the next multiple of the span
                // counted from the level's StartDate. Example: StartDate 00:00, span 15 minutes
                // and date 00:20 give an offset of 20 minutes, a remainder of 5, a shift of 10 and
                // the result 00:30. A date exactly on a tick, such as 00:30, moves a full span, to
                // 00:45.
                TimeSpan offset = date - refLevel.StartDate;

                // Converts the level's parts from days down to milliseconds into a TimeSpan so
                // that plain tick arithmetic applies.
                TimeSpan duration = new TimeSpan(refLevel.Duration.Days,
                                                 refLevel.Duration.Hours,
                                                 refLevel.Duration.Minutes,
                                                 refLevel.Duration.Seconds,
                                                 refLevel.Duration.Milliseconds);

                long shift = duration.Ticks - offset.Ticks % duration.Ticks;

                return date.AddTicks(shift);
            }

            DateTime curDate;

            // If Level.Duration is composed by Years and Months, we must loop from 
            // Level.StartDate until getting the first date >= date
            if ( date >= refLevel.StartDate )
            {
                // Walks forward from the level's StartDate one span at a time until the first date
                // strictly after date; an overflowing step clamps to DateTime.MaxValue.
                curDate = refLevel.StartDate;

                while ( curDate <= date )
                {
                    try
                    {
                        curDate = refLevel.Duration.GetEndDate(curDate);
                    }
                    catch ( ArgumentOutOfRangeException )
                    {
                        curDate = DateTime.MaxValue;
                    }
                }

                return curDate;
            }
          
            // For a date before the level's StartDate, it walks backward by the negated span and
            // remembers the previous step. Once a step lands at or before date, that previous step
            // is the earliest occurrence still after date. Example: with a span whose GetEndDate
            // steps one month, StartDate 1 March and date 15 January, the steps go 1 March, 1
            // February, 1 January, and it returns 1 February.
            IFWTimeSpan negatePeriod = refLevel.Duration.Negate();
            curDate = refLevel.StartDate;
            DateTime previousDate = curDate;

            // If Level.Duration is composed by Years and Months, we must loop from 
            // Level.StartDate until getting the first date < date
            while ( curDate > date )
            {
                previousDate = curDate;

                try
                {
                    curDate = negatePeriod.GetEndDate(curDate);
                }
                catch ( ArgumentOutOfRangeException )
                {
                    curDate = DateTime.MinValue;
                }
            }

            // Return the last date found ( >= date )
            return previousDate;
        }

        /// <summary>
        /// For each level, it either releases all of the level's ticks when the panel Duration is
        /// outside the level's visibility range, or it drops ticks that left the visible range and
        /// creates the ones now missing. Ticks are keyed by date, so ticks still in range stay
        /// where they are.
        /// </summary>
        public virtual void UpdateGraduationTicks()
        {
            // Avoid the children of the panel to be arranged
            m_bIgnoreArrange = true;

            // Compute the endvisual date of the panel
            DateTime timeEnd = this.StartDate + this.Duration;

            Dictionary<DateTime, IFWTimelineTick> curUsedTicks;
            List<IFWTimelineTick> curTicksToRemove;

            foreach ( IFWTimelineGraduationLevel curLevel in this.GraduationLevels )
            {
                // A level seen for the first time gets an empty used-tick dictionary, so later
                // lookups need no null check.
                if ( !m_refUsedGraduationTicks.TryGetValue(curLevel, out curUsedTicks) )
                {
                    curUsedTicks = new Dictionary<DateTime, IFWTimelineTick>();
                    m_refUsedGraduationTicks.Add(curLevel, curUsedTicks);
                }

                // Check if the graduations can be diplayed (MinFrameVisibility <= Duration <= MaxFrameVisibility)
                if ( this.Duration >= curLevel.MinTimeFrameVisibility && this.Duration <= curLevel.MaxTimeFrameVisibility )
                {
                    curTicksToRemove = new List<IFWTimelineTick>();

                    // Remove all the used ticks that are outside the visible range
                    foreach ( IFWTimelineTick curTimelineTick in curUsedTicks.Values )
                    {
                        DateTime curTickEndDate;

                        try
                        {                      
                            curTickEndDate = curLevel.Duration.GetEndDate(curTimelineTick.Date);
                        }
                        catch ( ArgumentOutOfRangeException )
                        {
                            curTickEndDate = DateTime.MaxValue;
                        }
                        
                        // A tick stays while any part of its span touches the range; it is dropped
                        // only when its span ends before StartDate or it begins after timeEnd.
                        if ( curTickEndDate < this.StartDate || curTimelineTick.Date > timeEnd )
                            curTicksToRemove.Add(curTimelineTick);
                    }

                    // Removal runs in a second loop because a Dictionary cannot change while its
                    // Values are being enumerated.
                    foreach ( IFWTimelineTick curTimelineTick in curTicksToRemove )
                    {
                        // The entry is removed by the tick's current Date before release, because
                        // a reused tick gets a new Date later.
                        curUsedTicks.Remove(curTimelineTick.Date);
                        this.ReleaseGraduationTick(curLevel, curTimelineTick);
                        m_lstTimelineTicks.Remove(curTimelineTick);
                    }

                    DateTime shiftedStarDate = this.StartDate;

                    // Compute the start date of the visible range
                    if ( !curLevel.IsPonctual )
                    {
                        try
                        {
                            // Starting one level span before StartDate lets the code create a tick
                            // that begins before the visible start but reaches into it; if this
                            // step throws, the unshifted StartDate is kept.
                            shiftedStarDate = curLevel.Duration.Negate().GetEndDate(shiftedStarDate);
                        }
                        catch {}

                        // Example: for a panel from 10:00 to 11:00 and a level every 15 minutes
                        // from 00:00, the shifted start is 09:45 and the next occurrence after it
                        // is 10:00. The loop then creates 10:00, 10:15, 10:30 and 10:45, and stops
                        // before 11:00.
                        DateTime tickDate = GetNextOccurence(shiftedStarDate, curLevel);

                        // Add the required ticks
                        while ( tickDate < timeEnd )
                        {
                            // Dates that already hold a tick are skipped, so repeated updates over
                            // overlapping ranges add only the new dates.
                            if ( !curUsedTicks.ContainsKey(tickDate) )
                            {
                                IFWTimelineTick refGraduationTick = this.GetGraduationTick(curLevel);
                                refGraduationTick.Date = tickDate;

                                // The tick goes into the panel-wide list, then the level's
                                // dictionary, then the visual tree; all three must stay in step
                                // for later removal and for VisualChildrenCount.
                                m_lstTimelineTicks.Add(refGraduationTick);
                                curUsedTicks.Add(tickDate, refGraduationTick);

                                this.AddVisualChild(refGraduationTick);
                            }

                            tickDate = GetNextOccurence(tickDate, curLevel);
                        }
                    }
                    else
                    {
                        DateTime tickEndDate;

                        try
                        {
                            // A ponctual tick ends one level span after the level's StartDate; if
                            // that throws, the end equals the start, so only the start date is
                            // tested.
                            tickEndDate = curLevel.Duration.GetEndDate(curLevel.StartDate);
                        }
                        catch ( ArgumentOutOfRangeException )
                        {
                            tickEndDate = curLevel.StartDate;
                        }
                        
                        // If the Level is ponctual, we need to add the ticks only if the start date
                        // or the end date of the tick is within the range
                        if ( ((curLevel.StartDate >= shiftedStarDate && curLevel.StartDate <= timeEnd)
                            || (tickEndDate >= shiftedStarDate && tickEndDate <= timeEnd))
                            && !curUsedTicks.ContainsKey(curLevel.StartDate) )
                        {
                            IFWTimelineTick refGraduationTick = this.GetGraduationTick(curLevel);
                            refGraduationTick.Date = curLevel.StartDate;

                            m_lstTimelineTicks.Add(refGraduationTick);
                            curUsedTicks.Add(curLevel.StartDate, refGraduationTick);

                            this.AddVisualChild(refGraduationTick);
                        }
                    }
                }
                else
                {
                    // We are outside the ranges where the graduations can be displayed
                    curTicksToRemove = new List<IFWTimelineTick>(curUsedTicks.Values);

                    // Every tick of the level returns to the pool; iterating a copy of Values
                    // avoids changing the dictionary during enumeration.
                    foreach ( IFWTimelineTick curTimelineTick in curTicksToRemove )
                    {
                        curUsedTicks.Remove(curTimelineTick.Date);
                        this.ReleaseGraduationTick(curLevel, curTimelineTick);
                        m_lstTimelineTicks.Remove(curTimelineTick);
                    }

                    curTicksToRemove.Clear();
                }
            }

            m_bIgnoreArrange = false;
        }

        /// <summary>
        /// Prefers a pooled tick of the same level, which already has that Level and its style;
        /// only a new tick gets Level set, and gets the level's Style when that is non-null. The
        /// caller must set Date.
        /// </summary>
        protected IFWTimelineTick GetGraduationTick( IFWTimelineGraduationLevel refLevel )
        {
            IFWTimelineTick refTick = null;

            Queue<IFWTimelineTick> refTicks;

            if ( m_refGraduationTicksPool.TryGetValue(refLevel, out refTicks) )
                if ( refTicks.Count > 0 )
                    refTick = refTicks.Dequeue();

            // If the pool for the current level is empty, create a new tick
            if ( refTick == null )
            {
                refTick = new IFWTimelineTick();
                refTick.Level = refLevel;

                if ( refLevel.Style != null )
                    refTick.Style = refLevel.Style;
            }

            return refTick;
        }

        /// <summary>
        /// Takes the tick out of the visual tree and queues it under its level for reuse, creating
        /// that level's queue on the first release.
        /// </summary>
        protected void ReleaseGraduationTick( IFWTimelineGraduationLevel refLevel, IFWTimelineTick refTick )
        {
            Queue<IFWTimelineTick> refTicks;

            if ( !m_refGraduationTicksPool.TryGetValue(refLevel, out refTicks) )
            {
                refTicks = new Queue<IFWTimelineTick>();
                m_refGraduationTicksPool.Add(refLevel, refTicks);
            }

            // RemoveVisualChild triggers OnVisualChildrenChanged, which drops the tick from the
            // sorted visual list.
            RemoveVisualChild(refTick);
            refTicks.Enqueue(refTick);
        }

        #endregion

        #region Event Handlers

        //  Update the graduation ticks when the panel is loaded

        protected virtual void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Builds the ticks for the current range, the same way a StartDate or Duration change
            // does.
            UpdateGraduationTicks();
        }

        #endregion
    }

    #endregion
}
