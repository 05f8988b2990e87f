/*
 * Event arguments carrying an old and a new TimeSpan, both read-only after construction.
 */
#region

using System;

#endregion

namespace SellaNex.Events
{
    public class IFWTimeSpanEventArgs : EventArgs
    {
        #region Fields

        private TimeSpan m_oldValue;
        private TimeSpan m_newValue;

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves both values at TimeSpan.Zero, the default for the struct fields.
        /// </summary>
        public IFWTimeSpanEventArgs()
        {
        }

        public IFWTimeSpanEventArgs(TimeSpan oldValue, TimeSpan newValue)
        {
            m_oldValue = oldValue;
            m_newValue = newValue;
        }

        #endregion

        #region Public Properties

        public TimeSpan OldValue
        {
            get { return m_oldValue; }
        }

        public TimeSpan NewValue
        {
            get { return m_newValue; }
        }

        #endregion
    }
}
