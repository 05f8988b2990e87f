/*
 * Two RoutedEventArgs subclasses that each carry a pair of doubles, a new range start and a new
 * range stop. They differ only in type, so handlers can tell the two events apart by their
 * arguments. Both constructors are internal, so only code in this assembly creates them, while the
 * public setters let handlers change the values afterwards.
 */
#region Using directives

using System.Windows;

#endregion

namespace SellaNex.Controls.Common
{
    public class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        #region Constructors

        /// <summary>
        /// The parameterless base constructor is used, so RoutedEvent is left for the raising code
        /// to set.
        /// </summary>
        internal RangeSelectionChangedEventArgs(double newRangeStart, double newRangeStop)
            : base()
        {
            this.newRangeStart = newRangeStart;
            this.newRangeStop = newRangeStop;
        }

        #endregion // Constructors

        #region NewRangeStart Property

        private double newRangeStart;
        public double NewRangeStart
        {
            get { return newRangeStart; }
            set { newRangeStart = value; }
        }
        #endregion // NewRangeStart Property

        #region NewRangeStop Property

        private double newRangeStop;
        public double NewRangeStop
        {
            get { return newRangeStop; }
            set { newRangeStop = value; }
        }
        #endregion // NewRangeStop Property

    }

    public class RangeSelectionCompletedEventArgs : RoutedEventArgs
    {
        #region Constructors

        /// <summary>
        /// Built the same way as RangeSelectionChangedEventArgs; the start is not checked against
        /// the stop.
        /// </summary>
        internal RangeSelectionCompletedEventArgs(double newRangeStart, double newRangeStop)
            : base()
        {
            this.newRangeStart = newRangeStart;
            this.newRangeStop = newRangeStop;
        }

        #endregion // Constructors

        #region NewRangeStart Property

        private double newRangeStart;
        public double NewRangeStart
        {
            get { return newRangeStart; }
            set { newRangeStart = value; }
        }
        #endregion // NewRangeStart Property

        #region NewRangeStop Property

        private double newRangeStop;
        public double NewRangeStop
        {
            get { return newRangeStop; }
            set { newRangeStop = value; }
        }
        #endregion // NewRangeStop Property

    }
}
