using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// This class implements a midly customized version of the inertia handler to be used in rotational control scenarios mainly.
    /// It can be used to handle inertia scenario for a value in [-infinity, infinity] interval.
    /// </summary>
    public class IFWScalarInertiaProcessor
    {
        #region Constants
        /// <summary>
        /// Defines the interval of time (ms) at which the inertia progress event is fired.
        /// </summary>
        protected const double INERTIA_UPDATE_INTERVAL = 10;
        /// <summary>
        /// Defines the maximum duration(ms) for which the manipulation samples should be accumulated.
        /// </summary>
        protected const long SAMPLES_ACCUMULATION_DURATION = 500;
        /// <summary>
        /// Defines the minimum time interval (ms) for which the last and the first sample should be apart to trigger the inertia progress.
        /// </summary>
        protected const long MINIMUM_INERTIA_STARTING_TIME_INTERVAL_THREASHOLD = 50;
        /// <summary>
        /// Defines the maximum inertia initial velocity.  This is used to prevent unexpectedly high velocity spikes.
        /// </summary>
        protected const double MAXIMUM_INERTIA_VELOCITY = 5;
        /// <summary>
        /// Defines the velocity at which the inertia will be considered as complete.
        /// </summary>
        protected const double INERTIA_COMPLETION_VELOCITY_THRESHOLD = 0.005;
        #endregion

        #region Fields
        protected DispatcherTimer m_inertiaTimer;
        protected Queue<Tuple<long, double>> m_manipulationSamplesQueue;
        protected double m_initialValue;
        protected double m_initialVelocity;
        protected double m_initialTime;
        protected double m_realDeceleration;
        protected double m_currentValue;
        private double m_Deceleration = 0.999;
        private bool m_IsRunning;
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the deceleration coefficient used to calculate the inertia motion. Defaults to 0.999.
        /// </summary>
        public double Deceleration
        {
            get
            {
                return m_Deceleration;
            }
            set
            {
                if (m_Deceleration != value)
                {
                    m_Deceleration = value;
                }
            }
        }

        /// <summary>
        /// <para>Gets a value indicating whether the inertia is currently running.</para>
        /// Made public only to be able to initialize DataBinding with a true by default value!
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return m_IsRunning;
            }
            protected set
            {
                if (m_IsRunning != value)
                {
                    m_IsRunning = value;
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Fires when inertia has been started.
        /// </summary>
        public event IFWInertiaUpdatedEventHandler InertiaStarted;
        protected void RaiseInertiaStarted(double value, double velocity)
        {
            if (InertiaStarted != null)
                InertiaStarted(this, new IFWInertiaUpdatedEventArgs(value, velocity));
        }

        /// <summary>
        /// Fires when inertia needs to be updated. Subscribe to this event to move your content on each tick.
        /// </summary>
        public event IFWInertiaUpdatedEventHandler InertiaUpdated;
        protected void RaiseInertiaUpdated(double value, double velocity)
        {
            if (InertiaUpdated != null)
                InertiaUpdated(this, new IFWInertiaUpdatedEventArgs(value, velocity));
        }

        /// <summary>
        /// Fires when inertia has been completed.
        /// </summary>
        public event EventHandler InertiaCompleted;
        protected void RaiseInertiaCompleted(double value, double velocity)
        {
            if (InertiaCompleted != null)
                InertiaCompleted(this, new IFWInertiaUpdatedEventArgs(value, velocity));
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWScalarInertiaProcessor()
        {
            m_inertiaTimer = new DispatcherTimer();
            m_inertiaTimer.Interval = TimeSpan.FromMilliseconds(INERTIA_UPDATE_INTERVAL);
            m_inertiaTimer.Tick += OnInertiaTimerTick;

            m_manipulationSamplesQueue = new Queue<Tuple<long, double>>();
        }

        #region Triggers methods
        /// <summary>
        /// Registers a sample value. These values are used to calculate the initial velocity. Use this method when processing
        /// the manipulation delta event.
        /// </summary>
        /// <param name="scalarOffset">A value by which the element is translated.</param>
        public void RegisterManipulationSample(double scalarOffset)
        {
            if (IsRunning)
            {
                return;
            }

            // Ticks are 100 ns, so dividing by 10000 gives milliseconds; wall-clock time can jump
            // if the system clock changes.
            long currentMilliseconds = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            // We remove excessive samples that are outside the defined accumulation time range (currently 0.5 seconds).
            if (m_manipulationSamplesQueue.Count > 0)
            {
                Tuple<long, double> sample = m_manipulationSamplesQueue.Peek();

                // Drops samples 500 ms or older, keeping only the recent motion that the release
                // velocity is derived from.
                while (sample != null && currentMilliseconds - sample.Item1 >= SAMPLES_ACCUMULATION_DURATION)
                {
                    m_manipulationSamplesQueue.Dequeue();

                    if (m_manipulationSamplesQueue.Count > 0)
                    {
                        sample = m_manipulationSamplesQueue.Peek();
                    }
                    else
                    {
                        sample = null;
                    }
                }
            }

            m_manipulationSamplesQueue.Enqueue(new Tuple<long, double>(currentMilliseconds, scalarOffset));
        }

        /// <summary>
        /// Starts the inertia motion. Note that this method is not called directly from the ManipulationCompletedEvent handler due to the 
        /// fact that it does not provide inertia progress information such as translation and scalar values. Instead this method is called
        /// from the ManipulationDeltaEvent that signals that the velocity of the transformation has dropped to zero thus inertia is about to take
        /// place.
        /// </summary>
        /// <param name="initialValue">Initial scalar value.</param>
        /// <returns>Returns a value indicating whether the inertia has started. If the velocity of the movement is below the inertia threshold it will return false.</returns>
        public bool StartInertia(double initialValue)
        {
            if (IsRunning)
            {
                return true;
            }

            // Samples from before StartInertia stay in the queue; they are cleared only by
            // StopInertia.
            m_initialVelocity = CalculateInitialVelocity();

            if (Math.Abs(m_initialVelocity) < INERTIA_COMPLETION_VELOCITY_THRESHOLD)
            {
                IsRunning = false;
            }
            else
            {
                m_initialValue = initialValue;
                m_initialTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                // Deceleration defaults to 0.999, giving a deceleration of -0.001 units per ms
                // squared opposite to the motion's sign, e.g. velocity 2 stops after 2000 ms.
                m_realDeceleration = (Deceleration - 1) * Math.Sign(m_initialVelocity);
                m_inertiaTimer.Start();
                IsRunning = true;
            }


            // False when the release velocity is under 0.005 units per ms, in which case no events
            // are raised.
            return IsRunning;
        }

        /// <summary>
        /// Stops the inertia motion.
        /// </summary>
        public void StopInertia()
        {
            double previousValue = m_currentValue;
            m_inertiaTimer.Stop();
            m_initialVelocity = 0;
            m_currentValue = 0;
            IsRunning = false;
            m_manipulationSamplesQueue.Clear();

            // Raises InertiaCompleted even when no inertia was running; a tick that ends the motion
            // relies on this single raise.
            RaiseInertiaCompleted(previousValue, 0);
        }
        #endregion Triggers methods
        #region Intern Methods
        /// <summary>
        /// Performs an inertia tick, called per each timer interval.
        /// </summary>
        /// <param name="sender">Sender is not used and should be null.</param>
        /// <param name="e">EventArgs are not used and should be null.</param>
        protected void OnInertiaTimerTick(object sender, EventArgs e)
        {
            double timeInterval = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - m_initialTime;

            // If the deceleration of the velocity changes the direction, end the inertia.
            double velocity = m_initialVelocity + m_realDeceleration * timeInterval;

            // Velocity crossing zero takes on the sign of the deceleration, which ends the motion
            // just like falling under the threshold.
            if (Math.Abs(velocity) <= INERTIA_COMPLETION_VELOCITY_THRESHOLD || Math.Sign(velocity) == Math.Sign(m_realDeceleration))
            {
                StopInertia();
                return;
            }

            // Constant deceleration: v0*t + 0.5*a*t squared, e.g. v0=2, a=-0.001, t=1000 gives an
            // offset of 1500 from the initial value.
            m_currentValue = m_initialValue + m_initialVelocity * timeInterval + (0.5 * m_realDeceleration * (timeInterval * timeInterval));
            RaiseInertiaUpdated(m_currentValue, velocity);
        }

        /// <summary>
        /// Calculates the initial velocity by examing the manipulation samples queue.
        /// </summary>
        /// <returns>Returns the velocity in the range from 0 to <see cref="MAXIMUM_INERTIA_VELOCITY"/></returns>
        protected virtual double CalculateInitialVelocity()
        {
            // Fewer than two samples give no velocity, so StartInertia will not start.
            if (m_manipulationSamplesQueue.Count < 2)
            {
                return 0;
            }

            Tuple<long, double> firstSample = m_manipulationSamplesQueue.Peek();

            // Remove samples except the first and the last ones.
            m_manipulationSamplesQueue.Dequeue();
            // Leaves only the newest sample in the queue, so a later call works from one sample
            // and returns 0.
            while (m_manipulationSamplesQueue.Count > 1)
            {
                m_manipulationSamplesQueue.Dequeue();
            }

            Tuple<long, double> secondSample = m_manipulationSamplesQueue.Peek();
            long timestampDifference = secondSample.Item1 - firstSample.Item1;
            // Samples less than 50 ms apart are treated as no motion, which avoids velocity spikes
            // from tiny time spans.
            if (timestampDifference < MINIMUM_INERTIA_STARTING_TIME_INTERVAL_THREASHOLD)
            {
                return 0;
            }

            double distance = (secondSample.Item2 - firstSample.Item2) / timestampDifference;
            // Velocity in units per ms, clamped in magnitude to 5 while keeping its sign, e.g. an
            // offset change of 600 over 100 ms gives 6, clamped to 5.
            return Math.Sign(distance) * Math.Min(Math.Abs(distance), MAXIMUM_INERTIA_VELOCITY);
        }
        #endregion Intern Methods
    }
}
