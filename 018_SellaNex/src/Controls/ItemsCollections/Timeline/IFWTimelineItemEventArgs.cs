#region Using Directives

using System;
using System.Windows;

#endregion

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    #region DurationChangedEventArgs

    /// <summary>
    /// Provides data about and extends the <see cref="RoutedEventArgs"/> for the routed event DurationChanged
    /// </summary>
    public class DurationChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets the new value
        /// </summary>
        public TimeSpan NewValue { get; protected set; }
        
        /// <summary>
        /// Gets or sets the previous value
        /// </summary>
        public TimeSpan OldValue { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationChangedEventArgs"/> class and sets some properties
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        public DurationChangedEventArgs(TimeSpan oldValue, TimeSpan newValue)
        {
            // The setters are protected, so only subclasses can change the values after
            // construction.
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }

    #endregion

    #region DateChangedEventArgs

    /// <summary>
    /// Provides data about and extends the <see cref="RoutedEventArgs"/> for the routed event StartDateChanged
    /// </summary>
    public class DateChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets the new value
        /// </summary>
        public DateTime NewValue { get; protected set; }
        
        /// <summary>
        /// Gets or sets the previous value
        /// </summary>
        public DateTime OldValue { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateChangedEventArgs"/> class and sets some properties
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        public DateChangedEventArgs(DateTime oldValue, DateTime newValue)
        {
            // OldValue and NewValue may be equal when a handler raises the event directly through
            // the static helper.
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }

    #endregion
}
