#region Using Directives

using System;

#endregion

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    /// <summary>
    /// Provides data that define the parameters used to fire the <see cref="IFWTimelineView.PanCommand"/> command
    /// </summary>
    public class IFWTimelinePanCommandParameter
    {
        /// <summary>
        /// Gets or sets the target duration of the pan
        /// </summary>
        public TimeSpan Duration
        {
            // Duration is a plain TimeSpan with no validation; zero or negative values are
            // accepted here.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets whether the pan should use easing function
        /// </summary>
        public bool UseInertia
        {
            // UseInertia defaults to false when the parameter is created without setting it.
            get;
            set;
        }
    }
}
