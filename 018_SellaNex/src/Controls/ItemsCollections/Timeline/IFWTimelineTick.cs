#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    /// <summary>
    /// Represents a tick on the <see cref="IFWTimelineGraduation"/> control
    /// </summary>
    public class IFWTimelineTick : Control
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWTimelineTick"/> class
        /// </summary>
        public IFWTimelineTick()
        {
        }

        #endregion

        #region Dependency properties

        #region Date

        /// <summary>
        /// Identifies the <see cref="Date"/> CLR Property
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(IFWTimelineTick),
            new FrameworkPropertyMetadata(DateTime.Now, OnDateChanged));

        /// <summary>
        /// Gets or sets the date of the tick
        /// </summary>
        public DateTime Date
        {
            // The default is DateTime.Now, evaluated once when the property is registered, so all
            // unset ticks share that moment and not their creation time.
            get { return (DateTime) GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }
        private static void OnDateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineTick) d).OnDateChanged(e);
        }

        /// <summary>
        /// Called when <see cref="DateProperty"/> dependency property changes
        /// </summary>
        /// <param name="e">Event data for the event</param>
        protected virtual void OnDateChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Level

        /// <summary>
        /// Identifies the <see cref="Level"/> CLR Property
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(IFWTimelineGraduationLevel), typeof(IFWTimelineTick),
            new FrameworkPropertyMetadata(null, OnLevelChanged));

        /// <summary>
        /// Gets or sets the level of the tick
        /// </summary>
        public IFWTimelineGraduationLevel Level
        {
            // Level may be null; the vertical panel reads Level.Duration during arrange, so a tick
            // placed there needs a level.
            get { return (IFWTimelineGraduationLevel)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }
        private static void OnLevelChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((IFWTimelineTick) d).OnLevelChanged(e);
        }

        /// <summary>
        /// Called when <see cref="LevelProperty"/> dependency property changes
        /// </summary>
        /// <param name="e">Event data for the event</param>
        protected virtual void OnLevelChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion
        #endregion

        #region Static Constructor

        static IFWTimelineTick()
        {
            // Points the default style lookup at this type so themes can supply a template for
            // ticks.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWTimelineTick), new FrameworkPropertyMetadata(typeof(IFWTimelineTick)));
        }

        #endregion
    }
}
