using System;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Holds the timing state of one action on a timeline. For Duration, TimePosition and
    /// DesignComposite, each setter calls its virtual handler first, then PropertyChanged, then the
    /// typed event carrying the old and new values.
    /// </summary>
    public abstract class AbstractActionTimelineVM : IFWViewModel
    {
        #region Attributes

        protected DesignLocalCompositeVM m_refDesignComposite;

        /// <summary>
        ///     The action to repeat
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            protected set
            {
                // The guard keeps a repeated assignment of the same instance from adding a second
                // reference or raising events again.
                if (m_refDesignComposite != value)
                {
                    // The previous value is kept so the handler can release it and the event
                    // arguments can carry both values.
                    DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                    m_refDesignComposite = value;

                    // The reference bookkeeping runs before any notification, so listeners of
                    // PropertyChanged or DesignCompositeChanged already see the new composite
                    // holding its reference and the old one released.
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);

                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }

        /// <summary>
        ///     Raised when the <see cref="DesignComposite" /> data property is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        /// <summary>
        ///     Raise the <see cref="DesignCompositeChanged" /> event
        /// </summary>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // With no subscribers the event field is null, so the check avoids invoking a null
            // delegate.
            if (DesignCompositeChanged != null)
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }

        protected bool m_bIgnoreDurationChanges;

        protected TimeSpan m_refDuration;

        /// <summary>
        ///     The 'stand-alone' duration of the action, for exemple : the video time length, the sound time length, etc
        /// </summary>
        public TimeSpan Duration
        {
            get { return m_refDuration; }
            set
            {
                // TimeSpan compares by value, so setting an equal duration raises nothing and
                // skips HandleDurationChanged.
                if (m_refDuration != value)
                {
                    TimeSpan refOldValue = m_refDuration;

                    m_refDuration = value;

                    HandleDurationChanged(refOldValue, m_refDuration);

                    NotifyPropertyChanged("Duration");
                    RaiseDurationChanged(refOldValue, m_refDuration);
                }
            }
        }

        /// <summary>
        ///     Raised when the <see cref="Duration" /> data property is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;

        /// <summary>
        ///     Raise the <see cref="DurationChanged" /> event
        /// </summary>
        protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (DurationChanged != null)
                DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     Handle the 'Duration' data property value changes
        /// </summary>
        protected virtual void HandleDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }

        protected TimeSpan m_refTotalDuration;

        /// <summary>
        ///     The total 'time length' of the action, it depends of the number of times the action must be repeated
        /// </summary>
        public TimeSpan TotalDuration
        {
            get { return m_refTotalDuration; }
            set
            {
                // Only PropertyChanged is raised here. There is no typed event or virtual handler,
                // so derived classes cannot react to this change the way they can for Duration.
                if (m_refTotalDuration != value)
                {
                    m_refTotalDuration = value;

                    NotifyPropertyChanged("TotalDuration");
                }
            }
        }

        protected bool m_bIgnoreTimePositionChanges;

        protected DateTime m_refTimePosition;

        /// <summary>
        ///     The time position of the action
        /// </summary>
        public DateTime TimePosition 
        {
            get { return m_refTimePosition; }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind
                // counts as unchanged.
                if (m_refTimePosition != value)
                {
                    DateTime refOldValue = m_refTimePosition;

                    m_refTimePosition = value;

                    HandleTimePositionChanged(refOldValue, m_refTimePosition);

                    NotifyPropertyChanged("TimePosition");
                    RaiseTimePositionChanged(refOldValue, m_refTimePosition);
                }
            }
        }

        /// <summary>
        ///     Raised when the <see cref="TimePosition" /> data property is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<DateTime> TimePositionChanged;

        /// <summary>
        ///     Raise the <see cref="TimePositionChanged" /> event
        /// </summary>
        protected void RaiseTimePositionChanged(DateTime refOldValue, DateTime refNewValue)
        {
            if (TimePositionChanged != null)
                TimePositionChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     Handle the 'TimePosition' data property value changes
        /// </summary>
        protected virtual void HandleTimePositionChanged(DateTime refOldValue, DateTime refNewValue)
        {
        }

        protected long m_refRunningCount;

        /// <summary>
        ///     The actual running counter
        /// </summary>
        public long RunningCount
        {
            get { return m_refRunningCount; }
            set
            {
                if (m_refRunningCount != value)
                {
                    m_refRunningCount = value;
                    NotifyPropertyChanged("RunningCount");
                }
            }
        }

        protected TimeSpan m_refRepeatDelay;
        /// <summary>
        ///     The delay to wait before executing the next action, when repeating
        /// </summary>
        public TimeSpan RepeatDelay
        {
            get { return m_refRepeatDelay; }
            set
            {
                if (m_refRepeatDelay != value)
                {
                    m_refRepeatDelay = value;
                    NotifyPropertyChanged("RepeatDelay");
                }
            }
        }

        /// <summary>
        ///     The services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        #region Constructor - Destructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public AbstractActionTimelineVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refModel)
        {
            ServicesLocator = refServicesLocator;
            // Goes through the property setter rather than the field, so the initial model gets
            // its "AATL_DC" reference here. Because HandleDesignCompositeChanged is virtual, an
            // override runs before the derived constructor body has run.
            DesignComposite = refModel;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Releases the reference on the previous composite and takes one on the new one, using the
        /// same "AATL_DC" key for both calls so they pair up. A null side is skipped, so setting
        /// the property to null only releases.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.RemoveReference("AATL_DC");

            if (refNewValue != null)
                refNewValue.AddReference("AATL_DC");
        }

        #endregion

        #region Methods - 'Dispose pattern'

        /// <summary>
        ///     Internal 'Dispose' process
        /// </summary>
        public override void Dispose()
        {
            // Assigning null runs the setter, which releases this object's reference on the
            // composite. This must happen before base.Dispose so the release and its notifications
            // take place while the object is still usable.
            DesignComposite = null;
            ServicesLocator = null;

            base.Dispose();
        }

        #endregion
    }
}
