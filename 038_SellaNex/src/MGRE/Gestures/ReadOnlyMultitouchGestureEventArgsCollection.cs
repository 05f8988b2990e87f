/*
 * Exposes a list of MultitouchGestureEventArgs as a read-only collection and offers one shared
 * empty instance for callers that have no events to report.
 */
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Wraps an IList of MultitouchGestureEventArgs in a fixed size, read-only container.
    /// </summary>
    public class ReadOnlyMultitouchGestureEventArgsCollection : ReadOnlyCollection<MultitouchGestureEventArgs>
    {
        #region Constructors

        /// <summary>
        /// Only code in this assembly can build one; the base class wraps the given list rather
        /// than copying it, so later changes to that list still show through.
        /// </summary>
        internal ReadOnlyMultitouchGestureEventArgsCollection(IList<MultitouchGestureEventArgs> list)
            :
            base(list)
        {
            // Nothing to do here.
        }

        #endregion

        #region Public Properties

        internal static ReadOnlyMultitouchGestureEventArgsCollection Empty
        {
            get
            {
                return empty;
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// A zero-length array backs the empty instance, so every read of Empty returns this same
        /// object.
        /// </summary>
        private static ReadOnlyMultitouchGestureEventArgsCollection empty = new ReadOnlyMultitouchGestureEventArgsCollection(new MultitouchGestureEventArgs[0]);

        #endregion
    }
}
